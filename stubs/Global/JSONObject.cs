// Stand-in for the JSONObject script (Defective Studios' JSON class): builds, prints and parses JSON, keeping the order of object fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public List<JSONObject> list;
    public string str;
    Type type = Type.NULL;
    List<string> keys;
    double n;
    long i;
    bool useInt;
    bool b;

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT) list = new List<JSONObject>();
        if (t == Type.OBJECT) keys = new List<string>();
    }

    // Parses the text; in strict mode only an object or array is accepted. Improper text gives a NULL object and a warning.
    public JSONObject(string str, bool strict = false)
    {
        string text = str?.Trim() ?? "";
        if (strict && !(text.StartsWith("{") || text.StartsWith("[")))
        {
            Debug.LogWarning("Improper (strict) JSON formatting.  First character must be [ or {");
            return;
        }
        try
        {
            int pos = 0;
            JSONObject parsed = Parse(text, ref pos);
            SkipSpace(text, ref pos);
            if (pos != text.Length) throw new FormatException("unexpected '" + text[pos] + "' at " + pos);
            CopyFrom(parsed);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException || e is OverflowException)
        {
            Debug.LogWarning("improper JSON formatting: " + e.Message);
            type = Type.NULL;
            list = null;
            keys = null;
        }
    }

    JSONObject() { }

    /// <summary>
    /// A value with no list counts as 0 here, whereas the JSONObject library returns -1 in that
    /// case.
    /// </summary>
    public int Count => list?.Count ?? 0;

    public static implicit operator bool(JSONObject o) => o != null;

    static JSONObject Number(double value) => new JSONObject { type = Type.NUMBER, n = value };
    static JSONObject Integer(long value) => new JSONObject { type = Type.NUMBER, n = value, i = value, useInt = true };

    // Adding to an object turns it into an array, as JSONObject does.
    public void Add(JSONObject obj)
    {
        if (!obj) return;
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list ??= new List<JSONObject>();
        }
        list.Add(obj);
    }

    public void AddField(string name, string val) => AddField(name, new JSONObject { type = Type.STRING, str = val });
    public void AddField(string name, int val) => AddField(name, Integer(val));
    public void AddField(string name, bool val) => AddField(name, new JSONObject { type = Type.BOOL, b = val });

    // Adding a field to an array (or anything else) turns it into an object; array items get their indexes as keys.
    public void AddField(string name, JSONObject obj)
    {
        if (!obj) return;
        if (type != Type.OBJECT)
        {
            keys ??= new List<string>();
            if (type == Type.ARRAY) { for (int k = keys.Count; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture)); }
            else list ??= new List<JSONObject>();
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    public JSONObject GetField(string name)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return index >= 0 ? list[index] : null;
    }

    public bool GetField(ref string field, string name)
    {
        JSONObject f = GetField(name);
        if (f == null) return false;
        field = f.str;
        return true;
    }

    public bool GetField(ref int field, string name)
    {
        JSONObject f = GetField(name);
        if (f == null) return false;
        field = f.useInt ? (int)f.i : (int)f.n;
        return true;
    }

    public bool GetField(ref bool field, string name)
    {
        JSONObject f = GetField(name);
        if (f == null) return false;
        field = f.b;
        return true;
    }

    public override string ToString() => ToString(false);

    // pretty: one value a line, indented with tabs.
    public string ToString(bool pretty)
    {
        var sb = new StringBuilder();
        Print(sb, pretty, 0);
        return sb.ToString();
    }

    void Print(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING: Quote(sb, str ?? ""); break;
            case Type.NUMBER:
                if (useInt) sb.Append(i.ToString(CultureInfo.InvariantCulture));
                else if (double.IsNaN(n) || double.IsInfinity(n)) Quote(sb, n.ToString(CultureInfo.InvariantCulture));
                else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append('\t', depth + 1);
                    if (obj) { Quote(sb, keys[k]); sb.Append(pretty ? " : " : ":"); }
                    list[k].Print(sb, pretty, depth + 1);
                }
                if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
                sb.Append(obj ? '}' : ']');
                break;
        }
    }

    static void Quote(StringBuilder sb, string s)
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
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    void CopyFrom(JSONObject o)
    {
        type = o.type; list = o.list; keys = o.keys; str = o.str; n = o.n; i = o.i; useInt = o.useInt; b = o.b;
    }

    static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
    }

    static JSONObject Parse(string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        if (pos >= s.Length) throw new FormatException("unexpected end");
        char c = s[pos];
        if (c == '{' || c == '[')
        {
            bool obj = c == '{';
            var result = new JSONObject(obj ? Type.OBJECT : Type.ARRAY);
            pos++;
            SkipSpace(s, ref pos);
            if (s[pos] == (obj ? '}' : ']')) { pos++; return result; }
            while (true)
            {
                SkipSpace(s, ref pos);
                if (obj)
                {
                    if (s[pos] != '"') throw new FormatException("expected a field name at " + pos);
                    result.keys.Add(ReadString(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (s[pos++] != ':') throw new FormatException("expected ':' at " + (pos - 1));
                }
                result.list.Add(Parse(s, ref pos));
                SkipSpace(s, ref pos);
                char sep = s[pos++];
                if (sep == (obj ? '}' : ']')) return result;
                if (sep != ',') throw new FormatException("expected ',' at " + (pos - 1));
            }
        }
        if (c == '"') return new JSONObject { type = Type.STRING, str = ReadString(s, ref pos) };
        int start = pos;
        while (pos < s.Length && ",]} \t\r\n".IndexOf(s[pos]) < 0) pos++;
        string word = s.Substring(start, pos - start);
        switch (word)
        {
            case "true": return new JSONObject { type = Type.BOOL, b = true };
            case "false": return new JSONObject { type = Type.BOOL, b = false };
            case "null": return new JSONObject { type = Type.NULL };
        }
        if (word.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return Integer(l);
        if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return Number(d);
        throw new FormatException("bad value '" + word + "' at " + start);
    }

    static string ReadString(string s, ref int pos)
    {
        var sb = new StringBuilder();
        pos++;
        while (true)
        {
            char c = s[pos++];
            if (c == '"') return sb.ToString();
            if (c != '\\') { sb.Append(c); continue; }
            char e = s[pos++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u': sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); pos += 4; break;
                default: sb.Append(e); break;
            }
        }
    }
}
