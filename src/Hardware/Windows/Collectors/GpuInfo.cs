/*
 * Lists PCI display adapters from Win32_VideoController with PCI IDs, kind, VRAM and driver
 * version. The vendor, device and subsystem IDs are parsed from PNPDeviceID and drive the rest.
 * VRAM is taken from the registry's 64-bit size, then DXGI dedicated memory matched by IDs, then
 * the registry's 32-bit size, then WMI AdapterRAM, and the chosen source is recorded. Adapters
 * whose Kind is integrated get no board vendor or VRAM, and their source becomes "shared".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;
using System.Collections.Generic;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Видеоадаптеры PCI.
    /// VRAM: qwMemorySize из реестра, затем DXGI, затем MemorySize, затем AdapterRAM из WMI.
    /// </summary>
    internal static class GpuInfo
    {
        /// <summary>
        /// Snap targets in MB. Snap accepts a 6 % deviation and scans the list in ascending order,
        /// so the smaller size wins where ranges overlap; e.g. 10800 becomes 10240.
        /// </summary>
        private static readonly int[] CommonVramMb =
            { 512, 1024, 1536, 2048, 3072, 4096, 5120, 6144, 8192, 10240, 11264, 12288, 16384, 20480, 24576, 32768, 49152 };

        /// <summary>
        /// PCI Device ID встроенной графики AMD (APU).
        /// </summary>
        private static readonly HashSet<string> AmdApuDeviceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "15DD", "15D8",
            "1636", "1638", "164C", "164E",
            "1681",
            "15BF", "15C8",
            "1506", "150E",
            "13C0",
        };

        /// <summary>
        /// Group 1 is the vendor and group 2 the device. The optional SUBSYS part splits into group
        /// 3, the subsystem device (first four digits), and group 4, the subsystem vendor.
        /// </summary>
        private static readonly Regex PciIds = new Regex(
            @"VEN_([0-9A-F]{4})&DEV_([0-9A-F]{4})(?:&SUBSYS_([0-9A-F]{4})([0-9A-F]{4}))?",
            RegexOptions.IgnoreCase);

        public static List<JObj> Collect(CollectionLog log)
        {
            List<Dxgi.Adapter> adapters;
            // A DXGI failure is logged and replaced by an empty list, so matching later simply
            // finds nothing.
            try { adapters = Dxgi.Enumerate(); }
            catch (Exception e) { adapters = new List<Dxgi.Adapter>(); log.Note("gpu", "DXGI: " + e.GetType().Name + ": " + e.Message); }

            var res = new List<JObj>();
            foreach (var o in Wmi.Query(Wmi.CimV2, "Win32_VideoController",
                "Name", "PNPDeviceID", "DriverVersion", "AdapterRAM"))
            {
                var pnp = Wmi.Str(o, "PNPDeviceID");
                if (pnp == null || !pnp.StartsWith(@"PCI\", StringComparison.OrdinalIgnoreCase))
                    continue; // USB-адаптеры и виртуальные

                var m = PciIds.Match(pnp);
                if (!m.Success)
                    continue;

                // IDs are upper-cased because the switch in Kind compares exact upper-case text.
                var ven = m.Groups[1].Value.ToUpperInvariant();
                var dev = m.Groups[2].Value.ToUpperInvariant();
                var ssVen = m.Groups[4].Success ? m.Groups[4].Value.ToUpperInvariant() : null;
                var ssDev = m.Groups[3].Success ? m.Groups[3].Value.ToUpperInvariant() : null;

                long? vram = null;
                string src = null;

                // Сначала реестр показывает чистый VRAM 
                var reg = RegistryVram(pnp, log, out bool isQword);
                // A 64-bit registry size wins outright. A 32-bit one is held back until DXGI has
                // been tried.
                if (reg.HasValue && isQword)
                {
                    vram = reg;
                    src = "registry";
                }

                if (!vram.HasValue)
                {
                    // Затем DXGI.
                    var dx = FindDxgi(adapters, ven, dev, ssVen, ssDev);
                    // A dedicated size of zero counts as no answer and falls through to the
                    // remaining sources.
                    if (dx != null && dx.DedicatedVideoMemory > 0)
                    {
                        vram = (long)dx.DedicatedVideoMemory;
                        src = "dxgi";
                    }
                }

                if (!vram.HasValue && reg.HasValue)
                {
                    vram = reg;
                    src = "registry";
                }

                if (!vram.HasValue)
                {
                    var adapterRam = Wmi.Long(o, "AdapterRAM");
                    if (adapterRam > 0)
                    {
                        vram = adapterRam;
                        // AdapterRAM values at or above 0xFFF00000 are tagged with a separate
                        // source name.
                        src = adapterRam >= 0xFFF00000L ? "wmi_adapterram_capped" : "wmi_adapterram";
                    }
                }

                var kind = Kind(ven, dev, vram);
                // Only "integrated" clears the VRAM and board vendor fields; other kinds and null
                // keep them. VRAM converts to MB by integer division, e.g. 8589934592 bytes gives
                // 8192. vramMBRaw keeps that figure and vramMB holds the snapped one.
                bool shared = kind == "integrated";

                res.Add(new JObj
                {
                    ["name"] = Text.Collapse(Wmi.Str(o, "Name")),
                    ["boardVendor"] = shared ? null : VendorNames.GpuBoardVendor(ssVen),
                    ["kind"] = kind,
                    ["pci"] = new JObj
                    {
                        ["vendorId"] = ven,
                        ["deviceId"] = dev,
                        ["subsysVendorId"] = ssVen,
                        ["subsysDeviceId"] = ssDev,
                    },
                    ["vramMB"] = shared ? null : Snap(vram.HasValue ? (int?)(vram.Value / (1024 * 1024)) : null),
                    ["vramMBRaw"] = shared ? null : vram.HasValue ? (int?)(vram.Value / (1024 * 1024)) : null,
                    ["vramSource"] = shared ? "shared" : src,
                    ["driverVersion"] = Wmi.Str(o, "DriverVersion"),
                });
            }
            return res;
        }

        /// <summary>
        /// Decides by PCI vendor. 10DE is always discrete. 8086 is discrete only in the two device
        /// ranges below. 1002 is integrated for the listed APU IDs and otherwise decided by VRAM
        /// size, giving null when the size is unknown. Any other vendor gets null.
        /// </summary>
        private static string Kind(string ven, string dev, long? bytes)
        {
            switch (ven)
            {
                case "10DE": return "discrete";
                case "8086":
                    // Дискретные Arc: 0x5690–0x56FF и 0xE200–0xE2FF
                    var id = int.Parse(dev, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    return id >= 0x5690 && id <= 0x56FF || id >= 0xE200 && id <= 0xE2FF ? "discrete" : "integrated";
                case "1002":
                    if (AmdApuDeviceIds.Contains(dev))
                        return "integrated";
                    break;
                default:
                    return null;
            }

            // Прочие AMD различаем по объёму VRAM: меньше 2 ГБ — встроенная.
            if (!bytes.HasValue)
                return null;
            // 1L << 31 is 2 GiB, so 1073741824 bytes gives integrated and 4294967296 gives
            // discrete.
            return bytes.Value < 1L << 31 ? "integrated" : "discrete";
        }

        /// <summary>
        /// Округляет к ближайшему типовому объёму из CommonVramMb, если отклонение не больше 6 %.
        /// </summary>
        private static int? Snap(int? mb)
        {
            // Null and non-positive values pass through unchanged.
            if (mb == null || mb <= 0)
                return mb;
            // For example, 8176 MB is 16 off 8192, which is within 491.52, so it becomes 8192.
            foreach (var c in CommonVramMb)
                if (Math.Abs(mb.Value - c) <= c * 0.06)
                    return c;
            return mb;
        }

        /// <summary>
        /// Hardware adapters with the same vendor and device are the candidates. One whose SubSysId
        /// equals subsystem device &lt;&lt; 16 | subsystem vendor is preferred, otherwise the first
        /// candidate is used; SUBSYS_12345678 gives 0x12345678.
        /// </summary>
        private static Dxgi.Adapter FindDxgi(List<Dxgi.Adapter> adapters, string ven, string dev, string ssVen, string ssDev)
        {
            uint v = Convert.ToUInt32(ven, 16), d = Convert.ToUInt32(dev, 16);
            var same = adapters.Where(a => !a.IsSoftware && a.VendorId == v && a.DeviceId == d).ToList();
            if (ssVen != null && ssDev != null)
            {
                uint subsys = Convert.ToUInt32(ssDev, 16) << 16 | Convert.ToUInt32(ssVen, 16);
                var exact = same.FirstOrDefault(a => a.SubSysId == subsys);
                if (exact != null)
                    return exact;
            }
            return same.FirstOrDefault();
        }

        /// <summary>
        /// VRAM из ключа класса драйвера: qwMemorySize (64 бита), иначе MemorySize.
        /// </summary>
        private static long? RegistryVram(string pnp, CollectionLog log, out bool isQword)
        {
            // isQword is set only when qwMemorySize supplies the value, which lets Collect rank
            // the two registry sizes differently.
            isQword = false;
            string driver;
            try
            {
                using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using (var enumKey = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + pnp))
                    {
                        // The Enum key's Driver value names the adapter's subkey under
                        // Control\Class. Without it there is nothing to read, so null is returned.
                        driver = enumKey?.GetValue("Driver") as string;
                        if (driver == null)
                            return default;

                        using (var cls = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\" + driver))
                        {
                            if (cls == null)
                                return null;

                            var qword = ToLong(cls.GetValue("HardwareInformation.qwMemorySize"));
                            if (qword > 0)
                            {
                                isQword = true;
                                return qword;
                            }
                            var dword = ToLong(cls.GetValue("HardwareInformation.MemorySize"));
                            // MemorySize is the fallback. A zero or unreadable value gives null,
                            // with isQword left false.
                            return dword > 0 ? dword : null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any registry exception is logged by its type name and treated as no value.
                log.Note("gpu", "registry VRAM: " + e.GetType().Name);
                return null;
            }
        }


        private static long? ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                // DWORD values arrive as int and are read unsigned, so -1 becomes 4294967295.
                case int i: return (uint)i;
                // Binary values of 8 or more bytes are read as a 64-bit number, and 4 to 7 bytes
                // as an unsigned 32-bit one. Anything else is null.
                case byte[] b when b.Length >= 8: return BitConverter.ToInt64(b, 0);
                case byte[] b when b.Length >= 4: return BitConverter.ToUInt32(b, 0);
                default: return null;
            }
        }
    }
}
