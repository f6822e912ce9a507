// Stand-in for the script engine of the home's central unit (CCU): POST /rega.exe with a HomeMatic
// script. It keeps programs, interfaces, devices with channels and datapoints, and system variables
// from data/ccu.json in memory and runs the script shapes the app sends against that table: the
// declarations, assignments, if blocks and foreach loops over programs, devices and channels,
// dom.GetObject by ID or name, CreateObject/Add/DeleteObject of programs, Name/Active/Visible/Internal,
// and WriteLine/Write. Anything else (rule building, arithmetic) is skipped. A foreach variable ends
// at the last element enumerated, as on the unit (over an empty list it keeps its value).
// The answer is the written text followed by <xml>…</xml> with every declared variable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BraraNo.Servers
{
    public sealed class CcuServer : IDisposable
    {
        // IDs of the list objects (ID_PROGRAMS etc.) in this stand-in.
        private static readonly Dictionary<string, int> Lists = new Dictionary<string, int> { ["ID_DEVICES"] = 33, ["ID_PROGRAMS"] = 40, ["ID_SYSTEM_VARIABLES"] = 41 };

        private sealed class Obj
        {
            public int Id;
            public string Kind, Name, Address, Value;
            public int Interface;
            public bool Active, Visible = true, Internal, Unerasable, Listed = true;
            public List<Obj> Children = new List<Obj>();
            public Dictionary<string, Obj> Datapoints = new Dictionary<string, Obj>();
        }

        private readonly Listener _listener;
        private readonly Dictionary<int, Obj> _objects = new Dictionary<int, Obj>();
        private readonly object _lock = new object();

        public CcuServer(int port, string dataDir)
        {
            Load(Path.Combine(dataDir, "ccu.json"));
            _listener = new Listener("CCU", Handle, "127.0.0.1", port);
        }

        public void Dispose() => _listener.Dispose();

        private void Load(string file)
        {
            foreach (var list in Lists)
            {
                Add(new Obj { Id = list.Value, Kind = "list", Name = list.Key });
            }
            var root = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            foreach (var i in root.GetProperty("interfaces").EnumerateArray())
            {
                Add(new Obj { Id = i.GetProperty("id").GetInt32(), Kind = "interface", Name = i.GetProperty("name").GetString() });
            }
            foreach (var p in root.GetProperty("programs").EnumerateArray())
            {
                _objects[Lists["ID_PROGRAMS"]].Children.Add(Add(new Obj
                {
                    Id = p.GetProperty("id").GetInt32(), Kind = "program", Name = p.GetProperty("name").GetString(),
                    Active = p.GetProperty("active").GetBoolean(), Visible = p.GetProperty("visible").GetBoolean(),
                    Internal = p.GetProperty("internal").GetBoolean(), Unerasable = p.GetProperty("unerasable").GetBoolean()
                }));
            }
            foreach (var d in root.GetProperty("devices").EnumerateArray())
            {
                var iface = _objects.Values.First(o => o.Kind == "interface" && o.Name == d.GetProperty("interface").GetString());
                var device = Add(new Obj { Id = d.GetProperty("id").GetInt32(), Kind = "device", Name = d.GetProperty("name").GetString(), Address = d.GetProperty("address").GetString(), Interface = iface.Id });
                _objects[Lists["ID_DEVICES"]].Children.Add(device);
                foreach (var c in d.GetProperty("channels").EnumerateArray())
                {
                    var channel = Add(new Obj { Id = c.GetProperty("id").GetInt32(), Kind = "channel", Name = c.GetProperty("name").GetString(), Address = c.GetProperty("address").GetString(), Interface = iface.Id });
                    device.Children.Add(channel);
                    foreach (var dp in c.GetProperty("datapoints").EnumerateObject())
                    {
                        channel.Datapoints[dp.Name] = Add(new Obj { Id = dp.Value.GetInt32(), Kind = "datapoint", Name = $"{iface.Name}.{channel.Address}.{dp.Name}" });
                    }
                }
            }
            foreach (var v in root.GetProperty("systemVariables").EnumerateArray())
            {
                _objects[Lists["ID_SYSTEM_VARIABLES"]].Children.Add(Add(new Obj { Id = v.GetProperty("id").GetInt32(), Kind = "sysvar", Name = v.GetProperty("name").GetString(), Value = v.GetProperty("value").GetString() }));
            }
        }

        private Obj Add(Obj obj) => _objects[obj.Id] = obj;

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/rega.exe")
            {
                response.StatusCode = 404;
                return;
            }
            string script;
            using (var reader = new StreamReader(request.InputStream, Encoding.Latin1))
            {
                script = reader.ReadToEnd();
            }
            string answer;
            lock (_lock)
            {
                answer = new Run(this).Execute(script, request.UserAgent ?? "");
            }
            Listener.Reply(response, "text/xml; charset=iso-8859-1", Encoding.Latin1.GetBytes(answer));
        }

        // One script run. String literals are cut out first (§n§ in the code), so names with
        // quotes or backslashes ("a\"b\\c") reach the table lookups as the plain text.
        private sealed class Run
        {
            private abstract class Node { }
            private sealed class Statement : Node { public string Text; }
            private sealed class IfNode : Node { public string Condition; public List<Node> Then, Else; }
            private sealed class ForeachNode : Node { public string Variable, Collection; public List<Node> Body; }

            private readonly CcuServer _ccu;
            private readonly List<string> _literals = new List<string>();
            private readonly List<string> _declared = new List<string>();
            private readonly Dictionary<string, string> _vars = new Dictionary<string, string>();
            private readonly StringBuilder _output = new StringBuilder();
            private int _nextId;

            public Run(CcuServer ccu)
            {
                _ccu = ccu;
                _nextId = ccu._objects.Keys.Max() + 1;
            }

            public string Execute(string script, string userAgent)
            {
                var code = Mask(script);
                var pos = 0;
                Exec(Parse(code, ref pos));
                _output.Append("<xml><exec>/rega.exe</exec><sessionId></sessionId><httpUserAgent>").Append(userAgent).Append("</httpUserAgent>");
                foreach (var name in _declared)
                {
                    _output.Append('<').Append(name).Append('>').Append(_vars[name]).Append("</").Append(name).Append('>');
                }
                return _output.Append("</xml>").ToString();
            }

            private string Mask(string script)
            {
                var code = new StringBuilder();
                for (var i = 0; i < script.Length; i++)
                {
                    var c = script[i];
                    if (c != '"' && c != '\'')
                    {
                        code.Append(c);
                        continue;
                    }
                    var text = new StringBuilder();
                    for (i++; i < script.Length && script[i] != c; i++)
                    {
                        if (script[i] == '\\' && i + 1 < script.Length)
                        {
                            i++;
                        }
                        text.Append(script[i]);
                    }
                    code.Append('§').Append(_literals.Count).Append('§');
                    _literals.Add(text.ToString());
                }
                return code.ToString();
            }

            private static List<Node> Parse(string code, ref int pos)
            {
                var nodes = new List<Node>();
                while (true)
                {
                    while (pos < code.Length && char.IsWhiteSpace(code[pos])) pos++;
                    if (pos >= code.Length) return nodes;
                    if (code[pos] == '}') { pos++; return nodes; }
                    var start = pos;
                    var depth = 0;
                    while (pos < code.Length && !(depth == 0 && (code[pos] == ';' || code[pos] == '{')))
                    {
                        if (code[pos] == '(') depth++;
                        if (code[pos] == ')') depth--;
                        pos++;
                    }
                    var head = code.Substring(start, pos - start).Trim();
                    if (pos >= code.Length || code[pos] == ';')
                    {
                        pos++;
                        if (head.Length > 0) nodes.Add(new Statement { Text = head });
                        continue;
                    }
                    pos++;
                    var body = Parse(code, ref pos);
                    var header = Regex.Match(head, @"^(if|foreach)\s*\((.*)\)$", RegexOptions.Singleline);
                    if (!header.Success)
                    {
                        nodes.AddRange(body);
                    }
                    else if (header.Groups[1].Value == "if")
                    {
                        var node = new IfNode { Condition = header.Groups[2].Value, Then = body };
                        var rest = code.Substring(pos);
                        var elseMatch = Regex.Match(rest, @"^\s*else\s*\{");
                        if (elseMatch.Success)
                        {
                            pos += elseMatch.Length;
                            node.Else = Parse(code, ref pos);
                        }
                        nodes.Add(node);
                    }
                    else
                    {
                        var comma = TopLevel(header.Groups[2].Value, ",");
                        nodes.Add(new ForeachNode { Variable = header.Groups[2].Value.Substring(0, comma).Trim(), Collection = header.Groups[2].Value.Substring(comma + 1).Trim(), Body = body });
                    }
                }
            }

            private void Exec(List<Node> nodes)
            {
                foreach (var node in nodes)
                {
                    switch (node)
                    {
                        case IfNode ifNode:
                            if (Condition(ifNode.Condition)) Exec(ifNode.Then);
                            else if (ifNode.Else != null) Exec(ifNode.Else);
                            break;
                        case ForeachNode loop:
                            foreach (var element in Elements(loop.Collection))
                            {
                                _vars[loop.Variable] = element.Id.ToString();
                                Exec(loop.Body);
                            }
                            break;
                        case Statement statement:
                            Do(statement.Text);
                            break;
                    }
                }
            }

            private IEnumerable<Obj> Elements(string collection)
            {
                var list = Regex.Match(collection, @"^(.*)\.Enum(Used)?IDs\(\)$", RegexOptions.Singleline);
                if (!list.Success) return new Obj[0];
                var owner = list.Groups[1].Value.Trim();
                var channels = owner.EndsWith(".Channels()");
                var obj = Find(Eval(channels ? owner.Substring(0, owner.Length - ".Channels()".Length) : owner));
                return obj == null || (channels && obj.Kind != "device") ? new Obj[0] : obj.Children.Where(c => c.Listed).ToList();
            }

            private void Do(string text)
            {
                var declaration = Regex.Match(text, @"^(?:string|integer|var|object|boolean|real)\s+(\w+)\s*(?:=(.*))?$", RegexOptions.Singleline);
                if (declaration.Success)
                {
                    var name = declaration.Groups[1].Value;
                    if (!_declared.Contains(name)) _declared.Add(name);
                    if (!_vars.ContainsKey(name)) _vars[name] = "";
                    if (declaration.Groups[2].Success) Assign(name, declaration.Groups[2].Value);
                    return;
                }
                var assignment = Regex.Match(text, @"^(\w+)\s*=(?!=)(.*)$", RegexOptions.Singleline);
                if (assignment.Success)
                {
                    Assign(assignment.Groups[1].Value, assignment.Groups[2].Value);
                    return;
                }
                var write = Regex.Match(text, @"^Write(Line)?\s*\((.*)\)$", RegexOptions.Singleline);
                if (write.Success)
                {
                    var value = Eval(write.Groups[2].Value);
                    if (value != null) _output.Append(value).Append(write.Groups[1].Success ? "\r\n" : "");
                    return;
                }
                Eval(text);
            }

            private void Assign(string name, string expression)
            {
                var value = Eval(expression);
                if (value != null) _vars[name] = value;
            }

            private Obj Find(string idOrName)
            {
                if (string.IsNullOrEmpty(idOrName)) return null;
                if (int.TryParse(idOrName, out var id)) return _ccu._objects.TryGetValue(id, out var byId) ? byId : null;
                return _ccu._objects.Values.FirstOrDefault(o => o.Listed && o.Name == idOrName);
            }

            private bool Condition(string text)
            {
                text = Unwrap(text);
                foreach (var op in new[] { "||", "&&" })
                {
                    var at = TopLevel(text, op);
                    if (at >= 0)
                    {
                        var left = Condition(text.Substring(0, at));
                        var right = Condition(text.Substring(at + 2));
                        return op == "&&" ? left && right : left || right;
                    }
                }
                foreach (var op in new[] { "==", "!=", ">=", "<=", ">", "<" })
                {
                    var at = TopLevel(text, op);
                    if (at < 0) continue;
                    var left = Eval(text.Substring(0, at));
                    var right = Eval(text.Substring(at + op.Length));
                    if (left == null || right == null) return false;
                    if (op == "==") return left == right;
                    if (op == "!=") return left != right;
                    if (!double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out var l)
                        || !double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out var r)) return false;
                    return op == ">=" ? l >= r : op == "<=" ? l <= r : op == ">" ? l > r : l < r;
                }
                if (text.StartsWith("!")) return !Condition(text.Substring(1));
                var value = Eval(text);
                return !string.IsNullOrEmpty(value) && value != "false" && value != "0";
            }

            // The value of an expression as text (objects by their ID), or null when the stand-in
            // cannot work it out.
            private string Eval(string text)
            {
                text = Unwrap(text);
                var concat = TopLevel(text, "#");
                if (concat >= 0)
                {
                    var left = Eval(text.Substring(0, concat));
                    var right = Eval(text.Substring(concat + 1));
                    return left == null || right == null ? null : left + right;
                }
                var literal = Regex.Match(text, @"^§(\d+)§$");
                if (literal.Success) return _literals[int.Parse(literal.Groups[1].Value)];
                if (Regex.IsMatch(text, @"^-?\d+(\.\d+)?$") || text == "true" || text == "false") return text;
                if (Lists.TryGetValue(text, out var listId)) return listId.ToString();
                if (text == "OT_PROGRAM") return text;
                if (Regex.IsMatch(text, @"^\w+$")) return _vars.TryGetValue(text, out var value) ? value : null;

                // A call: receiver.Method(argument), found from the closing parenthesis at the end.
                if (!text.EndsWith(")")) return null;
                var open = Opening(text);
                var name = Regex.Match(text.Substring(0, Math.Max(open, 0)), @"(?:^|\.)\s*(\w+)\s*$");
                if (open < 0 || !name.Success) return null;
                var method = name.Groups[1].Value;
                var argumentText = text.Substring(open + 1, text.Length - open - 2);
                var hasArgument = argumentText.Trim().Length > 0;
                var argument = hasArgument ? Eval(argumentText) : null;
                var receiver = name.Index > 0 ? text.Substring(0, name.Index).Trim() : "";
                if (receiver == "dom") return Dom(method, argument);
                var obj = Find(Eval(receiver));
                if (obj == null) return null;
                switch (method)
                {
                    case "ID": return obj.Id.ToString();
                    case "Name":
                        if (hasArgument && argument != null) obj.Name = argument;
                        return obj.Name;
                    case "Address": return obj.Address;
                    case "Interface": return obj.Interface.ToString();
                    // Datapoints are loaded without a value, so State() on one gives null in this
                    // stub and the assignment or Write that uses it does nothing, unlike the unit,
                    // which gives the datapoint's current value.
                    case "State": return obj.Value;
                    case "Unerasable": return Flag(obj.Unerasable);
                    case "Active": if (hasArgument) obj.Active = argument == "true"; return Flag(obj.Active);
                    case "Visible": if (hasArgument) obj.Visible = argument == "true"; return Flag(obj.Visible);
                    case "Internal": if (hasArgument) obj.Internal = argument == "true"; return Flag(obj.Internal);
                    case "Add":
                        var added = Find(argument);
                        if (obj.Kind != "list" || added == null) return Flag(false);
                        added.Listed = true;
                        if (!obj.Children.Contains(added)) obj.Children.Add(added);
                        return Flag(true);
                    default: return null;
                }
            }

            private string Dom(string method, string argument)
            {
                switch (method)
                {
                    case "GetObject":
                        return Find(argument)?.Id.ToString();
                    case "CreateObject":
                        if (argument != "OT_PROGRAM") return null;
                        var program = _ccu.Add(new Obj { Id = _nextId++, Kind = "program", Listed = false });
                        return program.Id.ToString();
                    case "DeleteObject":
                        var obj = Find(argument);
                        if (obj == null) return Flag(false);
                        _ccu._objects.Remove(obj.Id);
                        foreach (var list in _ccu._objects.Values) list.Children.Remove(obj);
                        return Flag(true);
                    default:
                        return null;
                }
            }

            private static string Flag(bool value) => value ? "true" : "false";

            private static string Unwrap(string text)
            {
                text = text.Trim();
                while (text.EndsWith(")") && Opening(text) == 0)
                {
                    text = text.Substring(1, text.Length - 2).Trim();
                }
                return text;
            }

            // Position of the parenthesis that the closing one at the end of text matches, or -1.
            private static int Opening(string text)
            {
                var depth = 0;
                for (var i = text.Length - 1; i >= 0; i--)
                {
                    if (text[i] == ')') depth++;
                    else if (text[i] == '(' && --depth == 0) return i;
                }
                return -1;
            }

            // Position of op outside parentheses, or -1.
            private static int TopLevel(string text, string op)
            {
                var depth = 0;
                for (var i = 0; i <= text.Length - op.Length; i++)
                {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')') depth--;
                    if (depth == 0 && string.CompareOrdinal(text, i, op, 0, op.Length) == 0) return i;
                    if (depth < 0) return -1;
                }
                return -1;
            }
        }
    }
}
