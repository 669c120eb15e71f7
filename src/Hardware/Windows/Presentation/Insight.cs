namespace BririDor.Hardware.Windows.Presentation
{
    /// <summary>
    /// One card above the report. Level: danger, warning, tip or info; Action: "elevate" or null.
    /// </summary>
    internal sealed class Insight
    {
        public string Level, Title, Text, Action;
    }
}
