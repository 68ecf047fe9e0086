// Stand-in for Yarn Spinner (Yarn core): reads the nodes of .yarn text and steps through a node's statements.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Yarn.Unity;

namespace Yarn
{
    internal enum Kind { Line, Set, If, Options, Command, Branch }

    // One statement. If and Options keep their branches in Body; a Branch (an if-branch, or an option, which is a
    // Line) keeps its block in Body. Set keeps the variable in Text and the expression in Cond.
    internal sealed class Stmt
    {
        public Kind Kind;
        public string Text, Cond, Id;
        public string[] Tags = new string[0];
        public List<Stmt> Body;
    }

    internal sealed class YarnReader
    {
        static readonly Regex set = new Regex(@"^set\s+(\$\w+)\s*(?:to\b|=)\s*(.+)$");
        static readonly Regex tagStart = new Regex(@"(^|\s)#"), lineCondition = new Regex(@"<<if\s+(.*)>>\s*$");
        readonly List<(int indent, string text)> body = new List<(int, string)>();
        readonly string title;
        int k, lineCount;

        YarnReader(string title) => this.title = title;

        // Nodes: header lines (title: Name) up to `---`, the body up to `===`.
        internal static void Read(string source, Dictionary<string, List<Stmt>> nodes)
        {
            var lines = source.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string title = null;
                for (; i < lines.Length && lines[i].Trim() != "---"; i++)
                    if (lines[i].Trim().StartsWith("title:")) title = lines[i].Trim().Substring(6).Trim();
                var reader = new YarnReader(title);
                for (i++; i < lines.Length && lines[i].Trim() != "==="; i++)
                {
                    var t = lines[i].Trim();
                    if (t != "" && !t.StartsWith("//")) reader.body.Add((lines[i].Length - lines[i].TrimStart().Length, t));
                }
                if (title != null) nodes[title] = reader.Block(0);
            }
        }

        static string Inner(string t) => t.StartsWith("<<") && t.EndsWith(">>") ? t.Substring(2, t.Length - 4).Trim() : null;
        static string Rest(string inner, string word) => inner.Substring(word.Length).Trim();

        // Statements down to the first line indented less than minIndent, or an elseif/else/endif.
        List<Stmt> Block(int minIndent)
        {
            var list = new List<Stmt>();
            while (k < body.Count && body[k].indent >= minIndent)
            {
                var (indent, t) = body[k];
                // Inner gives the text between << and >>, or null for a plain line; any such
                // command that is not if, elseif, else, endif or set, including <<declare>> and
                // <<jump>>, becomes a Command statement, while Yarn Spinner's compiler handles
                // those two itself.
                var inner = Inner(t);
                var word = inner?.Split(' ')[0];
                if (word == "elseif" || word == "else" || word == "endif") break;
                if (t.StartsWith("->"))
                {
                    var group = new Stmt { Kind = Kind.Options, Body = new List<Stmt>() };
                    while (k < body.Count && body[k].indent == indent && body[k].text.StartsWith("->"))
                    {
                        var option = Line(body[k++].text.Substring(2).Trim());
                        option.Body = Block(indent + 1);
                        group.Body.Add(option);
                    }
                    list.Add(group);
                    continue;
                }
                k++;
                if (word == "if")
                {
                    var s = new Stmt { Kind = Kind.If, Body = new List<Stmt>() };
                    for (var cond = Rest(inner, word); cond != null;)
                    {
                        s.Body.Add(new Stmt { Kind = Kind.Branch, Cond = cond, Body = Block(minIndent) });
                        var next = k < body.Count ? Inner(body[k++].text) ?? "endif" : "endif";
                        cond = next.StartsWith("elseif") ? Rest(next, "elseif") : next == "else" ? "true" : null;
                    }
                    list.Add(s);
                }
                else if (inner != null && set.Match(inner) is Match m && m.Success)
                    list.Add(new Stmt { Kind = Kind.Set, Text = m.Groups[1].Value, Cond = m.Groups[2].Value });
                else if (inner != null) list.Add(new Stmt { Kind = Kind.Command, Text = inner });
                else list.Add(Line(t));
            }
            return list;
        }

        // `Name: text <<if cond>> #tag #line:id`
        Stmt Line(string t)
        {
            var s = new Stmt { Kind = Kind.Line };
            var m = tagStart.Match(t);
            if (m.Success)
            {
                s.Tags = t.Substring(m.Index).Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.TrimStart('#')).ToArray();
                t = t.Substring(0, m.Index).Trim();
            }
            var c = lineCondition.Match(t);
            if (c.Success) { s.Cond = c.Groups[1].Value; t = t.Substring(0, c.Index).Trim(); }
            s.Id = s.Tags.FirstOrDefault(x => x.StartsWith("line:")) ?? $"line:{title}-{lineCount++}";
            s.Tags = s.Tags.Where(x => !x.StartsWith("line:")).ToArray();
            s.Text = t;
            return s;
        }
    }

    // The core stepper: runs set and if itself and hands lines, option groups and commands to the runner.
    public class Dialogue
    {
        static readonly Regex token = new Regex(@"\s*(\d+(?:\.\d+)?|\$\w+|""(?:[^""\\]|\\.)*""|==|!=|<=|>=|&&|\|\||[-+*/%()<>!]|\w+)");
        readonly VariableStorageBehaviour storage;
        readonly List<(List<Stmt> block, int index)> stack = new List<(List<Stmt>, int)>();
        List<string> toks;
        int pos;

        /// <summary>
        /// Unlike Yarn Spinner's Dialogue, which runs a compiled program and pushes content to
        /// handlers on Continue, this one starts on a parsed node and is pulled one statement at a
        /// time through Next.
        /// </summary>
        internal Dialogue(VariableStorageBehaviour storage, List<Stmt> node) { this.storage = storage; Enter(node); }

        internal void Enter(List<Stmt> block) => stack.Add((block, 0));
        internal void Stop() => stack.Clear();

        // The next line, option group or command; null at the end of the node.
        internal Stmt Next()
        {
            while (stack.Count > 0)
            {
                var (block, i) = stack[stack.Count - 1];
                if (i >= block.Count) { stack.RemoveAt(stack.Count - 1); continue; }
                stack[stack.Count - 1] = (block, i + 1);
                var s = block[i];
                if (s.Kind == Kind.Set)
                {
                    var v = Evaluate(s.Cond);
                    if (v is bool b) storage.SetValue(s.Text, b);
                    else if (v is string str) storage.SetValue(s.Text, str);
                    else storage.SetValue(s.Text, Num(v));
                }
                else if (s.Kind == Kind.If)
                {
                    var branch = s.Body.FirstOrDefault(x => Truthy(Evaluate(x.Cond)));
                    if (branch != null) Enter(branch.Body);
                }
                else return s;
            }
            return null;
        }

        internal string Substitute(string text) => Regex.Replace(text, @"\{([^{}]*)\}", m => Format(Evaluate(m.Groups[1].Value)));

        // Values are float, bool or string; an unset variable is null and reads as 0, false or "".
        internal object Evaluate(string expr)
        {
            toks = token.Matches(expr).Select(m => m.Groups[1].Value).ToList();
            pos = 0;
            return Or();
        }

        string Peek => pos < toks.Count ? toks[pos] : "";
        bool Accept(params string[] ops) { if (!ops.Contains(Peek)) return false; pos++; return true; }

        object Or() { var v = And(); while (Accept("or", "||")) { var r = And(); v = Truthy(v) | Truthy(r); } return v; }
        object And() { var v = Compare(); while (Accept("and", "&&")) { var r = Compare(); v = Truthy(v) & Truthy(r); } return v; }
        /// <summary>
        /// Yarn also has lt, gt, lte, gte and xor; in this stub the comparisons are only the
        /// symbols and the words is, eq and neq.
        /// </summary>
        object Compare()
        {
            var v = Sum();
            for (string op; (op = Peek) is "==" or "is" or "eq" or "!=" or "neq" or "<" or ">" or "<=" or ">=";)
            {
                pos++;
                var r = Sum();
                v = op switch
                {
                    "<" => Num(v) < Num(r), ">" => Num(v) > Num(r), "<=" => Num(v) <= Num(r), ">=" => Num(v) >= Num(r),
                    "!=" or "neq" => !Eq(v, r), _ => Eq(v, r),
                };
            }
            return v;
        }
        object Sum()
        {
            var v = Product();
            for (string op; (op = Peek) is "+" or "-";)
            {
                pos++;
                var r = Product();
                v = op == "+" && (v is string || r is string) ? Format(v) + Format(r) : (object)(op == "+" ? Num(v) + Num(r) : Num(v) - Num(r));
            }
            return v;
        }
        object Product()
        {
            var v = Unary();
            for (string op; (op = Peek) is "*" or "/" or "%";)
            {
                pos++;
                float a = Num(v), b = Num(Unary());
                v = op == "*" ? a * b : op == "/" ? a / b : a % b;
            }
            return v;
        }
        /// <summary>
        /// Yarn expressions can call functions such as visited(); this stub reads no function
        /// calls.
        /// </summary>
        object Unary()
        {
            if (Accept("-")) return -Num(Unary());
            if (Accept("!", "not")) return !Truthy(Unary());
            var t = Peek;
            pos++;
            if (t == "(") { var v = Or(); Accept(")"); return v; }
            if (t == "true" || t == "false") return t == "true";
            if (t.StartsWith("$")) return storage.TryGetValue<object>(t, out var o) ? o : null;
            if (t.StartsWith("\"")) return t.Substring(1, t.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            return float.Parse(t, CultureInfo.InvariantCulture);
        }

        static float Num(object v) => v switch
        {
            float f => f, bool b => b ? 1 : 0,
            string s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0, _ => 0,
        };
        internal static bool Truthy(object v) => v switch { bool b => b, float f => f != 0, string s => s != "", _ => false };
        static string Format(object v) => v is float f ? f.ToString(CultureInfo.InvariantCulture) : v?.ToString() ?? "";
        static bool Eq(object a, object b) => a is string || b is string ? Format(a) == Format(b)
            : a is bool || b is bool ? Truthy(a) == Truthy(b) : Num(a) == Num(b);
    }
}
