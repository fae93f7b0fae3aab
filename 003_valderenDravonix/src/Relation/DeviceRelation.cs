/*
 * Holds one computer's ID, name and group, location and region IDs, all copied from a ComputerInfo
 * by Update, and lets callers read or zero one of the three IDs by ComputerRelationType.
 */
using System;

namespace valderen.Dravonix.Relation
{
    public class DeviceRelation
    {
        public int DeviceID { get; set; }
        public int GroupID { get; set; }
        public int LocationID { get; set; }
        public int RegionID { get; set; }
        public String Name { get; set; }

        public DeviceRelation(ComputerInfo info)
        {
            Update(info);
        }

        public void Update(ComputerInfo info)
        {
            this.DeviceID = info.ComputerID;
            this.GroupID = info.GroupID;
            this.LocationID = info.LocationID;
            this.RegionID = info.RegionID;
            this.Name = info.Name;
        }

        /// <summary>
        /// Any other type, such as All, yields 0, which is also the value Reset stores for a
        /// cleared relation.
        /// </summary>
        public int GetRelationID(ComputerRelationType type)
        {
            int iRelationID = 0;
            switch (type)
            {
                case ComputerRelationType.Group:
                    iRelationID = GroupID;
                    break;

                case ComputerRelationType.Location:
                    iRelationID = LocationID;
                    break;

                case ComputerRelationType.Region:
                    iRelationID = RegionID;
                    break;
            }

            return iRelationID;
        }

        /// <summary>
        /// Other types leave all three IDs unchanged. DeviceMapping calls this for each device that
        /// pointed at a deleted relation.
        /// </summary>
        public void Reset(ComputerRelationType type)
        {
            switch (type)
            {
                case ComputerRelationType.Group:
                    this.GroupID = 0;
                    break;

                case ComputerRelationType.Location:
                    this.LocationID = 0;
                    break;

                case ComputerRelationType.Region:
                    this.RegionID = 0;
                    break;
            }
        }
    }
}
