/*
 * Builds the battery cycle CSV. The header is six localized columns. Export first indexes battery
 * info by ID, then writes one row for each cycle record whose battery is in that index, looking up
 * the serial number and working out health from that battery's design capacity. The index is a
 * protected field, so the subclasses that export other battery tables reuse InitialMap,
 * QueryBatterySN and ConvertHealth. InitialMap has to run before either lookup, or the lookups
 * fall back to an empty serial and zero health.
 */
using System.Collections.Generic;

namespace valderen.Dravonix.Export
{
    class ExportBatteryCycleCSV : ExportCSVFile
    {
        /// <summary>
        /// Battery info keyed by battery ID and filled by InitialMap; the lookup helpers read only
        /// this map, never the raw list.
        /// </summary>
        protected Dictionary<int, BatteryInfo> m_mapAllBattery = new Dictionary<int, BatteryInfo>();

        public ExportBatteryCycleCSV(string path)
            : base(ExportDataType.BatteryCycle, path)
        {
        }

        /// <summary>
        /// Six header columns; the second PushValue argument is true only on the final column, and
        /// every data row follows the same pattern.
        /// </summary>
        protected override void InitialHeader()
        {
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_ID"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_ALARM_TABLE_TIME"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_CYCLE"), false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_HEALTH") + " %", false, false);
            PushValue(LanguagePack.LangManager.Instance.LS("IDS_TABLE_FULL_CHARGE_CAPACITY") + " mA", true, false);
        }

        protected void InitialMap(ExportCSVShare data)
        {
            foreach(BatteryInfo item in data.BatteryInfoList)
            {
                // When several info records share an ID, the first one in the list is kept and
                // later duplicates are ignored.
                if(!m_mapAllBattery.ContainsKey(item.BatteryID))
                {
                    m_mapAllBattery.Add(item.BatteryID, item);
                }
            }
        }

        protected override void Export(ExportCSVShare data)
        {
            InitialMap(data);
            foreach(BatteryCycle item in data.BatteryCycleList)
            {
                // Cycle records with no matching battery info are skipped, so every written row
                // has a serial number from the map.
                if(m_mapAllBattery.ContainsKey(item.BatteryID))
                {
                    PushValue(item.BatteryID, false, false);
                    PushValue(QueryBatterySN(item), false, false);
                    PushValue(item.LogTime, false, false);
                    PushValue(item.Cycle, false, false);
                    PushValue(ConvertHealth(item), false, true);
                    PushValue(item.FullChargeCapacityInmAh, true, true);
                }
            }
        }

        protected string QueryBatterySN(BatteryCycle item)
        {
            if(m_mapAllBattery.ContainsKey(item.BatteryID))
            {
                return m_mapAllBattery[item.BatteryID].BatterySN;
            }
            return string.Empty;
        }

        protected string ConvertHealth(BatteryCycle item)
        {
            float health = 0.0f;
            // A missing battery or a design capacity of zero or less leaves health at 0 instead of
            // dividing by zero; for example FCC 4200 over design 5000 gives 84.00.
            if (m_mapAllBattery.ContainsKey(item.BatteryID))
            {
                int DesignCapacity = m_mapAllBattery[item.BatteryID].DesignCapacityInmAh;
                if (DesignCapacity > 0)
                {
                    health = ((float)item.FullChargeCapacityInmAh / (float)DesignCapacity) * 100.0f;
                }
            }

            // Readings above design capacity are capped, so FCC 5200 over design 5000 is written
            // as 100.00 rather than 104.00.
            if(health > 100.0f)
            {
                health = 100.0f;
            }

            return ConvertText(health, "#0.00");
        }
    }
}
