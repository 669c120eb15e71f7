/*
 * Collects machine identity: computer system and chassis data from WMI, firmware type with Secure
 * Boot state, and TPM presence through the TBS API. Collect builds one JObj and calls
 * CollectFirmware and CollectTpm. Those two catch their own native or registry failures, write
 * them to log and return null fields, while the WMI queries are not guarded here.
 * CollectMotherboard runs separately and reads the first base board.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows.Collectors
{
    internal static class SystemInfo
    {
        /// <summary> Rendszer, gyártó, firmware, TPM. </summary>
        public static JObj Collect(CollectionLog log)
        {
            var cs = Wmi.QueryFirst(Wmi.CimV2, "Win32_ComputerSystem",
                new[] { "Manufacturer", "Model", "SystemFamily", "PCSystemType" });

            // Chassis types from all enclosures are flattened into one list, which may contain
            // duplicates.
            var chassis = new List<int>();
            foreach (var e in Wmi.Query(Wmi.CimV2, "Win32_SystemEnclosure", new[] { "ChassisTypes" }))
            {
                // A ChassisTypes value that is not a ushort array is ignored.
                var arr = Wmi.Raw(e, "ChassisTypes") as ushort[];
                if (arr != null) foreach (var t in arr) chassis.Add(t);
            }

            // formFactor and customBuild are always null in this method.
            var result = new JObj
            {
                { "formFactor", null },
                { "customBuild", null },
                { "chassisTypes", chassis },
                { "manufacturer", Text.NullIfPlaceholder(Wmi.Str(cs, "Manufacturer")) },
                { "model", Text.NullIfPlaceholder(Wmi.Str(cs, "Model")) },
                { "family", Text.NullIfPlaceholder(Wmi.Str(cs, "SystemFamily")) },
                { "firmware", CollectFirmware(log) },
                { "tpm", CollectTpm(log) },
            };
            // The raw PCSystemType value is added after the initializer, under its own key.
            result["_pcSystemType"] = Wmi.Int(cs, "PCSystemType");
            return result;
        }

        public static JObj CollectMotherboard()
        {
            var bb = Wmi.QueryFirst(Wmi.CimV2, "Win32_BaseBoard", new[] { "Manufacturer", "Product" });
            return new JObj
            {
                { "manufacturer", Text.NullIfPlaceholder(Wmi.Str(bb, "Manufacturer")) },
                { "product", Text.NullIfPlaceholder(Wmi.Str(bb, "Product")) },
            };
        }

        // ─── firmware: UEFI vagy BIOS, és ha UEFI: SecureBoot ───────
        private static JObj CollectFirmware(CollectionLog log)
        {
            string type = null;
            try
            {
                Native.FirmwareType ft;
                // A failed call, or a firmware type other than UEFI or BIOS, leaves type null.
                if (Native.GetFirmwareType(out ft))
                    type = ft == Native.FirmwareType.Uefi ? "uefi"
                         : ft == Native.FirmwareType.Bios ? "bios" : null;
            }
            catch (Exception ex) { log.Note("system", "GetFirmwareType: " + ex.Message); }

            bool? secureBoot = null;
            try
            {
                // The 64-bit view makes a 32-bit process read the native key instead of the
                // redirected one.
                using (var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = hk.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State"))
                {
                    var v = k?.GetValue("UEFISecureBootEnabled");
                    // Only a DWORD equal to 1 means enabled. A missing key or a non-int value
                    // leaves null.
                    if (v is int) secureBoot = (int)v == 1;
                }
            }
            catch (Exception ex) { log.Note("system", "SecureBoot registry: " + ex.GetType().Name); }
            // BIOS-os gépen a Secure Boot nem lehet bekapcsolva.
            if (!secureBoot.HasValue && type == "bios") secureBoot = false;

            var bios = Wmi.QueryFirst(Wmi.CimV2, "Win32_BIOS",
                new[] { "Manufacturer", "SMBIOSBIOSVersion", "ReleaseDate" });

            // secureBootCapable is true for UEFI and null otherwise, never false.
            return new JObj
            {
                { "type", type },
                { "secureBootCapable", type == "uefi" ? true : (object)null },
                { "secureBootEnabled", secureBoot },
                { "biosVendor", Text.NullIfPlaceholder(Wmi.Str(bios, "Manufacturer")) },
                { "biosVersion", Text.NullIfPlaceholder(Wmi.Str(bios, "SMBIOSBIOSVersion")) },
                { "biosDate", Wmi.Date(bios, "ReleaseDate") },
            };
        }

        // ─── TPM: a Tbs API-n keresztül ─────────────────────────────
        private static JObj CollectTpm(CollectionLog log)
        {
            try
            {
                // The struct size tells the API how large the output buffer is.
                uint hr = Native.Tbsi_GetDeviceInfo((uint)Marshal.SizeOf(typeof(Native.TPM_DEVICE_INFO)), out var info);
                if (hr == 0)
                {
                    // tpmVersion 2 maps to "2.0" and 1 to "1.2". Any other value leaves
                    // specVersion null while present stays true.
                    string spec = info.tpmVersion == 2 ? "2.0" : info.tpmVersion == 1 ? "1.2" : null;
                    return new JObj { { "present", true }, { "specVersion", spec }, { "source", "tbs_api" } };
                }
                if (hr == 0x8028400F) // TBS_E_TPM_NOT_FOUND
                    return new JObj { { "present", false }, { "specVersion", null }, { "source", "tbs_api" } };
                // Any other result code is noted in hex, and the method then returns the unknown
                // record.
                log.Note("tpm", "Tbsi_GetDeviceInfo: 0x" + hr.ToString("X8"));
            }
            catch (Exception ex) { log.Note("tpm", ex.GetType().Name + ": " + ex.Message); }
            // Reached on an unexpected code or on an exception. present is null, meaning not
            // determined.
            return new JObj { { "present", null }, { "specVersion", null }, { "source", "unknown" } };
        }
    }
}
