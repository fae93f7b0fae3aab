/*
 * Fetches the details of one computer or one battery on a background task. Run checks the shared
 * client connection, then uses Type to pick the query and ObjectID to select the device. The
 * answer is left in Computer_Info or Battery_Info for whoever reads the finished task, and Release
 * clears both properties.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using ManagerAP.Model;

namespace ManagerAP.Alarm
{
    public class QuerySingleInfoTask : ConnectTask
    {
        public QuerySingleInfoTask()
        {
            Name = "QuerySingleInfoTask";
        }

        public DeviceType Type { get; set; }
        public int ObjectID { get; set; }
        public ComputerInfo Computer_Info { get; set; }
        public BatteryInfo Battery_Info { get; set; }

        protected override void Run()
        {
            // Returns without querying when the client is not valid, so both result properties
            // keep whatever they held before.
            if (OClient.Instance.CheckValid() == false)
            {
                return;
            }

            IonyxInfomation vIonyx = OClient.Instance.Info;
            if (vIonyx == null)
            {
                return;
            }

            try
            {
                // Only Computer and Battery are queried; any other Type leaves both results
                // unchanged.
                switch (Type)
                {
                    case DeviceType.Computer:
                        Computer_Info = vIonyx.QueryComputerInfo(ObjectID);
                        break;
                    case DeviceType.Battery:
                        Battery_Info = vIonyx.QueryBatteryInfo(ObjectID);
                        break;
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("QuerySingleInfoTask error,", e);
                // Failures are logged and passed to the client's exception handling rather than
                // rethrown, so the failed result property keeps its previous value.
                OClient.Instance.TakeExecption(e);
            }
        }

        protected override void Release()
        {
            Computer_Info = null;
            Battery_Info = null;
        }
    }

}
