/*
 * Holds an optional upper and lower bound for one battery reading and tests a value against them.
 * Each bound counts only once its setter has run. Reset clears both values and both flags.
 */
namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// 既有電池都為設定高(溫度、電流)低(電壓)兩個閥值,因此開高低兩個變數由外給值,是否高(溫度、電流)低(電壓)閥值是否比較靈活
    /// </summary>
    public class BatteryLimitation
    {
        private bool m_bSetHighBound;
        private bool m_bSetLowBound;
        private float m_highBound;
        private float m_lowBound;

        public float HighBound 
        { 
            get 
            { 
                return m_highBound; 
            } 
            set
            {
                m_highBound = value;
                // The setter is what marks a bound as present, so assigning 0 still counts as
                // setting it.
                m_bSetHighBound = true;
            }
        }

        public float LowBound 
        { 
            get 
            { 
                return m_lowBound; 
            }
            set
            {
                m_lowBound = value;
                m_bSetLowBound = true;
            }
        }

        /// <summary>
        /// False while neither bound is set, as for a battery model that has no limits.
        /// </summary>
        public bool HasBound
        {
            get
            {
                return m_bSetHighBound || m_bSetLowBound;
            }
        }

        public void Reset()
        {
            // These setters turn the flags on, which is why both flags are cleared only
            // afterwards.
            HighBound = 0f;
            LowBound = 0f;
            m_bSetHighBound = false;
            m_bSetLowBound = false;
        }

        public bool CheckOutBound(float value)
        {
            bool bReturn = false;
            // Both bounds are strict: for high 60 and low -20, the value 61 is out and so is -21,
            // while 60 and -20 count as in range.
            if (m_bSetHighBound && m_bSetLowBound)
            {
                //Upper and lower bond existed.
                if (value > m_highBound || value < m_lowBound)
                {
                    bReturn = true;
                }
            }
            else if (m_bSetHighBound)
            {
                //Only upper bond set.
                if (value > m_highBound)
                {
                    bReturn = true;
                }
            }

            // When only a low bound is set, no branch applies and the result is always false.
            return bReturn;
        }

    }
}
