/*
 * Turns a scan report held in a JObj into short Hungarian display strings and line objects for the
 * UI blocks. Most methods take the report root, read fields by key with `as` casts or type
 * patterns, and skip a field or return null when it is missing or has another type. The shared
 * helpers at the end (Join, Items, Clean, ShortVendor, Capacity, Gb) do the cleanup and unit
 * conversion for every section. Join returns null when no parts are left, so callers can chain
 * `??` fallbacks. Disks and Win11Checks build DiskLine and CheckLine rows whose raw Status,
 * Problems and Result codes Insights also reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Presentation;

/// <summary>
/// A <see cref="JObj"/>-ból a UI blokkjai által megjelenített rövid és emberi
/// nyelvű értékeket készíti el.
///
/// A riportban csak a formális modell van (<c>formFactor</c>, <c>health.status</c> és
/// a többi kód).  Itt ezeket fordítjuk emberi szöveggé.
/// </summary>
internal static class ReportFormatter
{
    /// <summary>
    /// All number formatting here uses this culture, so decimals print with a comma; Insights also
    /// uses it to capitalise text.
    /// </summary>
    public static readonly CultureInfo Hu = CultureInfo.GetCultureInfo("hu-HU");

    // ---- dashboard / rendszer ---------------------------------------

    /// <summary>A gép neve, pl. „Lenovo ThinkPad T14” vagy „Egyedi összeállítás”.</summary>
    public static string MachineName(JObj r)
    {
        var sys = SystemBlock(r);
        if (sys == null) return "Ismeretlen gép";
        // The custom-build flag takes priority over any manufacturer and model fields that are
        // present.
        if (sys["customBuild"] as bool? == true) return "Egyedi összeállítás";

        var model = sys["model"] as string;
        var family = sys["family"] as string;

        // Join drops a null vendor or model, so name is null only when both are missing. The
        // family is appended only when a model exists and does not already contain it (ignoring
        // case), so name is never null after that append.
        var name = Join(" ", ShortVendor(sys["manufacturer"] as string), model);
        // Ne duplázzuk a sorozatot, ha a modell már tartalmazza.
        if (family != null && model != null && model.IndexOf(family, System.StringComparison.OrdinalIgnoreCase) < 0)
            name += " · " + family;

        return name ?? "Ismeretlen gép";
    }

    /// <summary>Az alcím: forma, alaplap (egyedi gépnél), OS.</summary>
    public static string MachineSubtitle(JObj r)
    {
        var sys = SystemBlock(r);
        // The form-factor phrase is always added first, even when null, because the Join at the
        // end removes null entries.
        var parts = new List<string> { FormFactorLong(sys?["formFactor"] as string) };
        if (sys?["customBuild"] as bool? == true)
        {
            // The motherboard appears only for custom builds.
            var mb = Motherboard(r);
            if (mb != null) parts.Add(mb + " alaplap");
        }
        parts.Add((r["os"] as JObj)?["name"] as string);
        return Join(" · ", parts.ToArray());
    }

    /// <summary>A forma-tényező rövid, kisbetűs neve.</summary>
    public static string FormFactorShort(JObj r)
    {
        return (SystemBlock(r)?["formFactor"] as string) switch
        {
            "desktop" => "asztali",
            "laptop" => "laptop",
            "aio" => "all-in-one",
            "mini" => "mini PC",
            "server" => "szerver",
            _ => null,
        };
    }

    // ---- processzor --------------------------------------------------

    public static List<string> Cpus(JObj r) => Items(r["cpus"]).Select(c =>
    {
        var parts = new List<string>();
        if (c["cores"] != null && c["threads"] != null)
            parts.Add($"{c["cores"]} mag / {c["threads"]} szál");
        // Converts MHz to GHz with one or two decimals: 2900 gives "2,9 GHz" and 3250 gives "3,25
        // GHz".
        if (c["baseClockMHz"] is int mhz && mhz > 0)
            parts.Add((mhz / 1000.0).ToString("0.0#", Hu) + " GHz");
        if (c["socket"] is string socket)
            parts.Add(socket + " foglalat");

        // When the name is missing, Clean returns null and the row holds only the detail suffix.
        return Clean(c["name"] as string) + (parts.Count > 0 ? " – " + string.Join(", ", parts) : "");
    }).ToList();

    /// <summary>Az első processzor tisztított neve, pl. „Ryzen 7 7735HS”.</summary>
    public static string CpuShort(JObj r)
    {
        // Reads only the first CPU entry and returns null when there are none.
        var first = Items(r["cpus"]).FirstOrDefault();
        return Clean(first?["name"] as string);
    }

    // ---- GPU ----------------------------------------------------------

    /// <summary>
    /// A GPU tisztított neve. Ha a kártya gyártója nem a chip gyártója, a kártya
    /// gyártóját tesszük a név elé.
    /// </summary>
    public static string GpuName(JObj g)
    {
        var name = Clean(g["name"] as string);
        if (name is null) return null;

        // A kártya gyártója eltérhet a chip gyártójától; ilyenkor a chip
        // gyártójának nevét levesszük a név elejéről.
        var actual = g["boardVendor"] as string;
        // The check against the three chip-maker names is exact and case-sensitive, while removing
        // the leading chip-maker word ignores case. For example, a board vendor "Vendor" with the
        // name "Intel Arc X" gives "Vendor Arc X".
        if (actual != null && actual != "NVIDIA" && actual != "AMD" && actual != "Intel")
            return actual + " " + Regex.Replace(name, "^(NVIDIA|AMD|Intel)\\s+", "", RegexOptions.IgnoreCase);

        return name;
    }

    // ---- tároló -------------------------------------------------------

    /// <summary>
    /// A gyártó + modell nevének összeállítása.
    ///
    /// A gyártó is a modell részeként jön vissza, ezért nem fűzhetjük simán össze
    /// (a „WDC WDC10EZEX” és a „WDC SanDisk …” eredményével). Ha a modell már a
    /// gyártóval kezdődik, azt nem duplázzuk.
    /// </summary>
    public static string DiskName(string vendor, string model)
    {
        // If only one of the two names is present, that name is returned as it is. If both are
        // null, the result is null and Disks replaces it with a fixed label.
        if (model == null) return vendor;
        if (vendor == null) return model;

        // Removes at most one listed brand token at the start of the model, together with the
        // spaces or underscores after it, so "<brand>_X100" becomes "X100".
        var rest = Regex.Replace(model,
            "^(WDC|KINGSTON|SAMSUNG|TOSHIBA|KIOXIA|INTEL|SANDISK|HGST|HITACHI|ADATA|SEAGATE|CRUCIAL|MICRON"
            + "|LEXAR|PNY|CORSAIR|TRANSCEND|PATRIOT|APACER|GOODRAM|VERBATIM|PLEXTOR|MAXTOR|NETAC|HIKVISION)[\\s_]+",
            "", RegexOptions.IgnoreCase);

        // The vendor is added in front unless the remaining text already starts with it. For
        // example, vendor "Foo" with model "Foo 500" stays "Foo 500".
        return rest.StartsWith(vendor, System.StringComparison.OrdinalIgnoreCase) ? rest : vendor + " " + rest;
    }

    public static List<string> Gpus(JObj r) => Items(r["gpus"]).Select(g =>
    {
        var name = GpuName(g) ?? "Ismeretlen GPU";
        // VRAM is shown only when it is stored as an int. Gb converts from MiB, so 8192 becomes
        // "8".
        var vram = g["vramMB"] is int mb ? " – " + Gb(mb) + " GB" : "";
        var kind = (g["kind"] as string) switch
        {
            "discrete" => " (dedikált)",
            "integrated" => " (integrált)",
            _ => "",
        };
        return name + vram + kind;
    }).ToList();

    public static string GpuShort(JObj r)
    {
        var gpus = Items(r["gpus"]).ToList();
        // Uses the first discrete GPU and falls back to the first GPU of any kind.
        var g = gpus.FirstOrDefault(x => (x["kind"] as string) == "discrete") ?? gpus.FirstOrDefault();
        if (g == null) return null;
        var name = GpuName(g);
        var vram = g["vramMB"] is int mb ? " " + Gb(mb) + " GB" : "";
        return name + vram;
    }

    // ---- memória ------------------------------------------------------

    public static string Memory(JObj r)
    {
        var mem = r["memory"] as JObj;
        if (mem == null) return null;

        var modules = Items(mem["modules"]).ToList();
        var head = new List<string>();
        // The total must be stored as a long, while the module speeds are read as ints. For
        // example, 16384 becomes "16 GB".
        if (mem["totalMB"] is long total) head.Add(Gb(total) + " GB");

        // Type and speed come from the first module that has them. The configured speed takes
        // priority over the speedMTs field.
        var type = modules.Select(x => x["type"] as string).FirstOrDefault(t => t != null);
        if (type != null) head.Add(type);

        var speed = modules.Select(x => (x["configuredSpeedMTs"] as int?) ?? (x["speedMTs"] as int?))
                           .FirstOrDefault(s => s.HasValue);
        if (speed.HasValue) head.Add(speed + " MT/s");

        var tail = new List<string>();
        // A module without a size shows as "?".
        var sizes = modules.Select(x => x["sizeMB"] is long mb ? Gb(mb) : "?").ToList();
        // When all sizes are equal they are grouped, so two 8 GB modules give "2 × 8 GB". Mixed
        // sizes are listed instead, for example "8 + 16 GB". A result might look like "16 GB DDR4
        // 3200 MT/s (2 × 8 GB, 2/2 foglalat)".
        if (sizes.Count > 0)
            tail.Add(sizes.Distinct().Count() == 1
                ? $"{sizes.Count} × {sizes[0]} GB"
                : string.Join(" + ", sizes) + " GB");
        // The slot count appears only when both counts are present.
        if (mem["slotsUsed"] != null && mem["slotsTotal"] != null)
            tail.Add($"{mem["slotsUsed"]}/{mem["slotsTotal"]} foglalat");

        return string.Join(" ", head) + (tail.Count > 0 ? " (" + string.Join(", ", tail) + ")" : "");
    }

    public static string MemoryShort(JObj r)
    {
        var mem = r["memory"] as JObj;
        // Returns null unless the total is stored as a long.
        if (!(mem?["totalMB"] is long total)) return null;
        var type = Items(mem["modules"]).Select(x => x["type"] as string).FirstOrDefault(t => t != null);
        return Join(" ", Gb(total) + " GB", type);
    }

    /// <summary>
    /// A module with no size, manufacturer or part number is dropped, because Join returns null for
    /// it.
    /// </summary>
    public static List<string> MemoryModules(JObj r) =>
        Items((r["memory"] as JObj)?["modules"]).Select(x => Join(" ",
            x["sizeMB"] is long mb ? Gb(mb) + " GB" : null,
            x["manufacturer"] as string,
            x["partNumber"] as string)).Where(s => s != null).ToList();

    // ---- alaplap ------------------------------------------------------

    public static string Motherboard(JObj r)
    {
        // Returns null when the motherboard block is missing or both of its fields are empty.
        var mb = r["motherboard"] as JObj;
        return Join(" ", ShortVendor(mb?["manufacturer"] as string), mb?["product"] as string);
    }

    // ---- tároló -------------------------------------------------------

    public static List<DiskLine> Disks(JObj r) => Items(r["storage"]).Select(d =>
    {
        var health = d["health"] as JObj;
        // Kind combines the bus and media type with the capacity: nvme, ssd and 512 give "NVMe SSD
        // · 512 GB". A missing status becomes "unknown".
        var line = new DiskLine
        {
            Title = DiskName(d["vendor"] as string, d["model"] as string) ?? "Ismeretlen meghajtó",
            IsSystem = d["isSystemDisk"] as bool? == true,
            Kind = Join(" · ",
                Join(" ", BusHu(d["bus"] as string), (d["mediaType"] as string)?.ToUpperInvariant()),
                d["capacityGB"] is long cap ? Capacity(cap) : null),
            Status = health?["status"] as string ?? "unknown",
        };
        line.StatusText = StatusHu(line.Status);

        var details = new List<string>();
        if (health?["powerOnHours"] is long hours) details.Add(hours.ToString("N0", Hu) + " üzemóra");
        // A wear percentage is shown only when it is stored as an int. If it is absent and
        // wearUnverified is set, a note replaces it.
        if (health?["percentageUsed"] is int pcu) details.Add($"kopás {pcu}%");
        else if (health?["wearUnverified"] as bool? == true)
            // a kopás nem ellenőrizhető, ezért nem írunk ki rá %-ot.
            details.Add("kopás: a meghajtó nem ad megbízható értéket");
        if (health?["dataWrittenGB"] is long written) details.Add(Written(written) + " írva");
        // Unsafe shutdowns are shown only when the count is above zero. Reallocated sectors are
        // shown even at zero, as a reassuring note.
        if (health?["unsafeShutdowns"] is long unsafeOff && unsafeOff > 0)
            details.Add(unsafeOff.ToString("N0", Hu) + " váratlan leállás");
        if (health?["temperatureC"] is int t) details.Add($"{t} °C");
        if (health?["reallocatedSectors"] is long realloc)
            details.Add(realloc == 0 ? "nincs áthelyezett szektor" : $"{realloc} áthelyezett szektor");
        // Details is null when there is nothing to show, not an empty string.
        line.Details = details.Count > 0 ? string.Join(" · ", details) : null;

        var reasons = ItemsOf<string>(health?["reasons"]);
        // Insights uses this flag together with Elevated to decide whether to offer a rerun as
        // administrator.
        line.NeedsElevation = reasons.Contains("needs_elevation");
        // Each reason code goes through ReasonText, and codes without a text, such as
        // needs_elevation, are skipped. Problems therefore holds only recognised issues, which
        // Insights joins for disks with warning or failing status.
        foreach (var reason in reasons)
        {
            var issue = ReasonText(reason, health);
            if (issue != null) line.Problems.Add(issue);
        }
        return line;
    }).ToList();

    /// <summary>Az összes meghajtó együttes kapacitása.</summary>
    public static string StorageShort(JObj r)
    {
        var caps = Items(r["storage"]).Select(d => d["capacityGB"] as long?)
                                      .Where(c => c.HasValue).Select(c => c.Value).ToList();
        if (caps.Count == 0) return null;
        // Sums capacities in GB: 512 + 1000 = 1512, which prints as "1,51 TB (2 meghajtó)".
        return Capacity(caps.Sum()) + (caps.Count > 1 ? $" ({caps.Count} meghajtó)" : "");
    }

    // ---- akkumulátor ---------------------------------------------------

    public static string Battery(JObj r)
    {
        var b = r["battery"] as JObj;
        if (b == null) return null;
        var parts = new List<string>();
        if (b["healthPct"] is int hp) parts.Add($"{hp}% kapacitás");
        // The Wh pair is shown only when both values are stored as doubles.
        if (b["fullChargeWh"] is double now && b["designWh"] is double design)
            parts.Add(now.ToString("0.#", Hu) + " / " + design.ToString("0.#", Hu) + " Wh");
        if (b["cycleCount"] is long cycles) parts.Add($"{cycles} töltési ciklus");
        // If a battery block exists but none of its fields can be read, a fixed text is returned
        // instead of null.
        return parts.Count > 0 ? string.Join(", ", parts) : "van, de a részletek nem olvashatók";
    }

    // ---- kijelzők -----------------------------------------------------

    public static List<string> Displays(JObj r) =>
        Items(r["displays"]).Select(d => Join(" ",
            d["sizeInch"] is double inch ? inch.ToString("0.#", Hu) + "\"" : null,
            d["resolution"] as string,
            d["refreshHz"] is double hz ? Math.Round(hz).ToString(Hu) + " Hz" : null,
            d["panelVendor"] as string is { } pv ? "(" + pv + " panel)" : null)).Where(s => s != null).ToList();

    // ---- operációs rendszer -------------------------------------------

    public static string Os(JObj r)
    {
        var os = r["os"] as JObj;
        if (os == null) return null;
        // The build number, when present, is added in parentheses after the name and version.
        return Join(" ", os["name"] as string, os["version"] as string) + (os["build"] as string is { } b ? " (build " + b + ")" : "");
    }

    /// <summary>
    /// A missing or unrecognised activation code falls back to a fixed "unknown" text.
    /// </summary>
    public static string Activation(JObj r) =>
        ((r["os"] as JObj)?["activation"] as string) switch
        {
            "activated" => "aktiválva",
            "not_activated" => "nincs aktiválva",
            "grace" => "türelmi időszakban",
            _ => "aktiválás ismeretlen",
        };

    /// <summary>
    /// Returns the label and also passes out the raw flag. The flag is null when it is absent or
    /// not a bool, and Insights acts only when it is false.
    /// </summary>
    public static string Win11(JObj r, out bool? eligible)
    {
        eligible = (r["windows11"] as JObj)?["eligible"] as bool?;
        return eligible switch
        {
            true => "Kompatibilis",
            false => "Nem kompatibilis",
            null => "Nem eldönthető",
        };
    }

    public static List<CheckLine> Win11Checks(JObj r)
    {
        var checks = (r["windows11"] as JObj)?["checks"] as JObj;
        // Always returns five rows in this fixed order, even when the report has no checks block.
        var names = new[] { ("cpu", "Processzor"), ("tpm", "TPM 2.0"), ("secureBoot", "UEFI / Secure Boot"),
                            ("ramGB", "Memória (min. 4 GB)"), ("storageGB", "Tárhely (min. 64 GB)") };
        return names.Select(n =>
        {
            // A missing check counts as "unknown", and any result other than pass or fail reads as
            // not checkable. Insights collects the names of rows whose Result is "fail".
            var result = checks?[n.Item1] as string ?? "unknown";
            return new CheckLine
            {
                Name = n.Item2,
                Result = result,
                ResultText = result == "pass" ? "megfelel" : result == "fail" ? "nem felel meg" : "nem ellenőrizhető",
            };
        }).ToList();
    }

    // ---- hálózat -------------------------------------------------------

    public static string Network(JObj r)
    {
        var n = r["network"] as JObj;
        if (n == null) return null;
        var wifi = n["wifi"] as JObj;
        // Wi-Fi shows the cleaned chip name, or a plain "van" when the adapter is present but the
        // chip is unnamed.
        var wifiText = (wifi?["present"] as bool? == true) ? Clean(wifi["chip"] as string) ?? "van" : "nincs";
        // Bluetooth has three states. A value that is not a bool prints "?".
        var btText = (n["bluetooth"] is bool bt) ? (bt ? "van" : "nincs") : "?";
        return "Ethernet: " + (n["ethernet"] as bool? == true ? "van" : "nincs") + " · Wi-Fi: " + wifiText
             + " · Bluetooth: " + btText;
    }

    // ---- összesítés ----------------------------------------------------

    public static double DurationSeconds(JObj r) =>
        Convert.ToDouble((r["collection"] as JObj)?["durationMs"] ?? 0L, System.Globalization.CultureInfo.InvariantCulture) / 1000.0;

    /// <summary>
    /// Each entry is rendered as "collector: error", with " – message" added when there is a
    /// message. Insights joins these with "; ".
    /// </summary>
    public static List<string> Errors(JObj r) =>
        Items((r["collection"] as JObj)?["errors"]).Select(e =>
            $"{e["collector"]}: {e["error"]}" + (e["message"] as string is { } m ? " – " + m : "")).ToList();

    /// <summary>
    /// If a health value is missing, its interpolation prints as empty text. Codes with no text
    /// return null.
    /// </summary>
    public static string ReasonText(string reason, JObj health) => reason switch
    {
        "reallocated_sectors" => $"{health?["reallocatedSectors"]} áthelyezett szektor",
        "pending_sectors" => $"{health?["pendingSectors"]} függő szektor",
        "uncorrectable_sectors" => "javíthatatlan szektorok",
        "media_errors" => "adathordozó-hibák",
        "smart_predict_failure" => "a SMART közeli meghibásodást jelez",
        "nvme_critical_warning" => "a meghajtó kritikus hibát jelez",
        "low_spare" => $"kevés tartalék tárterület ({health?["availableSparePct"]}%)",
        _ => null,
    };

    // ---- segédek -------------------------------------------------------

    public static bool Elevated(JObj r) => (r["source"] as JObj)?["elevated"] as bool? == true;

    public static bool IsLaptop(JObj r) => SystemBlock(r)?["formFactor"] as string == "laptop";

    /// <summary>
    /// Decimal units: 850 gives "850 GB", 12345 gives "12,3 TB" and 250000 gives "250 TB". One
    /// decimal is kept only below 100 000 GB.
    /// </summary>
    public static string Written(long gb) => gb >= 1000
        ? (gb / 1000.0).ToString(gb < 100_000 ? "N1" : "N0", Hu) + " TB"
        : gb.ToString("N0", Hu) + " GB";

    /// <summary>A marketing-nevekről eltávolítjuk a szellemi tulajdon (R) (TM) (C) jeleit és a felesleges utótagokat.</summary>
    public static string Clean(string s)
    {
        if (s == null) return null;
        // The removals run in this order: trademark marks, the "CPU @ x GHz" suffix, core-count
        // suffixes, then any trailing integrated-graphics text. For example, "Xyz(TM) 5 1234 CPU @
        // 2.10GHz" becomes "Xyz 5 1234".
        s = Regex.Replace(s, @"\((R|TM|C)\)", "", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\s+CPU\s*@\s*[\d.]+\s*GHz", "", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\s+\d+-Core Processor", "", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\s+(Six|Eight|Twelve|Sixteen|Quad|Dual)-Core Processor", "", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"\s+(with|w/)\s+Radeon.*$", "", RegexOptions.IgnoreCase);  // a beépített Radeon grafika említése
        // The removals can leave double or edge spaces, so whitespace is collapsed and trimmed
        // last.
        return Regex.Replace(s, @"\s{2,}", " ").Trim();
    }

    public static string ShortVendor(string v)
    {
        if (v == null) return null;
        // Matching uses lowercase prefixes and a few exact short forms. Any other name only loses
        // a legal suffix, so "Bar Co., Ltd." becomes "Bar".
        var l = v.ToLowerInvariant();
        if (l.Contains("micro-star")) return "MSI";
        if (l.StartsWith("asustek") || l == "asus") return "ASUS";
        if (l.StartsWith("gigabyte")) return "Gigabyte";
        if (l.StartsWith("asrock")) return "ASRock";
        if (l.StartsWith("hewlett") || l == "hp") return "HP";
        if (l.StartsWith("lenovo")) return "Lenovo";
        if (l.StartsWith("dell")) return "Dell";
        if (l.StartsWith("acer")) return "Acer";
        if (l.StartsWith("fujitsu")) return "Fujitsu";
        if (l.StartsWith("microsoft")) return "Microsoft";
        if (l.StartsWith("samsung")) return "Samsung";
        if (l.StartsWith("toshiba")) return "Toshiba";
        // A ",?", nélkül a végéről nem szedődne le a vessző.
        return Regex.Replace(v, @",?\s+(Inc\.?|Co\.,?\s*Ltd\.?|Ltd\.?|Corporation|Corp\.?|GmbH|LLC\.?)$", "", RegexOptions.IgnoreCase).Trim();
    }

    /// <summary>
    /// Decimal units with a boundary at 1000 GB: 960 gives "960 GB", 1920 gives "1,92 TB" and 2000
    /// gives "2 TB".
    /// </summary>
    public static string Capacity(long gb) => gb < 1000 ? gb.ToString("N0", Hu) + " GB" : (gb / 1000.0).ToString("0.##", Hu) + " TB";
    /// <summary>
    /// Divides by 1024 and keeps one decimal at most: 8192 gives "8" and 1536 gives "1,5".
    /// </summary>
    public static string Gb(long mb) => (mb / 1024.0).ToString("0.#", Hu);

    public static string Join(string separator, params string[] parts)
    {
        // Null and empty parts are removed. A null result when nothing is left is what the `??`
        // fallbacks and `s != null` filters elsewhere rely on.
        var kept = parts.Where(p => !string.IsNullOrEmpty(p)).ToList();
        return kept.Count > 0 ? string.Join(separator, kept) : null;
    }

    /// <summary>
    /// Any value that is not a sequence of JObj, including null, yields no items, so a missing
    /// array simply produces no rows.
    /// </summary>
    public static IEnumerable<JObj> Items(object v) => v is IEnumerable<JObj> e ? e : Enumerable.Empty<JObj>();
    public static List<T> ItemsOf<T>(object v) => v is IEnumerable<T> e ? e.ToList() : new List<T>();
    private static JObj SystemBlock(JObj r) => r["system"] as JObj;
    /// <summary>
    /// These are the capitalised variants used at the start of the subtitle.
    /// </summary>
    private static string FormFactorLong(string ff) => ff switch
    {
        "desktop" => "Asztali gép",
        "laptop" => "Laptop",
        "aio" => "All-in-one",
        "mini" => "Mini PC",
        "server" => "Szerver",
        _ => null,
    };
    /// <summary>
    /// Unlisted bus codes are upper-cased as they are, and a null code stays null.
    /// </summary>
    private static string BusHu(string bus) => bus switch
    {
        "nvme" => "NVMe",
        "sata" => "SATA",
        "raid" => "RAID",
        "sas" => "SAS",
        "emmc" => "eMMC",
        "ufs" => "UFS",
        "sd" => "SD",
        _ => bus?.ToUpperInvariant(),
    };
    /// <summary>
    /// Any other code, including "unknown", reads as unknown.
    /// </summary>
    private static string StatusHu(string status) => status switch
    {
        "ok" => "jó",
        "warning" => "figyelmeztetés",
        "failing" => "hibás",
        _ => "ismeretlen",
    };
}
