/*
 * Reads drive health logs directly from a physical disk through Native.DeviceIoControl with
 * Native.IoctlStorageQueryProperty and a protocol-specific log-page query. ReadNvme fetches the
 * NVMe SMART/health page, and ReadAta fetches three pages of the ATA Device Statistics log. Both
 * go through ReadLog, which builds the request buffer, issues the call and returns the 512-byte
 * payload or null. Raw fields are then decoded into NvmeHealth or AtaStatistics, with unit
 * conversions and plausibility limits on temperatures.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace BririDor.Hardware.Windows.Collectors
{
    internal static class DriveLogs
    {
        internal sealed class NvmeHealth
        {
            public int CriticalWarning;
            public int? TemperatureC;
            public int AvailableSparePct;
            public int AvailableSpareThresholdPct;
            public int PercentageUsed;
            public long DataWrittenGB;
            public long PowerCycles;
            public long PowerOnHours;
            public long UnsafeShutdowns;
            public long MediaErrors;
        }

        internal sealed class AtaStatistics
        {
            public long? PowerOnHours, PowerCycles, DataWrittenGB, SectorsWritten;
            public int? TemperatureC, EnduranceUsedPct;
        }

        private const int ProtocolTypeAta = 2;
        private const int ProtocolTypeNvme = 3;
        private const int DataTypeLogPage = 2;

        /// <summary>
        /// Request layout: the 8-byte header is followed by the 40-byte protocol-specific block,
        /// and the log data lands right after it, at byte 48 of the buffer.
        /// </summary>
        private const int HeaderSize = 8;       // PropertyId + QueryType
        private const int SpecificSize = 40;    // STORAGE_PROTOCOL_SPECIFIC_DATA
        private const int LogSize = 512;

        /// <summary>
        /// NVMe SMART/Health Information (log 0x02).
        /// </summary>
        public static NvmeHealth ReadNvme(string diskNumber)
        {
            var page = ReadLog(diskNumber, ProtocolTypeNvme, 2, 0);
            if (page == null)
                return null;

            // Composite Temperature — в кельвинах, байты 1–2.
            var kelvin = BitConverter.ToUInt16(page, 1);
            // Offsets follow the NVMe health page: byte 0 holds warning flags, bytes 3–5 hold
            // spare, spare threshold and wear percentages, and 16-byte counters start at byte 48.
            // U128 combines each counter as the low word plus the high word times 2^64.
            // Temperature is kelvin minus 273, kept only for 274–422 K, so 313 K gives 40 °C. Data
            // units are 512,000 bytes each, so 2,000,000 units give 1.024e12 bytes, reported as
            // 1024 GB.
            return new NvmeHealth
            {
                CriticalWarning = page[0],
                TemperatureC = kelvin > 273 && kelvin < 423 ? kelvin - 273 : (int?)null,
                AvailableSparePct = page[3],
                AvailableSpareThresholdPct = page[4],
                PercentageUsed = page[5],
                DataWrittenGB = (long)Math.Round(U128(page, 48) * 512000 / 1e9),  // 1 unit == 1000 * 512 B
                PowerCycles = (long)U128(page, 112),
                PowerOnHours = (long)U128(page, 128),
                UnsafeShutdowns = (long)U128(page, 144),
                MediaErrors = (long)U128(page, 160),
            };
        }

        /// <summary>
        /// ATA Device Statistics (log 0x04): страницы 0x01 (общая статистика), 0x05 (температура), 0x07 (износ).
        /// </summary>
        public static AtaStatistics ReadAta(string diskNumber)
        {
            // Without the general statistics page nothing is returned. The temperature and
            // endurance pages are optional; if they are missing, only their fields are null.
            var summary = ReadLog(diskNumber, ProtocolTypeAta, 4, 1);
            if (summary == null)
                return null;

            var temp = ReadLog(diskNumber, ProtocolTypeAta, 4, 5);
            var endurance = ReadLog(diskNumber, ProtocolTypeAta, 4, 7);

            var written = Stat(summary, 24);
            var tempEntry = temp != null ? Stat(temp, 8) : null;
            // Stat returns null for entries not flagged valid, so a missing or unflagged page
            // leaves the matching field null.
            var enduranceEntry = endurance != null ? Stat(endurance, 8) : null;

            // Текущая температура — младший байт записи, со знаком.
            var currentTemp = tempEntry.HasValue ? (int)(sbyte)(tempEntry.Value & 0xFF) : 0;

            // The temperature's low byte is read as signed, so 0xFF becomes -1 and fails the 1–99
            // °C check, as does the 0 used when there is no entry. Sectors written are multiplied
            // by 512 bytes: 2,000,000,000 sectors give 1.024e12 bytes, reported as 1024 GB.
            return new AtaStatistics
            {
                PowerCycles = Stat(summary, 8),
                PowerOnHours = Stat(summary, 16),
                DataWrittenGB = written.HasValue ? (long?)Math.Round(written.Value * 512.0 / 1e9) : null,
                SectorsWritten = written,
                TemperatureC = currentTemp > 0 && currentTemp < 100 ? currentTemp : (int?)null,
                EnduranceUsedPct = enduranceEntry.HasValue ? (int?)(enduranceEntry.Value & 0xFF) : null,
            };
        }

        private static byte[] ReadLog(string diskNumber, int protocol, int logId, int page)
        {
            // diskNumber must parse as an integer, because it becomes the N in \\.\PhysicalDriveN.
            if (!int.TryParse(diskNumber, out var n))
                return null;

            // The drive is opened with access 0 and read/write sharing, and the handle is disposed
            // when the using block ends.
            using (var h = Native.CreateFile(
                @"\\.\PhysicalDrive" + n, 0,
                Native.FileShareRead | Native.FileShareWrite, IntPtr.Zero,
                Native.OpenExisting, 0, IntPtr.Zero))
            {
                if (h.IsInvalid)
                    return null;

                var buf = new byte[HeaderSize + SpecificSize + LogSize];
                BitConverter.GetBytes(50).CopyTo(buf, 0);                         // StorageDeviceProtocolSpecificProperty
                BitConverter.GetBytes(0).CopyTo(buf, 4);                          // PropertyStandardQuery
                BitConverter.GetBytes(protocol).CopyTo(buf, 8);
                BitConverter.GetBytes(DataTypeLogPage).CopyTo(buf, 12);
                BitConverter.GetBytes(logId).CopyTo(buf, 16);
                BitConverter.GetBytes(page).CopyTo(buf, 20);

                // ProtocolDataOffset 40 is measured from the start of the protocol-specific block,
                // which is why the data is copied from HeaderSize + SpecificSize.
                BitConverter.GetBytes(SpecificSize).CopyTo(buf, 24);
                BitConverter.GetBytes(LogSize).CopyTo(buf, 28);

                // The same buffer serves as both input and output. A failed call, or fewer than
                // 560 returned bytes, gives null.
                if (!Native.DeviceIoControl(h, Native.IoctlStorageQueryProperty,
                        buf, buf.Length, buf, buf.Length, out int returned, IntPtr.Zero)
                    || returned < HeaderSize + SpecificSize + LogSize)
                    return null;

                var data = new byte[LogSize];
                Array.Copy(buf, HeaderSize + SpecificSize, data, 0, LogSize);
                return data;
            }
        }

        /// <summary>
        /// Each statistics entry is 64 bits. Both of the two top bits must be set, otherwise the
        /// result is null; the value is the low 48 bits, e.g. 0xC000000000001234 gives 4660.
        /// </summary>
        private static long? Stat(byte[] page, int offset)
        {
            var word = BitConverter.ToUInt64(page, offset);
            if ((word >> 63) == 0 || ((word >> 62) & 1) == 0)
                return null;
            return (long)(word & 0x0000FFFFFFFFFFFF);
        }

        /// <summary>
        /// 128-битный счётчик NVMe в виде double.
        /// </summary>
        private static double U128(byte[] p, int offset)
            => BitConverter.ToUInt64(p, offset) + BitConverter.ToUInt64(p, offset + 8) * 18446744073709551616.0;
    }
}
