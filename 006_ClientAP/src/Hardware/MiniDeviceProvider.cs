namespace ClientAP.Hardware
{
    class MiniDeviceProvider : UPowerDeviceProvider
    {
        /// <summary>
        /// Slots 2 to 7 bound the six bays of the UPower-Mini.
        /// </summary>
        public void DetectMiniCharger()
        {
            m_iStartSlotID = 2;
            m_iEndSlotID = 7;
            DetectUPower();
        }

        protected override bool ScanCollector()
        {
            if (Collector == null)
            {
                Collector = new MiniCollector();
            }

            return Collector.Sync();
        }
    }
}
