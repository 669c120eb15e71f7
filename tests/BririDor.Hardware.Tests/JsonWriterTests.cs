/*
 * Pins JsonWriter's exact output for a JObj tree, both compact and indented.
 */
using System.Collections.Generic;
using BririDor.Hardware.Json;
using Xunit;

namespace BririDor.Hardware.Tests
{
    public class JsonWriterTests
    {
        [Fact]
        public void NestedReportKeepsOrderHungarianLettersAndEscapes()
        {
            var report = new JObj
            {
                { "név", "Árvíztűrő \"tükörfúrógép\"\\\n\u0001" },
                { "count", 42 },
                { "bytes", 512110190592L },
                { "sizeInch", 15.6 },
                { "elevated", false },
                { "battery", null },
                { "chassisTypes", new List<int> { 9, 10 } },
                { "drives", new List<JObj> { new JObj { { "model", "WDC" }, { "reasons", new List<string>() } } } },
            };
            // Reassigning a key keeps its first position: count stays second with the new value
            // 43.
            report["count"] = 43;

            Assert.Equal(
                "{\"név\":\"Árvíztűrő \\\"tükörfúrógép\\\"\\\\\\n\\u0001\",\"count\":43,\"bytes\":512110190592,"
                + "\"sizeInch\":15.6,\"elevated\":false,\"battery\":null,\"chassisTypes\":[9,10],"
                + "\"drives\":[{\"model\":\"WDC\",\"reasons\":[]}]}",
                JsonWriter.Serialize(report, indent: false));

            // Indented output uses two spaces a level and bare \n line ends, and an empty object
            // stays {} on one line.
            Assert.Equal(
                "{\n  \"os\": {\n    \"name\": \"Windows 11 Pro\"\n  },\n  \"list\": [\n    1.5\n  ],\n  \"empty\": {}\n}",
                JsonWriter.Serialize(new JObj { { "os", new JObj { { "name", "Windows 11 Pro" } } }, { "list", new List<double> { 1.5 } }, { "empty", new JObj() } }, indent: true));
        }
    }
}
