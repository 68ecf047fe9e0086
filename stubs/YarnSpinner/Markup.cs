// Stand-in for Yarn Spinner (Yarn.Markup): [markup] in a line becomes attributes over the plain text.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Yarn.Markup
{
    public enum MarkupValueType { Integer, Float, String, Bool }

    public struct MarkupValue
    {
        public MarkupValueType Type { get; private set; }
        public int IntegerValue { get; private set; }
        public float FloatValue { get; private set; }
        public string StringValue { get; private set; }
        public bool BoolValue { get; private set; }

        internal static MarkupValue Parse(string s)
        {
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2).Replace("\\\"", "\"");
            else if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                return new MarkupValue { Type = MarkupValueType.Integer, IntegerValue = i, FloatValue = i, StringValue = s };
            else if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                return new MarkupValue { Type = MarkupValueType.Float, FloatValue = f, StringValue = s };
            else if (bool.TryParse(s, out var b)) return new MarkupValue { Type = MarkupValueType.Bool, BoolValue = b, StringValue = s };
            return new MarkupValue { Type = MarkupValueType.String, StringValue = s };
        }
        public override string ToString() => StringValue;
    }

    public struct MarkupAttribute
    {
        public MarkupAttribute(string name, int position, int length, IReadOnlyDictionary<string, MarkupValue> properties)
        {
            Name = name; Position = position; Length = length; Properties = properties;
        }
        public string Name { get; }
        public int Position { get; }
        public int Length { get; }
        public IReadOnlyDictionary<string, MarkupValue> Properties { get; }
    }

    public struct MarkupParseResult
    {
        public string Text;
        public List<MarkupAttribute> Attributes;

        public MarkupParseResult(string text, List<MarkupAttribute> attributes) { Text = text; Attributes = attributes; }

        public bool TryGetAttributeWithName(string name, out MarkupAttribute attribute)
        {
            attribute = Attributes == null ? default : Attributes.FirstOrDefault(a => a.Name == name);
            return attribute.Name == name;
        }

        // Cuts the attribute's span out of the text; the other attributes keep covering the same characters.
        public MarkupParseResult DeleteRange(MarkupAttribute attribute)
        {
            int start = attribute.Position, len = attribute.Length;
            int Map(int p) => p <= start ? p : p >= start + len ? p - len : start;
            var kept = Attributes.Where(a => !a.Equals(attribute))
                .Select(a => new MarkupAttribute(a.Name, Map(a.Position), Map(a.Position + a.Length) - Map(a.Position), a.Properties)).ToList();
            return new MarkupParseResult(Text.Remove(start, len), kept);
        }

        static readonly Regex property = new Regex(@"([\w-]+)\s*(?:=\s*(""(?:[^""\\]|\\.)*""|[^\s""]+))?");
        static readonly Regex character = new Regex(@"^([^:]+?):\s*");

        // [name], [name prop=value], [name=value], [name/], [/name] and [/] (closes all). A leading "Name: " becomes the
        // `character` attribute with the property `name`, as Yarn does.
        internal static MarkupParseResult Parse(string text)
        {
            var plain = new StringBuilder();
            var attributes = new List<MarkupAttribute>();
            var open = new List<(string name, int pos, Dictionary<string, MarkupValue> props)>();
            void Close(int k) { var o = open[k]; attributes.Add(new MarkupAttribute(o.name, o.pos, plain.Length - o.pos, o.props)); open.RemoveAt(k); }
            for (int i = 0; i < text.Length; i++)
            {
                // A backslash before a bracket gets no special meaning in this stub, so "\[" still
                // starts a tag, whereas Yarn Spinner reads "\[" as a literal bracket.
                int end = text[i] == '[' ? text.IndexOf(']', i) : -1;
                if (end < 0) { plain.Append(text[i]); continue; }
                var tag = text.Substring(i + 1, end - i - 1).Trim();
                i = end;
                if (tag.StartsWith("/"))
                {
                    var name = tag.Substring(1).Trim();
                    if (name == "") while (open.Count > 0) Close(open.Count - 1);
                    else { int k = open.FindLastIndex(o => o.name == name); if (k >= 0) Close(k); }
                    continue;
                }
                bool selfClosing = tag.EndsWith("/");
                if (selfClosing) tag = tag.Substring(0, tag.Length - 1);
                var props = new Dictionary<string, MarkupValue>();
                var matches = property.Matches(tag);
                if (matches.Count == 0) continue;
                foreach (Match m in matches) if (m.Groups[2].Success) props[m.Groups[1].Value] = MarkupValue.Parse(m.Groups[2].Value);
                open.Add((matches[0].Groups[1].Value, plain.Length, props));
                if (selfClosing) Close(open.Count - 1);
            }
            while (open.Count > 0) Close(open.Count - 1);
            var result = plain.ToString();
            var c = character.Match(result);
            if (c.Success)
                attributes.Insert(0, new MarkupAttribute("character", 0, c.Length,
                    new Dictionary<string, MarkupValue> { ["name"] = MarkupValue.Parse("\"" + c.Groups[1].Value + "\"") }));
            return new MarkupParseResult(result, attributes.OrderBy(a => a.Position).ToList());
        }
    }
}
