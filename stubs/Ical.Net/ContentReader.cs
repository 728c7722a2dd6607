// Stand-in for the Ical.Net package (the served 5.x has another API and needs a package that is not served;
// ManageMail.cs was written against Ical.Net 4.x). Own code, written from RFC 5545 and the caller.
// This file: the generic content-line / component reader (RFC 5545 §3.1, §3.3.11, §3.4, §3.6).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ical.Net
{
    /// <summary>One content line: NAME;PARAM=v:VALUE (value still escaped).</summary>
    internal sealed class ContentLine
    {
        public string Name;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Value;

        public string Param(string name)
        {
            string v;
            return Parameters.TryGetValue(name, out v) ? v : null;
        }
    }

    /// <summary>A BEGIN:X ... END:X block with its own lines and nested blocks.</summary>
    internal sealed class Component
    {
        public string Name;
        public List<ContentLine> Lines = new List<ContentLine>();
        public List<Component> Children = new List<Component>();

        public ContentLine First(string name)
        {
            foreach (var l in Lines) if (l.Name == name) return l;
            return null;
        }
    }

    internal static class ContentReader
    {
        /// <summary>Unfolds the text and builds the component tree; returns the top-level components.</summary>
        public static List<Component> Read(string text)
        {
            var roots = new List<Component>();
            var stack = new Stack<Component>();
            foreach (var raw in Unfold(text ?? ""))
            {
                var line = ParseLine(raw);
                if (line == null) continue;
                if (line.Name == "BEGIN")
                {
                    var c = new Component { Name = line.Value.Trim().ToUpperInvariant() };
                    if (stack.Count > 0) stack.Peek().Children.Add(c); else roots.Add(c);
                    stack.Push(c);
                }
                else if (line.Name == "END")
                {
                    var name = line.Value.Trim().ToUpperInvariant();
                    // pop up to (and including) the matching BEGIN; an unmatched END is ignored
                    if (Contains(stack, name))
                        while (stack.Count > 0 && stack.Pop().Name != name) { }
                }
                else if (stack.Count > 0)
                {
                    stack.Peek().Lines.Add(line);
                }
            }
            return roots;
        }

        static bool Contains(Stack<Component> stack, string name)
        {
            foreach (var c in stack) if (c.Name == name) return true;
            return false;
        }

        /// <summary>RFC 5545 §3.1: a line break followed by one space or tab continues the previous line.</summary>
        static IEnumerable<string> Unfold(string text)
        {
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            StringBuilder current = null;
            foreach (var l in lines)
            {
                if (l.Length > 0 && (l[0] == ' ' || l[0] == '\t'))
                {
                    if (current != null) current.Append(l, 1, l.Length - 1);
                    continue;
                }
                if (current != null && current.Length > 0) yield return current.ToString();
                current = new StringBuilder(l);
            }
            if (current != null && current.Length > 0) yield return current.ToString();
        }

        /// <summary>Splits NAME *(;PARAM=value[,value]) : VALUE, honouring double-quoted parameter values.</summary>
        static ContentLine ParseLine(string s)
        {
            int i = 0, n = s.Length;
            while (i < n && s[i] != ';' && s[i] != ':') i++;
            if (i >= n) return null;                       // not a content line
            var name = s.Substring(0, i).Trim().ToUpperInvariant();
            int dot = name.LastIndexOf('.');               // optional "group." prefix
            if (dot >= 0) name = name.Substring(dot + 1);
            var line = new ContentLine { Name = name };
            while (i < n && s[i] == ';')
            {
                int start = ++i;
                while (i < n && s[i] != '=' && s[i] != ';' && s[i] != ':') i++;
                var pname = s.Substring(start, i - start).Trim();
                var pval = new StringBuilder();
                if (i < n && s[i] == '=')
                {
                    i++;
                    bool quoted = false;
                    for (; i < n; i++)
                    {
                        char ch = s[i];
                        if (ch == '"') { quoted = !quoted; continue; }
                        if (!quoted && (ch == ';' || ch == ':')) break;
                        pval.Append(ch);
                    }
                }
                if (pname.Length > 0) line.Parameters[pname] = pval.ToString();
            }
            line.Value = i < n ? s.Substring(i + 1) : "";
            return line;
        }

        /// <summary>RFC 5545 §3.3.11 TEXT: \\ \; \, \n \N.</summary>
        public static string UnescapeText(string v)
        {
            if (v == null || v.IndexOf('\\') < 0) return v;
            var sb = new StringBuilder(v.Length);
            for (int i = 0; i < v.Length; i++)
            {
                char c = v[i];
                if (c == '\\' && i + 1 < v.Length)
                {
                    char e = v[++i];
                    if (e == 'n' || e == 'N') sb.Append('\n');
                    else sb.Append(e);                    // \\ \; \, (and any other escaped char as itself)
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>DATE (yyyyMMdd) or DATE-TIME (yyyyMMddTHHmmss[Z]); returns value, whether it has a time, whether UTC.</summary>
        public static DateTime ParseDateTime(string v, out bool hasTime, out bool isUtc)
        {
            v = (v ?? "").Trim();
            isUtc = v.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            if (isUtc) v = v.Substring(0, v.Length - 1);
            hasTime = v.IndexOf('T') >= 0 || v.IndexOf('t') >= 0;
            var formats = hasTime ? new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm" } : new[] { "yyyyMMdd" };
            var d = DateTime.ParseExact(v.ToUpperInvariant(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return DateTime.SpecifyKind(d, isUtc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }

        /// <summary>RFC 5545 §3.3.6 DURATION: [+/-]P[nW][nD][T[nH][nM][nS]].</summary>
        public static TimeSpan ParseDuration(string v)
        {
            v = (v ?? "").Trim().ToUpperInvariant();
            int i = 0, sign = 1;
            if (i < v.Length && (v[i] == '+' || v[i] == '-')) { if (v[i] == '-') sign = -1; i++; }
            if (i >= v.Length || v[i] != 'P') throw new FormatException("Bad DURATION: " + v);
            i++;
            var total = TimeSpan.Zero;
            bool inTime = false;
            while (i < v.Length)
            {
                if (v[i] == 'T') { inTime = true; i++; continue; }
                int start = i;
                while (i < v.Length && char.IsDigit(v[i])) i++;
                if (start == i || i >= v.Length) throw new FormatException("Bad DURATION: " + v);
                int num = int.Parse(v.Substring(start, i - start), CultureInfo.InvariantCulture);
                switch (v[i++])
                {
                    case 'W': total += TimeSpan.FromDays(7 * num); break;
                    case 'D': total += TimeSpan.FromDays(num); break;
                    case 'H' when inTime: total += TimeSpan.FromHours(num); break;
                    case 'M' when inTime: total += TimeSpan.FromMinutes(num); break;
                    case 'S' when inTime: total += TimeSpan.FromSeconds(num); break;
                    default: throw new FormatException("Bad DURATION: " + v);   // H/M/S only after T
                }
            }
            return sign < 0 ? total.Negate() : total;
        }
    }
}
