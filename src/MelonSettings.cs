using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Keeps every setting in the mod's own file: "[Section]" headers, each key's description as a
    /// comment above "Key = value". Values are written in invariant culture, enums by name. The file
    /// is read once when this is created and written whole by Save.
    /// </summary>
    internal sealed class MelonSettings
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _stored = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<(string Section, string Key, string Description, Func<string> Text)> _entries = new();

        /// <summary>True when a value changed, or a key was missing from the file, since the last save.</summary>
        internal bool Dirty { get; private set; }

        public MelonSettings(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line[1..^1].Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _stored[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public Setting<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Add(section, key, defaultValue, description, v => v);

        /// <summary>Like Bind, but the value is kept inside [min, max] on load and on set.</summary>
        public Setting<T> BindRange<T>(string section, string key, T defaultValue, T min, T max, string description)
            where T : IComparable<T> =>
            Add(section, key, defaultValue, description, v => v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v);

        public void MarkDirty() => Dirty = true;

        /// <summary>Writes the whole file.</summary>
        internal void Save()
        {
            var sb = new StringBuilder();
            string section = null;
            foreach (var e in _entries)
            {
                if (e.Section != section)
                {
                    if (section != null) sb.AppendLine();
                    section = e.Section;
                    sb.Append('[').Append(section).AppendLine("]");
                }
                sb.Append("# ").AppendLine(e.Description);
                sb.Append(e.Key).Append(" = ").AppendLine(e.Text());
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, sb.ToString());
            Dirty = false;
        }

        private Setting<T> Add<T>(string section, string key, T defaultValue, string description, Func<T, T> limit)
        {
            T value = defaultValue;
            if (!_stored.TryGetValue(section + "." + key, out var text)) Dirty = true;
            else if (TryParse(text, out T parsed)) value = limit(parsed);
            _entries.Add((section, key, description, () => Convert.ToString(value, CultureInfo.InvariantCulture)));
            return new Setting<T>(key, () => value, v => value = limit(v));
        }

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            try
            {
                if (typeof(T).IsEnum)
                {
                    if (!Enum.TryParse(typeof(T), text, true, out var e) || !Enum.IsDefined(typeof(T), e)) return false;
                    value = (T)e;
                }
                else value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
