using System;
namespace ClientAP.Hardware
{
    /// <summary>
    /// Produces a random walk bounded by MinLimit and MaxLimit, moving one unit per step.
    /// </summary>
    public class DataSimulator
    {
        int m_currentData = 0;
        public int Value
        {
            get
            {
                return m_currentData;
            }
        }
        int m_maxLimit = 100;
        public int MaxLimit
        {
            get
            {
                return m_maxLimit;
            }
        }
        int m_minLimit = 0;
        public int MinLimit
        {
            get
            {
                return m_minLimit;
            }
        }

        public int UseCount
        {
            get;
            set;
        }

        Random m_rnd = new Random(Guid.NewGuid().GetHashCode());
        int m_changeLength = 0;
        bool m_bLock = false;

        public DataSimulator(int min, int max)
        {
            m_minLimit = min;
            m_maxLimit = max;
            m_currentData = GetRandomValue();
        }

        public bool DebugInfo { get; set; }

        public int GetRandomValue()
        {
            //Generate a value between m_minLimit(0) and m_maxLimit(100).
            return m_rnd.Next(m_minLimit, m_maxLimit);
        }

        public int GetLowCapacityRandomValue()
        {
            // Upper bound is exclusive, so values are 1 to 29.
            return m_rnd.Next(1, 30);
        }

        /// <summary>
        /// Run a step, each step has randomizing change to decrease/increase/leave data value 
        /// </summary>
        public void DoStep()
        {
            //if lock, need unlock
            if (m_bLock)
            {
                return;
            }

            // m_changeLength counts steps still to go; positive lowers the value, negative raises
            // it.
            UseCount = 0;
            if (m_changeLength == 0)
            {
                RandomSimulate();
            }
            else if (m_changeLength > 0)
            {
                m_changeLength--;
                m_currentData -= 1;
            }
            else if (m_changeLength < 0)
            {
                m_changeLength++;
                m_currentData += 1;
            }

            // Values are clamped to the limits after each step.
            if (m_currentData > m_maxLimit)
            {
                m_currentData = m_maxLimit;
            }
            if (m_currentData < m_minLimit)
            {
                m_currentData = m_minLimit;
            }
        }

        /// <summary>
        /// Do simulate to randomize one change using random variable
        /// Change length is limit in range (1/2 of min - max)
        /// The change is open to negative value for decrease or positive for upper
        /// </summary>
        void RandomSimulate()
        {
            int negative = 1;
            // Next(0, 9) yields 0 to 8, so 5 of 9 outcomes pick an increase.
            if (m_rnd.Next(0, 9) < 5)
            {
                negative = -1;
            }
            // For 0 to 100 a run lasts 25 to 49 steps.
            int length = (m_maxLimit - m_minLimit) / 2;
            int minLength = length / 2;

            m_changeLength = m_rnd.Next(minLength, length) * negative;
        }

        /// <summary>
        /// Only increase value, the value will increase to half of full cap at least
        /// </summary>
        public void RandomUpperBound()
        {
            // For 0 to 100 the rise is 50 to 99 steps before clamping.
            int length = m_maxLimit - m_minLimit;
            int minLength = length / 2;
            m_changeLength = m_rnd.Next(minLength, length) * -1;
        }

        /// <summary>
        /// Only decrease value
        /// </summary>
        public void Decrease(int length)
        {
            m_changeLength = length;
        }

        public bool IsIncrease()
        {
            if (m_changeLength < 0)
            {
                return true;
            }
            return false;
        }

        public int direction()
        {
            if (m_changeLength < 0)
            {
                return 1;
            }
            else if (m_changeLength > 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Set lock on data simulator. 
        /// if b=true, lock data to current value, no further updated,
        /// if b=false, unlock data, allow to change.
        /// </summary>
        public void SetLock(bool bLock, bool bLowBound)
        {
            m_bLock = bLock;
            if (m_bLock)
            {
                if (bLowBound)
                {
                    // Low bound locks to 0, not MinLimit.
                    m_currentData = 0;
                }
                else
                {
                    m_currentData = m_maxLimit;
                }
            }
        }
    }
}
