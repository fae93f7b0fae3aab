/*
 * Range guards for battery readings. Each method returns the new value only if it lies inside a
 * fixed inclusive range; otherwise it keeps the old value, so one bad reading cannot overwrite a
 * good one.
 */
namespace valderen.Dravonix.Model
{
    public static class BatteryVerify
    {
        public static int CheckCycle(int OldCycle, int NewCycle)
        {
            int retval = OldCycle;

            // 0-2000 Cycle
            if (NewCycle >= 0 && NewCycle <= 2000)
            {
                // For example, CheckCycle(120, 5000) returns 120, while CheckCycle(120, 121)
                // returns 121.
                retval = NewCycle;
            }
            return retval;
        }

        public static int CheckCapacity(int OldValue, int NewValue)
        {
            int retval = OldValue;
            // 0-100 Battery Capacity
            if (NewValue >= 0 && NewValue <= 100)
            {
                retval = NewValue;
            }
            return retval;
        }

        public static int CheckFCC(int OldValue, int NewValue)
        {
            int retval = OldValue;
            // 0-15000 FCC capacity
            if (NewValue >= 0 && NewValue <= 15000)
            {
                retval = NewValue;
            }
            return retval;
        }

        public static float CheckCurrentCharge(float OldValue, float NewValue)
        {
            float retval = OldValue;
            // 0-5000 charge, negative value, but the record and compare base must be 0 base
            if (NewValue <= 0 && NewValue >= -5000)
            {
                // Accepts 0 down to −5000, so 0 passes both this check and CheckCurrentDisCharge.
                retval = NewValue;
            }
            return retval;
        }

        public static float CheckCurrentDisCharge(float OldValue, float NewValue)
        {
            float retval = OldValue;
            // 0-10000 discharge, positive value, but the record and compare base must be 0 base
            if (NewValue >= 0 && NewValue <= 10000)
            {
                retval = NewValue;
            }
            return retval;
        }
        public static float CheckVoltage(float OldValue, float NewValue)
        {
            float retval = OldValue;
            // 0-20V
            if (NewValue >= 0 && NewValue <= 20)
            {
                retval = NewValue;
            }
            return retval;
        }

        public static float CheckTemperature(float OldValue, float NewValue)
        {
            float retval = OldValue;
            // -50~100 
            if (NewValue >= -50f && NewValue <= 100f)
            {
                retval = NewValue;
            }
            return retval;
        }
    }
}
