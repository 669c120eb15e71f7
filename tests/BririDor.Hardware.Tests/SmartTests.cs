/*
 * Unit tests for SMART parsing, drive matching and the wear and write estimates. Block builds a
 * raw attribute buffer, SataSmart.Parse turns it into an entry, and SsdWear reads that entry.
 */
using System.Collections.Generic;
using BririDor.Hardware.Windows;
using Xunit;

namespace BririDor.Hardware.Tests
{
    public class SmartTests
    {
        /// <summary>
        /// A VendorSpecific block: 30 slots of 12 bytes from offset 2.
        /// </summary>
        private static byte[] Block(params (int Id, int Current, long Raw)[] attributes)
        {
            var b = new byte[512];
            for (int i = 0; i < attributes.Length; i++)
            {
                // Slot i starts at 2 + 12·i, so the second slot begins at 14. The id goes in its
                // first byte, the current value in the bytes at +3 and +4, and the raw value in
                // six bytes from +5, lowest byte first.
                int o = 2 + i * 12;
                b[o] = (byte)attributes[i].Id;
                b[o + 3] = (byte)attributes[i].Current;
                b[o + 4] = (byte)attributes[i].Current;
                for (int k = 0; k < 6; k++) b[o + 5 + k] = (byte)(attributes[i].Raw >> (8 * k));
            }
            return b;
        }

        [Fact]
        public void ParsesTheAttributeTable()
        {
            // 194: 35 °C now, with a minimum of 20 and a maximum of 50 in the higher bytes.
            var e = SataSmart.Parse(Block((5, 100, 8), (9, 98, 0x0A00003039), (194, 65, 0x320014_0023), (177, 93, 42)));
            Assert.Equal(8, e.Reallocated);
            // 0x0A00003039 holds 0x3039 = 12345 in its low bytes. The assertion expects only that
            // part, so the 0x0A byte further up must not count toward the hours.
            Assert.Equal(12345, e.PowerOnHours);
            Assert.Equal(35, e.TemperatureC);
            // No slot for the pending count was written, so Pending is expected to be null rather
            // than zero.
            Assert.Null(e.Pending);
            Assert.Equal(93, e.Attributes[177].Current);
            Assert.Equal(42, e.Attributes[177].Raw);
        }

        [Fact]
        public void MatchesByModelOrTheOnlyDrive()
        {
            var samsung = new SataSmart.Entry();
            var seagate = new SataSmart.Entry();
            var table = new Dictionary<string, SataSmart.Entry>
            {
                { @"IDE\DiskSamsung_SSD_860_EVO_500GB_______RVT04B6Q\5&1_0", samsung },
                { @"SCSI\Disk&Ven_&Prod_ST1000DM003-1CH1\4&2_0", seagate },
            };
            Assert.Same(samsung, SataSmart.Match(table, "Samsung SSD 860 EVO 500GB", 2));
            // The key holds only a shorter prefix of this model, so with two drives the longer
            // name finds no match.
            Assert.Null(SataSmart.Match(table, "ST1000DM003-1CH162", 2));

            var single = new Dictionary<string, SataSmart.Entry> { { @"SCSI\Disk&Ven_&Prod_ST1000DM003-1CH1\4&2_0", seagate } };
            // With a one-entry table and a count of 1, the only entry is returned without a model
            // match. A count of 2 disables that fallback.
            Assert.Same(seagate, SataSmart.Match(single, "ST1000DM003-1CH162", 1));
            Assert.Null(SataSmart.Match(single, "ST1000DM003-1CH162", 2));
        }

        [Fact]
        public void EstimatesWearFromTheVendorsAttribute()
        {
            var samsung = SataSmart.Parse(Block((177, 93, 120), (202, 50, 0)));
            // Wear is 100 minus the current value: 100 − 93 = 7, paired with attribute id 177.
            Assert.Equal(new KeyValuePair<int, int>(7, 177), SsdWear.Estimate("Samsung SSD 860 EVO 500GB", samsung));

            // Crucial: 202 first; a value off the 0–100 scale falls through to 173.
            var crucial = SataSmart.Parse(Block((202, 253, 0), (173, 96, 0)));
            // 253 is rejected, so attribute 173 gives 100 − 96 = 4.
            Assert.Equal(new KeyValuePair<int, int>(4, 173), SsdWear.Estimate("CT500MX500SSD1", crucial));

            // No known wear attribute, or no entry at all, yields null.
            Assert.Null(SsdWear.Estimate("Samsung SSD 860 EVO 500GB", SataSmart.Parse(Block((9, 98, 100)))));
            Assert.Null(SsdWear.Estimate("Samsung SSD 860 EVO 500GB", null));
        }

        [Fact]
        public void WrittenAmountPrefersTheAtaStatistic()
        {
            // Samsung counts 512-byte sectors in 241, Intel 32 MiB units.
            var writes = SataSmart.Parse(Block((241, 99, 1_000_000_000)));
            // 1,000,000,000 × 512 = 512e9 bytes for the first model, and × 33,554,432 for the
            // second.
            Assert.Equal(512e9, SsdWear.HostWritesBytes("Samsung SSD 860 EVO 500GB", writes));
            Assert.Equal(1_000_000_000 * 33554432.0, SsdWear.HostWritesBytes("INTEL SSDSC2KW256G8", writes));

            // The first argument wins when present: 2,000,000,000 × 512 / 10^9 = 1024, and the
            // 5e12 bytes are ignored. Without it, the byte count is used: 512e9 / 10^9 = 512.
            Assert.Equal(1024, SsdWear.WrittenGB(2_000_000_000, 5e12));
            Assert.Equal(512, SsdWear.WrittenGB(null, SsdWear.HostWritesBytes("Samsung SSD 860 EVO 500GB", writes)));
            Assert.Null(SsdWear.WrittenGB(null, null));
        }
    }
}
