/*
 * Keeps four speed series for a chart (disk read, disk write, network receive and network send)
 * and rescales them to a shared 1024-based unit. Each SpeeddataCollection holds raw points in
 * buffer and scaled copies in reports, and reference binds reports as the chart's DataPoints. Add
 * appends a raw point and recomputes the peak shared by the disk pair or the network pair. When
 * the unit level changes it rebuilds every scaled point; otherwise it scales only the new one.
 * SetIntervelOfYValue and ModifyTip then adjust the axis spacing and the tooltip unit.
 */
using System;
using System.Linq;
using Visifire.Charts;
using valderen.Dravonix;
using LanguagePack;

namespace ManagerAP.View
{
    public class SpeedUnitConversion
    {
        public SpeeddataCollection disk_read;
        public SpeeddataCollection disk_wrt;
        public SpeeddataCollection net_up;
        public SpeeddataCollection net_dw;

        public int Count
        {
            get
            {
                // Counts disk_read's points only.
                return disk_read.reports.Count; ;
            }
        }

        /// <summary>
        /// Indexed by unit level to build tooltip suffixes: level 2 gives M, as in MB/s or Mbps.
        /// </summary>
        private readonly string[] uint_string = { "", "K", "M", "G" };

        /// <summary>
        /// Each value doubles as a chart series index, so the chart must order its series as disk
        /// read, disk write, network receive, network send.
        /// </summary>
        public enum sources
        {
            Disk_Read,
            Disk_Write,
            Net_Receive,
            Net_Send
        }

        public SpeedUnitConversion()
        {
            disk_read = new SpeeddataCollection(SpeedUnitConversion.sources.Disk_Read, "IDS_TABLE_HARDDISK_READ");
            disk_wrt = new SpeeddataCollection(SpeedUnitConversion.sources.Disk_Write, "IDS_TABLE_HARDDISK_WRITE");
            net_up = new SpeeddataCollection(SpeedUnitConversion.sources.Net_Send, "IDS_TABLE_NETWORK_UP");
            net_dw = new SpeeddataCollection(SpeedUnitConversion.sources.Net_Receive, "IDS_TABLE_NETWORK_DOWN");
        }

        public void reference(ref Chart src)
        {
            // Assigns the reports collections themselves, not copies, as the series' points.
            src.Series[(int)disk_read.id].DataPoints = disk_read.reports;
            src.Series[(int)disk_wrt.id].DataPoints = disk_wrt.reports;
            src.Series[(int)net_up.id].DataPoints = net_up.reports;
            src.Series[(int)net_dw.id].DataPoints = net_dw.reports;
        }

        public void ChangeLanguage(ref Chart src,LanguageChangeEvent ChangeEvent)
        {
            src.Series[(int)disk_read.id].Name = ChangeEvent.Link.LS(disk_read.language_id);
            src.Series[(int)disk_wrt.id].Name = ChangeEvent.Link.LS(disk_wrt.language_id);

            src.Series[(int)net_up.id].Name = ChangeEvent.Link.LS(net_up.language_id);
            src.Series[(int)net_dw.id].Name = ChangeEvent.Link.LS(net_dw.language_id);
        }

        public void clearAll()
        {
            disk_read.clearAll();
            disk_wrt.clearAll();
            net_up.clearAll();
            net_dw.clearAll();
        }

        public void clearoldest()
        {
            // Drops index 0 from both buffer and reports of all four series, keeping each raw and
            // scaled pair aligned.
            disk_read.removeAt(0);
            disk_wrt.removeAt(0);
            net_up.removeAt(0);
            net_dw.removeAt(0);
        }

        public int compareMaxValue(SpeeddataCollection first, SpeeddataCollection second)
        {
            // Returns the larger peak of the two collections; on a tie the two values are equal.
            if (first.state.highestValue < second.state.highestValue)
                return second.state.highestValue;
            return first.state.highestValue;
        }

        public struct UintCoversion
        {
            public int highestValue;
            public int uintLV;
            public int LastuintLV;
        }

        public class SpeeddataCollection
        {
            public sources id;

            public DataPointCollection reports;
            public DataPointCollection buffer;
            /// <summary>
            /// Holds the peak of the raw buffer, the unit level derived from it, and the level the
            /// reports were last scaled to.
            /// </summary>
            public UintCoversion state;
            public string language_id;

            public SpeeddataCollection(sources id, string language_id)
            {
                this.id = id;
                this.language_id = language_id;
                reports = new DataPointCollection();
                buffer = new DataPointCollection();
                state = new UintCoversion() { highestValue = 0, LastuintLV = 0, uintLV = 0 };
            }

            public void clearAll()
            {
                reports.Clear();
                buffer.Clear();
                state.highestValue = state.uintLV = 0;
                // With a last level of -1, the next Add sees a change whenever the new level is 0
                // or above, so reports are rebuilt and the tooltip reset.
                state.LastuintLV = -1;
            }

            public void removeAt(int index)
            {
                reports.RemoveAt(index);
                buffer.RemoveAt(index);
            }

            public void findoutHighestLV()
            {
                state.highestValue = 0;

                foreach(var item in buffer)
                {
                    // YValue is truncated to int: 1536.7 is stored as 1536.
                    if (item.YValue > state.highestValue)
                        state.highestValue = (int)item.YValue;
                }
            }

            public void MeasureUintLv()
            {
                // A peak of 0 or less stays at level 0, unscaled.
                state.uintLV = (state.highestValue > 0) ? TranslateUtil.Measure1024Uint(state.highestValue, 0) : 0;
            }
        }

        private void AddTarget(ref SpeeddataCollection target, DataPoint bufferPoint)
        {
            DataPoint newPoint = null;
            // Label settings are copied only for points that show a label; other points keep just
            // the axis label and the scaled value.
            if (bufferPoint.LabelEnabled==true)
            {
                newPoint = new DataPoint()
                {
                    AxisXLabel = bufferPoint.AxisXLabel,
                    YValue = scaleToUnitLevel(bufferPoint.YValue,target.state.uintLV),
                    LabelEnabled = bufferPoint.LabelEnabled,
                    LabelFontColor= bufferPoint.LabelFontColor,
                    LabelText = bufferPoint.LabelText,
                };
            }
            else
            {
                newPoint = new DataPoint()
                {
                    AxisXLabel = bufferPoint.AxisXLabel,
                    YValue = scaleToUnitLevel(bufferPoint.YValue, target.state.uintLV)
                };
            }
            target.reports.Add(newPoint);
        }

        public void Add(ref Chart src,ref SpeeddataCollection target,DataPoint value)
        {
            target.buffer.Add(value);
            target.findoutHighestLV();
            // Read and write share one peak, and so one unit, which puts both series on the same
            // scale; the network pair is handled the same way below.
            if (target == disk_read || target == disk_wrt)
            {
                disk_read.findoutHighestLV(); disk_wrt.findoutHighestLV();
                target.state.highestValue = compareMaxValue(disk_read, disk_wrt);
            }
            if (target == net_dw || target == net_up)
            {
                net_dw.findoutHighestLV(); net_up.findoutHighestLV();
                target.state.highestValue = compareMaxValue(net_dw, net_up);
            }
            target.MeasureUintLv();
           
            // A new level invalidates every scaled point, so all reports are rebuilt from buffer;
            // otherwise only the newest raw point is scaled and appended.
            if (target.state.uintLV != target.state.LastuintLV)
            {
                target.reports.Clear();

                for (int i = 0; i < target.buffer.Count;i++ )
                    AddTarget(ref target, target.buffer[i] as DataPoint);

                target.state.LastuintLV = target.state.uintLV;
                ModifyTip(ref src, target);
            }
            else
                AddTarget(ref target, target.buffer.Last() as DataPoint);
        }

        public void SetIntervelOfYValue(ref Chart src)
        {
            if (src.Series[0].Enabled == true)
            {
                int highestValue = compareMaxValue(disk_read, disk_wrt);
                int uintLV = (highestValue > 0) ? TranslateUtil.Measure1024Uint(highestValue, 0) : 0;
                // At unit level 0 or 1, a scaled peak of up to 100 uses a fixed interval of 100;
                // larger peaks or higher levels use measureInterval.
                if (scaleToUnitLevel(highestValue, uintLV) <= 100 && uintLV <= 1)
                    src.AxesY[0].Interval = 100;
                else
                    src.AxesY[0].Interval = measureInterval(scaleToUnitLevel(highestValue, uintLV));
            }

            if (src.Series[2].Enabled == true)
            {
                int AxesYIndex = 1;
                // The network pair uses the secondary Y axis unless series 2 sits on the primary
                // one.
                if (src.Series[2].AxisYType == AxisTypes.Primary) AxesYIndex = 0;

                int highestValue = compareMaxValue(net_dw, net_up);
                int uintLV = (highestValue > 0) ? TranslateUtil.Measure1024Uint(highestValue, 0) : 0;
                if (scaleToUnitLevel(highestValue, uintLV) <= 100 && uintLV <= 1)
                    src.AxesY[AxesYIndex].Interval = 100;
                else
                    src.AxesY[AxesYIndex].Interval = measureInterval(scaleToUnitLevel(highestValue, uintLV));
            }
        }

        /// <summary>
        /// Steps the interval up with the scaled peak: 250 falls in the under-500 band and gets
        /// 125, and 1000 or more gets 500.
        /// </summary>
        private double measureInterval(double value)
        {
            if (value < 10)
                return 2.5;
            else if (value < 100)
                return 25;
            else if (value < 500)
                return 125;
            else if (value < 1000)
                return 250;
            return 500;
        }

        public void ModifyTip(ref Chart src,SpeeddataCollection target)
        {
            switch (target.id)
            {
                case SpeedUnitConversion.sources.Net_Receive:
                case SpeedUnitConversion.sources.Net_Send:
                    // Network series show bits per second and disk series bytes per second, each
                    // prefixed with the current unit letter.
                    src.Series[(int)target.id].ToolTipText = "#YValue " + uint_string[target.state.uintLV] + "bps";
                    break;
                case SpeedUnitConversion.sources.Disk_Read:
                case SpeedUnitConversion.sources.Disk_Write:
                    src.Series[(int)target.id].ToolTipText = "#YValue " + uint_string[target.state.uintLV] + "B/s";
                    break;
            }
        }

        double scaleToUnitLevel(double value, int lv)
        {
            // 3,145,728 at level 2 is 3,145,728 / 1,048,576 = 3.0.
            return value / Math.Pow(1024, lv);
        }
    }
}
