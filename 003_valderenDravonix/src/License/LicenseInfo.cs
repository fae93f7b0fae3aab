using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// Licence state of the server as the manager sees it; Content is the licence without its
    /// signature.
    /// </summary>
    [DataContract]
    public class LicenseInfo
    {
        [DataMember]
        public LicenseActivateStatus Status { get; set; }
        [DataMember]
        public int TrialDays { get; set; }
        [DataMember]
        public LicenseUnit Content { get; set; }
        [DataMember]
        public int ActivateCount { get; set; }
        [DataMember]
        public DateTime ActivateTime { get; set; }

        public LicenseInfo()
        {
            Status = LicenseActivateStatus.Default;
            Content = new LicenseUnit();
        }

        /// <summary>
        /// An activated licence, or a trial with days left.
        /// </summary>
        public bool CheckValid()
        {
            if (Status == LicenseActivateStatus.Activated)
            {
                return true;
            }
            return (Status == LicenseActivateStatus.Trial && TrialDays > 0);
        }

        public bool CheckActivated()
        {
            return (Status == LicenseActivateStatus.Activated);
        }
    }
}
