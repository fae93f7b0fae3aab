using System;

namespace valderen.Dravonix.DB.Monitor
{
    /// <summary>
    /// DB copy time range
    /// </summary>
    public class DBCopyRange
    {
        /// <summary>
        /// These three fields are a snapshot from the three-argument constructor. DivideRange
        /// divides by the stored span, so days &gt; 0 depends on that constructor.
        /// </summary>
        private DateTime m_dbStart;     // db track start time
        private DateTime m_dbEnd;       // db track end time
        private DateTime m_current;     // current time tick
        private long m_totalCount;      // total track counts

        //================================================================
        // Method of DBCopyRange
        public DBCopyRange() 
        {
            Start = new DateTime();
            End = new DateTime();
        }
        public DBCopyRange(DateTime start, DateTime end, long records)
        {
            m_dbStart = Start = start;
            m_dbEnd = End = end;
            m_totalCount = Counts = records;
        }
        //================================================================
        #region Property of copy range
        /// <summary>
        /// User defined start time
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// User defined end time
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// Copy unit
        /// </summary>
        public TimeSpan CopyUnit { get; set; }

        /// <summary>
        /// Total count between the date start and end
        /// </summary>
        public long Counts { get; set; }
        #endregion
        #region Property of execute copy step
        /// <summary>
        /// The start time of the step
        /// </summary>
        public DateTime StepStart { get; set; }

        /// <summary>
        /// The end time of the step
        /// </summary>
        public DateTime StepEnd { get; set; }

        /// <summary>
        /// How many steps had copy
        /// </summary>
        public int StepCount { get; set; }
        #endregion
        //================================================================
        /// <summary>
        /// Calculate divide data range to small key time unit
        /// </summary>
        public void DivideRange(int days)
        {
            // Check range is valid or can divide
            if (Start.Ticks     == 0    ||
                End.Ticks       == 0    ||
                End.Ticks       <  Start.Ticks  ||
                Counts          == 0    ||
                days            == 0)
                return;

            // Divide the period of recent n days becuase the data track are more
            // Other history track we will divide as average and total track count 20,000
            if (days > 0)
            {
                // With days > 0, Start is replaced by the last n days before End. Counts is scaled
                // by share of time, for example 1,000,000 records over 100 days with days = 10
                // gives 100,000.
                Start = End - new TimeSpan(days, 0, 0, 0);
                double ratio = (double)(End - Start).Ticks / (double)(m_dbEnd - m_dbStart).Ticks;
                Counts = (long)(m_totalCount * ratio);
            }

            // For example, 10,000 records in 10 days gives one 10-day step.
            if (Counts < 20000 && days > 0)
            {
                // If the track in the definition days counts are less than 20,000, we had
                // divide to days count as range
                CopyUnit = new TimeSpan(days, 0, 0, 0);
            }
            else
            {
                // Calculate the total track size to average 20000 counts
                double sections = (double)Counts / 20000d;
                // For example, 100,000 records over 10 days gives 5 sections, so CopyUnit is 2
                // days, about 20,000 records per step. With days < 0 and Counts under 20,000,
                // CopyUnit exceeds the range and one step covers it all.
                CopyUnit = new TimeSpan((long)((End - Start).Ticks / sections));
            }
            // Stepping restarts from Start, but StepCount is not reset. An early return above
            // leaves CopyUnit at zero, so GetStep returns false.
            m_current = Start;
        }

        /// <summary>
        /// Get next copy step
        /// </summary>
        public bool GetStep()
        {
            bool bGet = false;
            // Returns false once End is reached, or when DivideRange never set a positive
            // CopyUnit.
            if (m_current >= End)
                return bGet;
            if (CopyUnit.Ticks <= 0)
                return bGet;

            // Start
            StepStart = m_current;
            // The last step is clipped to End, so steps never pass it.
            StepEnd = StepStart + CopyUnit;
            if (StepEnd > End)
                StepEnd = End;
            m_current = StepEnd;
            StepCount++;
            // End

            bGet = true;
            return bGet;
        }

        /// <summary>
        /// The copy progress percentage
        /// </summary>
        public int GetCopyProgress()
        {
            int ret = 0;
            if (Start.Ticks   == 0  ||
                End.Ticks     == 0  ||
                End.Ticks     <  Start.Ticks  ||
                Counts        == 0)
                return ret;

            // For example, m_current 3 days into a 10-day range gives 30. Before DivideRange,
            // m_current is tick 0, the result is negative, and it is clamped to 0.
            ret = (int)(((double)(m_current - Start).Ticks /  (double)(End - Start).Ticks) * 100);
            if (ret > 100)
                ret = 100;
            if (ret < 0)
                ret =0;

            return ret;
        }

        /// <summary>
        /// Check track to copy
        /// </summary>
        public bool IsReadyBatteryTrack()
        {
            // True only for a range longer than 7 days; exactly 7 days returns false.
            if (Start.Ticks > 0)
                if (End.Ticks > Start.Ticks)  // Track end time must larger than start time
                    if ((End - Start).TotalDays > 7) // Default token the project define recent 1 week track in DB
                        return true;
                    else
                        return false;
                else
                    return false;
            else
                return false;
        }

    }
}
