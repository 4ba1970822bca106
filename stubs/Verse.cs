// Stands in for the game's core library (namespace Verse): defs, text, randomness, logging and parsing, as the mod calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string description;
        public List<DefModExtension> modExtensions;

        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();

        public override string ToString() => defName;
    }

    public class DefModExtension
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        static readonly List<T> defs = new List<T>();

        public static List<T> AllDefsListForReading => defs;

        /// <summary>
        /// The game's GetNamed logs an error when no def has that name and then returns null. This
        /// stub returns null without a log.
        /// </summary>
        public static T GetNamed(string defName) => defs.FirstOrDefault(d => d.defName == defName);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public static class Log
    {
        public static readonly List<string> messages = new List<string>();

        public static void Message(string text) => Add(text);
        public static void Warning(string text) => Add("Warning: " + text);
        public static void Error(string text) => Add("Error: " + text);

        static void Add(string text)
        {
            messages.Add(text);
            Host.Show(text);
        }
    }

    public static class Rand
    {
        /// <summary>
        /// The game's Rand uses its own generator, whose seed can be set. This is an unseeded
        /// System.Random, so draws differ from run to run. The game's Range returns min when max is
        /// at or below min, while System.Random.Next throws when min exceeds max.
        /// </summary>
        static readonly System.Random random = new System.Random();

        public static float Value => (float)random.NextDouble();

        /// <summary>A whole number from min up to, but not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public int RandomInRange => Rand.Range(min, max + 1);
        public override string ToString() => min + "~" + max;
    }

    public struct NamedArgument
    {
        public object arg;
        public string label;
    }

    public struct TaggedString
    {
        readonly string text;
        public TaggedString(string text) { this.text = text; }
        public static implicit operator string(TaggedString s) => s.text;
        public TaggedString CapitalizeFirst() => new TaggedString(text.CapitalizeFirst());
        public string ToLower() => text.ToLower();
        public override string ToString() => text;
    }

    public static class Translator
    {
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static TaggedString Translate(this string key) => Translate(key, new object[0]);

        /// <summary>Fills "{0}", "{1}" … from plain arguments and "{NAME}" from named ones; a key with no text stays as it is.</summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            if (!keyed.TryGetValue(key, out string text))
            {
                Log.Warning("No translation for " + key);
                text = key;
            }
            for (int i = 0; i < args.Length; i++)
            {
                text = args[i] is NamedArgument named
                    ? text.Replace("{" + named.label + "}", named.arg?.ToString())
                    : text.Replace("{" + i + "}", args[i]?.ToString());
            }
            return new TaggedString(text);
        }
    }

    public static class GenText
    {
        public static StringBuilder AppendInNewLine(this StringBuilder sb, string line)
        {
            if (sb.Length > 0) sb.AppendLine();
            return sb.Append(line);
        }

        public static string CapitalizeFirst(this string str) =>
            string.IsNullOrEmpty(str) ? str : char.ToUpper(str[0]) + str.Substring(1);

        public static NamedArgument Named(this object arg, string label) => new NamedArgument { arg = arg, label = label };

        public static string Colorize(this string s, Color color) =>
            $"<color=#{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}>{s}</color>";

        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

        public static bool EnumerableNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>
        /// The game's RandomElement returns the default for an empty source. Here Rand.Range(0, 0)
        /// gives 0, and list[0] then throws.
        /// </summary>
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            return list[Rand.Range(0, list.Count)];
        }
    }

    /// <summary>
    /// Only the types tested in FromString and those registered through Parsers&lt;T&gt; can be
    /// read, and any other type throws. The game's ParseHelper reads many more.
    /// </summary>
    public static class ParseHelper
    {
        static readonly Dictionary<Type, Func<string, object>> parsers = new Dictionary<Type, Func<string, object>>();

        public static class Parsers<T>
        {
            public static void Register(Func<string, T> parser) => parsers[typeof(T)] = s => parser(s);
        }

        public static float ParseFloat(string str) => float.Parse(str, CultureInfo.InvariantCulture);

        /// <summary>Reads a value of the given type from its text, through a registered parser where there is one.</summary>
        public static object FromString(string str, Type type)
        {
            Type inner = Nullable.GetUnderlyingType(type);
            if (inner != null) return FromString(str, inner);
            str = str.Trim();
            if (parsers.TryGetValue(type, out var parser)) return parser(str);
            if (type == typeof(string)) return str;
            if (type == typeof(float)) return ParseFloat(str);
            if (type == typeof(int)) return int.Parse(str, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(str);
            if (type.IsEnum) return Enum.Parse(type, str);
            if (type == typeof(Type)) return GenTypes.Named(str) ?? throw new ArgumentException("No type " + str);
            if (type == typeof(IntRange))
            {
                var parts = str.Split('~');
                return new IntRange(int.Parse(parts[0]), int.Parse(parts[parts.Length - 1]));
            }
            if (type == typeof(CurvePoint))
            {
                var parts = str.Trim('(', ')').Split(',');
                return new CurvePoint(ParseFloat(parts[0]), ParseFloat(parts[1]));
            }
            throw new ArgumentException($"Cannot read {type.Name} from \"{str}\"");
        }

        public static string ToText(object value) =>
            value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static class GenTypes
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();

        /// <summary>The loaded type of that full name, or of that short name in Verse or RimWorld.</summary>
        public static Type Named(string name)
        {
            if (name == null) return null;
            if (!known.TryGetValue(name, out Type type) || type == null) known[name] = type = Search(name);
            return type;
        }

        static Type Search(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.FullName == name || t.Name == name && (t.Namespace == "Verse" || t.Namespace == "RimWorld"))
                .OrderBy(t => t.FullName == name ? 0 : 1).FirstOrDefault();
    }
}
