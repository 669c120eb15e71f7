/*
 * Translates hardware identifiers into manufacturer names shown to people. A graphics board's PCI
 * subsystem vendor ID, as a four-digit hex string, is looked up in a case-insensitive dictionary.
 * A disk's model string is checked against an ordered list of anchored, case-insensitive regular
 * expressions, and the first one that matches wins. Both lookups return null when nothing is
 * recognised, so callers must handle an unknown vendor. The tables are static and are built once
 * when the type is initialised.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BririDor.Hardware.Windows.Collectors
{
    // Gyártónévre fordítás:
    //  - GPU: PCI subsystem vendor azonosító (gépi alak) -> emberi név
    //  - meghajtó: a lemez VENDOR/MODEL mezőjében tippelt nyersmodell -> emberi név
    internal static class VendorNames
    {
        /// <summary>
        /// Keys are bare hex digits compared with OrdinalIgnoreCase, so "19da" and "19DA" both give
        /// Zotac, but a prefixed form such as "0x1043" finds nothing. Two IDs map to Sapphire, and
        /// chip makers such as NVIDIA, AMD and Intel are also keys, so a board carrying the chip
        /// maker's own ID reports that name.
        /// </summary>
        private static readonly Dictionary<string, string> PciBoardVendors =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "1043", "ASUS"         },
            { "1462", "MSI"          },
            { "1458", "Gigabyte"     },
            { "19DA", "Zotac"        },
            { "1569", "Palit"        },
            { "10B0", "Gainward"     },
            { "196E", "PNY"          },
            { "3842", "EVGA"         },
            { "1B4C", "Galax / KFA2" },
            { "7377", "Colorful"     },
            { "1682", "XFX"          },
            { "1DA2", "Sapphire"     },
            { "174B", "Sapphire"     },
            { "148C", "PowerColor"   },
            { "1849", "ASRock"       },
            { "1565", "Biostar"      },
            { "10DE", "NVIDIA"       },
            { "1002", "AMD"          },
            { "8086", "Intel"        },
            { "1028", "Dell"         },
            { "103C", "HP"           },
            { "17AA", "Lenovo"       },
            { "1025", "Acer"         },
            { "144D", "Samsung"      },
            { "1558", "Clevo"        },
        };

        /// <summary>
        /// This is an array rather than a dictionary because order matters: DriveVendor returns the
        /// name of the first pattern that matches. Every pattern starts with ^, so only the
        /// beginning of the trimmed model counts. For example, "WDC WD10EZEX" hits the first entry
        /// and gives Western Digital, and "ST1000DM010" gives Seagate.
        /// </summary>
        private static readonly KeyValuePair<Regex, string>[] DriveVendors =
        {
            D(@"^(WDC|WD[\s_]|WD\d|WDS)",        "Western Digital"),
            D(@"^(ST\d|SEAGATE)",                "Seagate"),
            D(@"^(SAMSUNG|MZ[7NV])",             "Samsung"),
            D(@"^KINGSTON",                      "Kingston"),
            D(@"^(CRUCIAL|CT\d)",                "Crucial"),
            D(@"^(MICRON|MTFD)",                 "Micron"),
            D(@"^TOSHIBA",                       "Toshiba"),
            D(@"^KIOXIA",                        "Kioxia"),
            D(@"^HGST",                          "HGST"),
            D(@"^HITACHI",                       "Hitachi"),
            D(@"^INTEL",                         "Intel"),
            D(@"^(SANDISK|SDSSD)",               "SanDisk"),
            D(@"^ADATA",                         "ADATA"),
            D(@"^(TRANSCEND|TS\d)",              "Transcend"),
            D(@"^(SK\s?HYNIX|HFS)",              "SK hynix"),
            D(@"^LEXAR",                         "Lexar"),
            D(@"^PNY",                           "PNY"),
            D(@"^CORSAIR",                       "Corsair"),
            D(@"^PATRIOT",                       "Patriot"),
            D(@"^(TEAM|T-FORCE)",                "Team Group"),
            D(@"^(SILICON POWER|SPCC)",          "Silicon Power"),
            D(@"^(GOODRAM|SSDPR)",               "Goodram"),
            D(@"^VERBATIM",                      "Verbatim"),
            D(@"^APACER",                        "Apacer"),
            D(@"^(LITEON|LITE-ON)",              "Lite-On"),
            D(@"^PLEXTOR",                       "Plextor"),
            D(@"^MAXTOR",                        "Maxtor"),
            D(@"^HIKVISION",                     "Hikvision"),
            D(@"^NETAC",                         "Netac"),
        };

        /// <summary>
        /// Pairs a regex, made case-insensitive so "samsung" and "SAMSUNG" match alike, with its
        /// display name.
        /// </summary>
        private static KeyValuePair<Regex, string> D(string pattern, string name) =>
            new KeyValuePair<Regex, string>(new Regex(pattern, RegexOptions.IgnoreCase), name);

        /// <summary>
        /// The null check comes first because Dictionary.TryGetValue throws on a null key. An
        /// unknown ID yields null.
        /// </summary>
        public static string GpuBoardVendor(string subsysVendorId) =>
            subsysVendorId != null && PciBoardVendors.TryGetValue(subsysVendorId, out var name)
                ? name
                : null;

        public static string DriveVendor(string model)
        {
            // Null, empty or blank models return null without trying any pattern.
            if (string.IsNullOrWhiteSpace(model)) return null;
            // Trimming keeps leading spaces from defeating the ^ anchors, so "  ST2000" becomes
            // "ST2000" and gives Seagate.
            var m = model.Trim();
            foreach (var kv in DriveVendors)
            {
                if (kv.Key.IsMatch(m)) return kv.Value;
            }
            // No pattern matched, so the vendor is unknown.
            return null;
        }
    }
}
