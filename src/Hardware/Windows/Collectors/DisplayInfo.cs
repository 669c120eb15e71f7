/*
 * Lists internally connected displays with diagonal size, resolution, refresh rate and panel
 * vendor. Connections come from WmiMonitorConnectionParams and are filtered by output technology.
 * For each internal one, the EDID is read from the device's registry key and parsed. When the EDID
 * gives no width, the centimetre image size from WmiMonitorBasicDisplayParams, matched by instance
 * name, is used instead. The size in millimetres becomes a diagonal in inches, which is snapped to
 * a common panel size.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;
using System.Collections.Generic;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Встроенные дисплеи: диагональ по EDID из реестра.
    /// Запасной вариант — размеры в сантиметрах из WmiMonitorBasicDisplayParams.
    /// </summary>
    internal static class DisplayInfo
    {
        private const uint OutputLvds = 6;
        private const uint OutputDisplayPortEmbedded = 11;
        private const uint OutputUdiEmbedded = 13;
        private const uint OutputInternal = 0x80000000u;

        /// <summary>
        /// Snap targets in inches, each covering ±0.15. The first match in this order wins, so 13.4
        /// maps to 13.3 rather than 13.5.
        /// </summary>
        private static readonly double[] CommonSizes =
            { 10.1, 11.6, 12.5, 13.3, 13.5, 14, 15.6, 16, 17.3, 18, 18.4, 21.5, 23.8, 27, 31.5, 34 };

        public static List<JObj> Collect(CollectionLog log)
        {
            var res = new List<JObj>();
            List<ManagementBaseObject> conns;
            // Without connection data nothing can be classified, so a ManagementException here
            // ends collection with an empty list.
            try { conns = Wmi.Query(@"root\wmi", "WmiMonitorConnectionParams", "InstanceName", "VideoOutputTechnology"); }
            catch (System.Management.ManagementException e) { log.Note("displays", "WmiMonitorConnectionParams: " + e.Message); return res; }

            // Размеры из WMI — запасной источник, если EDID прочитать не удалось.
            var basic = new Dictionary<string, ManagementBaseObject>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var o in Wmi.Query(@"root\wmi", "WmiMonitorBasicDisplayParams",
                    "InstanceName", "MaxHorizontalImageSize", "MaxVerticalImageSize"))
                {
                    var inst = Wmi.Str(o, "InstanceName");
                    // Keyed case-insensitively by InstanceName so connection entries can look up
                    // their size. Objects without a name are dropped.
                    if (inst != null) basic[inst] = o;
                }
            }
            catch (System.Management.ManagementException e) { log.Note("displays", "WmiMonitorBasicDisplayParams: " + e.Message); }

            foreach (var c in conns)
            {
                var tech = Wmi.Long(c, "VideoOutputTechnology");
                // Only the four output technologies listed in IsInternal count. Connections with
                // no technology value are skipped.
                if (!tech.HasValue || !IsInternal((uint)tech.Value))
                    continue;

                var inst = Wmi.Str(c, "InstanceName");
                if (inst == null)
                    continue;

                var edid = Edid.Parse(ReadEdid(inst, log));

                int? w = edid?.WidthMm;
                int? h = edid?.HeightMm;
                // src records where the size came from: "edid", "wmi_cm", or null when neither
                // source gave a size.
                string src = w.HasValue ? "edid" : null;

                // EDID нет — берём размер в сантиметрах из WMI.
                if (!w.HasValue && basic.TryGetValue(inst, out var bp))
                {
                    var iw = Wmi.Int(bp, "MaxHorizontalImageSize");
                    var ih = Wmi.Int(bp, "MaxVerticalImageSize");
                    if (iw.GetValueOrDefault() > 0 && ih.GetValueOrDefault() > 0)
                    {
                        // Converts centimetres to millimetres, e.g. 34 x 19 cm becomes 340 x 190
                        // mm.
                        w = iw * 10;
                        h = ih * 10;
                        src = "wmi_cm";
                    }
                }

                double? inch = null;
                // The diagonal in millimetres is divided by 25.4. For example, 344 x 194 mm gives
                // about 394.9 mm, which is 15.55 inches after rounding to two places.
                if (w > 0 && h > 0)
                    inch = Math.Round(Math.Sqrt((double)w.Value * w.Value + (long)h.Value * h.Value) / 25.4, 2);

                res.Add(new JObj
                {
                    ["internal"] = true,
                    ["sizeInch"] = Snap(inch),
                    ["sizeInchRaw"] = inch,
                    ["sizeSource"] = src,
                    ["resolution"] = edid != null && edid.HActive > 0 && edid.VActive > 0
                        ? edid.HActive + "x" + edid.VActive : null,
                    ["refreshHz"] = edid?.RefreshHz,
                    ["panelVendor"] = edid?.VendorPnpId,
                });
            }
            return res;
        }

        private static bool IsInternal(uint t)
        {
            return t == OutputInternal
                || t == OutputLvds
                || t == OutputDisplayPortEmbedded
                || t == OutputUdiEmbedded;
        }

        /// <summary>
        /// Returns the first common size within 0.15 inch, otherwise the value rounded to one
        /// place. So 15.55 snaps to 15.6, while 19.2 stays 19.2.
        /// </summary>
        private static double? Snap(double? inch)
        {
            if (!inch.HasValue)
                return null;
            foreach (var s in CommonSizes)
                if (Math.Abs(inch.Value - s) <= 0.15)
                    return s;
            return Math.Round(inch.Value, 1);
        }

        /// <summary>
        /// Raw EDID из Device Parameters\EDID ключа устройства монитора.
        /// </summary>
        private static byte[] ReadEdid(string instance, CollectionLog log)
        {
            // Strips a trailing underscore-and-digits suffix from the WMI instance name so the
            // rest can be used as a path under the Enum key; e.g. A\B\C_0 becomes A\B\C.
            var wmiKey = Regex.Replace(instance, @"_\d+$", "");
            try
            {
                // The 64-bit registry view is opened explicitly. A missing key, or an EDID value
                // that is not a byte array, yields null.
                using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + wmiKey + @"\Device Parameters"))
                    return key?.GetValue("EDID") as byte[];
            }
            catch (Exception e)
            {
                // Any exception is logged by its type name only, and null is returned.
                log.Note("displays", "EDID: " + e.GetType().Name);
                return null;
            }
        }
    }
}
