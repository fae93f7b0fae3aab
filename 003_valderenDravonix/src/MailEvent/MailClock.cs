/*
 * Decides whether the current UTC time falls in a short send window derived from a start time.
 * CheckFreqDay turns a frequency code into a period in minutes and sets a 5-minute tolerance.
 * CheckClock then uses a one-shot window around the start when the period is 0, and a repeating
 * window otherwise.
 */
using System;

namespace valderen.Dravonix.MailEvent
{
    class MailClock
    {
        protected int m_freqInMin;
        protected double m_deviationRange;
        protected DateTime m_startTime;

        public MailClock(DateTime start)
        {
            // Stored in UTC because both checks subtract it from DateTime.UtcNow.
            m_startTime = start.ToUniversalTime();
        }

        public bool CheckClock()
        {
            bool bPass = false;

            if (m_freqInMin == 0)
            {
                bPass = CheckOnce();
            }
            else
            {
                bPass = CheckMatchFreq();
            }

            return bPass;
        }


        protected bool CheckOnce()
        {
            bool bTimeCatch = false;
            // One-shot window: with a tolerance of 5, this passes from 5 minutes before the start
            // time to 5 minutes after it, exclusive.
            double diff = (DateTime.UtcNow - m_startTime).TotalMinutes;
            if (Math.Abs(diff) < m_deviationRange)
            {
                bTimeCatch = true;
            }

            return bTimeCatch;
        }

        protected bool CheckMatchFreq()
        {
            if (m_freqInMin > 0 && m_startTime.Ticks > 0 && m_deviationRange > 0)
            {
                double diff =  Math.Abs( (DateTime.UtcNow - m_startTime).TotalMinutes );
                // IEEERemainder returns a value between -period/2 and period/2, so only a positive
                // remainder below the tolerance passes. With a daily period of 1440 and a
                // tolerance of 5, 2882 minutes gives 2 and passes, while 2878 gives -2 and fails.
                double remainsMin = Math.IEEERemainder(diff, m_freqInMin);
                if (remainsMin > 0 && remainsMin < m_deviationRange)
                {
                    return true;
                }
            }

            return false;
        }


    }

    class CheckFreqDay : MailClock
    {
        public CheckFreqDay(DateTime StartTime, int FreqInDay):base(StartTime)
        {
            m_deviationRange = 5;
            // Codes 1, 2 and 3 map to periods of 1, 7 and 30 days. Any other code gives 0, which
            // selects the one-shot check.
            m_freqInMin = FreqSwitch(FreqInDay) * 24 * 60;
        }

        private int FreqSwitch(int Freq)
        {
            int iResult = 0;
            switch (Freq)
            {
                case 1:
                    iResult = 1;
                    break;
                case 2:
                    iResult = 7;
                    break;
                case 3:
                    iResult = 30;
                    break;
            }
            return iResult;
        }

    }

}
