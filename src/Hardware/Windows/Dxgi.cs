/*
 * Lists graphics adapters by calling DXGI directly through COM vtables. Enumerate creates a
 * factory, then asks it for adapters by increasing index until DXGI reports none left. It reads
 * each adapter's description and copies the ids, dedicated memory and software flag into a managed
 * Adapter. Every COM pointer is released in a finally block, so an exception midway still frees
 * it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// The adapters DXGI sees, with the dedicated video memory WMI cannot report above 4 GB.
    /// </summary>
    internal static class Dxgi
    {
        internal sealed class Adapter
        {
            public uint VendorId, DeviceId, SubSysId;
            public ulong DedicatedVideoMemory;
            public bool IsSoftware;
        }

        /// <summary>
        /// The layout must match the native struct field for field, because GetDesc1 writes into it
        /// directly; the description is a fixed 128-character buffer and the LUID is split into its
        /// two halves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DXGI_ADAPTER_DESC1
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Description;
            public uint VendorId, DeviceId, SubSysId, Revision;
            /// <summary>
            /// Pointer-sized, so these widths follow the process bitness like the native SIZE_T
            /// fields.
            /// </summary>
            public UIntPtr DedicatedVideoMemory, DedicatedSystemMemory, SharedSystemMemory;
            public uint AdapterLuidLow;
            public int AdapterLuidHigh;
            public uint Flags;
        }

        private const uint AdapterFlagSoftware = 2;
        private const int ErrorNotFound = unchecked((int)0x887A0002); // DXGI_ERROR_NOT_FOUND
        // Vtable slots: IUnknown 0–2, IDXGIObject 3–6, IDXGIFactory 7–11, IDXGIFactory1.EnumAdapters1 12;
        // IDXGIAdapter 7–9, IDXGIAdapter1.GetDesc1 10.
        private const int EnumAdapters1Slot = 12;
        private const int GetDesc1Slot = 10;

        [DllImport("dxgi.dll")]
        private static extern int CreateDXGIFactory1(ref Guid riid, out IntPtr factory);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int EnumAdapters1Fn(IntPtr factory, uint index, out IntPtr adapter);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetDesc1Fn(IntPtr adapter, out DXGI_ADAPTER_DESC1 desc);

        public static List<Adapter> Enumerate()
        {
            var list = new List<Adapter>();
            var iid = new Guid("770aae78-f26f-4dba-a829-253c83d1b387"); // IDXGIFactory1
            Marshal.ThrowExceptionForHR(CreateDXGIFactory1(ref iid, out var factory));
            try
            {
                var enumAdapters = Method<EnumAdapters1Fn>(factory, EnumAdapters1Slot);
                for (uint i = 0; ; i++)
                {
                    int hr = enumAdapters(factory, i, out var adapter);
                    if (hr == ErrorNotFound) break;
                    // Any failure other than the end of the list throws, so no partial list is
                    // returned.
                    Marshal.ThrowExceptionForHR(hr);
                    try
                    {
                        Marshal.ThrowExceptionForHR(Method<GetDesc1Fn>(adapter, GetDesc1Slot)(adapter, out var d));
                        list.Add(new Adapter
                        {
                            VendorId = d.VendorId,
                            DeviceId = d.DeviceId,
                            SubSysId = d.SubSysId,
                            DedicatedVideoMemory = d.DedicatedVideoMemory.ToUInt64(),
                            IsSoftware = (d.Flags & AdapterFlagSoftware) != 0,
                        });
                    }
                    finally { Marshal.Release(adapter); }
                }
            }
            finally { Marshal.Release(factory); }
            return list;
        }

        /// <summary>
        /// Reads the vtable pointer stored at the start of the object, then the function pointer in
        /// the given slot; in a 64-bit process slot 12 sits at byte offset 96.
        /// </summary>
        private static T Method<T>(IntPtr comObject, int slot) where T : Delegate =>
            Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(Marshal.ReadIntPtr(comObject), slot * IntPtr.Size));
    }
}
