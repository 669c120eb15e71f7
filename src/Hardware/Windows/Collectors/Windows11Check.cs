/*
 * Judges Windows 11 readiness only from blocks already in the report, without querying the machine
 * again. It reads the first CPU, the first storage entry flagged as the system disk, the memory
 * total, and the firmware and TPM parts of the system block. A missing part makes its check
 * unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Windows 11 követelmények a már összegyűjtött blokkokból. Minden ellenőrzés "pass", "fail"
    /// vagy "unknown"; bármely "fail" esetén nem kompatibilis, ha mind "pass", kompatibilis.
    /// </summary>
    internal static class Windows11Check
    {
        public static JObj Evaluate(JObj report)
        {
            var system = report["system"] as JObj;
            var firmware = system?["firmware"] as JObj;
            var tpm = system?["tpm"] as JObj;
            var cpu = (report["cpus"] as IEnumerable<JObj>)?.FirstOrDefault();
            var systemDisk = (report["storage"] as IEnumerable<JObj>)?.FirstOrDefault(d => d["isSystemDisk"] as bool? == true);
            var memoryMB = (report["memory"] as JObj)?["totalMB"] as long?;
            var diskGB = systemDisk?["capacityGB"] as long?;

            // TPM fails only when marked absent and passes only on spec "2.0". Secure Boot fails
            // on legacy BIOS and passes only on UEFI marked capable, so UEFI without that flag
            // stays unknown. RAM needs 4096 MB and the system disk 64 GB.
            var checks = new JObj
            {
                ["cpu"] = Result(CpuSupported(cpu?["name"] as string)),
                ["tpm"] = Result(tpm?["present"] as bool? == false ? false
                    : tpm?["specVersion"] is string spec ? spec == "2.0" : (bool?)null),
                ["secureBoot"] = Result(firmware?["type"] as string == "bios" ? false
                    : firmware?["type"] as string == "uefi" && firmware["secureBootCapable"] as bool? == true ? true : (bool?)null),
                ["ramGB"] = Result(memoryMB.HasValue ? memoryMB >= 4096 : (bool?)null),
                ["storageGB"] = Result(diskGB.HasValue ? diskGB >= 64 : (bool?)null),
            };
            var results = checks.Select(c => (string)c.Value).ToList();
            // Any fail makes eligible false, five passes make it true, and passes mixed with
            // unknowns give null.
            return new JObj
            {
                ["eligible"] = results.Contains("fail") ? false : results.All(r => r == "pass") ? true : (bool?)null,
                ["checks"] = checks,
            };
        }

        /// <summary>
        /// Approximate, by name: Intel Core 8th generation or newer, Ryzen 2000 or newer.
        /// Null for any other processor.
        /// </summary>
        internal static bool? CpuSupported(string name)
        {
            if (name == null) return null;
            // Removes trademark marks so "Core(TM) i5" reads as "Core i5" for the patterns below.
            var n = Regex.Replace(name, @"\((R|TM)\)", "", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(n, @"Core\s+Ultra|Ryzen\s+AI", RegexOptions.IgnoreCase)) return true;

            // i7-920 is 1st gen, i7-2600 2nd, i5-8250U 8th; i5-1135G7 and i7-10700 give 11 and 10.
            var intel = Regex.Match(n, @"Core\s+i[3579]-(\d{3,5})", RegexOptions.IgnoreCase);
            if (intel.Success)
            {
                var d = intel.Groups[1].Value;
                // Three digits mean first generation. Five digits, or four starting with 1, take
                // the first two digits, and other four-digit numbers take the first digit; e.g.
                // i3-12100 gives 12 and i7-4790 gives 4.
                int generation = d.Length == 3 ? 1 : d.Length == 5 || d[0] == '1' ? int.Parse(d.Substring(0, 2)) : d[0] - '0';
                return generation >= 8;
            }

            var ryzen = Regex.Match(n, @"Ryzen\s+(?:\d|Threadripper)\s+(?:PRO\s+)?(\d)\d{3}", RegexOptions.IgnoreCase);
            // The first digit of the four-digit model decides, e.g. "Ryzen 5 2600" passes and
            // "Ryzen 7 1700" fails.
            if (ryzen.Success) return ryzen.Groups[1].Value[0] >= '2';
            return null;
        }

        private static string Result(bool? pass) => pass == true ? "pass" : pass == false ? "fail" : "unknown";
    }
}
