/*
 * Builds the memory block from two WMI queries. One row per installed module comes from
 * Win32_PhysicalMemory, and the known module sizes add up to the total. The slot count then comes
 * from the memory arrays. Values WMI leaves missing or zero come out as null rather than 0.
 */
using System.Collections.Generic;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Memória: modulonként méret, típus, sebesség, gyártó és cikkszám. Sorozatszám nem kerül bele.
    /// </summary>
    internal static class MemoryInfo
    {
        public static JObj Collect()
        {
            var modules = new List<JObj>();
            long total = 0;
            foreach (var m in Wmi.Query(Wmi.CimV2, "Win32_PhysicalMemory",
                "Capacity", "SMBIOSMemoryType", "Speed", "ConfiguredClockSpeed", "Manufacturer", "PartNumber"))
            {
                // Integer division of bytes by 1 MiB; a null capacity stays null, e.g. 8589934592
                // bytes gives 8192.
                long? mb = Wmi.Long(m, "Capacity") / (1024 * 1024);
                total += mb ?? 0;
                modules.Add(new JObj
                {
                    ["sizeMB"] = mb,
                    ["type"] = TypeName(Wmi.Int(m, "SMBIOSMemoryType")),
                    ["speedMTs"] = Positive(Wmi.Int(m, "Speed")),
                    ["configuredSpeedMTs"] = Positive(Wmi.Int(m, "ConfiguredClockSpeed")),
                    ["manufacturer"] = Text.NullIfPlaceholder(Wmi.Str(m, "Manufacturer")),
                    ["partNumber"] = Text.NullIfPlaceholder(Wmi.Str(m, "PartNumber")),
                });
            }

            // Slots of the system memory arrays (Use 3); other arrays are cache or flash.
            int? slots = null;
            foreach (var a in Wmi.Query(Wmi.CimV2, "Win32_PhysicalMemoryArray", "MemoryDevices", "Use"))
                if (Wmi.Int(a, "Use") == 3)
                    slots = (slots ?? 0) + (Wmi.Int(a, "MemoryDevices") ?? 0);

            // If no module reported a capacity, the total is null rather than 0. slotsUsed counts
            // every module row, including those without a capacity.
            return new JObj
            {
                ["totalMB"] = total > 0 ? total : (long?)null,
                ["slotsUsed"] = modules.Count,
                ["slotsTotal"] = slots > 0 ? slots : null,
                ["modules"] = modules,
            };
        }

        /// <summary>
        /// SMBIOS memory device types.
        /// </summary>
        private static string TypeName(int? t) => t switch
        {
            18 => "DDR",
            19 => "DDR2",
            24 => "DDR3",
            26 => "DDR4",
            27 => "LPDDR",
            28 => "LPDDR2",
            29 => "LPDDR3",
            30 => "LPDDR4",
            34 => "DDR5",
            35 => "LPDDR5",
            _ => null,
        };

        /// <summary>
        /// Zero, negative and missing readings all become null.
        /// </summary>
        private static int? Positive(int? v) => v > 0 ? v : null;
    }
}
