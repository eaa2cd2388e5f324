/*
 * Keeps a list of mod sections in an AppDomain data slot under a fixed key, so separately compiled
 * copies of this code that use the same key share one list. Each section is an object array whose
 * first entry is the mod name and whose fourth entry is the field list; ModConfigSection and
 * ModConfigField only wrap these arrays. Registering a name that is already present returns a
 * wrapper over the existing array. List access in this class happens under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LycansMods.Shared
{
    // Registre des options de tous les mods, partagé via l'AppDomain (chaque mod
    // embarque sa propre copie de ce code, la liste reste commune).
    public static class ModConfigRegistry
    {
        /// <summary>
        /// The version suffix is part of the key, so code using a different key sees a separate
        /// list.
        /// </summary>
        private const string SectionsKey = "lycans.mods.config.sections.v2";
        private static readonly object Lock = new object();

        public static ModConfigSection RegisterMod(string modName, Func<bool> getEnabled, Action<bool> setEnabled)
        {
            lock (Lock)
            {
                List<object[]> sections = GetOrCreate();
                // Names match exactly, case included. A second registration keeps the first
                // getEnabled and setEnabled and ignores the new ones.
                object[] existing = sections.FirstOrDefault(s => (string)s[0] == modName);
                if (existing != null) return new ModConfigSection(existing);

                // Ten slots, matching the ModConfigSection layout: chapter, description, wiki,
                // group and role key start as null, and the info flag starts as false.
                object[] raw = { modName, getEnabled, setEnabled, new List<object[]>(), null, null, null, null, null, false };
                sections.Add(raw);
                return new ModConfigSection(raw);
            }
        }

        // Section informative : toujours active, marquée isInfo.
        public static ModConfigSection RegisterInfo(string name)
        {
            // A null setEnabled makes the panel ignore the checkbox. If the name is already
            // registered, that existing section is marked as info anyway.
            ModConfigSection section = RegisterMod(name, () => true, null);
            lock (Lock)
            {
                GetOrCreate().First(s => (string)s[0] == name)[9] = true;
            }
            return section;
        }

        // Sections triées par nom de mod.
        public static IReadOnlyList<ModConfigSection> Sections
        {
            get
            {
                lock (Lock)
                {
                    // OrderBy compares names with the default culture-aware string comparer, and
                    // ToArray copies the order inside the lock, so callers iterate a snapshot of
                    // the list.
                    return GetOrCreate().OrderBy(s => (string)s[0]).Select(s => new ModConfigSection(s)).ToArray();
                }
            }
        }

        private static List<object[]> GetOrCreate()
        {
            // A missing slot, or a slot holding another type, gets a new empty list that takes its
            // place.
            if (AppDomain.CurrentDomain.GetData(SectionsKey) is List<object[]> existing) return existing;
            var created = new List<object[]>();
            AppDomain.CurrentDomain.SetData(SectionsKey, created);
            return created;
        }
    }
}
