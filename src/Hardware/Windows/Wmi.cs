using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// WMI queries and null-safe property reads. A failing query throws ManagementException;
    /// the callers decide what a failure means.
    /// </summary>
    internal static class Wmi
    {
        public const string CimV2 = @"root\cimv2";
        public const string StorageNs = @"root\Microsoft\Windows\Storage";

        public static List<ManagementBaseObject> Query(string ns, string cls, params string[] props)
        {
            using (var searcher = new ManagementObjectSearcher(ns, "SELECT " + string.Join(", ", props) + " FROM " + cls))
            using (var results = searcher.Get())
                return results.Cast<ManagementBaseObject>().ToList();
        }

        public static ManagementBaseObject QueryFirst(string ns, string cls, params string[] props) =>
            Query(ns, cls, props).FirstOrDefault();

        /// <summary>
        /// Null for a null object or a property the object does not have.
        /// </summary>
        public static object Raw(ManagementBaseObject o, string prop)
        {
            if (o == null) return null;
            try { return o[prop]; }
            catch (ManagementException) { return null; }
        }

        /// <summary>
        /// Numbers are rendered too, so MSFT_Disk.Number (uint32) matches a DeviceId string.
        /// </summary>
        public static string Str(ManagementBaseObject o, string prop) =>
            Raw(o, prop) is { } v ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;

        public static int? Int(ManagementBaseObject o, string prop) =>
            Raw(o, prop) is { } v ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : (int?)null;

        public static long? Long(ManagementBaseObject o, string prop) =>
            Raw(o, prop) is { } v ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : (long?)null;

        public static bool? Bool(ManagementBaseObject o, string prop) => Raw(o, prop) as bool?;

        /// <summary>
        /// A CIM datetime such as "20230515000000.000000+000" as "2023-05-15".
        /// </summary>
        public static string Date(ManagementBaseObject o, string prop)
        {
            var s = Str(o, prop);
            return s != null && s.Length >= 8
                && DateTime.TryParseExact(s.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
        }
    }
}
