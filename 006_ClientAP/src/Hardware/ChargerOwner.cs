/*
 * Parses one fixed-size 464-byte status block from the charger box: an 80-byte charger header
 * followed by six 64-byte battery blocks. LoadData checks the length, then reads the power-supply
 * flag, the hex serial and the per-port presence bits from the header. For each present port it
 * copies the port's block into the shared RowData_Bat buffer and calls Extract on a fresh
 * BatteryItem. BatteryItem decodes little-endian 16-bit fields at fixed offsets into capacities,
 * voltages, cycle count, temperature, current, manufacture date, serial and percentage. Callers
 * read the results through the properties, using AnalysisStatus to see whether the last load
 * succeeded.
 */
using System;
using System.Collections.Generic;

namespace ClientAP.Hardware
{
    internal class ChargerOwner
    {
        #region 變數
        /// <summary>
        /// These values are exposed through AnalysisStatus as plain ints.
        /// </summary>
        private enum Status
        {
            Ok = 0, RowDataSize_Error= 1
        }

        private const int RowData_Charger_Start = 0;
        private const int RowData_Charger_Size = 80;
        private const int RowData_Bat_Start = 80;
        private const int RowData_Bat_Size = 64;
        private const int BatteryPort_Amount = 6;

        /// <summary>
        /// 80 + 64 × 6 = 464 bytes; LoadData accepts only this exact length.
        /// </summary>
        private const int _rowData_TotalSize = RowData_Charger_Size + RowData_Bat_Size * BatteryPort_Amount;

        private List<BatteryItem> m_vAllBattery = new List<BatteryItem>();
        private byte[] _rowData_Total = new byte[_rowData_TotalSize];
        private byte[] _rowData_Charger = new byte[RowData_Charger_Size];
        private bool[] _batExist = new bool[BatteryPort_Amount];
        /// <summary>
        /// Null until LoadData is first called, then 0 (Ok) or 1 (wrong length).
        /// </summary>
        private int? _analysisStatus = null;
        private string _chargerSerNum = string.Empty;
        private byte _batAmount;
        private bool _powerSupply;


        /// <summary>
        /// Scratch buffer overwritten for each present battery; after LoadData it holds the block
        /// of the last present port.
        /// </summary>
        public byte[] RowData_Bat  = new byte[RowData_Bat_Size];
        #endregion

        #region 方法
        public int? AnalysisStatus
        {
            get { return _analysisStatus; }
        }

        /// <summary>
        /// id indexes the list of present batteries in port order, not the port number; the port is
        /// given by the item's Index.
        /// </summary>
        public BatteryItem GetBattery(int id)
        {
            return m_vAllBattery[id];
        }

        public int Count
        {
            get { return m_vAllBattery.Count; }
        }

        public bool PowerSupply
        {
            get { return _powerSupply; }
        }

        public string ChargerSerNum
        {
            get { return _chargerSerNum; }
        }

        public byte BatAmount
        {
            get { return _batAmount; }
        }



        /// <summary>
        /// A wrong length only sets the error status and leaves the previous charger fields and
        /// battery list untouched.
        /// </summary>
        public void LoadData(byte[] rowData_Total)
        {
            if (rowData_Total.Length == _rowData_TotalSize)
            {
                // 解析 Charger 資料
                Array.ConstrainedCopy(rowData_Total, RowData_Charger_Start, _rowData_Charger, 0, RowData_Charger_Size);
                GetPowerSupplyDetect(ref _powerSupply);
                GetChargerSerNum(ref _chargerSerNum);

                // 解析 bat 資料
                GetBatDetect();
                // The list is rebuilt on every valid load, so BatteryItem instances from an
                // earlier call are not updated.
                m_vAllBattery.Clear();
                for (int i = 0; i < BatteryPort_Amount; i++)
                {
                    if (_batExist[i] == true)
                    {
                        // Port i's block starts at 80 + i × 64, so port 2 starts at byte 208.
                        Array.ConstrainedCopy(rowData_Total, RowData_Bat_Start + i*RowData_Bat_Size, RowData_Bat, 0, RowData_Bat_Size);
                        BatteryItem bat1 = new BatteryItem();
                        // Index is the one-based port number, so port 2 gives 3, and it stays that
                        // way even when lower ports are empty.
                        bat1.Index = i + 1;
                        bat1.Extract(RowData_Bat);
                        m_vAllBattery.Add(bat1);
                    }
                }
                _analysisStatus = (int?)Status.Ok;
            }
            else
            {
                _analysisStatus = (int?)Status.RowDataSize_Error;
            }
        }
        #endregion

        #region private部分
        void GetPowerSupplyDetect(ref bool bExist)
        {
            // Bit 0 of header byte 2 is the power-supply flag.
            if ((_rowData_Charger[2] & 1) == 0)
            {
                bExist = false;
            }
            else
            {
                bExist = true;
            }
        }

        //取得Charger SerNum
        void GetChargerSerNum(ref String chargerSerNum)
        {
            String tmp = string.Empty;
            String serNum  = string.Empty;
            // Bytes 64 to 79 are joined as lowercase hex without zero padding, so 0x0A gives "a"
            // and 0xAB gives "ab". The result is then upper-cased, so its length ranges from 16 to
            // 32 characters.
            for (int i = 64; i <= 79; i++)
            {
                tmp = Convert.ToString(_rowData_Charger[i], 16);
                serNum = serNum + tmp;
            }
            chargerSerNum = serNum.ToUpper();
        }

        void GetBatDetect()
        {
            // Presence bits come in pairs: bits 0 and 1 of header bytes 0, 20 and 40 mark ports
            // 0–1, 2–3 and 4–5.
            if ((_rowData_Charger[0] & 1) == 0)
            {
                _batExist[0] = false;
            }
            else
            {
                _batExist[0] = true;
            }

            if ((_rowData_Charger[0] & 2) == 0)
            {
                _batExist[1] = false;
            }
            else
            {
                _batExist[1] = true;
            }

            if ((_rowData_Charger[20] & 1) == 0)
            {
                _batExist[2] = false;
            }
            else
            {
                _batExist[2] = true;
            }

            if ((_rowData_Charger[20] & 2) == 0)
            {
                _batExist[3] = false;
            }
            else
            {
                _batExist[3] = true;
            }

            if ((_rowData_Charger[40] & 1) == 0)
            {
                _batExist[4] = false;
            }
            else
            {
                _batExist[4] = true;
            }

            if ((_rowData_Charger[40] & 2) == 0)
            {
                _batExist[5] = false;
            }
            else
            {
                _batExist[5] = true;
            }

            // Counts the set flags, so header bytes 0, 20 and 40 holding 0x03, 0x01 and 0x00 give
            // 3.
            _batAmount = 0;
            for (int i = 0; i < _batExist.Length; i++)
            {
                if (_batExist[i] == true)
                {
                    _batAmount++;
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Holds the decoded values of one battery block; all fields stay at their defaults until
    /// Extract runs.
    /// </summary>
    internal class BatteryItem
    {
        //靜態
        private const int _fullWord = 65535;
        /// <summary>
        /// Scratch low and high bytes shared by every getter and overwritten on each call, so they
        /// mean something only inside one getter.
        /// </summary>
        private int _lowBuf;
        private int _highBuf;

        //成員變數
        private int _designCapacity;
        private int _fullChargeCapacity;
        private int _remainCapacity;
        private int _designVoltage;
        private int _voltage;
        private int _countCycle;
        private int _current;
        private int _remainPercent;
        private double _temperature;
        private DateTime _manufactureDate;
        private string _serNum;

        //成員變數
        public int Index;
        public int DesignCapacity
        {
            get { return _designCapacity; }
        }

        public int FullChargeCapacity
        {
            get { return _fullChargeCapacity; }
        }

        public int RemainCapacity
        {
            get { return _remainCapacity; }
        }

        public int DesignVoltage
        {
            get { return _designVoltage; }
        }

        public int Voltage
        {
            get { return _voltage; }
        }

        public int CountCycle
        {
            get { return _countCycle; }
        }

        public DateTime ManufactureDate
        {
            get { return _manufactureDate; }
        }

        public double Temperature
        {
            get { return _temperature; }
        }

        public int Current
        {
            get { return _current; }
        }

        public string SerNum
        {
            get { return _serNum; }
        }

        public int RemainPercent
        {
            get { return _remainPercent; }
        }

        /// <summary>
        /// Every field is reread from the block; the highest offset used is byte 54, so a shorter
        /// array throws.
        /// </summary>
        public void Extract(byte[] rowData_Bat)
        {
            GetDesignCapacity(rowData_Bat, ref _designCapacity);
            GetFullChargeCapacity(rowData_Bat, ref _fullChargeCapacity);
            GetRemainCapacity(rowData_Bat, ref _remainCapacity);
            GetDesignVoltage(rowData_Bat, ref _designVoltage);
            GetVoltage(rowData_Bat, ref _voltage);
            GetManufactureDate(rowData_Bat, ref _manufactureDate);
            GetCountCycle(rowData_Bat, ref _countCycle);
            GetTemperature(rowData_Bat, ref _temperature);
            GetCurrent(rowData_Bat, ref _current);
            GetSerNum(rowData_Bat, ref _serNum);
            GetRemainPercent(rowData_Bat, ref _remainPercent);
         }
        //private

        private void GetDesignCapacity(byte[] rowData, ref int designCapacity)
        {
            // Fields are little-endian words: the low byte plus the high byte shifted left by 8,
            // so bytes 0x10 and 0x0E give 0x0E10 = 3600.
            _lowBuf = Convert.ToByte(rowData[28]);
            _highBuf = Convert.ToByte(rowData[29]) << 8;
            designCapacity = _lowBuf + _highBuf;
        }


        private void GetFullChargeCapacity(byte[] rowData, ref int fullChargeCapacity)
        {
            _lowBuf = Convert.ToByte(rowData[14]);
            _highBuf = Convert.ToByte(rowData[15]) << 8;
            fullChargeCapacity = _lowBuf + _highBuf;
        }

        private void GetRemainCapacity(byte[] rowData, ref int remainCapacity)
        {
            _lowBuf = Convert.ToByte(rowData[12]);
            _highBuf = Convert.ToByte(rowData[13]) << 8;
            remainCapacity = _lowBuf + _highBuf;
        }


        private void GetDesignVoltage(byte[] rowData, ref int designVoltage)
        {
            _lowBuf = Convert.ToByte(rowData[30]);
            _highBuf = Convert.ToByte(rowData[31]) << 8;
            designVoltage = _lowBuf + _highBuf;
        }

        /// <summary>
        /// Fills the present voltage from bytes 4 and 5.
        /// </summary>
        private void GetVoltage(byte[] rowData, ref int voltage)
        {
            _lowBuf = Convert.ToByte(rowData[4]);
            _highBuf = Convert.ToByte(rowData[5]) << 8;
            voltage = _lowBuf + _highBuf;
        }

        private void GetManufactureDate(byte[] rowData, ref DateTime manufactureDate)
        {
            _lowBuf = Convert.ToByte(rowData[32]);
            _highBuf = Convert.ToByte(rowData[33]) << 8;
            // The word packs the day in bits 0–4, the month in bits 5–8 and the years since 1980
            // in bits 9–15. A zero day or month, or a day beyond the month's length, makes the
            // DateTime constructor throw, and the exception propagates out of LoadData.
            int temp = _lowBuf + _highBuf;
            int day = temp & 0x1F;
            int month = (temp >> 5) & 0xF;
            int year = ((temp >> 9) & 0x7F) + 1980;
            manufactureDate = new DateTime(year, month, day);
        }

        private void GetCountCycle(byte[] rowData, ref int countCycle)
        {
            _lowBuf = Convert.ToByte(rowData[26]);
            _highBuf = Convert.ToByte(rowData[27]) << 8;
            countCycle = _lowBuf + _highBuf;
        }

        private void GetTemperature(byte[] rowData, ref double temperature)
        {
            int wTemp = 0;
            _lowBuf = Convert.ToByte(rowData[2]);
            _highBuf = Convert.ToByte(rowData[3]) << 8;
            wTemp = _lowBuf + _highBuf;
            // The raw value is in tenths of a kelvin, so 2981 gives 24.95; unlike
            // ChargerBatteryProvider, a raw 0 is converted too and gives -273.15.
            temperature = (double)wTemp / 10 - 273.15;

        }

        private void GetCurrent(byte[] rowData, ref int current)
        {
            int wTemp = 0;
            _lowBuf = Convert.ToByte(rowData[6]);
            _highBuf = Convert.ToByte(rowData[7]) << 8;
            wTemp = _lowBuf + _highBuf;

            // Values up to 32767 are negated, so 500 gives -500; above that, 65535 - (wTemp - 1)
            // gives the positive magnitude, so 65436 gives 100.
            if (wTemp <= 32767)
            {
                current = wTemp * (-1);
            }
            else
            {
                current = _fullWord - (wTemp - 1);
            }
        }

        private void GetSerNum(byte[] rowData, ref string serNum)
        {
            String result = string.Empty;
            // Bytes 36 to 54 become 19 characters, one per byte, with no trimming of zero or
            // padding bytes.
            for (int i = 36; i <= 54; i++)
            {
                char serChar = Convert.ToChar(rowData[i]);
                result = result + serChar;
            }
            serNum = result;
        }

        private void GetRemainPercent(byte[] rowData, ref int remainPercent)
        {
            _lowBuf = Convert.ToByte(rowData[10]);
            _highBuf = Convert.ToByte(rowData[11]) << 8;
            remainPercent = _lowBuf + _highBuf;
        }
    }
}
