/*
 * Assembles the operating-system block from three sources: the WMI operating-system row gives name
 * and build, the CurrentVersion registry key gives release and update revision, and the licensing
 * products give activation. Registry and licensing failures become notes with null fields, while a
 * failing WMI query in Collect reaches the caller.
 */
using System;
using BririDor.Hardware.Json;
using Microsoft.Win32;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Operációs rendszer: név, kiadás, build és aktiválás. A termékkulcs nem kerül bele.
    /// </summary>
    internal static class OsInfo
    {
        private const string WindowsApplicationId = "55c92734-d682-4d71-983e-d6ec3f16059f";

        public static JObj Collect(CollectionLog log)
        {
            var os = Wmi.QueryFirst(Wmi.CimV2, "Win32_OperatingSystem", "Caption", "BuildNumber");
            var name = Text.Collapse(Wmi.Str(os, "Caption"));
            // Strips the vendor prefix, e.g. "Microsoft Windows 11 Pro" becomes "Windows 11 Pro".
            if (name != null && name.StartsWith("Microsoft ", StringComparison.OrdinalIgnoreCase))
                name = name.Substring("Microsoft ".Length);

            string version = null;
            int? ubr = null;
            try
            {
                // The 64-bit view reads the same key whether this process runs as 32-bit or
                // 64-bit.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // DisplayVersion (23H2) since 20H2; ReleaseId (2004) before.
                    version = k?.GetValue("DisplayVersion") as string ?? k?.GetValue("ReleaseId") as string;
                    // A DWORD value comes back as a boxed int; a missing value or any other type
                    // leaves null.
                    ubr = k?.GetValue("UBR") as int?;
                }
            }
            catch (Exception ex) { log.Note("os", "registry: " + ex.GetType().Name); }

            var build = Wmi.Str(os, "BuildNumber");
            // The revision is appended only when both parts are known, e.g. "22631" and 3007 give
            // "22631.3007"; otherwise the bare build is used, which may itself be null.
            return new JObj
            {
                ["name"] = name,
                ["version"] = version,
                ["build"] = build != null && ubr.HasValue ? build + "." + ubr : build,
                ["activation"] = Activation(log),
            };
        }

        /// <summary>
        /// The licence state of the Windows product that has a key installed.
        /// </summary>
        private static string Activation(CollectionLog log)
        {
            try
            {
                // The first product with the Windows application id and an installed key decides
                // the result; an unknown status returns null without trying later products.
                foreach (var p in Wmi.Query(Wmi.CimV2, "SoftwareLicensingProduct", "ApplicationID", "PartialProductKey", "LicenseStatus"))
                {
                    if (!string.Equals(Wmi.Str(p, "ApplicationID"), WindowsApplicationId, StringComparison.OrdinalIgnoreCase)
                        || Wmi.Str(p, "PartialProductKey") == null)
                        continue;
                    // 0 unlicensed, 1 licensed, 2–4 and 6 grace periods, 5 notification mode.
                    switch (Wmi.Int(p, "LicenseStatus"))
                    {
                        case 1: return "activated";
                        case 0: case 5: return "not_activated";
                        case 2: case 3: case 4: case 6: return "grace";
                        default: return null;
                    }
                }
            }
            catch (Exception ex) { log.Note("os", "SoftwareLicensingProduct: " + ex.Message); }
            // Reached when no product qualifies or the query failed.
            return null;
        }
    }
}
