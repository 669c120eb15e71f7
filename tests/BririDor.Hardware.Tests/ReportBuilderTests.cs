/*
 * Runs the real ReportBuilder and the formatters over its result, then checks Windows 11
 * eligibility, CPU naming rules and form factor rules on hand-made inputs. The Machine helper
 * builds only the blocks Windows11Check reads.
 */
using System.Collections.Generic;
using System.Linq;
using BririDor.Hardware.Json;
using BririDor.Hardware.Windows;
using BririDor.Hardware.Windows.Collectors;
using BririDor.Hardware.Windows.Presentation;
using Xunit;

namespace BririDor.Hardware.Tests
{
    public class ReportBuilderTests
    {
        [Fact]
        public void BuildGivesEveryBlockAndAnErrorForEachMissingOne()
        {
            // Blocks may be null when their collector fails, so the later assertions must hold on
            // a partial report.
            var r = new ReportBuilder().Build();

            // The block order is pinned, not just the set of keys.
            Assert.Equal(new[] { "source", "system", "motherboard", "cpus", "memory", "gpus", "storage", "battery", "displays", "os", "network", "windows11", "collection" },
                r.Select(kv => kv.Key));
            var collection = (JObj)r["collection"];
            // IsType is exact: a duration stored as int would fail here.
            Assert.IsType<long>(collection["durationMs"]);
            var failed = ((List<JObj>)collection["errors"]).Select(e => (string)e["collector"]).ToList();
            // Only one direction is checked: every null block must name its collector in errors,
            // but an error may also stand beside a non-null block.
            foreach (var kv in r.Where(kv => kv.Value == null))
                Assert.Contains(kv.Key, failed);
            // The version string is pinned here and changes with each release.
            Assert.Equal("0.8.0", ((JObj)r["source"])["version"]);

            // What MainWindow.Render and the JSON view call.
            Assert.NotNull(ReportFormatter.MachineName(r));
            ReportFormatter.MachineSubtitle(r);
            ReportFormatter.Cpus(r);
            ReportFormatter.Memory(r);
            ReportFormatter.Gpus(r);
            ReportFormatter.Disks(r);
            ReportFormatter.Network(r);
            ReportFormatter.Os(r);
            ReportFormatter.Win11Checks(r);
            ReportFormatter.DurationSeconds(r);
            Insights.From(r);
            JsonWriter.Serialize(r, indent: true);
        }

        /// <summary>
        /// secureBootCapable is true only for "uefi" and null otherwise, and memory is null when
        /// memoryMB is null. The 32 GB disk is not the system disk, so the storage check must read
        /// the second one.
        /// </summary>
        private static JObj Machine(string cpu, string tpm, string firmware, long? memoryMB, long? systemDiskGB) => new JObj
        {
            { "system", new JObj
                {
                    { "firmware", new JObj { { "type", firmware }, { "secureBootCapable", firmware == "uefi" ? true : (object)null } } },
                    { "tpm", new JObj { { "present", tpm != null }, { "specVersion", tpm } } },
                }
            },
            { "cpus", new List<JObj> { new JObj { { "name", cpu } } } },
            { "memory", memoryMB.HasValue ? new JObj { { "totalMB", memoryMB } } : null },
            { "storage", new List<JObj>
                {
                    new JObj { { "capacityGB", 32L }, { "isSystemDisk", false } },
                    new JObj { { "capacityGB", systemDiskGB }, { "isSystemDisk", true } },
                }
            },
        };

        [Fact]
        public void Windows11EligibilityFollowsTheChecks()
        {
            var ok = Windows11Check.Evaluate(Machine("Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz", "2.0", "uefi", 8192, 256));
            Assert.Equal(true, ok["eligible"]);

            // Only the fourth check passes: 4096 MB meets 4 GB, while the i7-2600, the missing
            // TPM, BIOS firmware and the 60 GB system disk fail.
            var old = Windows11Check.Evaluate(Machine("Intel(R) Core(TM) i7-2600 CPU @ 3.40GHz", null, "bios", 4096, 60));
            Assert.Equal(false, old["eligible"]);
            var checks = (JObj)old["checks"];
            Assert.Equal(new object[] { "fail", "fail", "fail", "pass", "fail" }, checks.Select(c => c.Value));

            // Missing memory makes ramGB "unknown", and with no failing check eligible is null
            // rather than false.
            var unknown = Windows11Check.Evaluate(Machine("AMD Ryzen 5 3600 6-Core Processor", "2.0", "uefi", null, 512));
            Assert.Null(unknown["eligible"]);
            Assert.Equal("unknown", ((JObj)unknown["checks"])["ramGB"]);

            // A TPM that is present but 1.2 still fails, and one failure makes eligible false.
            var tpm12 = Windows11Check.Evaluate(Machine("AMD Ryzen 5 3600 6-Core Processor", "1.2", "uefi", 16384, 512));
            Assert.Equal("fail", ((JObj)tpm12["checks"])["tpm"]);
            Assert.Equal(false, tpm12["eligible"]);
        }

        [Fact]
        public void CpuRulesByName()
        {
            Assert.True(Windows11Check.CpuSupported("Intel(R) Core(TM) i7-10700K CPU @ 3.80GHz"));
            Assert.True(Windows11Check.CpuSupported("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz"));
            Assert.True(Windows11Check.CpuSupported("Intel(R) Core(TM) Ultra 7 155H"));
            Assert.False(Windows11Check.CpuSupported("Intel(R) Core(TM) i7-7700HQ CPU @ 2.80GHz"));
            Assert.False(Windows11Check.CpuSupported("Intel(R) Core(TM) i5-520M CPU @ 2.40GHz"));
            Assert.True(Windows11Check.CpuSupported("AMD Ryzen 7 PRO 4750U with Radeon Graphics"));
            Assert.False(Windows11Check.CpuSupported("AMD Ryzen 5 1600 Six-Core Processor"));
            // The result is three-valued: null for a name the rules don't place and for null, true
            // or false for a known generation.
            Assert.Null(Windows11Check.CpuSupported("Intel(R) Pentium(R) CPU G4560 @ 3.50GHz"));
            Assert.Null(Windows11Check.CpuSupported(null));
        }

        [Fact]
        public void FormFactorAndCustomBuildRules()
        {
            // Chassis types first (Other, then Notebook); PCSystemType when none names a form.
            Assert.Equal("laptop", ReportBuilder.FormFactor(new List<int> { 1, 10 }, 1));
            Assert.Equal("aio", ReportBuilder.FormFactor(new List<int> { 13 }, 1));
            Assert.Equal("mini", ReportBuilder.FormFactor(new List<int> { 35 }, null));
            // Chassis type 2 names no form, so PCSystemType 1 gives desktop; at 648 the same
            // chassis with 0 gives null.
            Assert.Equal("desktop", ReportBuilder.FormFactor(new List<int> { 2 }, 1));
            Assert.Equal("server", ReportBuilder.FormFactor(null, 4));
            Assert.Null(ReportBuilder.FormFactor(new List<int> { 2 }, 0));

            // A desktop with no manufacturer, or with a board maker and a board model number,
            // counts as custom; a brand desktop or any laptop does not.
            Assert.True(ReportBuilder.CustomBuild("desktop", null, "B550 AORUS ELITE"));
            Assert.True(ReportBuilder.CustomBuild("desktop", "Micro-Star International Co., Ltd.", "MS-7C56"));
            Assert.False(ReportBuilder.CustomBuild("desktop", "Dell Inc.", "OptiPlex 7070"));
            Assert.False(ReportBuilder.CustomBuild("laptop", "ASUSTeK COMPUTER INC.", "ROG Strix G15"));
        }
    }
}
