/*
 * Holds one computer's identity, reported versions, group, location and region IDs and latest
 * monitor reading, and decides how incoming copies change it. Update applies either
 * client-reported fields or administrator edits. The relation methods read or rewrite the three
 * relation IDs, chosen by a ComputerRelationType switch. Spec type and client protocol are derived
 * from version strings when first asked for and cached in private fields, with setters that can
 * fill the cache in advance or replace it. Properties without [DataMember], such as NeedSave,
 * ModifyRelationType and PlatformName, are not serialized.
 */
using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class ComputerInfo
    {
        [DataMember]
        public int ComputerID { get; set; }
        
        [DataMember]
        public string ComputerSN { get; set; }
        
        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public int LocationID { get; set; }
        
        [DataMember]
        public string Location { get; set; }
        
        [DataMember]
        public int GroupID { get; set; }
        
        [DataMember]
        public string GroupName { get; set; }
        
        [DataMember]
        public ComputerMonitor LastMonitor { get; set; }
        
        [DataMember]
        public DateTime LastModifyTime { get; set; }
        
        [DataMember]
        public DateTime FirstUseDate { get; set; }
        
        [DataMember]
        public DateTime LastReportTime { get; set; }

        [DataMember]
        public int USBDeviceNumber { get; set; }

        [DataMember]
        public string NetworkIP { get; set; }
        
        [DataMember]
        public string WinAccountName { get; set; }
        
        [DataMember]
        public string UserName { get; set; }
        
        [DataMember]
        public string ProductName { get; set; }
        
        [DataMember]
        public string ECVersion { get; set; }
        
        [DataMember]
        public string ECSDKVersion { get; set; }
        
        [DataMember]
        public string BIOSVersion { get; set; }
        
        [DataMember]
        public string DravonixVersion { get; set; }

        [DataMember]
        public ComputerActivatePrefer Activation { get; set; }
        
        [DataMember]
        public ComputerActivateResult ActivationResult { get; set; }

        [DataMember]
        public int RegionID { get; set; }
        
        [DataMember]
        public string RegionName { get; set; }
        
        [DataMember]
        public string BIOSBuildDate { get; set; }

        /// <summary>
        /// Update sets this to the single relation it changed, or to Default when the admin path
        /// changed none.
        /// </summary>
        public ComputerRelationType ModifyRelationType { get; set; }
        public bool NeedSave { get; set; }
        public bool Reported { get; set; }

        public string PlatformName { get; set; }
        public valderenPlatform SDKPlatform { get; set; }        

        /// <summary>
        /// Cached result of GetSpecType; Default means not yet resolved.
        /// </summary>
        private ComputerSpecType m_computerSpecType;

        public int AlarmCount { get; set; }
        
        /// <summary>
        /// Strings start empty so the StartsWith calls in GetSpecType and GetClientType work on a
        /// fresh instance, and LastMonitor starts non-null for IsRegistered and
        /// CreateDefaultMonitor.
        /// </summary>
        public ComputerInfo()
        {
            LastMonitor = new ComputerMonitor();
            ComputerSN = String.Empty;
            Name = String.Empty;
            Location = String.Empty;
            GroupName = String.Empty;
            WinAccountName = String.Empty;
            UserName = String.Empty;
            ProductName = String.Empty;
            ECVersion = String.Empty;
            ECSDKVersion = String.Empty;
            BIOSVersion = String.Empty;
            DravonixVersion = String.Empty;
            NetworkIP = String.Empty;
            PlatformName = String.Empty;
            SDKPlatform = valderenPlatform.Default;
        }
        
        /// <summary>
        /// Equal when the name and all three relation IDs match; serial number and versions are
        /// ignored.
        /// </summary>
        public bool IsEqual(ComputerInfo info)
        {
            bool bResult = false;

            if (this.Name == info.Name &&
                this.LocationID == info.LocationID &&
                this.RegionID == info.RegionID &&
                this.GroupID == info.GroupID)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// ComputerSN, ProductName, USBDeviceNumber and BIOSBuildDate are not compared, so a change
        /// in those alone is not reported.
        /// </summary>
        public bool IsModify(ComputerInfo info)
        {
            bool bResult = false;

            if (this.LocationID != info.LocationID
                || this.RegionID != info.RegionID
                || this.Name != info.Name
                || this.NetworkIP != info.NetworkIP
                || this.UserName != info.UserName
                || this.WinAccountName != info.WinAccountName
                || this.GroupID != info.GroupID
                || this.LastReportTime != info.LastReportTime
                || this.ECVersion != info.ECVersion
                || this.ECSDKVersion != info.ECSDKVersion
                || this.BIOSVersion != info.BIOSVersion
                || this.DravonixVersion != info.DravonixVersion
                || this.Activation != info.Activation
                || this.ActivationResult != info.ActivationResult)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Copies identity, relation IDs and reported fields. LastMonitor, the location, group and
        /// region names, activation fields, SDKPlatform and the cached spec and client types are
        /// not copied, so the clone gets a fresh monitor and constructor defaults for them.
        /// </summary>
        public ComputerInfo Clone()
        {
            ComputerInfo info = new ComputerInfo();

            info.ComputerID = ComputerID;
            info.ComputerSN = ComputerSN;
            info.Name = Name;
            info.LocationID = LocationID;
            info.RegionID = RegionID;
            info.GroupID = GroupID;
            info.LastReportTime = LastReportTime;
            info.USBDeviceNumber = USBDeviceNumber;
            info.WinAccountName = WinAccountName;
            info.UserName = UserName;
            info.ProductName = ProductName;
            info.ECVersion = ECVersion;
            info.ECSDKVersion = ECSDKVersion;
            info.BIOSVersion = BIOSVersion;
            info.DravonixVersion = DravonixVersion;
            info.NetworkIP = NetworkIP;

            return info;
        }

        public void Update(ComputerInfo info, bool bFromClient)
        {
            // Client updates take only the hardware, account and version fields the client
            // reports, and leave Name, the relations and ModifyRelationType untouched.
            if (bFromClient)
            {
                LastReportTime = info.LastReportTime;
                USBDeviceNumber = info.USBDeviceNumber;
                WinAccountName = info.WinAccountName;
                UserName = info.UserName;
                ProductName = info.ProductName;
                ECVersion = info.ECVersion;
                ECSDKVersion = info.ECSDKVersion;
                BIOSVersion = info.BIOSVersion;
                DravonixVersion = info.DravonixVersion;
                NetworkIP = info.NetworkIP;
            }
            else
            {
                // The admin path always takes the new name, then applies at most one relation
                // change, checked as Group, then Location, then Region. If GroupID and LocationID
                // both differ, only GroupID is updated and ModifyRelationType becomes Group, so
                // the old LocationID stays.
                this.Name = info.Name;

                ModifyRelationType = ComputerRelationType.Default;
                if (GroupID != info.GroupID)
                {
                    ModifyRelationType = ComputerRelationType.Group;
                    this.GroupID = info.GroupID;
                    return;
                }
                
                if (LocationID != info.LocationID)
                {
                    ModifyRelationType = ComputerRelationType.Location;
                    this.LocationID = info.LocationID;
                    return;
                }

                if (RegionID != info.RegionID)
                {
                    ModifyRelationType = ComputerRelationType.Region;
                    this.RegionID = info.RegionID;
                    return;
                }
            }
        }

        public bool IsValid()
        {
            bool bResult = true;

            // A missing name or Dravonix version makes the record invalid.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(DravonixVersion))
            {
                bResult = false;
            }

            return bResult;
        }

        public bool IsRegistered()
        {
            bool bResult = false;

            // Both this ComputerID and the monitor's must be positive; CreateDefaultMonitor copies
            // the ID across.
            if (ComputerID > 0 && LastMonitor.ComputerID > 0)
                bResult = true;

            return bResult;
        }

        public void CreateDefaultMonitor()
        {
            this.LastMonitor.LogTime = this.LastReportTime;
            this.LastMonitor.ComputerID = this.ComputerID;
        }

        /// <summary>
        /// Trial counts as activated for display, the same as Activated.
        /// </summary>
        public bool IsShowActivated()
        {
            if (this.ActivationResult ==  ComputerActivateResult.Activated
                || this.ActivationResult == ComputerActivateResult.Trial)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets NeedSave only on a real change; nothing here clears it.
        /// </summary>
        public void SetActivation(ComputerActivatePrefer status)
        {
            if (this.Activation != status)
            {
                this.NeedSave = true;
            }

            this.Activation = status;
        }

        /// <summary>
        /// Any type other than Group, Location or Region returns false.
        /// </summary>
        public bool CheckRelation(ComputerRelationType type, int ID)
        {
            bool bResult = false;
            switch (type)
            {
                case ComputerRelationType.Group:
                    if (this.GroupID == ID)
                        bResult = true;
                    break;
                case ComputerRelationType.Location:
                    if (this.LocationID == ID)
                        bResult = true;
                    break;
                case ComputerRelationType.Region:
                    if (this.RegionID == ID)
                        bResult = true;
                    break;
            }
            return bResult;
        }

        /// <summary>
        /// Returns true only when the stored ID differed and was replaced; an unmatched type
        /// changes nothing.
        /// </summary>
        public bool TryUpdateRelation(ComputerRelationType type, int ID)
        {
            bool bResult = false;
            switch (type)
            {
                case ComputerRelationType.Group:
                    if (this.GroupID != ID)
                    {
                        this.GroupID = ID;
                        bResult = true;
                    }
                    break;
                case ComputerRelationType.Location:
                    if (this.LocationID != ID)
                    {
                        this.LocationID = ID;
                        bResult = true;
                    }
                    break;
                case ComputerRelationType.Region:
                    if (this.RegionID != ID)
                    {
                        this.RegionID = ID;
                        bResult = true;
                    }
                    break;
            }
            return bResult;
        }

        /// <summary>
        /// Replaces the relation ID with RemoveID only if it currently equals TargetID. With
        /// GroupID 5, (Group, 5, 0) sets GroupID to 0 and returns true, while (Group, 6, 0) leaves
        /// 5 and returns false.
        /// </summary>
        public bool TryRemoveRelation(ComputerRelationType type, int TargetID, int RemoveID)
        {
            bool bResult = false;
            switch (type)
            {
                case ComputerRelationType.Group:
                    if (this.GroupID == TargetID)
                    {
                        this.GroupID = RemoveID;
                        bResult = true;
                    }
                    break;
                case ComputerRelationType.Location:
                    if (this.LocationID == TargetID)
                    {
                        this.LocationID = RemoveID;
                        bResult = true;
                    }
                    break;
                case ComputerRelationType.Region:
                    if (this.RegionID == TargetID)
                    {
                        this.RegionID = RemoveID;
                        bResult = true;
                    }
                    break;
            }
            return bResult;
        }

        /// <summary>
        /// Returns 0 for a type other than Group, Location or Region.
        /// </summary>
        public int GetRelationID(ComputerRelationType type)
        {
            int ID = 0;
            switch (type)
            {
                case ComputerRelationType.Group:
                    ID = this.GroupID;
                    break;
                case ComputerRelationType.Location:
                    ID = this.LocationID;
                    break;
                case ComputerRelationType.Region:
                    ID = this.RegionID;
                    break;
            }
            return ID;
        }

        /// <summary>
        /// Resolution order: a non-empty ECVersion is converted through CollectUtil first. If that
        /// leaves Unknown or Default, a ProductName starting with "UPower" gives UPowerWifi;
        /// otherwise SDKPlatform is converted. A non-Default result is cached, so later changes to
        /// these fields do not affect it.
        /// </summary>
        public ComputerSpecType GetSpecType()
        {
            if (m_computerSpecType == ComputerSpecType.Default)
            {
                if (!String.IsNullOrEmpty(ECVersion)) 
                {
                    ComputerSpecType type = CollectUtil.ConvertComputerSpec(ECVersion);
                    m_computerSpecType = type;
                }

                if (m_computerSpecType == ComputerSpecType.Unknown || m_computerSpecType == ComputerSpecType.Default)
                {
                    if (ProductName.StartsWith("UPower"))
                    {
                        m_computerSpecType = ComputerSpecType.UPowerWifi;
                    }
                    else
                    {
                        m_computerSpecType = CollectUtil.ConvertComputerSpec(SDKPlatform);
                    }
                }
            }
            return m_computerSpecType;
        }

        /// <summary>
        /// The series checks call GetSpecType, which fills the cache as a side effect.
        /// </summary>
        public bool IsVenusSeries()
        {
            bool bResult = false;
            ComputerSpecType type = GetSpecType();
            if (type == ComputerSpecType.Venus1 || type == ComputerSpecType.Venus2 || type == ComputerSpecType.Venus3)
            {
                bResult = true;
            }
            return bResult;
        }

        public bool IsZeusSeries()
        {
            bool bResult = false;
            ComputerSpecType type = GetSpecType();
            if (type == ComputerSpecType.Zeus7 || type == ComputerSpecType.Zeus8)
            {
                bResult = true;
            }
            return bResult;
        }

        public bool IsValderenBrand()
        {
            bool bResult = false;
            ComputerSpecType type = GetSpecType();
            if (type == ComputerSpecType.BE_182 || type == ComputerSpecType.VALDEREN_BRAND)
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Takes effect only while the cache is still Default, so it cannot replace a type already
        /// resolved. Once it is set, GetSpecType returns it without reading the version fields.
        /// </summary>
        public void SetSpecType(ComputerSpecType type)
        {
            if (m_computerSpecType == ComputerSpecType.Default)
            {
                m_computerSpecType = type;
            }
        }

        /// <summary>
        /// Cached protocol; Default means not yet derived.
        /// </summary>
        private ProtocolType m_clientType;
        /// <summary>
        /// An ECSDKVersion starting with "USDK_L" selects MQTT. Anything else, including an empty
        /// string, selects WCF. ECSDKVersion must not be null.
        /// </summary>
        public ProtocolType GetClientType()
        {
            if (m_clientType == ProtocolType.Default)
            {
                if (ECSDKVersion.StartsWith("USDK_L"))
                {
                    m_clientType = ProtocolType.MQTT;
                }
                else
                {
                    m_clientType = ProtocolType.WCF;
                }
            }
            return m_clientType;
        }

        /// <summary>
        /// Unlike SetSpecType this always overwrites. Setting Default makes the next GetClientType
        /// derive the protocol again.
        /// </summary>
        public void SetClientType(ProtocolType type)
        {
            m_clientType = type;
        }
    }
}
