/*
 * Holds three identity strings and a flag saying whether all are filled in; Reset clears
 * everything, and CheckFirmware recomputes the flag from the strings.
 */
using System;
using System.IO.Ports;

namespace ClientAP.Hardware
{
    class MiniBoard
    {

        public bool ReadFirmware
        {
            get;
            set;
        }

        public string ProjectName
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string SerialNumber
        {
            get;
            set;
        }


        public MiniBoard()
        {
            Reset();
        }


        /// <summary>
        /// The constructor calls this, so a new instance starts with empty strings and a false
        /// flag.
        /// </summary>
        public void Reset()
        {
            ProjectName = string.Empty;
            Version = string.Empty;
            SerialNumber = string.Empty;
            ReadFirmware = false;
        }

        public bool CheckFirmware()
        {
            // Clearing first means a failed check never keeps an earlier true; for example, an
            // empty Version makes this return false.
            ReadFirmware = false;

            if (!string.IsNullOrEmpty(ProjectName) &&
                !string.IsNullOrEmpty(Version) &&
                !string.IsNullOrEmpty(SerialNumber))
            {
                ReadFirmware = true;
            }

            return ReadFirmware;
        }
    }
}
