/*
 * Platform-invoke declarations for the firmware type, the TPM device information and raw device
 * queries; callers open a device with CreateFile and pass the returned handle to DeviceIoControl.
 * Declarations with SetLastError let a caller read the Win32 error code after a false or invalid
 * result.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace BririDor.Hardware.Windows
{
    internal static class Native
    {
        public enum FirmwareType : uint { Unknown = 0, Bios = 1, Uefi = 2 }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetFirmwareType(out FirmwareType firmwareType);

        /// <summary>
        /// tpmVersion: 1 = TPM 1.2, 2 = TPM 2.0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TPM_DEVICE_INFO
        {
            public uint structVersion;
            public uint tpmVersion;
            public uint tpmInterfaceType;
            public uint tpmImpRevision;
        }

        /// <summary>
        /// Returns a status code rather than setting the last error; size must be the struct's byte
        /// size, 16 for its four uints.
        /// </summary>
        [DllImport("tbs.dll")]
        public static extern uint Tbsi_GetDeviceInfo(uint size, out TPM_DEVICE_INFO info);

        /// <summary>
        /// The share values are bit flags and can be combined, e.g. 0x1 | 0x2 gives 3.
        /// </summary>
        public const uint FileShareRead = 0x1;
        public const uint FileShareWrite = 0x2;
        public const uint OpenExisting = 3;
        public const uint IoctlStorageQueryProperty = 0x002D1400;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode,
            byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize,
            out int bytesReturned, IntPtr overlapped);
    }
}
