using System.Collections.Generic;
using BririDor.Hardware.Json;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// Notes the collectors leave about what they could not read; they go into the report's
    /// collection block.
    /// </summary>
    internal sealed class CollectionLog
    {
        public List<JObj> Notes { get; } = new List<JObj>();

        public void Note(string collector, string message) =>
            Notes.Add(new JObj { { "collector", collector }, { "message", message } });
    }
}
