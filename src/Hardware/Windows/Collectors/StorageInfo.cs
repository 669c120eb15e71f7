/*
 * Builds one JSON record per internal physical drive from the Windows Storage WMI namespace, and
 * falls back to Win32_DiskDrive when MSFT_PhysicalDisk cannot be queried. Collect first builds
 * shared lookups: system disk numbers, reliability counters keyed by DeviceId, and one SATA SMART
 * table. Then, for each drive, it reads the NVMe or ATA log and passes everything to Health.
 * Health merges these sources in a fixed priority order into a status, reasons and metrics, and
 * accepts a wear reading only when WearPlausible finds it consistent with data written and
 * capacity. SmartDump uses the same SMART and wear helpers to print a diagnostic table for SATA
 * drives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    internal static class StorageInfo
    {
        /// <summary> BusType-értékek, amelyek kizárják a meghajtót (USB, fájlból csatolt lemez, Storage Spaces, NVMe-oF). </summary>
        private static readonly HashSet<int> ExcludedBusTypes = new HashSet<int>
        {
            7,  // BusTypeUsb
            15, // BusTypeFileBackedVirtual
            16, // BusTypeStorageSpaces
            20, // BusTypeNvmeofProtocolAdapter
        };

        /// <summary>
        /// A disk whose BusType is missing is kept, and it gets a null bus name. Failures in the
        /// secondary lookups are written to log and leave that lookup empty; they never end the
        /// collection. The elevated flag goes only to ReliabilityCounters.
        /// </summary>
        public static List<JObj> Collect(CollectionLog log, bool elevated)
        {
            IList<ManagementBaseObject> disks;
            try
            {
                disks = Wmi.Query(Wmi.StorageNs, "MSFT_PhysicalDisk",
                    new[] { "DeviceId", "ObjectId", "Model", "FriendlyName", "MediaType", "BusType", "Size", "HealthStatus", "SpindleSpeed" });
            }
            catch (Exception ex)
            {
                log.Note("storage", "MSFT_PhysicalDisk: " + ex.Message);
                // A tárolási névtér hiánya nem hozhatja el az egész gépazonosítást: legacy útvonal.
                return CollectLegacy();
            }

            // These lookups run once, before the loop, so every drive shares the same counter,
            // SMART and system-disk data.
            var systemDisks = SystemDiskNumbers(log);
            string counterReason;
            var counterByDevice = ReliabilityCounters(disks, log, elevated, out counterReason);
            var smartTable = SataSmart.Read(log);
            // This counts all disks, including excluded ones. BusName maps only 3 and 11 to
            // "sata", and neither is in ExcludedBusTypes, so the total equals the number of SATA
            // drives actually reported.
            int sataDriveCount = disks.Count(d => BusName(Wmi.Int(d, "BusType")) == "sata");

            var drives = new List<JObj>();
            foreach (var disk in disks)
            {
                int? bus = Wmi.Int(disk, "BusType");
                // Only a known BusType that is in the set skips the disk; a null value falls
                // through.
                if (bus.HasValue && ExcludedBusTypes.Contains(bus.Value)) continue;

                string devId = Wmi.Str(disk, "DeviceId");
                // When Model is null, FriendlyName is used instead.
                string model = Text.Collapse(Wmi.Str(disk, "Model") ?? Wmi.Str(disk, "FriendlyName"));
                string busName = BusName(bus);
                string media = MediaName(Wmi.Int(disk, "MediaType"), busName, Wmi.Long(disk, "SpindleSpeed"));
                // A missing Size becomes 0, and that later gives a null capacityGB instead of 0.
                long capacity = Wmi.Long(disk, "Size") ?? 0L;

                ManagementBaseObject counter = null;
                // counter stays null when the disk has no DeviceId or has no counter entry.
                if (devId != null) counterByDevice.TryGetValue(devId, out counter);

                // SMART data is matched only for SATA drives. Other buses leave s null in Health.
                SataSmart.Entry smart = busName == "sata"
                    ? SataSmart.Match(smartTable, model, sataDriveCount)
                    : null;

                // At most one log is read, chosen by bus name. A read that throws becomes null
                // through Try, with a note, so Health falls back to counter or SMART values.
                var drive = new DriveData
                {
                    Nvme = busName == "nvme" ? Try(() => DriveLogs.ReadNvme(devId), log) : null,
                    Ata = busName == "sata" ? Try(() => DriveLogs.ReadAta(devId), log) : null
                };

                // Decimal gigabytes, rounded to the nearest whole number. For example,
                // 512110190592 bytes gives 512.11, which becomes 512.
                long? capacityGB = capacity > 0 ? (long?)Math.Round(capacity / 1000000000.0) : null;

                drives.Add(new JObj
                {
                    { "model", model },
                    { "vendor", VendorNames.DriveVendor(model) },
                    { "mediaType", media },
                    { "bus", busName },
                    { "capacityGB", capacityGB },
                    { "isSystemDisk", devId != null && systemDisks.Contains(devId) },
                    { "health", Health(model, Wmi.Int(disk, "HealthStatus"), media, capacityGB, counter, smart, drive, counterReason) },
                });
            }
            return drives;
        }

        /// <summary>
        /// Holds the optional NVMe health log and ATA statistics for one drive. Collect's bus
        /// checks exclude each other, so at most one of the two is set.
        /// </summary>
        private sealed class DriveData
        {
            public DriveLogs.NvmeHealth Nvme;
            public DriveLogs.AtaStatistics Ata;
        }

        // ─── egészségi állapot ──────────────────────────────────────
        private static JObj Health(string model, int? healthStatus, string media, long? capacityGB,
            ManagementBaseObject c, SataSmart.Entry s, DriveData drive, string counterReason)
        {
            // The starting status maps HealthStatus 0, 1 and 2 to ok, warning and failing, and
            // anything else, including null, to unknown. Later checks can only raise it: warn
            // lifts ok or unknown to warning, and the failing triggers overwrite it.
            var reasons = new List<string>();
            string status = healthStatus == 0 ? "ok"
                : healthStatus == 1 ? "warning"
                : healthStatus == 2 ? "failing" : "unknown";
            // warn never lowers a failing status. It always records its reason, even when the
            // status does not change.
            Action<string> warn = r =>
            {
                reasons.Add(r);
                if (status == "ok" || status == "unknown") status = "warning";
            };

            DriveLogs.NvmeHealth nvme = drive.Nvme;
            DriveLogs.AtaStatistics ata = drive.Ata;

            // Priority is the NVMe log, then ATA statistics, then the reliability counter, then
            // SMART. When an NVMe log exists, its value is used as is, with no fallback.
            long? powerOnHours = nvme != null
                ? nvme.PowerOnHours
                : ata?.PowerOnHours ?? Wmi.Long(c, "PowerOnHours") ?? s?.PowerOnHours;
            // For non-NVMe SSDs, SsdWear.WrittenGB combines the ATA sector count with the vendor
            // host-writes figure from SMART. Other media use the ATA DataWrittenGB directly.
            long? dataWrittenGB = nvme != null
                ? nvme.DataWrittenGB
                : media == "ssd" ? SsdWear.WrittenGB(ata?.SectorsWritten, SsdWear.HostWritesBytes(model, s)) : ata?.DataWrittenGB;

            // A kopás jelöltjei elsőbbségi sorrendben.
            var readings = new List<(int Value, string Source)>();
            if (nvme != null) readings.Add((nvme.PercentageUsed, "nvme_health_log"));
            if (media == "ssd")
            {
                var est = SsdWear.Estimate(model, s);
                // The estimate's Key is the wear percentage, and its Value is the SMART attribute
                // id, which is embedded in the source label.
                if (est.HasValue) readings.Add((est.Value.Key, "smart_attribute_" + est.Value.Value));
            }
            if (ata?.EnduranceUsedPct != null) readings.Add((ata.EnduranceUsedPct.Value, "ata_device_statistics"));
            // Positive drops zero and negative counter values, so a zero Wear from the counter is
            // never offered as a reading.
            int? counterWear = Positive(Wmi.Int(c, "Wear"));
            if (counterWear.HasValue) readings.Add((counterWear.Value, "storage_reliability_counter"));

            int? wear = null;
            string wearSource = null;
            // The first reading that passes WearPlausible wins, and later ones are ignored.
            // Example: if the NVMe value fails the check but the counter value passes, wearSource
            // becomes "storage_reliability_counter".
            foreach (var r in readings)
            {
                if (WearPlausible(r.Value, dataWrittenGB, capacityGB))
                {
                    wear = r.Value;
                    wearSource = r.Source;
                    break;
                }
            }
            // Volt jelölt, de egyik sem plauzibilis: a kopás ellenőrizetlen.
            bool wearUnverified = !wear.HasValue && readings.Count > 0;

            // Same priority as power-on hours, but each source falls through on null. The counter
            // temperature counts only when it is positive.
            int? temperature = nvme?.TemperatureC
                ?? ata?.TemperatureC ?? Positive(Wmi.Int(c, "Temperature")) ?? s?.TemperatureC;

            // For non-NVMe drives, this adds the uncorrected read and write errors from the
            // counter. The result is null only when both are missing.
            long? mediaErrors = nvme != null
                ? nvme.MediaErrors
                : Sum(Wmi.Long(c, "ReadErrorsUncorrected"), Wmi.Long(c, "WriteErrorsUncorrected"));
            long? reallocated = s?.Reallocated;
            long? pending = s?.Pending;
            long? offline = s?.OfflineUncorrectable;

            // These two checks overwrite any earlier status with failing, so they must stay before
            // the final ok promotion.
            if (s?.PredictFailure == true) { status = "failing"; reasons.Add("smart_predict_failure"); }
            // Any bit in mask 0x0C forces failing. Bit 0x01, or spare capacity below its
            // threshold, only warns.
            if (nvme != null && (nvme.CriticalWarning & 0x0C) != 0) { status = "failing"; reasons.Add("nvme_critical_warning"); }
            if (nvme != null && ((nvme.CriticalWarning & 0x01) != 0 || nvme.AvailableSparePct < nvme.AvailableSpareThresholdPct))
                warn("low_spare");
            // A null count is treated as zero, so a missing SMART entry never warns.
            if ((reallocated ?? 0) > 0) warn("reallocated_sectors");
            if ((pending ?? 0) > 0) warn("pending_sectors");
            if ((offline ?? 0) > 0) warn("uncorrectable_sectors");
            if ((mediaErrors ?? 0) > 0) warn("media_errors");

            // measured is true when any source beyond HealthStatus exists. If none of them raised
            // a warning, an unknown status then becomes ok.
            bool measured = c != null || s != null || nvme != null || ata != null;
            if (status == "unknown" && measured) status = "ok";
            // The reason for missing counters is reported only when nothing at all was measured.
            if (!measured && counterReason != null) reasons.Add(counterReason);

            // source names the highest-priority source present, even when some metrics came from
            // lower sources. The three wear fields are filled only for SSDs.
            return new JObj
            {
                { "status", status },
                { "source", nvme != null ? "nvme_health_log"
                          : ata != null ? "ata_device_statistics"
                          : c != null ? "storage_reliability_counter"
                          : s != null ? "smart" : "health_status" },
                { "powerOnHours", powerOnHours },
                { "percentageUsed", media == "ssd" ? wear : null },
                { "wearSource", media == "ssd" ? wearSource : null },
                { "wearUnverified", media == "ssd" && wearUnverified ? true : (object)null },
                { "dataWrittenGB", dataWrittenGB },
                { "powerCycles", nvme != null ? nvme.PowerCycles : ata?.PowerCycles },
                { "unsafeShutdowns", nvme != null ? (long?)nvme.UnsafeShutdowns : (object)null },
                { "availableSparePct", nvme != null ? (int?)nvme.AvailableSparePct : (object)null },
                { "temperatureC", temperature },
                { "mediaErrors", mediaErrors },
                { "reallocatedSectors", reallocated },
                { "pendingSectors", pending },
                { "reasons", reasons },
            };
        }

        /// <summary>
        /// Plauzibilis-e a kopásszám az írt adatmennyiséghez és a kapacitáshoz képest?
        /// </summary>
        private static bool WearPlausible(int wear, long? writtenGB, long? capacityGB)
        {
            // Values outside 0–255 are always rejected.
            if (wear < 0 || wear > 255) return false;
            // Without both data written and a positive capacity, only values up to 100 are
            // accepted.
            if (!writtenGB.HasValue || !capacityGB.HasValue || capacityGB <= 0) return wear <= 100;

            // Várható kopás %-ban, 150 teljes meghajtóírásnyi tűrést feltételezve;
            // háromszoros szorzóval és +10 pont ráhagyással.
            double expected = writtenGB.Value * 100.0 / (capacityGB.Value * 150.0);
            // Example: a 1000 GB drive with 30000 GB written gives expected = 3000000 / 150000 =
            // 20, so the limit is 70 and a wear value of 80 is rejected.
            if (wear > expected * 3 + 10) return false;
            // Ha a kapacitás több mint 200-szorosa ki van írva, a 0–1% nem hihető.
            if (wear <= 1 && writtenGB.Value > capacityGB.Value * 200L) return false;
            // Values above 100 pass here when the data written supports them.
            return true;
        }

        /// <summary> A SATA-meghajtók SMART-attribútumainak tábla-dumpja. </summary>
        public static List<string> SmartDump()
        {
            var lines = new List<string>();
            // This local log collects notes from the SMART read and the drive-log reads, and they
            // are printed at the end.
            var log = new CollectionLog();
            var table = SataSmart.Read(log);
            // This query is not wrapped in a try, so a failure here reaches the caller.
            var disks = Wmi.Query(Wmi.StorageNs, "MSFT_PhysicalDisk",
                new[] { "DeviceId", "Model", "FriendlyName", "BusType", "MediaType", "Size" })
                .Where(d => BusName(Wmi.Int(d, "BusType")) == "sata")
                .ToList();
            foreach (var d in disks)
            {
                string model = Text.Collapse(Wmi.Str(d, "Model") ?? Wmi.Str(d, "FriendlyName"));
                // disks holds only SATA drives here, so the count matches the one Collect passes
                // to Match.
                var entry = SataSmart.Match(table, model, disks.Count);
                lines.Add(model + " (PhysicalDrive" + Wmi.Str(d, "DeviceId") + ", MediaType=" + Wmi.Int(d, "MediaType") + ")");
                // Without a SMART entry, the drive gets only the header line and the hint.
                if (entry == null) { lines.Add("  nincs SMART-adat (rendszergazdaként fut?)"); continue; }
                lines.Add("  ID   akt. legr.  nyers");
                foreach (var a in entry.Attributes.OrderBy(x => x.Key))
                    lines.Add(string.Format("  {0,3}  {1,4} {2,5}  {3}", a.Key, a.Value.Current, a.Value.Worst, a.Value.Raw));
                var ata = Try(() => DriveLogs.ReadAta(Wmi.Str(d, "DeviceId")), log);
                if (ata != null) lines.Add(string.Format("  Device Statistics: üzemóra={0}, írt={1} GB, kopásjelző={2}%",
                    ata.PowerOnHours, ata.DataWrittenGB, ata.EnduranceUsedPct));
                // The vendor host-writes counter is in bytes. It is printed in GB next to the
                // value SsdWear.WrittenGB accepts.
                double? gyartoi = SsdWear.HostWritesBytes(model, entry);
                if (gyartoi.HasValue) lines.Add(string.Format("  gyártói írásszámláló: {0:F0} GB → elfogadott: {1} GB",
                    gyartoi.Value / 1e9, SsdWear.WrittenGB(ata?.SectorsWritten, gyartoi)));
                var forras = SsdWear.Estimate(model, entry);
                lines.Add("  keresett attribútumok: " + string.Join(", ", SsdWear.AttributesFor(model)) +
                    (forras.HasValue ? " → kopás " + forras.Value.Key + "% (a " + forras.Value.Value + ". attribútumból)" : " → nincs értelmezhető érték"));
            }
            foreach (var n in log.Notes) lines.Add("  megjegyzés: " + n["message"]);
            return lines;
        }

        /// <summary>
        /// Meghajtónapló olvasása; hiba esetén megjegyzést ír és null-t ad.
        /// </summary>
        private static T Try<T>(Func<T> read, CollectionLog log) where T : class
        {
            // Every exception becomes a null result plus a note. The class constraint is what
            // allows null as T.
            try { return read(); }
            catch (Exception ex) { log.Note("storage", "meghajtónapló: " + ex.Message); return null; }
        }

        // ─── kopásszámláló ──────────────────────────────────────────
        /// <summary>
        /// Eszköz szerint indexeli a megbízhatósági számlálókat. Elsődleges: közvetlen lekérdezés;
        /// rendszergazdaként tartalék: lemezenként GetRelated.
        /// </summary>
        private static Dictionary<string, ManagementBaseObject> ReliabilityCounters(
            IList<ManagementBaseObject> disks, CollectionLog log, bool elevated, out string reason)
        {
            var result = new Dictionary<string, ManagementBaseObject>();
            reason = null;

            try
            {
                // Counters are indexed by DeviceId. A later counter with the same DeviceId
                // overwrites the earlier one, and counters without an id are dropped.
                var counters = Wmi.Query(Wmi.StorageNs, "MSFT_StorageReliabilityCounter",
                    new[] { "DeviceId", "PowerOnHours", "Temperature", "Wear", "ReadErrorsUncorrected", "WriteErrorsUncorrected" });
                foreach (var c in counters)
                {
                    string devId = Wmi.Str(c, "DeviceId");
                    if (devId != null) result[devId] = c;
                }
            }
            catch (Exception ex) { log.Note("storage", "MSFT_StorageReliabilityCounter: " + ex.Message); }

            // The per-disk fallback runs only when the direct query gave nothing and the process
            // is elevated.
            if (result.Count == 0 && elevated)
            {
                foreach (var disk in disks)
                {
                    string devId = Wmi.Str(disk, "DeviceId");
                    if (devId == null) continue;
                    // GetRelated exists only on ManagementObject, so other result objects are
                    // skipped.
                    var cur = disk as ManagementObject;
                    if (cur == null) continue;
                    try
                    {
                        // Only the first related counter is kept for each disk.
                        foreach (ManagementBaseObject counter in cur.GetRelated("MSFT_StorageReliabilityCounter"))
                        {
                            result[devId] = counter;
                            break;
                        }
                    }
                    catch (Exception ex) { log.Note("storage", "GetRelated(MSFT_StorageReliabilityCounter): " + ex.Message); }
                }
            }

            // reason stays null once any counter was found. Otherwise it is "needs_elevation" when
            // not elevated and "unavailable" when elevated.
            if (result.Count == 0)
                reason = !elevated ? "needs_elevation" : "unavailable";
            return result;
        }

        /// <summary> A rendszer- és rendszerindító lemezek számai (MSFT_Disk.Number). </summary>
        private static HashSet<string> SystemDiskNumbers(CollectionLog log)
        {
            // Collect compares these strings with MSFT_PhysicalDisk DeviceId values, so both must
            // come out of Wmi.Str as the same text.
            var set = new HashSet<string>();
            try
            {
                foreach (var d in Wmi.Query(Wmi.StorageNs, "MSFT_Disk", new[] { "Number", "IsBoot", "IsSystem" }))
                {
                    bool boot = Wmi.Bool(d, "IsBoot") == true, sys = Wmi.Bool(d, "IsSystem") == true;
                    // A disk counts when IsBoot or IsSystem is exactly true; null flags count as
                    // false.
                    if (!(boot || sys)) continue;
                    string number = Wmi.Str(d, "Number");
                    if (number != null) set.Add(number);
                }
            }
            catch (Exception ex) { log.Note("storage", "MSFT_Disk: " + ex.Message); }
            return set;
        }

        // ─── tartalék: a Storage-névtér nélkül ──────────────────────
        private static List<JObj> CollectLegacy()
        {
            // This query is not guarded, so a failure here leaves Collect with an exception.
            var list = new List<JObj>();
            foreach (var d in Wmi.Query(Wmi.CimV2, "Win32_DiskDrive", new[] { "Model", "Size", "InterfaceType" }))
            {
                string iface = Wmi.Str(d, "InterfaceType");
                // USB is skipped without regard to case. No other interface type is excluded.
                if (string.Equals(iface, "USB", StringComparison.OrdinalIgnoreCase)) continue;
                long size = Wmi.Long(d, "Size") ?? 0;
                // Fields this class does not provide are set to null, and health is always unknown
                // with the reason "legacy_api".
                list.Add(new JObj
                {
                    { "model", Text.Collapse(Wmi.Str(d, "Model")) },
                    { "mediaType", null }, // ebből a névtérből nem adódik — valódi „ismeretlen”
                    { "bus", null },
                    { "capacityGB", size > 0 ? (long?)Math.Round(size / 1000000000.0) : null },
                    { "isSystemDisk", null },
                    { "health", new JObj { { "status", "unknown" }, { "source", "none" }, { "reasons", new List<string> { "legacy_api" } } } },
                });
            }
            return list;
        }

        // ─── típusértékek fejtése ───────────────────────────────────
        private static string BusName(int? b)
        {
            // Unlisted or missing bus types give null, so they match neither "sata" nor "nvme" in
            // Collect.
            if (!b.HasValue) return null;
            switch (b.Value)
            {
                case 17: return "nvme";
                case 3: case 11: return "sata";
                case 8: return "raid";
                case 10: return "sas";
                case 1: return "scsi";
                case 12: return "sd";
                case 13: return "emmc";
                case 18: return "scm";
                case 19: return "ufs";
                default: return null;
            }
        }

        /// <summary>
        /// SSD vagy HDD: a MediaType alapján, ha az ismeretlen, a busz és a forgási sebesség alapján.
        /// </summary>
        private static string MediaName(int? mediaType, string bus, long? spindleSpeed)
        {
            // A known MediaType wins regardless of bus or spindle speed.
            switch (mediaType ?? -1)
            {
                case 3: return "hdd";
                case 4: return "ssd";
                case 5: return "scm";
            }
            // Ismeretlen MediaType: NVMe, eMMC és UFS nem forgó meghajtó.
            if (bus == "nvme" || bus == "emmc" || bus == "ufs") return "ssd";
            // Spindle speed 0 means SSD. Null, negative and uint.MaxValue or above give null.
            if (spindleSpeed == 0) return "ssd";
            // Example: a null MediaType on SATA with spindle speed 7200 gives "hdd".
            if (spindleSpeed > 0 && spindleSpeed < uint.MaxValue) return "hdd";
            return null;
        }

        /// <summary>
        /// Zero, negative and null all become null, so those values let the caller's ?? chains fall
        /// through.
        /// </summary>
        private static int? Positive(int? v) { return v.HasValue && v.Value > 0 ? v : null; }
        private static long? Sum(long? a, long? b)
        {
            // Example: 3 and null give 3, and null and null give null.
            return (a.HasValue || b.HasValue) ? (long?)((a ?? 0) + (b ?? 0)) : null;
        }
    }
}
