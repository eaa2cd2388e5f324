using System;
using System.Collections.Generic;
using System.Linq;

namespace LycansMods.Shared
{
    // Section d'options d'un mod, avec Chapter + Wiki pour le codex.
    public sealed class ModConfigSection
    {
        // {modName, getEnabled, setEnabled, rawFields(List<object[]>),
        //  chapter (string), description (string), wiki (string[6] FR..IT),
        //  group (string, null = mod entier), roleKey (string, null = pas de regroupement),
        //  isInfo (bool : section informative)}
        private readonly object[] _raw;

        internal ModConfigSection(object[] raw) => _raw = raw;

        /// <summary>
        /// Index 3 must always hold the List&lt;object[]&gt; created by the registry; every field
        /// added is shared through it.
        /// </summary>
        private List<object[]> RawFields => (List<object[]>)_raw[3];

        public string ModName => (string)_raw[0];
        public Func<bool> GetEnabled => (Func<bool>)_raw[1];
        public Action<bool> SetEnabled => (Action<bool>)_raw[2];

        // Nom d'affichage : le nom du mod sans son préfixe « Lycans ».
        // ModName reste la clé d'identité.
        public string DisplayName
            => ModName.StartsWith("Lycans ", StringComparison.Ordinal) ? ModName.Substring(7) : ModName;

        // Chapitre du codex auquel la section est rattachée (null = règles).
        public string ChapterId => _raw[4] as string ?? ModChapters.Rules;

        // Texte d'introduction de la section.
        public string Description => _raw[5] as string;

        // Texte wiki riche (tags TMP) selon la langue.
        public string WikiText
        {
            get
            {
                // Length checks keep older, shorter raw arrays readable; missing slots read as
                // null.
                var wiki = _raw.Length > 6 ? _raw[6] as string[] : null;
                // Index order is fr, en, de, es, tr, it, matching Wiki(); missing languages are
                // passed as null.
                return wiki == null ? null
                    : Translations.Text(wiki[0], wiki[1], wiki[2], wiki[3], wiki[4], wiki[5]);
            }
        }

        // Section informative (enregistrée via ModConfigRegistry.RegisterInfo).
        public bool IsInfo => _raw.Length > 9 && _raw[9] is bool info && info;

        // Groupe : les réglages d'un gros mod vivent dans des pages séparées.
        // Une section sans groupe est le mod entier.
        public string Group => _raw.Length > 7 ? _raw[7] as string : null;

        // Clé de rôle pour le regroupement.
        public string RoleKey => _raw.Length > 8 ? _raw[8] as string : null;

        /// <summary>
        /// These setters write into the shared raw array, so the change is seen by every mod and
        /// wrapper; they require the 10-slot layout from RegisterMod.
        /// </summary>
        public ModConfigSection ForRole(string roleKey) { _raw[8] = roleKey; return this; }
        public ModConfigSection InGroup(string group) { _raw[7] = group; return this; }

        public IReadOnlyList<ModConfigField> Fields
        {
            get
            {
                // Returns fresh wrappers over the shared field arrays on each read; Get and Set
                // still reach the mod's own delegates.
                return RawFields.Select(f => new ModConfigField(f)).ToArray();
            }
        }

        // Rattache ce mod à un chapitre du codex + texte d'introduction.
        public ModConfigSection Chapter(string chapterId, string description = null)
        {
            _raw[4] = chapterId;
            _raw[5] = description;
            return this;   // fluent
        }

        // Texte wiki riche (tags TMP), une version par langue.
        public ModConfigSection Wiki(string fr, string en = null, string de = null,
                                     string es = null, string tr = null, string it = null)
        {
            _raw[6] = new[] { fr, en, de, es, tr, it };
            return this;   // fluent
        }

        public ModConfigSection AddBool(string label, Func<bool> get, Action<bool> set, string description = null)
        {
            return Add(label, ModConfigFieldType.Bool, () => get(), v => set((bool)v), 0f, 1f, description, null);
        }

        public ModConfigSection AddInt(string label, Func<int> get, Action<int> set, int min, int max, string description = null)
        {
            return Add(label, ModConfigFieldType.Int, () => get(), v => set((int)v), min, max, description, null);
        }

        public ModConfigSection AddFloat(string label, Func<float> get, Action<float> set, float min, float max, string description = null)
        {
            return Add(label, ModConfigFieldType.Float, () => get(), v => set((float)v), min, max, description, null);
        }

        public ModConfigSection AddChoice(string label, string[] options, Func<int> get, Action<int> set, string description = null)
        {
            // Choice range is 0 to options.Length - 1; e.g. 4 options give max 3. A null options
            // array throws here.
            return Add(label, ModConfigFieldType.Choice, () => get(), v => set((int)v), 0f, options.Length - 1, description, options);
        }

        private ModConfigSection Add(string label, ModConfigFieldType type, Func<object> get, Action<object> set,
            float min, float max, string description, string[] options)
        {
            // Slot order must match ModConfigField's indices; type is stored as int so copies of
            // the enum in separate mod assemblies can all read it.
            RawFields.Add(new object[] { label, (int)type, get, set, min, max, description, options });
            return this;
        }
    }
}
