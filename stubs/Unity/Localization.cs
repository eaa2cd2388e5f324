// Stand-in for Unity's Localization package (Locale, LocalizationSettings, string tables): the
// selected locale with its change event, and string tables made on first use, held in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }

        public string Code { get; }
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier(code) };
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Value { get; set; }
    }

    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public StringTableEntry GetEntry(string key) => _entries.TryGetValue(key, out StringTableEntry entry) ? entry : null;

        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = new StringTableEntry { Value = localized };
            _entries[key] = entry;
            return entry;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, Tables.StringTable> _tables = new Dictionary<string, Tables.StringTable>();

        /// <summary>
        /// An unknown table name gets a new empty table, whereas the package loads tables from its
        /// assets and does not make one up.
        /// </summary>
        public Tables.StringTable GetTable(string tableReference)
        {
            if (!_tables.TryGetValue(tableReference, out Tables.StringTable table))
            {
                _tables[tableReference] = table = new Tables.StringTable();
            }
            return table;
        }
    }

    public static class LocalizationSettings
    {
        private static Locale _selected;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static Locale SelectedLocale
        {
            get => _selected;
            set
            {
                if (_selected == value) return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
