/*
 * Produces the bound set for one battery reading type and spec. GetThreshold resets the shared
 * limit object, lets a subclass fill it, then widens any positive bound by the subclass tolerance.
 * The temperature and current classes fill bounds by charging state, and the voltage class fills
 * them by spec alone. Each overload therefore yields bounds only for the classes that override its
 * hook.
 */
namespace valderen.Dravonix.Remote
{
    public abstract class BatteryThreshold
    {
        protected float m_tolerance;
        protected BatteryLimitation m_limit = new BatteryLimitation();
        public BatteryLimitation GetThreshold(BatterySpecType batteryType)
        {
            // The same m_limit object is returned on every call, so a caller must use it before
            // asking this threshold again.
            m_limit.Reset();
            SetupThreshold(batteryType);
            // The tolerance is applied once per call, after Reset, so repeated calls never widen
            // the bounds again and again.
            CheckTolerance();
            return m_limit;
        }
        public BatteryLimitation GetThreshold(AdaptorStatus power, BatterySpecType batteryType)
        {
            m_limit.Reset();
            // Any status other than Charging counts as discharging.
            if (power != AdaptorStatus.Charging)
            {
                // 放電時
                SetupDisChargeThreshold(batteryType);
            }
            else
            {
                // 充電時
                SetupChargeThreshold(batteryType);
            }
            CheckTolerance();
            return m_limit;
        }
        /// <summary>
        /// 檢查有沒有容許範圍，若有就調整上閥值或下閥值
        /// </summary>
        protected void CheckTolerance()
        {
            // Only positive bounds are widened. For example, with 5% tolerance a high bound of
            // 2500 becomes 2625. A zero bound is not touched, so a bound that was never set stays
            // unset.
            if (m_limit.HighBound > 0)
            {
                m_limit.HighBound += m_limit.HighBound * m_tolerance;
            }
            // A low bound of 0 or below, such as 0 or -20 for temperature, is not adjusted.
            if (m_limit.LowBound > 0)
            {
                m_limit.LowBound -= m_limit.LowBound * m_tolerance;
            }
        }
        /// <summary>
        /// The base hooks set nothing, so a type queried through a hook it does not override gets a
        /// limit with no bounds.
        /// </summary>
        protected virtual void SetupThreshold(BatterySpecType batteryType)
        {

        }
        protected virtual void SetupChargeThreshold(BatterySpecType batteryType)
        {

        }
        protected virtual void SetupDisChargeThreshold(BatterySpecType batteryType)
        {

        }
    }
    public class BatTemperatureThreshold : BatteryThreshold
    {
        public BatTemperatureThreshold()
        {
            // With zero tolerance, the temperature bounds are used exactly as listed.
            m_tolerance = 0.0F;
        }
        /// <summary>
        /// 指定充電時的溫度閥值
        /// </summary>
        /// <param name="batteryType">電池規格</param>
        protected override void SetupChargeThreshold(BatterySpecType batteryType)
        {
            // A spec without a case gets no bounds while charging, so its events are never
            // filtered by temperature.
            switch (batteryType)
            {
                case BatterySpecType.Venus:
                    m_limit.HighBound = 60;
                    m_limit.LowBound = 0;
                    break;
                case BatterySpecType.TITI2:
                case BatterySpecType.MD_101:
                case BatterySpecType.MD_102N:
                    m_limit.HighBound = 45;
                    m_limit.LowBound = 0;
                    break;
                case BatterySpecType.UPowerLarge:
                case BatterySpecType.UPowerXXL:
                    m_limit.HighBound = 50;
                    m_limit.LowBound = 0;
                    break;
                case BatterySpecType.Zeus_v02:
                    m_limit.HighBound = 60;
                    m_limit.LowBound = 0;
                    break;
                case BatterySpecType.Zeus_v03:
                    m_limit.HighBound = 60;
                    m_limit.LowBound = 10;
                    break;
                case BatterySpecType.MD_116:
                    m_limit.HighBound = 45;
                    m_limit.LowBound = 10;
                    break;
            }
        }
        /// <summary>
        /// 指定放電時的溫度閥值
        /// </summary>
        /// <param name="batteryType">電池規格</param>
        protected override void SetupDisChargeThreshold(BatterySpecType batteryType)
        {
            // Every spec gets a discharge temperature range; the low bound of -20 is not widened
            // because it is not positive.
            if (batteryType == BatterySpecType.UPowerLarge || batteryType == BatterySpecType.UPowerXXL)
            {
                m_limit.HighBound = 65;
                m_limit.LowBound = -20;
            }
            else
            {
                m_limit.HighBound = 60;
                m_limit.LowBound = -20;
            }
        }
    }
    public class BatCurrentThreshold : BatteryThreshold
    {
        public BatCurrentThreshold()
        {
            // Only high bounds are set for current, so CheckOutBound tests only the upper limit.
            // For example, Venus charging gives 2500 × 1.05 = 2625.
            m_tolerance = 0.05F;
        }
        /// <summary>
        /// 指定充電時的電流閥值
        /// </summary>
        /// <param name="batteryType">電池規格</param>
        protected override void SetupChargeThreshold(BatterySpecType batteryType)
        {
            // A spec without a case gets no bound, and its current events are kept.
            switch (batteryType)
            {
                case BatterySpecType.Venus:
                    m_limit.HighBound = 2500;
                    break;
                case BatterySpecType.TITI2:
                    m_limit.HighBound = 1100;
                    break;
                case BatterySpecType.UPowerLarge:
                case BatterySpecType.UPowerXXL:
                    m_limit.HighBound = 4125;
                    break;
                case BatterySpecType.Zeus_v02:
                case BatterySpecType.Zeus_v03:
                    m_limit.HighBound = 1100;
                    break;
                case BatterySpecType.MD_101:
                    m_limit.HighBound = 2400;
                    break;
                case BatterySpecType.MD_102N:
                    m_limit.HighBound = 2100;
                    break;
                case BatterySpecType.MD_116:
                    m_limit.HighBound = 2300;
                    break;
            }
        }
        /// <summary>
        /// 指定放電時的電流閥值
        /// </summary>
        /// <param name="batteryType">電池規格</param>
        protected override void SetupDisChargeThreshold(BatterySpecType batteryType)
        {
            // Discharge limits differ by spec, and a spec without a case gets no bound.
            switch (batteryType)
            {
                case BatterySpecType.TITI2:
                case BatterySpecType.Venus:
                    m_limit.HighBound = 4000;
                    break;
                case BatterySpecType.UPowerLarge:
                    m_limit.HighBound = 7000;
                    break;
                case BatterySpecType.Zeus_v02:
                case BatterySpecType.Zeus_v03:
                case BatterySpecType.UPowerXXL:
                    m_limit.HighBound = 10000;
                    break;
                case BatterySpecType.MD_101:
                    m_limit.HighBound = 4900;
                    break;
                case BatterySpecType.MD_102N:
                    m_limit.HighBound = 6000;
                    break;
                case BatterySpecType.MD_116:
                    m_limit.HighBound = 4000;
                    break;
            }
        }
    }
    public class BatVoltageThreshold : BatteryThreshold
    {
        public BatVoltageThreshold()
        {
            // The 1% tolerance widens both bounds; for example, for Venus 12.7 becomes about
            // 12.827 and 7.8 becomes about 7.722.
            m_tolerance = 0.01F;
        }
        /// <summary>
        /// 指定電壓閥值
        /// </summary>
        /// <param name="batteryType">電池規格</param>
        protected override void SetupThreshold(BatterySpecType batteryType)
        {
            // Voltage has both bounds, so a reading above the high bound or below the low bound is
            // out of range.
            switch (batteryType)
            {
                case BatterySpecType.TITI2:
                case BatterySpecType.Venus:
                    m_limit.HighBound = 12.7F;
                    m_limit.LowBound = 7.8F;
                    break;
                case BatterySpecType.UPowerLarge:
                case BatterySpecType.UPowerXXL:
                    m_limit.HighBound = 13;
                    m_limit.LowBound = 7.8F;
                    break;
                case BatterySpecType.Zeus_v02:
                    m_limit.HighBound = 16.8F;
                    m_limit.LowBound = 10F;
                    break;
                case BatterySpecType.Zeus_v03:
                    m_limit.HighBound = 17.0F;
                    m_limit.LowBound = 10F;
                    break;
                case BatterySpecType.MD_101:
                    m_limit.HighBound = 13.05F;
                    m_limit.LowBound = 8.1F;
                    break;
                case BatterySpecType.MD_102N:
                    m_limit.HighBound = 8.4F;
                    m_limit.LowBound = 5.9F;
                    break;
                case BatterySpecType.MD_116:
                    m_limit.HighBound = 8.4F;
                    m_limit.LowBound = 5.6F;
                    break;
            }
        }
   }
}
