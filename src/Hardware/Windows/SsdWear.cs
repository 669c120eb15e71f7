using System;
using System.Collections.Generic;
using BririDor.Hardware.Windows.Collectors;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// SATA SSD wear and host writes from the SMART attributes each drive maker uses.
    /// </summary>
    internal static class SsdWear
    {
        private sealed class Profile
        {
            public int[] WearIds;
            public int WritesId;
            public double WritesUnitBytes;
        }

        private const double Sector = 512;
        private const double GiB = 1024.0 * 1024 * 1024;

        private static readonly Dictionary<string, Profile> ByVendor = new Dictionary<string, Profile>
        {
            { "Samsung",         new Profile { WearIds = new[] { 177 },      WritesId = 241, WritesUnitBytes = Sector } },
            { "Crucial",         new Profile { WearIds = new[] { 202, 173 }, WritesId = 246, WritesUnitBytes = Sector } },
            { "Micron",          new Profile { WearIds = new[] { 202, 173 }, WritesId = 246, WritesUnitBytes = Sector } },
            { "Intel",           new Profile { WearIds = new[] { 233 },      WritesId = 241, WritesUnitBytes = 32 * 1024 * 1024 } },
            { "Kingston",        new Profile { WearIds = new[] { 231, 169 }, WritesId = 241, WritesUnitBytes = GiB } },
            { "SanDisk",         new Profile { WearIds = new[] { 230, 232 }, WritesId = 241, WritesUnitBytes = GiB } },
            { "Western Digital", new Profile { WearIds = new[] { 230, 232 }, WritesId = 241, WritesUnitBytes = GiB } },
        };

        private static readonly Profile Other =
            new Profile { WearIds = new[] { 231, 233, 177, 202, 169 }, WritesId = 241, WritesUnitBytes = Sector };

        private static Profile For(string model) =>
            VendorNames.DriveVendor(model) is { } v && ByVendor.TryGetValue(v, out var p) ? p : Other;

        /// <summary>
        /// The wear attribute ids tried, in order.
        /// </summary>
        public static IEnumerable<int> AttributesFor(string model) => For(model).WearIds;

        /// <summary>
        /// Key = wear %, Value = the attribute it came from. The normalized value counts down
        /// from 100 for a new drive; values above 100 are not on that scale and are skipped.
        /// </summary>
        public static KeyValuePair<int, int>? Estimate(string model, SataSmart.Entry entry)
        {
            if (entry == null) return null;
            foreach (var id in For(model).WearIds)
                if (entry.Attributes.TryGetValue(id, out var a) && a.Current <= 100)
                    return new KeyValuePair<int, int>(100 - a.Current, id);
            return null;
        }

        public static double? HostWritesBytes(string model, SataSmart.Entry entry)
        {
            var p = For(model);
            return entry != null && entry.Attributes.TryGetValue(p.WritesId, out var a) && a.Raw > 0
                ? a.Raw * p.WritesUnitBytes : (double?)null;
        }

        /// <summary>
        /// Decimal GB written: the ATA statistic (512-byte sectors) first, the vendor counter after.
        /// </summary>
        public static long? WrittenGB(long? ataSectorsWritten, double? hostWritesBytes)
        {
            if (ataSectorsWritten.HasValue) return (long)Math.Round(ataSectorsWritten.Value * 512.0 / 1e9);
            if (hostWritesBytes.HasValue) return (long)Math.Round(hostWritesBytes.Value / 1e9);
            return null;
        }
    }
}
