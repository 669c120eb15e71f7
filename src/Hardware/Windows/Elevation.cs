using System;
using System.ComponentModel;
using System.Diagnostics;

namespace BririDor.Hardware.Windows
{
    internal static class Elevation
    {
        private const int ErrorCancelled = 1223; // the user declined the UAC prompt

        public static bool IsElevated => Environment.IsPrivilegedProcess;

        /// <summary>
        /// Starts this program again as administrator; false when the prompt is declined.
        /// </summary>
        public static bool RelaunchElevated(string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Environment.ProcessPath, args) { UseShellExecute = true, Verb = "runas" })?.Dispose();
                return true;
            }
            catch (Win32Exception e) when (e.NativeErrorCode == ErrorCancelled)
            {
                return false;
            }
        }
    }
}
