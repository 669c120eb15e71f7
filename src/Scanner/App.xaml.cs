/*
 * Reads command-line options at startup into static properties that the rest of the app reads. It
 * can write a SMART dump and exit at once. Otherwise it installs a handler that absorbs unhandled
 * UI-thread exceptions and shows a dialog only when no screenshot path is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using BririDor.Hardware.Windows.Collectors;
using BririDor.Hardware.Windows.Transfer;

namespace BririDor.Scanner
{
    public partial class App : Application
    {
        public static string ScreenshotPath { get; private set; }
        public static string TransferScreenshotPath { get; private set; }
        /// <summary>
        /// Starts as the client's default URL and changes only if --api is given.
        /// </summary>
        public static string ApiBaseUrl { get; private set; } = BririDorApiClient.DefaultBaseUrl;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The loop stops one short of the end so every option has a value at i + 1, and an
            // option left last without a value is ignored. If an option is repeated, the later
            // value wins.
            for (int i = 0; i < e.Args.Length - 1; i++)
            {
                if (string.Equals(e.Args[i], "--screenshot", StringComparison.OrdinalIgnoreCase))
                {
                    ScreenshotPath = e.Args[i + 1];
                }
                else if (string.Equals(e.Args[i], "--api", StringComparison.OrdinalIgnoreCase))
                {
                    ApiBaseUrl = e.Args[i + 1];
                }
                else if (string.Equals(e.Args[i], "--screenshot-transfer", StringComparison.OrdinalIgnoreCase))
                {
                    // Setting both paths also puts the app into screenshot mode, which silences
                    // the error dialog below.
                    string p = e.Args[i + 1];
                    TransferScreenshotPath = p;
                    ScreenshotPath = p;
                }
                else if (string.Equals(e.Args[i], "--smart-dump", StringComparison.OrdinalIgnoreCase))
                {
                    // The SATA SMART table dump (UTF-8); the process ends before any window opens.
                    File.WriteAllLines(e.Args[i + 1], StorageInfo.SmartDump());
                    // The process exits here, before the exception handler is installed or
                    // base.OnStartup runs.
                    Environment.Exit(0);
                }
            }

            DispatcherUnhandledException += (sender, args) =>
            {
                if (ScreenshotPath == null)
                {
                    MessageBox.Show(
                        "Váratlan hiba történt:\n\n" + args.Exception.Message,
                        "BririDor hardverfelmérő",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                // Every exception is marked handled, so the app keeps running whether or not a
                // dialog was shown.
                args.Handled = true;
            };

            base.OnStartup(e);
        }
    }
}
