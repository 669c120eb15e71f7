/*
 * Turns a JObj tree into JSON text in one recursive walk: Serialize starts at depth 0, Write picks
 * the output from each value's runtime type and recurses into members and items at depth + 1,
 * NewLine adds line breaks and indentation only when indenting is on, and WriteString serves both
 * keys and string values.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace BririDor.Hardware.Json
{
    /// <summary>
    /// Writes a <see cref="JObj"/> as JSON. Hungarian letters stay as they are; only quotes,
    /// backslashes and control characters are escaped.
    /// </summary>
    internal static class JsonWriter
    {
        public static string Serialize(JObj obj, bool indent)
        {
            var sb = new StringBuilder();
            Write(sb, obj, indent, 0);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value, bool indent, int depth)
        {
            // string and JObj are both enumerable, so they must be tested before the IEnumerable
            // case; otherwise a string would be treated as a list of characters and a JObj as a
            // list of its key-value pairs.
            switch (value)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case string s: WriteString(sb, s); break;
                // Boxed nullable numbers arrive either as null or as a plain int or long, so they
                // land in these cases; the invariant culture keeps the text the same whatever the
                // regional settings.
                case int i: sb.Append(i.ToString(CultureInfo.InvariantCulture)); break;
                case long l: sb.Append(l.ToString(CultureInfo.InvariantCulture)); break;
                // JSON has no NaN or infinity, so those are written as null.
                case double d: sb.Append(double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "null"); break;
                case JObj o:
                    sb.Append('{');
                    bool firstKey = true;
                    foreach (var kv in o)
                    {
                        if (!firstKey) sb.Append(',');
                        firstKey = false;
                        NewLine(sb, indent, depth + 1);
                        WriteString(sb, kv.Key);
                        sb.Append(indent ? ": " : ":");
                        Write(sb, kv.Value, indent, depth + 1);
                    }
                    // An empty object gets no line break and stays {} even when indenting.
                    if (!firstKey) NewLine(sb, indent, depth);
                    sb.Append('}');
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (var item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        NewLine(sb, indent, depth + 1);
                        Write(sb, item, indent, depth + 1);
                    }
                    if (!firstItem) NewLine(sb, indent, depth);
                    sb.Append(']');
                    break;
                // Any other type, such as float, decimal or uint, throws here.
                default: throw new NotSupportedException("JSON: " + value.GetType().Name);
            }
        }

        private static void NewLine(StringBuilder sb, bool indent, int depth)
        {
            // Two spaces per level, so at depth 2 a newline is followed by four spaces.
            if (indent) sb.Append('\n').Append(' ', depth * 2);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
