/*
 * Checks the Hungarian text of ReportFormatter and the Insights list against one hand-made report.
 * A second test strips each trigger to show that a quiet report yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using BririDor.Hardware.Json;
using BririDor.Hardware.Windows.Presentation;
using Xunit;

namespace BririDor.Hardware.Tests
{
    public class ReportPresentationTests
    {
        /// <summary>
        /// Rated at 3200 MT/s but configured to 2666, which is what causes the memory speed tip.
        /// </summary>
        private static JObj Module() => new JObj
        {
            { "sizeMB", 8192L }, { "type", "DDR4" }, { "speedMTs", 3200 }, { "configuredSpeedMTs", 2666 },
            { "manufacturer", "Kingston" }, { "partNumber", "KF432C16BB/8" },
        };

        /// <summary>
        /// Each block is set to set off exactly one insight: a warning disk, slow-running memory, a
        /// worn battery, a failed Windows 11 check and an unelevated run with a disk that needs
        /// elevation.
        /// </summary>
        private static JObj Report() => new JObj
        {
            { "source", new JObj { { "version", "0.8.0" }, { "elevated", false } } },
            { "system", new JObj { { "formFactor", "laptop" }, { "customBuild", false }, { "manufacturer", "LENOVO" }, { "model", "20S0" }, { "family", "ThinkPad T14 Gen 1" } } },
            { "cpus", new List<JObj> { new JObj { { "name", "Intel(R) Core(TM) i5-10210U CPU @ 1.60GHz" }, { "cores", 4 }, { "threads", 8 } } } },
            { "memory", new JObj { { "totalMB", 16384L }, { "slotsUsed", 2 }, { "slotsTotal", 2 }, { "modules", new List<JObj> { Module(), Module() } } } },
            { "storage", new List<JObj>
                {
                    new JObj
                    {
                        { "model", "Samsung SSD 860 EVO 500GB" }, { "vendor", "Samsung" }, { "mediaType", "ssd" }, { "bus", "sata" },
                        { "capacityGB", 500L }, { "isSystemDisk", true },
                        { "health", new JObj { { "status", "warning" }, { "percentageUsed", 7 }, { "reallocatedSectors", 8L }, { "reasons", new List<string> { "reallocated_sectors" } } } },
                    },
                    new JObj
                    {
                        { "model", "ST1000DM003-1CH162" }, { "vendor", "Seagate" }, { "mediaType", "hdd" }, { "bus", "sata" },
                        { "capacityGB", 1000L }, { "isSystemDisk", false },
                        { "health", new JObj { { "status", "unknown" }, { "reasons", new List<string> { "needs_elevation" } } } },
                    },
                }
            },
            { "battery", new JObj { { "count", 1 }, { "designWh", 50.0 }, { "fullChargeWh", 36.0 }, { "healthPct", 72 }, { "cycleCount", 410L } } },
            { "os", new JObj { { "name", "Windows 11 Pro" }, { "version", "23H2" }, { "build", "22631.4317" }, { "activation", "activated" } } },
            { "windows11", new JObj { { "eligible", false }, { "checks", new JObj { { "cpu", "pass" }, { "tpm", "fail" }, { "secureBoot", "pass" }, { "ramGB", "pass" }, { "storageGB", "pass" } } } } },
            { "collection", new JObj { { "durationMs", 2350L }, { "errors", new List<JObj>() }, { "notes", new List<JObj>() } } },
        };

        [Fact]
        public void FormatterRendersTheReport()
        {
            var r = Report();
            // "LENOVO" comes out as "Lenovo", and model and family are joined with a middle dot.
            Assert.Equal("Lenovo 20S0 · ThinkPad T14 Gen 1", ReportFormatter.MachineName(r));
            // 16384 MB gives 16 GB, two 8192 MB modules give "2 × 8 GB", and the configured 2666
            // is shown, not the rated 3200.
            Assert.Equal("16 GB DDR4 2666 MT/s (2 × 8 GB, 2/2 foglalat)", ReportFormatter.Memory(r));
            Assert.Equal("Nem kompatibilis", ReportFormatter.Win11(r, out var eligible));
            Assert.False(eligible);
            // 36 of 50 Wh matches the 72% health.
            Assert.Equal("72% kapacitás, 36 / 50 Wh, 410 töltési ciklus", ReportFormatter.Battery(r));

            var disks = ReportFormatter.Disks(r);
            Assert.Equal("Samsung SSD 860 EVO 500GB", disks[0].Title);
            // Only reallocatedSectors makes a problem line; percentageUsed shows up as wear in the
            // details instead.
            Assert.Equal(new[] { "8 áthelyezett szektor" }, disks[0].Problems);
            Assert.Contains("kopás 7%", disks[0].Details);
            Assert.False(disks[0].NeedsElevation);
            // The needs_elevation reason sets the flag, and an unknown status lists no problems.
            Assert.True(disks[1].NeedsElevation);
            Assert.Empty(disks[1].Problems);
        }

        [Fact]
        public void InsightsNameWhatTheSellerCanAct()
        {
            var insights = Insights.From(Report());

            // Order matters: disk, memory, battery, Windows 11, then elevation.
            Assert.Equal(new[] { "warning", "tip", "warning", "info", "tip" }, insights.Select(i => i.Level));
            Assert.Equal("Samsung SSD 860 EVO 500GB: figyelmeztetés", insights[0].Title);
            Assert.StartsWith("8 áthelyezett szektor.", insights[0].Text);
            // The tip names both the rated and the configured speed.
            Assert.Contains("3200 MT/s", insights[1].Text);
            Assert.Contains("2666 MT/s", insights[1].Text);
            Assert.Equal("Az akkumulátor kapacitása 72%", insights[2].Title);
            Assert.StartsWith("Nem felel meg: tpm 2.0.", insights[3].Text);
            // Only the last insight carries an action.
            Assert.Equal("elevate", insights[4].Action);
        }

        [Fact]
        public void QuietReportGivesNoInsights()
        {
            var r = Report();
            // The replacement has no version key, so the insights don't depend on it.
            r["source"] = new JObj { { "elevated", true } };
            r["storage"] = null;
            ((JObj)r["battery"])["healthPct"] = 95;
            ((JObj)r["windows11"])["eligible"] = null;
            foreach (var m in (List<JObj>)((JObj)r["memory"])["modules"]) m["configuredSpeedMTs"] = 3200;

            // Elevated, no storage, 95% battery, unknown eligibility and memory at its rated speed
            // together remove every trigger.
            Assert.Empty(Insights.From(r));
        }
    }
}
