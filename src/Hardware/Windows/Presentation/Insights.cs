using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Presentation
{
    /// <summary>
    /// Proactive, seller-focused observations. Every insight names a concrete fact from the
    /// scan and, wherever one exists, the action that resolves it. The point is not to report
    /// data but to turn it into something the person writing the ad can act on.
    /// </summary>
    internal static class Insights
    {
        public static List<Insight> From(JObj r)
        {
            var list = new List<Insight>();

            // Only disks flagged warning or failing produce an insight; failing maps to the danger
            // level.
            foreach (var d in ReportFormatter.Disks(r).Where(d => d.Status == "warning" || d.Status == "failing"))
                list.Add(new Insight
                {
                    Level = d.Status == "failing" ? "danger" : "warning",
                    Title = d.Title + ": " + d.StatusText,
                    Text = (d.Problems.Count > 0 ? Capitalize(string.Join(", ", d.Problems)) + ". " : "")
                           + "Ezt a meghajtó maga jelzi; a hirdetés hardverjelentésében is megjelenik.",
                });

            if (MemorySpeedGap(r, out int rated, out int configured))
                list.Add(new Insight
                {
                    Level = "tip",
                    Title = "A memória lassabban fut a névlegesnél",
                    Text = $"A modulok névlegesen {rated} MT/s-esek, de most {configured} MT/s-en futnak. "
                           + "Ha az alaplap támogatja, kapcsold be a BIOS-ban az XMP / DOCP / EXPO profilt – "
                           + "így a gép gyorsabb, és a hirdetésben is jobban mutat.",
                });

            var battery = r["battery"] as JObj;
            // Only an integer health value counts; a missing battery or a value of another type
            // adds no insight.
            if (battery != null && battery["healthPct"] is int health && health < 80)
                list.Add(new Insight
                {
                    Level = "warning",
                    Title = $"Az akkumulátor kapacitása {health}%",
                    Text = "Használt laptopnál ez az egyik első kérdés. Írd bele a hirdetésbe, vagy számolj vele az árnál.",
                });

            // Not eligible for Windows 11 → buyers watch for this, so it is worth saying.
            ReportFormatter.Win11(r, out bool? w11);
            // A null result means eligibility is unknown and stays silent; only a definite false
            // is reported.
            if (w11 == false)
            {
                // Only checks with result "fail" are listed, lowercased to sit inside the
                // sentence.
                var fail = string.Join(", ", ReportFormatter.Win11Checks(r).Where(c => c.Result == "fail").Select(c => c.Name.ToLowerInvariant()));
                list.Add(new Insight
                {
                    Level = "info",
                    Title = "Hivatalosan nem futtat Windows 11-et",
                    Text = "Nem felel meg: " + fail + ". A Windows 10 támogatása lejárt, ezt a vevők figyelik – az árazásnál érdemes számolni vele.",
                });
            }

            if ((r["os"] as JObj)?["activation"] as string == "not_activated")
                list.Add(new Insight
                {
                    Level = "info",
                    Title = "A Windows nincs aktiválva",
                    Text = "Eladásnál ezt jelezni kell, vagy aktivált rendszerrel érdemes átadni a gépet.",
                });

            // Admin offer — only worth showing when elevation would actually change something.
            if (!ReportFormatter.Elevated(r) && ReportFormatter.Disks(r).Any(d => d.NeedsElevation))
                list.Add(new Insight
                {
                    Level = "tip",
                    Title = "Részletes meghajtóállapot",
                    Text = "Rendszergazdaként futtatva a meghajtók üzemórája, kopása, hőmérséklete és SMART-adatai is bekerülnek. A vevők ezt különösen értékelik.",
                    Action = "elevate",
                });

            var errors = ReportFormatter.Errors(r);
            if (errors.Count > 0)
                list.Add(new Insight
                {
                    Level = "info",
                    Title = "Néhány adatot nem sikerült beolvasni",
                    Text = string.Join("; ", errors),
                });

            return list;
        }

        /// <summary>
        /// True when the lowest rated speed read from the modules' part numbers is at least
        /// 200 MT/s above the lowest speed the modules are configured to run at.
        /// </summary>
        private static bool MemorySpeedGap(JObj r, out int rated, out int configured)
        {
            rated = 0;
            configured = 0;
            var modules = ReportFormatter.Items((r["memory"] as JObj)?["modules"]).ToList();
            if (modules.Count == 0) return false;

            var configuredSpeeds = modules
                .Select(m => (m["configuredSpeedMTs"] as int?) ?? (m["speedMTs"] as int?))
                .Where(s => s.HasValue).Select(s => s.Value).ToList();
            var ratedSpeeds = modules
                .Select(m => RatedSpeedFromPartNumber(m["partNumber"] as string))
                .Where(s => s.HasValue).Select(s => s.Value).ToList();
            // Without a rated speed from at least one part number there is nothing to compare
            // against, so no tip appears.
            if (configuredSpeeds.Count == 0 || ratedSpeeds.Count == 0) return false;

            // The minimums are compared because mixed modules run together at the speed of the
            // slowest, so the weakest module decides both sides.
            configured = configuredSpeeds.Min();
            rated = ratedSpeeds.Min();
            // Ignores gaps under 200 MT/s; with the minimums 3200 rated and 2933 configured the
            // gap is 267, so the tip appears, while 2400 against 2400 gives none.
            return rated >= configured + 200;
        }

        /// <summary>
        /// The rated speed encoded in a module's part number: KF-/HX- styles (KF432C16 → 3200),
        /// BL…G…C… styles (BL8G32C16 → 3200) and part numbers that carry the speed as a
        /// four-digit number before the CAS code.
        /// </summary>
        internal static int? RatedSpeedFromPartNumber(string partNumber)
        {
            if (string.IsNullOrEmpty(partNumber)) return null;
            var p = partNumber.ToUpperInvariant();
            // The digit after the prefix is the memory generation; the next two digits are the
            // speed in hundreds, so 32 becomes 3200.
            var m = Regex.Match(p, @"(?:KF|HX)[345](\d{2})C\d{2}");
            // Prefix patterns are tried first so their two-digit speed is not read by the generic
            // four-digit pattern.
            if (m.Success) return int.Parse(m.Groups[1].Value) * 100;
            m = Regex.Match(p, @"BL\d+G(\d{2})C\d{2}");
            if (m.Success) return int.Parse(m.Groups[1].Value) * 100;
            // Lookbehind stops a longer digit run from matching mid-number; the first digit 2–8
            // limits this to speeds 2000–8999 MT/s.
            m = Regex.Match(p, @"(?<!\d)([2-8]\d{3})C\d{2}");
            if (m.Success) return int.Parse(m.Groups[1].Value);
            return null;
        }

        private static string Capitalize(string s)
        {
            // Uppercases only the first letter using the Hungarian culture and leaves the rest
            // unchanged.
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0], ReportFormatter.Hu) + s.Substring(1);
        }
    }
}
