/*
 * Turns each Win32_Processor object into a JSON object with name, vendor, core and thread counts,
 * maximum clock and socket, and returns them as a list in query order.
 */
using BririDor.Hardware.Json;
using System.Collections.Generic;

namespace BririDor.Hardware.Windows.Collectors
{
    /// <summary>
    /// Процессоры. Win32_Processor возвращает по объекту на сокет.
    /// </summary>
    internal static class CpuInfo
    {
        public static List<JObj> Collect()
        {
            var list = new List<JObj>();
            foreach (var o in Wmi.Query(Wmi.CimV2, "Win32_Processor",
                "Name", "Manufacturer", "NumberOfCores", "NumberOfLogicalProcessors", "MaxClockSpeed", "SocketDesignation"))
            {
                // Numeric fields are written as Wmi.Int returns them, with no range checks.
                list.Add(new JObj
                {
                    ["name"] = Text.Collapse(Wmi.Str(o, "Name")),
                    ["vendor"] = Wmi.Str(o, "Manufacturer"),
                    ["cores"] = Wmi.Int(o, "NumberOfCores"),
                    ["threads"] = Wmi.Int(o, "NumberOfLogicalProcessors"),
                    ["baseClockMHz"] = Wmi.Int(o, "MaxClockSpeed"),
                    ["socket"] = Text.NullIfPlaceholder(Wmi.Str(o, "SocketDesignation")),
                });
            }
            return list;
        }
    }
}
