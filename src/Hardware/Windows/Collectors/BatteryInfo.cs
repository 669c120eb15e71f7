/*
 * Reports the battery count and summed capacity, wear and cycle data as one JSON object, or null
 * when Win32_Battery returns no objects. Capacities come from root\wmi classes and are summed over
 * every instance. The cycle count is the largest value seen. Health percent and watt-hour figures
 * are derived from the sums.
 */
using System;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Ёмкость и износ батарей.
    /// </summary>
    internal static class BatteryInfo
    {
        /// <summary>
        /// Складывает емкости всех батарей. Win32_Battery есть, только если физическая батарея видна ОС.
        /// </summary>
        public static JObj Collect(CollectionLog log)
        {
            // Only the object count is used from this query, and a failure here is not caught
            // inside this method.
            var present = Wmi.Query(Wmi.CimV2, "Win32_Battery", "BatteryStatus");
            if (present.Count == 0)
                return null;                             

            var designMwh = Sum(log, "BatteryStaticData", "DesignedCapacity");
            var fullMwh = Sum(log, "BatteryFullChargedCapacity", "FullChargedCapacity");
            var cycles = Max(log, "BatteryCycleCount", "CycleCount");

            // Health is full-charge capacity over design capacity: 45000 and 50000 mWh give 90. If
            // either sum is zero, health stays null.
            int? health = designMwh > 0 && fullMwh > 0
                ? (int)Math.Round(fullMwh * 100.0 / designMwh) : (int?)null;

            return new JObj
            {
                ["count"] = present.Count,
                ["designWh"] = designMwh > 0 ? (object)Math.Round(designMwh / 1000.0, 1) : null,
                ["fullChargeWh"] = fullMwh > 0 ? (object)Math.Round(fullMwh / 1000.0, 1) : null,
                ["healthPct"] = health,
                ["cycleCount"] = cycles > 0 ? cycles : null,
            };
        }

        /// <summary>
        /// Instances with no value add 0. An exception is logged, and whatever was summed before it
        /// is returned.
        /// </summary>
        private static long Sum(CollectionLog log, string cls, string prop)
        {
            long sum = 0;
            try
            {
                foreach (var o in Wmi.Query(@"root\wmi", cls, prop))
                    sum += Wmi.Long(o, prop) ?? 0;
            }
            catch (Exception e)
            {
                log.Note("battery", cls + ": " + e.Message);
            }
            return sum;
        }

        private static long? Max(CollectionLog log, string cls, string prop)
        {
            long? max = null;
            try
            {
                foreach (var o in Wmi.Query(@"root\wmi", cls, prop))
                {
                    var v = Wmi.Long(o, prop);
                    // Null values are ignored, so the result stays null unless some instance
                    // reports a number.
                    if (v.HasValue && (max == null || v.Value > max.Value))
                        max = v;
                }
            }
            catch (Exception e)
            {
                log.Note("battery", cls + ": " + e.Message);
            }
            return max;
        }
    }
}
