/*
 * Plain mutable records that ReportFormatter fills for each disk and Windows 11 check, holding
 * display text beside raw status codes.
 */
using System.Collections.Generic;

namespace BririDor.Hardware.Windows.Presentation
{
    internal sealed class DiskLine
    {
        public string Title;
        public bool IsSystem;
        public string Kind, Details;
        public string Status, StatusText;
        public bool NeedsElevation;
        public List<string> Problems = new List<string>();
    }

    internal sealed class CheckLine
    {
        public string Name, Result, ResultText;
    }
}
