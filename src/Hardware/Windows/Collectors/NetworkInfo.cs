/*
 * Reports which kinds of network hardware exist. It scans the network adapters once for wired and
 * Wi-Fi media, then the Plug and Play devices once for any Bluetooth-class entry. Each flag only
 * ever turns from false to true.
 */
using System;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Hálózat: van-e vezetékes, Wi-Fi (és milyen chip) és Bluetooth. MAC-cím nem kerül bele.
    /// </summary>
    internal static class NetworkInfo
    {
        private const int MediumWirelessLan = 1;
        private const int MediumNative802_11 = 9;
        private const int Medium802_3 = 14;

        public static JObj Collect()
        {
            bool ethernet = false, wifi = false, bluetooth = false;
            string chip = null;
            foreach (var a in Wmi.Query(@"root\StandardCimv2", "MSFT_NetAdapter", "InterfaceDescription", "NdisPhysicalMedium", "HardwareInterface"))
            {
                // Virtual adapters (VPN, Hyper-V, loopback) are not hardware the buyer gets.
                if (Wmi.Bool(a, "HardwareInterface") != true) continue;
                // Any medium other than these three values is ignored, so that adapter changes no
                // flag.
                switch (Wmi.Int(a, "NdisPhysicalMedium"))
                {
                    case Medium802_3: ethernet = true; break;
                    case MediumWirelessLan:
                    case MediumNative802_11:
                        // Only the first physical Wi-Fi adapter's description is kept; later Wi-Fi
                        // adapters still set the flag.
                        chip ??= Text.Collapse(Wmi.Str(a, "InterfaceDescription"));
                        wifi = true;
                        break;
                }
            }
            // A single Bluetooth-class device is enough, though the loop does not stop early.
            foreach (var d in Wmi.Query(Wmi.CimV2, "Win32_PnPEntity", "PNPClass"))
                if (string.Equals(Wmi.Str(d, "PNPClass"), "Bluetooth", StringComparison.OrdinalIgnoreCase))
                    bluetooth = true;

            return new JObj
            {
                ["ethernet"] = ethernet,
                ["wifi"] = new JObj { ["present"] = wifi, ["chip"] = chip },
                ["bluetooth"] = bluetooth,
            };
        }
    }
}
