// Stand-in for Unity's JsonUtility: a small JSON reader filling public fields by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            int i = 0;
            object v = Parse(json, ref i);
            if (!(v is Dictionary<string, object>)) throw new ArgumentException("JSON parse error: not an object");
            return Convert(v, type, null);
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static object Convert(object v, Type t, object existing)
        {
            if (t == typeof(string)) return v == null ? null : v is double d ? d.ToString(Inv) : v is bool b ? (b ? "true" : "false") : v as string;
            if (t == typeof(bool)) return v is bool b2 ? b2 : v is double d2 ? d2 != 0 : v is string s && (s == "true" || s == "1");
            if (t.IsEnum) return v is string es ? Enum.Parse(t, es, true) : Enum.ToObject(t, (int)Number(v));
            if (t.IsPrimitive || t == typeof(decimal))
            {
                double n = Number(v);
                if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return System.Convert.ChangeType(n, t, Inv);
                return System.Convert.ChangeType(Math.Truncate(n), t, Inv);
            }
            if (t.IsArray)
            {
                var items = v as List<object> ?? new List<object>();
                var arr = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int k = 0; k < items.Count; k++) arr.SetValue(Convert(items[k], t.GetElementType(), null), k);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in v as List<object> ?? new List<object>()) list.Add(Convert(item, t.GetGenericArguments()[0], null));
                return list;
            }
            if (!(v is Dictionary<string, object> obj)) return existing ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
            // Fields of class types are created and filled whether or not the type carries
            // [Serializable]. Unity's JsonUtility does not fill fields whose type lacks it.
            object o = existing ?? Activator.CreateInstance(t, true);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                if (f.IsInitOnly || !obj.TryGetValue(f.Name, out var fv)) continue;
                if (fv == null && !f.FieldType.IsValueType && f.FieldType != typeof(string)) continue;
                try { f.SetValue(o, Convert(fv, f.FieldType, null)); } catch (FormatException) { } catch (InvalidCastException) { } catch (OverflowException) { }
            }
            return o;
        }

        static double Number(object v)
        {
            if (v is double d) return d;
            if (v is bool b) return b ? 1 : 0;
            if (v is string s && double.TryParse(s, NumberStyles.Float, Inv, out var p)) return p;
            return 0;
        }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Parse(string s, ref int i)
        {
            Ws(s, ref i);
            if (i >= s.Length) throw new ArgumentException("JSON parse error: unexpected end");
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Ws(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Ws(s, ref i);
                    string key = ReadString(s, ref i);
                    Ws(s, ref i); Expect(s, ref i, ':');
                    d[key] = Parse(s, ref i);
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    Expect(s, ref i, '}'); return d;
                }
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++; Ws(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Parse(s, ref i));
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    Expect(s, ref i, ']'); return l;
                }
            }
            if (c == '"') return ReadString(s, ref i);
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (i == start || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, Inv, out var num))
                throw new ArgumentException("JSON parse error: invalid value at " + start);
            return num;
        }

        static void Expect(string s, ref int i, char c)
        {
            if (i >= s.Length || s[i] != c) throw new ArgumentException("JSON parse error: expected '" + c + "' at " + i);
            i++;
        }

        static string ReadString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            Expect(s, ref i, '"');
            return sb.ToString();
        }
    }
}
