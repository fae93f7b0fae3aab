using System;
using System.Runtime.Serialization;
using System.Text;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// Saved counter grid of one statistic table. CountArray travels and is stored as the Array
    /// text ("1,0,2;0,3,0", rows split by ';'): SaveArray writes it, ReloadArray reads it back.
    /// </summary>
    [DataContract]
    public class BatteryStatisticItem
    {
        [DataMember]
        public int StatisticID { get; set; }
        [DataMember]
        public BatterySaveType SaveType { get; set; }
        [DataMember]
        public BatterySNType SNType { get; set; }
        [DataMember]
        public BatteryTrackType TrackType { get; set; }
        [DataMember]
        public DateTime SaveTime { get; set; }
        [DataMember]
        public string Array { get; set; }

        public int[,] CountArray { get; set; }

        public BatteryStatisticItem()
        {
            SaveType = BatterySaveType.Monitor;
            Array = string.Empty;
        }

        public void SaveArray()
        {
            StringBuilder sb = new StringBuilder();
            if (CountArray != null)
            {
                for (int row = 0; row < CountArray.GetLength(0); row++)
                {
                    if (row > 0)
                    {
                        sb.Append(';');
                    }
                    for (int col = 0; col < CountArray.GetLength(1); col++)
                    {
                        if (col > 0)
                        {
                            sb.Append(',');
                        }
                        sb.Append(CountArray[row, col]);
                    }
                }
            }
            Array = sb.ToString();
        }

        /// <summary>
        /// An empty Array leaves CountArray as it is.
        /// </summary>
        public void ReloadArray()
        {
            if (string.IsNullOrEmpty(Array))
            {
                return;
            }

            string[] vRows = Array.Split(';');
            int nCols = vRows[0].Split(',').Length;
            int[,] result = new int[vRows.Length, nCols];
            for (int row = 0; row < vRows.Length; row++)
            {
                string[] vCells = vRows[row].Split(',');
                for (int col = 0; col < vCells.Length && col < nCols; col++)
                {
                    result[row, col] = int.Parse(vCells[col]);
                }
            }
            CountArray = result;
        }
    }
}
