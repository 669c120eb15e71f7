using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;
using BririDor.Hardware.Windows.Collectors;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// The whole scan. Each collector runs on its own: one that throws leaves its block null and
    /// an entry in collection.errors, and the scan goes on.
    /// </summary>
    internal sealed class ReportBuilder
    {
        public const string Version = "0.8.0";

        /// <summary>
        /// System makers that are board makers: on a desktop their name means a self-built PC.
        /// </summary>
        private static readonly Regex BoardMakers = new Regex(
            @"^(ASUSTeK|ASUS|Micro-Star|MSI|Gigabyte|ASRock|Biostar|EVGA|Supermicro)\b", RegexOptions.IgnoreCase);

        public JObj Build()
        {
            var watch = Stopwatch.StartNew();
            var log = new CollectionLog();
            var errors = new List<JObj>();
            bool elevated = Elevation.IsElevated;

            T Run<T>(string block, Func<T> collect) where T : class
            {
                try { return collect(); }
                catch (Exception e)
                {
                    errors.Add(new JObj { { "collector", block }, { "error", e.GetType().Name }, { "message", e.Message } });
                    return null;
                }
            }

            var report = new JObj
            {
                { "source", new JObj { { "version", Version }, { "elevated", elevated } } },
                { "system", Run("system", () => Classify(SystemInfo.Collect(log))) },
                { "motherboard", Run("motherboard", SystemInfo.CollectMotherboard) },
                { "cpus", Run("cpus", CpuInfo.Collect) },
                { "memory", Run("memory", MemoryInfo.Collect) },
                { "gpus", Run("gpus", () => GpuInfo.Collect(log)) },
                { "storage", Run("storage", () => StorageInfo.Collect(log, elevated)) },
                { "battery", Run("battery", () => BatteryInfo.Collect(log)) },
                { "displays", Run("displays", () => DisplayInfo.Collect(log)) },
                { "os", Run("os", () => OsInfo.Collect(log)) },
                { "network", Run("network", NetworkInfo.Collect) },
            };
            report["windows11"] = Run("windows11", () => Windows11Check.Evaluate(report));
            report["collection"] = new JObj
            {
                { "durationMs", watch.ElapsedMilliseconds },
                { "errors", errors },
                { "notes", log.Notes },
            };
            return report;
        }

        /// <summary>
        /// Fills formFactor and customBuild, which SystemInfo leaves null, and drops _pcSystemType.
        /// </summary>
        private static JObj Classify(JObj system)
        {
            var formFactor = FormFactor(system["chassisTypes"] as List<int>, system["_pcSystemType"] as int?);
            system["formFactor"] = formFactor;
            system["customBuild"] = CustomBuild(formFactor, system["manufacturer"] as string, system["model"] as string);
            system.Remove("_pcSystemType");
            return system;
        }

        /// <summary>
        /// The first SMBIOS chassis type that names a form; PCSystemType when none does.
        /// </summary>
        internal static string FormFactor(List<int> chassisTypes, int? pcSystemType)
        {
            foreach (var t in chassisTypes ?? new List<int>())
            {
                switch (t)
                {
                    case 3: case 4: case 5: case 6: case 7: case 15: case 16: case 24: return "desktop";
                    case 8: case 9: case 10: case 11: case 14: case 30: case 31: case 32: return "laptop";
                    case 13: return "aio";
                    case 35: case 36: return "mini";
                    case 17: case 23: case 28: return "server";
                }
            }
            switch (pcSystemType)
            {
                case 1: case 3: case 6: return "desktop";
                case 2: case 8: return "laptop";
                case 4: case 5: case 7: return "server";
                default: return null;
            }
        }

        /// <summary>
        /// A desktop with no maker or model, or with a board maker's name, was put together by hand.
        /// </summary>
        internal static bool CustomBuild(string formFactor, string manufacturer, string model) =>
            formFactor == "desktop" && (manufacturer == null || model == null || BoardMakers.IsMatch(manufacturer));
    }
}
