// Stands in for the mod loader's preferences: categories of entries kept in UserData/MelonPreferences.cfg
// as "[Category]" headers and "Key = value" lines, read at first use so a person can change them
// there. A value read from the file wins over the default; the file is written back when an entry
// is created or changed.
using System.Globalization;
using MelonLoader.Utils;

namespace MelonLoader
{
    public static class MelonPreferences
    {
        private static readonly Dictionary<string, MelonPreferences_Category> Categories = new();
        // Every category's values as text, the file's and the entries' (file order kept).
        private static Dictionary<string, Dictionary<string, string>> _values;
        private static readonly Dictionary<string, string> Descriptions = new();

        private static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        public static MelonPreferences_Category GetCategory(string identifier) =>
            Categories.TryGetValue(identifier, out var c) ? c : null;

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            if (!Categories.TryGetValue(identifier, out var c))
                Categories[identifier] = c = new MelonPreferences_Category(identifier, display_name ?? identifier);
            return c;
        }

        internal static Dictionary<string, string> Section(string category)
        {
            if (_values == null) Read();
            if (!_values.TryGetValue(category, out var s)) _values[category] = s = new();
            return s;
        }

        internal static void Set(string category, string key, string text, string description)
        {
            Section(category)[key] = text;
            if (!string.IsNullOrEmpty(description)) Descriptions[category + "." + key] = description;
            Write();
        }

        /// <summary>
        /// Each line is split at its first '=' and trimmed, with no quoting or escaping;
        /// MelonLoader's own MelonPreferences.cfg is TOML, where string values are quoted.
        /// </summary>
        private static void Read()
        {
            _values = new();
            if (!File.Exists(FilePath)) return;
            Dictionary<string, string> section = null;
            foreach (var raw in File.ReadAllLines(FilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = Section(line[1..^1].Trim());
                else if (section != null && line.IndexOf('=') is var eq and > 0)
                    section[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        private static void Write()
        {
            var lines = new List<string>();
            foreach (var (category, entries) in _values)
            {
                if (lines.Count > 0) lines.Add("");
                lines.Add($"[{category}]");
                foreach (var (key, text) in entries)
                {
                    if (Descriptions.TryGetValue(category + "." + key, out var d)) lines.Add("# " + d);
                    lines.Add($"{key} = {text}");
                }
            }
            Directory.CreateDirectory(MelonEnvironment.UserDataDirectory);
            File.WriteAllLines(FilePath, lines);
        }

        internal static string Format(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? "",
        };

        internal static bool TryParse<T>(string text, out T value)
        {
            try
            {
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch { value = default; return false; }
        }
    }

    public sealed class MelonPreferences_Category
    {
        private readonly Dictionary<string, object> _entries = new();

        public string Identifier { get; }
        public string DisplayName { get; }

        internal MelonPreferences_Category(string identifier, string displayName)
        {
            Identifier = identifier; DisplayName = displayName;
        }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value,
            string display_name = null, string description = null)
        {
            if (_entries.TryGetValue(identifier, out var existing) && existing is MelonPreferences_Entry<T> same)
                return same;
            var value = default_value;
            if (MelonPreferences.Section(Identifier).TryGetValue(identifier, out var text)
                && MelonPreferences.TryParse<T>(text, out var read))
                value = read;
            var entry = new MelonPreferences_Entry<T>(this, identifier, display_name ?? identifier, description, value);
            _entries[identifier] = entry;
            entry.Save();
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; protected set; }
        public string DisplayName { get; protected set; }
        public string Description { get; protected set; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        private readonly MelonPreferences_Category _category;
        private T _value;

        internal MelonPreferences_Entry(MelonPreferences_Category category, string identifier,
            string displayName, string description, T value)
        {
            _category = category; Identifier = identifier; DisplayName = displayName;
            Description = description; _value = value;
        }

        // Setting the value writes the file.
        public T Value
        {
            get => _value;
            // Here every change rewrites the whole file at once; MelonLoader keeps changed values
            // in memory until its preferences are saved.
            set { _value = value; Save(); }
        }

        internal void Save() =>
            MelonPreferences.Set(_category.Identifier, Identifier, MelonPreferences.Format(_value), Description);
    }
}
