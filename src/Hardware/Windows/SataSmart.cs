using System;
using System.Collections.Generic;
using System.Linq;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// SATA SMART attributes through the ATA port driver's WMI classes (root\wmi). These need
    /// elevation; without it the table is empty and the refusal is noted.
    /// </summary>
    internal static class SataSmart
    {
        internal sealed class Attribute
        {
            public int Current, Worst;
            public long Raw;
        }

        internal sealed class Entry
        {
            public Dictionary<int, Attribute> Attributes = new Dictionary<int, Attribute>();
            public bool? PredictFailure;

            // Counters and hours sit in the low four raw bytes; some drives keep other data above.
            public long? PowerOnHours => Low32(9);
            public long? Reallocated => Low32(5);
            public long? Pending => Low32(197);
            public long? OfflineUncorrectable => Low32(198);

            /// <summary>
            /// The current temperature is the lowest raw byte; the others hold minimum and maximum.
            /// </summary>
            public int? TemperatureC
            {
                get
                {
                    if (!Attributes.TryGetValue(194, out var a)) return null;
                    int t = (int)(a.Raw & 0xFF);
                    return t > 0 && t < 100 ? t : (int?)null;
                }
            }

            private long? Low32(int id) => Attributes.TryGetValue(id, out var a) ? a.Raw & 0xFFFFFFFF : (long?)null;
        }

        private const int TableOffset = 2;
        private const int Slots = 30;
        private const int SlotSize = 12;

        /// <summary>
        /// Entries by WMI InstanceName.
        /// </summary>
        public static Dictionary<string, Entry> Read(CollectionLog log)
        {
            var table = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var o in Wmi.Query(@"root\wmi", "MSStorageDriver_ATAPISmartData", "InstanceName", "VendorSpecific"))
                {
                    var inst = Wmi.Str(o, "InstanceName");
                    if (inst != null && Wmi.Raw(o, "VendorSpecific") is byte[] data)
                        table[inst] = Parse(data);
                }
                foreach (var o in Wmi.Query(@"root\wmi", "MSStorageDriver_FailurePredictStatus", "InstanceName", "PredictFailure"))
                {
                    var inst = Wmi.Str(o, "InstanceName");
                    if (inst != null && table.TryGetValue(inst, out var e))
                        e.PredictFailure = Wmi.Bool(o, "PredictFailure");
                }
            }
            catch (Exception ex) { log.Note("storage", "SMART: " + ex.Message); }
            return table;
        }

        /// <summary>
        /// The attribute table: 30 slots of 12 bytes from offset 2 (id, flags ×2, current, worst,
        /// raw ×6); id 0 marks an empty slot.
        /// </summary>
        public static Entry Parse(byte[] vendorSpecific)
        {
            var e = new Entry();
            for (int i = 0; i < Slots; i++)
            {
                int o = TableOffset + i * SlotSize;
                if (o + SlotSize > vendorSpecific.Length) break;
                int id = vendorSpecific[o];
                if (id == 0) continue;
                long raw = 0;
                for (int k = 5; k >= 0; k--) raw = raw << 8 | vendorSpecific[o + 5 + k];
                e.Attributes[id] = new Attribute { Current = vendorSpecific[o + 3], Worst = vendorSpecific[o + 4], Raw = raw };
            }
            return e;
        }

        /// <summary>
        /// The InstanceName holds the model with '_' for spaces. With one SATA drive and one
        /// entry, that entry belongs to it whatever the name.
        /// </summary>
        public static Entry Match(Dictionary<string, Entry> table, string model, int sataDriveCount)
        {
            if (model != null)
            {
                var key = model.Replace(' ', '_');
                var hit = table.FirstOrDefault(kv => kv.Key.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (hit.Value != null) return hit.Value;
            }
            return sataDriveCount == 1 && table.Count == 1 ? table.Values.First() : null;
        }
    }
}
