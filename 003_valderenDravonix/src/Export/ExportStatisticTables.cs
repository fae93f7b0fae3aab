/*
 * Turns battery monitor samples into count grids and statistics for export, and scores voltage and
 * temperature behaviour in runs of samples. ExportTemperatureTable and ExportVoltageTable bin
 * samples into a two-dimensional counter grid. The voltage table then treats each capacity column
 * as a voltage histogram and gives it a MonitorStatistic with a band of mean plus or minus three
 * deviations. FilterAlarmMonitor reports samples outside that band, so CalcSD must have built the
 * statistics first. VoltageDetectionModule splits samples into continuous runs and measures
 * step-to-step voltage and temperature changes, using the sliding-window StandardDeviation helper.
 * It folds the per-run indicators into one BatteryWarningReason and keeps the results in its
 * public lists until the next Launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanguagePack;

namespace valderen.Dravonix.Export
{
    public class ExportTemperatureTable : ExportStatisticTable
    {
        private double m_lowBoundV = 0; //溫度下限
        private double m_highBoundV = 65; //溫度上限
        private double m_tempStep = 2; //溫度每格間差
        private int m_currentStep = 150; //電流每格間差

        public ExportTemperatureTable()
        {
            // (65 - 0) / 2 = 32.5 truncates to 32, plus one gives 33 rows for 0, 2, ..., 64
            // degrees, the same count GetRowHeader yields.
            m_rowSize = (int)((m_highBoundV - m_lowBoundV) / m_tempStep) + 1;
            // 3000 / 150 + 1 = 21 columns, matching the 21 labels 0, 150, ..., 3000 from
            // GetColumnHeader.
            m_colSize = (3000 / m_currentStep) + 1;
            m_counterTable = new int[m_rowSize, m_colSize];
        }

        /// <summary>
        /// Maps a temperature to a row by truncating (temp - 0) / 2, so 3.9 lands in row 1;
        /// anything above 64 is clamped into the last row and anything below 0 returns -1.
        /// </summary>
        private int GetRow(float temp)
        {
            if(temp >= m_lowBoundV)
            {
                int new_row = (int)((temp - m_lowBoundV)/m_tempStep);
                if (new_row > m_rowSize - 1)
                    new_row = m_rowSize - 1;
                return new_row;
            }
            return -1;
        }

        /// <summary>
        /// Same scheme for current in steps of 150: 400 gives column 2, values beyond 3000 are
        /// clamped to column 20, and negative current returns -1.
        /// </summary>
        private int GetColumn(float current)
        {
            if(current >= 0)
            {
                int new_col = (int)(current / m_currentStep);
                if (new_col > m_colSize - 1)
                    new_col = m_colSize - 1;
                return new_col;
            }
            return -1;
        }

        /// <summary>
        /// Samples below either lower bound are dropped; counts add to whatever the grid already
        /// holds, because nothing here clears it.
        /// </summary>
        public override void Fill(List<BatteryMonitor> vList)
        {
            foreach (var it in vList)
            {
                int row = GetRow(it.Temperature);
                int col = GetColumn(it.Current);
                
                if ((row != -1) && (col != -1))
                {
                    m_counterTable[row, col] += 1;
                }
            }
        }

        public override List<string> GetColumnHeader()
        {
            List<string> csList = new List<string>();

            double value = 0;
            while(value <= 3000)
            {
                csList.Add(value.ToString());
                value += m_currentStep;
            }
            return csList;
        }

        public override List<string> GetRowHeader()
        {
            List<string> csList = new List<string>();
            double value = m_lowBoundV;
            while (value <= m_highBoundV)
            {
                csList.Add(value.ToString());
                value += m_tempStep;
            }
            return csList;
        }

        /// <summary>
        /// Indexes the grid directly, so row_id must be below 33 and column_id below 21.
        /// </summary>
        public override int GetCounter(int row_id, int column_id)
        {
            return m_counterTable[row_id, column_id];
        }

        /// <summary>
        /// The temperature table keeps no per-row numeric values; with CalcSD doing nothing and
        /// FilterAlarmMonitor returning an empty list, it offers counts only.
        /// </summary>
        public override List<double> GetRowValues()
        {
            return new List<double>();
        }

        public override void CalcSD()
        {

        }

        public override List<BatteryMonitor> FilterAlarmMonitor(List<BatteryMonitor> vList)
        {
            return new List<BatteryMonitor>();
        }

    } //endof ExportTemp

    public class ExportVoltageTable : ExportStatisticTable
    {
        private double m_lowBoundV = 7.6; //vol lower bound
        private double m_highBoundV = 12.8; //vol higher bound
        private double m_voltageStep = 0.1; //vol per row(0.1)
        private int m_capacityStep = 5; //capacity per col(%)

        private List<MonitorStatistic> m_vStatistic = new List<MonitorStatistic>();

        public ExportVoltageTable()
        {
            // (12.8 - 7.6) / 0.1 truncates to 52, so there are 53 rows; 100 / 5 + 1 gives 21
            // capacity columns for 0, 5, ..., 100 percent.
            m_rowSize = (int)((m_highBoundV - m_lowBoundV) / m_voltageStep) + 1;
            m_colSize = (100 / m_capacityStep) + 1;
            m_counterTable = new int[m_rowSize, m_colSize];
        }

        /// <summary>
        /// Only voltages above 7.6 and at most 12.8 get a row; 7.6 itself returns -1.
        /// </summary>
        private int GetRow(float voltage)
        {
            if (voltage > m_lowBoundV && voltage <= m_highBoundV)
            {
                // Doing the subtraction and division in decimal keeps step edges exact: 7.7 gives
                // (7.7 - 7.6) / 0.1 = 1 and 8.25 gives 6.5, truncated to row 6, whereas in double
                // the float 7.7 would give about 0.999998 and truncate to row 0.
                int new_row = (int)(((decimal)voltage - (decimal)m_lowBoundV)/(decimal)m_voltageStep);
                return new_row;
            }
            else
                return -1;
        }

        /// <summary>
        /// Accepts only exact multiples of 5 from 0 to 100: capacity 35 gives column 7, while 37 or
        /// 105 give -1 and the sample is not counted.
        /// </summary>
        private int GetColumn(int capacity)
        {
            if (capacity > 100|| capacity < 0)
                return -1;
            if (capacity % m_capacityStep == 0)
                return capacity / m_capacityStep;
            else
                return -1;
        }

        public override void Fill(List<BatteryMonitor> vList)
        {
            foreach(var it in vList)
            {
                int row = GetRow(it.Voltage);
                int col = GetColumn(it.Capacity);

                // The extra checks also require row and col to be above 0, so row 0 (voltages
                // above 7.6 and below 7.7) and column 0 (capacity 0) are never filled.
                if(row != -1 && col != -1 && row > 0 && row < m_counterTable.GetLength(0) && col > 0 && col < m_counterTable.GetLength(1))
                {
                    m_counterTable[row, col] += 1;
                }
            }
        }

        public override List<string> GetColumnHeader()
        {
            List<string> csList = new List<string>();
            // Runs every capacity from 0 to 100 through GetColumn so the labels 0, 5, ..., 100
            // come from the same rule that places samples.
            for (int i = 0; i <= 100; i++)
            {
                int id = GetColumn(i);
                if (id >= 0)
                    csList.Add((id * m_capacityStep).ToString());
            }
            return csList;
        }

        public override List<string> GetRowHeader()
        {
            List<string> csList = new List<string>();
            double value = m_lowBoundV;
            while (value <= m_highBoundV)
            {
                csList.Add(value.ToString());
                value += m_voltageStep;
            }
            return csList;
        }

        /// <summary>
        /// Gives the voltage of each row as a number; CalcSD pairs entry r with grid row r when it
        /// weighs the counts.
        /// </summary>
        public override List<double> GetRowValues()
        {
            List<double> vList = new List<double>();
            double value = m_lowBoundV;
            while (value <= m_highBoundV)
            {
                vList.Add(value);
                value += m_voltageStep;
            }
            return vList;
        }

        public override int GetCounter(int row_id, int column_id)
        {
            return m_counterTable[row_id, column_id];
        }

        /// <summary>
        /// Builds one MonitorStatistic per capacity column, 21 in all; ColumnTitle and ColumnValue
        /// hold the column index, so capacity 35 appears as 7.
        /// </summary>
        private void SetupStatistic()
        {
            for (int i = 0; i <= 100; i++)
            {
                int id = GetColumn(i);
                if (id >= 0)
                {
                    m_vStatistic.Add(new MonitorStatistic() { ColumnTitle = id.ToString(), ColumnValue=id});
                }
            }
        }

        /// <summary>
        /// The statistics list is built only on the first call; later calls reprocess the same
        /// objects with the current counts.
        /// </summary>
        public override void CalcSD()
        {
            if (m_vStatistic.Count == 0)
                SetupStatistic();

            List<double> vIndex = GetRowValues();
            List<int> vCounter = new List<int>();
            // For each capacity column k, the counts down all voltage rows form a histogram that
            // Process turns into a weighted mean and deviation of voltage at that capacity.
            for(int k=0;k<m_vStatistic.Count;k++)
            {
                vCounter.Clear();
                // GetCounter(row, column k) for each voltage value.
                for (int row_id = 0; row_id < vIndex.Count; row_id++)
                {
                    vCounter.Add(GetCounter(row_id, k));
                }
                m_vStatistic[k].Process(vIndex, vCounter);
            }
        }

        /// <summary>
        /// Returns one string per capacity column with three decimals, in column order, or an empty
        /// list if CalcSD has not run.
        /// </summary>
        public override List<string> GetStatisticValues(BatteryStatisticType type)
        {
            List<string> vRet = new List<string>();
            if(m_vStatistic.Count > 0)
            {
                double value = 0;
                foreach(var it in m_vStatistic)
                {
                    switch(type)
                    {
                        case BatteryStatisticType.Average:
                            value = it.Average;
                            break;
                        case BatteryStatisticType.STD:
                            value = it.STD;
                            break;
                        case BatteryStatisticType.LowBound:
                            value = it.LowBound;
                            break;
                        case BatteryStatisticType.HighBound:
                            value = it.HighBound;
                            break;
                    }
                    vRet.Add(value.ToString("#0.000"));
                }
            }
            return vRet;
        }

        /// <summary>
        /// Keeps, for each BatteryID, the sample with the lowest voltage among those outside the
        /// three-deviation band of their capacity column, and returns them sorted by BatteryID
        /// ascending.
        /// </summary>
        public override List<BatteryMonitor> FilterAlarmMonitor(List<BatteryMonitor> vList)
        {
            Dictionary<int, BatteryMonitor> vAlarm = new Dictionary<int, BatteryMonitor>();
            foreach(var it in vList)
            {
                int index = GetColumn(it.Capacity);
                // -1 also lands here, so capacities off a multiple of 5 are never checked; past
                // this point index is 3 to 20, inside the 21 statistics.
                if (index <= 2)
                    continue; //10%以下
                // CheckNormal passes everything while that column's deviation is not ready, so
                // only columns with a deviation above 0.06 can raise alarms.
                if(!m_vStatistic[index].CheckNormal(it.Voltage))
                {
                    if (!vAlarm.ContainsKey(it.BatteryID))
                    {
                        vAlarm.Add(it.BatteryID, it);
                    }
                    else if (it.Voltage < vAlarm[it.BatteryID].Voltage)
                    {
                        vAlarm[it.BatteryID] = it;
                    }
                }
            }

            List<BatteryMonitor> vRet = new List<BatteryMonitor>();
            if(vAlarm.Count > 0) {
                foreach (var it in vAlarm) { vRet.Add(it.Value); }
                vRet.Sort((x, y) => x.BatteryID.CompareTo(y.BatteryID));
            }
            return vRet;
        }
    } //endof ExportVoltage

    public class MonitorStatistic
    {
        /// <summary>
        /// Until TakeSD sets them the band is inverted, low at MaxValue and high at MinValue, and
        /// m_bSDReady keeps CheckNormal from using it.
        /// </summary>
        private double m_lowSTDBound = double.MaxValue;
        private double m_highSTDBound = double.MinValue;
        /// <summary>
        /// m_bCalcOk means a nonzero mean and deviation were found and the bounds are set;
        /// m_bSDReady additionally needs the deviation above 0.06 before CheckNormal applies the
        /// band.
        /// </summary>
        private bool m_bCalcOk = false;
        private bool m_bSDReady = false;

        public int ColumnValue { get; set; }
        public string ColumnTitle { get; set; }
        public double Average { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public double STD { get; set; }
        /// <summary>
        /// Reads 0 until a successful calculation, rather than the inverted start value.
        /// </summary>
        public double LowBound {
            get {
                return m_bCalcOk ?  m_lowSTDBound : 0;
            }
        }

        public double HighBound {
            get {
                return m_bCalcOk ? m_highSTDBound : 0;
            }
        }

        public MonitorStatistic()
        {
            ColumnTitle = string.Empty;
            Reset();
        }

        /// <summary>
        /// True when the band is not ready; otherwise true only for inputs within the closed range
        /// from mean minus three deviations to mean plus three.
        /// </summary>
        public bool CheckNormal(double input)
        {
            if (!m_bSDReady)
                return true;

            if (input <= m_highSTDBound && input >= m_lowSTDBound)
                return true;
            return false;
        }

        private void Reset()
        {
            m_highSTDBound = double.MinValue;
            m_lowSTDBound = double.MaxValue;

            Average = 0;
            Max = double.MinValue;
            Min = double.MaxValue;
            STD = 0;

            m_bCalcOk = false;
            m_bSDReady = false;
        }

        /// <summary>
        /// Expects vIndex[i] to be the voltage for the count vCounter[i]; on a length mismatch it
        /// logs a warning and returns before Reset, so earlier results stay in place.
        /// </summary>
        public void Process(List<double> vIndex, List<int> vCounter)
        {
            if(vIndex.Count != vCounter.Count)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Monitor statistic index count not match to monitor count");
                return;
            }

            // Reset must come first because TakeAverage only overwrites Average, Max and Min when
            // counts are present, and TakeSD needs the fresh Average.
            Reset();
            TakeAverage(vIndex, vCounter);
            TakeSD(vIndex, vCounter);
        }

        /// <summary>
        /// Computes the count-weighted mean, skipping empty bins: counts 3 at 11.0 V and 1 at 11.2
        /// V give (33.0 + 11.2) / 4 = 11.05. Max and Min are the voltages of the bins with the
        /// largest and smallest nonzero count, not the largest and smallest voltage; on a tie the
        /// earlier bin is kept.
        /// </summary>
        private void TakeAverage(List<double> vIndex, List<int> vCounter)
        {
            int lowCounter = int.MaxValue;
            int highCounter = int.MinValue;

            double tmpSum = 0;
            int totalCounter = 0;
            for (int i = 0;i < vCounter.Count;i ++)
            {
                int counter = vCounter[i];
                if (counter == 0)
                    continue;

                totalCounter += counter;
                tmpSum += vIndex[i] * counter;

                if(counter > highCounter)
                {
                    highCounter = counter;
                    Max = vIndex[i];
                }
                if(counter < lowCounter)
                {
                    lowCounter = counter;
                    Min = vIndex[i];
                }
            }

            // With no counts Average stays 0, which later stops TakeSD from setting bounds.
            if (totalCounter > 0 && tmpSum > 0)
            {
                Average = tmpSum / totalCounter;
            }
        }

        /// <summary>
        /// Population deviation, divided by the total count: for the example above 3 * 0.05^2 +
        /// 0.15^2 = 0.03, / 4 = 0.0075, square root about 0.0866, so the band is 11.05 ± 0.26 and,
        /// being above 0.06, it is ready. If every count sits in one bin, tmpSum is 0 and STD and
        /// the bounds stay unset.
        /// </summary>
        private void TakeSD(List<double> vIndex, List<int> vCounter)
        {
            double tmpSum = 0;
            int totalCounter = 0;
            for (int i = 0; i < vCounter.Count; i++)
            {
                int counter = vCounter[i];
                if (counter == 0)
                    continue;

                totalCounter += counter;
                tmpSum += Math.Pow(vIndex[i] - Average, 2) * counter;
            }

            if (totalCounter > 0 && tmpSum > 0)
            {
                STD = Math.Sqrt(tmpSum/totalCounter);
                if (Average != 0 && STD != 0)
                {
                    m_lowSTDBound = Average - STD * 3;
                    m_highSTDBound = Average + STD * 3;
                    m_bCalcOk = true;
                    if (STD > 0.06)
                        m_bSDReady = true;
                }
            }
        }
    } //endof MonitorStatistic

    public class StandardDeviation
    {
        public List<double> vectors { get; set; }
        public List<double> variance { get; set; }

        public double sum { get; set; }
        public double average { get; set; }
        public double sigma { get; set; }

        private List<double> window { get; set; }
        private int window_size;
        private int window_index;

        public StandardDeviation() { }
        public StandardDeviation(List<double> vector)
        {
            vectors = vector;
        }
        /// <summary>
        /// Sample standard deviation: squared differences from the mean are divided by count minus
        /// one. Passing a list replaces the stored reference, so later calls without one reuse it;
        /// an empty list makes the LINQ Average call throw, and a single element divides by zero
        /// and yields NaN.
        /// </summary>
        public double SampleStandardDeviation(List<double> vector = null)
        {
            if(vector != null)
                vectors = vector;

            sum = 0;
            average = 0;
            variance = new List<double>();
            sigma = 0;

            if (vectors != null)
            {
                // the sum of all elements in a list
                sum = vectors.Sum();
                // the average of all elements in a list
                average = vectors.Average();
                // substract the average from the list of original data
                // and add the value to "variance"
                for (int i = 0; i < vectors.Count; i++)
                {
                    variance.Add(vectors[i] - average);
                }
                // compute the value of squared sum of variance, divided by N(variance.count)-1
                // and add the value to "sigma"
                for (int j = 0; j < vectors.Count; j++)
                {
                    sigma += (Math.Pow(variance[j], 2) / (variance.Count - 1));
                }
                // the square root of sigma
                sigma = Math.Sqrt(sigma);
            }
            return sigma;
        }
        /// <summary>
        /// Starts a ring buffer of window_size zero-filled slots and copies in at most the first
        /// window_size entries of vector, a shorter vector leaving the rest at 0; returns the
        /// window's sample deviation, or -1 when window_size is not positive.
        /// </summary>
        public double ActivateSlidingWindow(int window_size = 0, List<double> vector = null)
        {
            if (window_size > 0)
            {
                // Resetting the index means the next MovingStandardDeviation call overwrites slot
                // 0, the oldest value copied in.
                window_index = 0;
                this.window_size = window_size;

                window = new List<double>(new double[window_size]);

                if (vector != null)
                {
                    for (int i = 0; i < vector.Count; i++)
                    {
                        if (i >= this.window_size)
                            break;
                        window[i] = vector[i];
                    }
                }

                sigma = SampleStandardDeviation(window);

                return sigma;
            }
            return -1;
        }
        /// <summary>
        /// Overwrites the oldest slot with the new value, wraps the index at window_size and
        /// recomputes the deviation over the whole window, so each call costs one pass over it; -1
        /// means no window was activated.
        /// </summary>
        public double MovingStandardDeviation(double vector)
        {
            if (window_size > 0)
            {
                window[window_index] = vector;
                window_index++;
                if (window_index == window_size)
                {
                    window_index = 0;
                }

                sigma = SampleStandardDeviation(window);

                return sigma;
            }
            return -1;
        }
    }

    /// <summary>
    /// Per-run indicators filled by VoltageDetectionModule: Tn is the sample count, FallCnt and
    /// RiseCnt the voltage steps past ±0.099, MaxFall and MaxRise the extreme steps, DSD the sample
    /// deviation of the steps, MDSDC the longest streak of windows at or above the DSD threshold,
    /// TMPC the longest temperature-rise streak, and Code the class set in BatteryStatusCode.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class BehaviorIndicator
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public int Tn { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public int FallCnt { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public int RiseCnt { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public double MaxFall { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public double MaxRise { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public double DSD { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public double MDSDC { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public double TMPC { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute]
        public BatteryWarningReason Code { get; set; }
    }
     
    /// <summary>
    /// A single instance per Launch summarises all qualifying runs; ErrorRate is a percentage
    /// rounded to two decimals.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    public class BehaviorResult // Output Evaluation Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public int N { get; set; } // Number of Batteries
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ErrorRate { get; set; } // Error Rate
        [System.Runtime.Serialization.DataMemberAttribute]
        public BatteryWarningReason EvalResult { get; set; } // Warning Message
    }

    /// <summary>
    /// StandardDeviation, Threshold
    /// </summary>
    public class VoltageDetectionModule
    {
        /// <summary> Input all Battery.
        /// Timestamp in(ms), Id, battery Voltage in(0.001V), Temperature in(0.1F), Voltage Current in(0.001A), Battery Capacity in(Ah)
        /// n * voltageRecord ~ <timestamps, id, voltage, temperature, current, capacity
        /// </summary>
        private List<BatteryMonitor> allBat { get; set; }
        /// <summary> After preprocessing, data be classified by Id. An Id in a List.
        /// </summary>
        private List<List<BatteryMonitor>> procBat { get; set; }
        /// <summary>
        /// Shared by the constructor and both evaluations; each ActivateSlidingWindow call replaces
        /// its window and index.
        /// </summary>
        private StandardDeviation calSD = new StandardDeviation();
        /// <summary>
        /// Default minimum evaluable Battery Data Size
        /// </summary>
        private int DEF_MIN_DATA_SIZE = 120;
        /// <summary>
        /// Default Moving Window Size
        /// </summary>
        private int DEF_WINDOW_SIZE = 6;
        /// <summary>
        /// Default MDSDC Threshold
        /// </summary>
        private int DEF_MDSDC_TH = 12;
        /// <summary>
        /// Default TMPC Threshold
        /// </summary>
        private int DEF_TMPC_TH = 100;
        /// <summary>
        /// Default Voltage Drifts Fall Threshold
        /// </summary>
        private double DEF_VOL_FALL_TH = -0.099;
        /// <summary>
        /// Default Voltage Drifts Rise Threshold
        /// </summary>
        private double DEF_VOL_RISE_TH = 0.099;
        /// <summary>
        /// Default Dynamic Standard Deviation Threshold
        /// </summary>
        private double DEF_DSD_TH = 0.023677;
        /// <summary>
        /// Results of the latest Launch; both lists are cleared at the start of each Launch.
        /// </summary>
        public List<BehaviorIndicator> resId = new List<BehaviorIndicator>();
        public List<BehaviorResult> resEval = new List<BehaviorResult>();

        public VoltageDetectionModule() { }

        /// <summary>
        /// setup evaluation criteria
        /// </summary>
        /// <param name="data_size">minimal acceptable data size (applied when 20 or more)</param>
        public VoltageDetectionModule(int data_size = 0, double dsd_th = 0)
        {
            // Below 20, all defaults stay and dsd_th is ignored. Example: data_size 200 gives a
            // window of 10 and an MDSDC threshold of 20; data_size 20 gives max(2, 1) = 2 and 2.
            if (data_size >= 20)
            {
                DEF_MIN_DATA_SIZE = data_size;

                // Moving Window Size = DEF_MIN_DATA_SIZE / 20 (5% of DEF_MIN_DATA_SIZE), at least 2
                DEF_WINDOW_SIZE = Math.Max(2, (int)(0.05 * DEF_MIN_DATA_SIZE));

                // MDSDC = DEF_MIN_DATA_SIZE / 10 (10% of DEF_MIN_DATA_SIZE)
                DEF_MDSDC_TH = (int)(0.10 * DEF_MIN_DATA_SIZE);

                if (dsd_th != 0)
                {
                    DEF_DSD_TH = dsd_th;
                }
                else
                {
                    // With no explicit threshold, it is the sample deviation of W zeros plus one
                    // 0.06, which works out to 0.06 / sqrt(W + 1), plus 0.001: W = 6 gives
                    // 0.022678 + 0.001 = 0.023678, close to the default, and W = 10 gives about
                    // 0.0191.
                    List<double> sdSetting = new List<double>(new double[DEF_WINDOW_SIZE]);
                    sdSetting.Add(0.06);
                    DEF_DSD_TH = calSD.SampleStandardDeviation(sdSetting) + 0.001;
                }
            }
        }

        /// <summary>
        /// Simple post processing for voltage rising and problems
        /// </summary>
        /// <param name="batId">battery id</param>
        /// <param name="dataFlow">data of the input data period</param>
        public BatteryWarningReason QuickStart(int batId, List<BatteryMonitor> dataFlow)
        {
            // The result stays Default when dataFlow is empty or Launch throws; the exception is
            // logged, not rethrown, and batId is used only in the log line.
            string sExecTime = "0.000";
            BatteryWarningReason vResult = BatteryWarningReason.Default;
            if (dataFlow.Count > 0)
            {
                try
                {
                    System.Diagnostics.Stopwatch vWatch = new System.Diagnostics.Stopwatch();
                    vWatch.Reset();
                    vWatch.Start();
                    Launch(dataFlow);
                    // Launch adds exactly one BehaviorResult when it completes, so this takes the
                    // overall verdict across all runs in dataFlow.
                    if (resEval.Count > 0)
                        vResult = resEval[0].EvalResult;

                    vWatch.Stop();

                    sExecTime = vWatch.Elapsed.TotalMilliseconds.ToString();
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Log(LogStatus.Exception, String.Format("[Voltage Detection Module] {0} Exception caught.", ex));
                }
            }

            // The timing line is written at Warning level whenever advance mode is on, whether or
            // not anything went wrong.
            if(Config.Instance.Data.ShowAdvanceMode)
                RuntimeLog.Instance.Log(LogStatus.Warning, String.Format("[Voltage Detection Module] Time(ms): {0}, Id: {1}, Count: {2}, Result: {3}", 
                                        sExecTime, batId, dataFlow.Count, vResult) );

            return vResult;
        }

        /// <summary>
        /// 更新最新的兩筆資料即為近似行為
        /// 特徵判斷搭配REAL-TIME分群
        /// </summary>
        /// <param name="dataFlow">由Database下載的歷史資料組</param>
        public List<BehaviorResult> Launch(List<BatteryMonitor> dataFlow)
        {
            // index counts only the runs long enough to evaluate, so resId[index] is compact and
            // does not line up with procBat[i] when shorter runs are skipped.
            int index = 0;

            resId.Clear();
            resEval.Clear();
            
            Preprocessing(dataFlow);

            for (int i = 0; i < procBat.Count; i++)
            {
                if (procBat[i].Count >= DEF_MIN_DATA_SIZE)
                {
                    resId.Add(new BehaviorIndicator());
                    resId[index].Tn = procBat[i].Count;
                    VoltageBehaviorEvaluation(index, procBat[i]);
                    TemperatureBehaviorEvaluation(index, procBat[i]);
                    index += 1; // 下一組電池
                }
            }

            // With no qualifying run, N is 0, ErrorRate is NaN from 0 / 0, and EvalResult stays
            // VoltageDrift_InvalidData.
            BatteryStatusCode(resId);

            return resEval;
        }

        /// <summary>
        /// 1. allBat: 成功讀取到SOC跟剩餘容量的資料 (keep)
        /// 2. procBat: 因為短時間更換電池造成剩餘容量或電量發生大幅度變化的資料 後續行為判定不再將上下兩筆計算
        /// </summary>
        /// <param name="dataFlow">從資料庫輸入的監控資料</param>
        /// <returns>List[List[BatteryMonitor]]</returns>
        private List<List<BatteryMonitor>> Preprocessing(List<BatteryMonitor> dataFlow)
        {
            // 58 times the percentage limits gives the mAh window used below: a remaining-capacity
            // step from -580 to 116 counts as ordinary.
            int batMaxMinutes = 60; //min 監控時間差
            int batAh = 58; //batAh容量
            int batCapacityLowDiff = -10; //降低到％
            int batCapacityHighDiff = 2; //上升到％

            List<BatteryMonitor> batTempRecord = new List<BatteryMonitor>();
            //先找出有效的監控值
            allBat = new List<BatteryMonitor>();
            procBat = new List<List<BatteryMonitor>>();
            foreach (var bat in dataFlow)
            {
                // Samples with a zero remaining capacity or zero capacity are left out before runs
                // are formed.
                if (bat.RemainCapacityInmAh != 0 && bat.Capacity != 0)
                {
                    allBat.Add(bat);
                }
            }

            //有效的監控值送去清洗, 結果存入ProcBat
            for (int i = 0; i < allBat.Count; i++)
            {
                // Runs are built from consecutive samples in input order; no battery id is
                // compared. Sample i closes the current run when the next sample is 60 minutes or
                // more away in either direction, or when both the mAh change and the capacity
                // change fall outside their windows: 10 minutes later with +500 mAh and +8 % cuts
                // the run, while +500 mAh with +1 % does not.
                batTempRecord.Add(allBat[i]);
                if (i != allBat.Count - 1)
                {
                    //如果與前筆資料log差異過大 量測時間差清空
                    if (Math.Abs((allBat[i].LogTime - allBat[i + 1].LogTime).TotalMinutes) < batMaxMinutes)
                    {
                        int IntAhDiff = allBat[i + 1].RemainCapacityInmAh - allBat[i].RemainCapacityInmAh;
                        int IntCapacityDiff = allBat[i + 1].Capacity - allBat[i].Capacity;

                        if (!(IntAhDiff >= batAh * batCapacityLowDiff && IntAhDiff <= batAh * batCapacityHighDiff)
                            && !(IntCapacityDiff >= batCapacityLowDiff && IntCapacityDiff <= batCapacityHighDiff))
                        {
                            procBat.Add(batTempRecord);
                            batTempRecord = new List<BatteryMonitor>();
                        }
                    }
                    else
                    {
                        procBat.Add(batTempRecord);
                        batTempRecord = new List<BatteryMonitor>();
                    }
                }
                else
                {
                    // The last sample always closes the final run, so every kept sample ends up in
                    // exactly one run.
                    procBat.Add(batTempRecord);
                    batTempRecord = new List<BatteryMonitor>();
                }
            }
            return procBat;
        }

        /// <summary>
        /// 特徵提取1-電流特徵&電壓特徵
        /// </summary>
        /// <param name="n">指標於resId中的索引</param>
        /// <param name="nBat">單一ID電池的電池監控檔案</param>
        /// <returns>List[BehaviorIndicator]</returns>
        private List<BehaviorIndicator> VoltageBehaviorEvaluation(int n, List<BatteryMonitor> nBat)
        {
            double sdTemp = 0;
            double cntTemp = 0;

            // One entry per sample, each step to the next voltage and then a trailing 0, so the
            // list is never empty here because Launch passes runs of at least DEF_MIN_DATA_SIZE
            // samples.
            List<double> stdTempArray = CalculateDifference(nBat, "vol");

            resId[n].MaxFall = Math.Round(stdTempArray.Min(), 3);
            resId[n].MaxRise = Math.Round(stdTempArray.Max(), 3);
            // DSD includes the trailing 0 and is rounded to three places before BatteryStatusCode
            // compares it with DEF_DSD_TH.
            resId[n].DSD = Math.Round(calSD.SampleStandardDeviation(stdTempArray), 3);

            for (int i = 0; i < stdTempArray.Count; i++)
            {
                // A step of -0.1 V counts as a fall and 0.1 V as a rise; -0.09 or 0.09 counts as
                // neither.
                if (stdTempArray[i] <= DEF_VOL_FALL_TH)
                {
                    resId[n].FallCnt += 1;
                }
                if (stdTempArray[i] >= DEF_VOL_RISE_TH)
                {
                    resId[n].RiseCnt += 1;
                }
            }

            // Add0, push last fallOut
            for (int i = 0; i < (DEF_WINDOW_SIZE - 1); i++)
            {
                stdTempArray.Add(0);
            }

            // StandardDeviation by Sliding Window for MDS
            for (int i = DEF_WINDOW_SIZE; i < stdTempArray.Count; i++)
            {
                // With W the window size and the list padded to N + W - 1 entries, the first pass
                // seeds the window with entries 0 to W - 1, and each later pass pushes entry i in
                // place of the oldest, giving one window deviation per pass.
                if (i == DEF_WINDOW_SIZE)
                {
                    sdTemp = calSD.ActivateSlidingWindow(DEF_WINDOW_SIZE, stdTempArray);
                }
                else
                {
                    sdTemp = calSD.MovingStandardDeviation(stdTempArray[i]);
                }

                // MDS Count
                if (sdTemp >= DEF_DSD_TH)
                {
                    cntTemp++;
                }
                else if (sdTemp == -1)
                {
                    resId[n].MDSDC = -1;
                }
                else
                {
                    // MDSDC keeps the longest streak of consecutive windows at or above
                    // DEF_DSD_TH; a streak is recorded only when a window below the threshold ends
                    // it.
                    if (cntTemp > resId[n].MDSDC)
                    {
                        resId[n].MDSDC = cntTemp;
                    }
                    cntTemp = 0;
                }
            }

            return resId;
        }

        /// <summary>
        /// 特徵提取2-溫度特徵
        /// </summary>
        /// <param name="n">指標於resId中的索引</param>
        /// <param name="nBat">單一ID電池的電池監控檔案</param>
        /// <returns>List[BehaviorIndicator]</returns>
        private List<BehaviorIndicator> TemperatureBehaviorEvaluation(int n, List<BatteryMonitor> nBat)
        {
            double sdTemp = 0;
            double cntTemp = 0;

            // Temperature steps use the same layout as the voltage steps: one per sample with a
            // trailing 0.
            List<double> stdTempArray = CalculateDifference(nBat, "tmp");

            // fillOut last one/two temperature difference
            for (int i = 0; i < 2; i++)
            {
                // With the trailing 0 from CalculateDifference, these give three closing zeros,
                // enough to end and record a streak that is still open at the last real step.
                stdTempArray.Add(0);
            }

            // Temp Ops
            for (int i = 0; i < stdTempArray.Count; i++)
            {
                // A streak counts every rise of at least 0.099 plus up to two following smaller
                // steps; sdTemp counts those grace steps and each rise resets it. Steps [0.1, 0,
                // 0, 0] give counts 1, 2, 3, and the fourth step records TMPC = 3. The first two
                // steps of a run count even without a rise, since sdTemp starts at 0.
                if (stdTempArray[i] >= 0.099)
                {
                    cntTemp++;
                    sdTemp = 0;
                }
                else if (sdTemp < 2)
                { //過熱狀態最長累積兩次量測值後才進行評估
                    cntTemp++;
                    sdTemp++;
                }
                else
                {
                    // After a streak closes sdTemp stays at 2, so further small steps only keep
                    // cntTemp at 0 until the next rise.
                    if (cntTemp > resId[n].TMPC)
                    {
                        resId[n].TMPC = cntTemp;
                    }
                    cntTemp = 0;
                }
            }
            return resId;
        }

        /// <summary>
        /// 特徵判定 -> Add BatteryStatus at BehaviorIndicator
        /// </summary>
        /// <param name="res">輸入的資料於匯流排操作後產生的指標</param>
        /// <returns>List[BatteryStatus]</returns>
        private List<BehaviorResult> BatteryStatusCode(List<BehaviorIndicator> res)
        {
            // eCount counts runs with both a high DSD and a long MDSDC streak; ErrorRate is that
            // share in percent, e.g. 1 of 4 runs gives 25.
            double eCount = 0;

            resEval.Add(new BehaviorResult());
            BatteryWarningReason wrningMsg = BatteryWarningReason.VoltageDrift_InvalidData;

            for (int i = 0; i < res.Count; i++)
            {
                int j = 0;

                // The score adds 4 for a high DSD, 2 for MDSDC at the threshold and 1 more at 1.5
                // times it; since the last implies the middle one, j is only ever 0, 2, 3, 4, 6 or
                // 7. With the default 12, MDSDC 18 and DSD 0.03 give 4 + 2 + 1 = 7, Oscillating.
                if (res[i].DSD >= DEF_DSD_TH)
                {
                    j += 4;
                }
                if (res[i].MDSDC >= DEF_MDSDC_TH)
                {
                    j += 2;
                }
                if (res[i].MDSDC >= DEF_MDSDC_TH * 1.5)
                {
                    j += 1;
                }

                if (j == 0)
                    res[i].Code = BatteryWarningReason.VoltageDrift_Stable;
                else if (j == 2)
                    res[i].Code = BatteryWarningReason.VoltageDrift_ShortUnstable;
                else if (j == 3)
                    res[i].Code = BatteryWarningReason.VoltageDrift_Unstable;
                else if (j == 4)
                    res[i].Code = BatteryWarningReason.VoltageDrift_SingleSurge;
                else if (j == 6)
                    res[i].Code = BatteryWarningReason.VoltageDrift_ShortOscillating;
                else if (j == 7)
                    res[i].Code = BatteryWarningReason.VoltageDrift_Oscillating;

                // Only the two high-DSD, long-streak scores can be replaced by TemperatureAnomaly,
                // and only when TMPC reaches 100.
                if (j >= 6 && res[i].TMPC >= DEF_TMPC_TH)
                {
                    res[i].Code = BatteryWarningReason.VoltageDrift_TemperatureAnomaly;
                }
                if ((res[i].DSD >= DEF_DSD_TH) && (res[i].MDSDC >= DEF_MDSDC_TH))
                {
                    eCount += 1;
                }

                // The overall verdict is the code that sorts highest in the enum's numeric order,
                // starting from VoltageDrift_InvalidData; a code ordered below that never replaces
                // it.
                if (resId[i].Code >= wrningMsg)
                {
                    wrningMsg = resId[i].Code;
                }
            }

            resEval[0].N = res.Count;
            resEval[0].ErrorRate = Math.Round(((eCount / res.Count) * 100), 2);
            resEval[0].EvalResult = wrningMsg;

            return resEval;
        }

        /// <summary>
        /// 計算相鄰資料採集高低間的差異
        /// </summary>
        /// <param name="nBat">由資料庫撈出來的原始資料</param>
        /// <param name="args">vol:電壓/tmp:溫度</param>
        /// <returns>Array[value2-value1]</returns>
        private List<double> CalculateDifference(List<BatteryMonitor> nBat, string args)
        {
            // Returns one value per sample, next minus current for each pair and then 0 for the
            // last; an args value other than vol or tmp yields only that final 0.
            List<double> tempDiff = new List<double>();

            for (int i = 0; i < nBat.Count; i++)
            {
                if (i != nBat.Count - 1)
                {
                    if (args == "vol")
                    {
                        tempDiff.Add((nBat[i + 1].Voltage - nBat[i].Voltage));
                    }
                    if (args == "tmp")
                    {
                        tempDiff.Add((nBat[i + 1].Temperature - nBat[i].Temperature));
                    }
                }
                else
                {
                    tempDiff.Add(0);
                }
            }
            return tempDiff;
        }
    } // end of VoltageDetectionModule
} // end of namespace
