/*
 * Wraps one option's loosely typed object array and converts between its boxed value and a float.
 * GetRaw reads through the Get delegate, SetRaw writes through Set after rounding or testing the
 * float by type, and Format turns a float back into display text. The float form lets callers
 * compare or send any option type as a single number.
 */
using System;

namespace LycansMods.Shared
{
    // Type d'une option, rangé en int dans le tableau brut.
    public enum ModConfigFieldType
    {
        Bool,
        Int,
        Float,
        Choice,
    }

    // Une option d'un mod : {label, type (int), get, set, min, max, description, options}.
    public sealed class ModConfigField
    {
        /// <summary>
        /// This is the array passed in, not a copy. Indexes 0 to 5 must be present and of the right
        /// type, while 6 and 7 are optional and read as null when the array is shorter.
        /// </summary>
        private readonly object[] _raw;

        internal ModConfigField(object[] raw) => _raw = raw;

        public string Label => (string)_raw[0];
        public ModConfigFieldType Type => (ModConfigFieldType)(int)_raw[1];
        public Func<object> Get => (Func<object>)_raw[2];
        public Action<object> Set => (Action<object>)_raw[3];
        public float Min => (float)_raw[4];
        public float Max => (float)_raw[5];
        public string Description => _raw.Length > 6 ? _raw[6] as string : null;
        public string[] Options => _raw.Length > 7 ? _raw[7] as string[] : null;

        // Valeur courante ramenée en float (bool → 0/1).
        public float GetRaw()
        {
            object value = Get();
            switch (Type)
            {
                case ModConfigFieldType.Bool:
                    return (bool)value ? 1f : 0f;
                case ModConfigFieldType.Int:
                case ModConfigFieldType.Choice:
                    return (int)value;
                default:
                    return (float)value;
            }
        }

        public void SetRaw(float raw)
        {
            switch (Type)
            {
                case ModConfigFieldType.Bool:
                    // Any nonzero value reads as true, including negatives and 0.5.
                    Set(raw != 0f);
                    return;
                case ModConfigFieldType.Int:
                case ModConfigFieldType.Choice:
                    // Rounds before casting, so a slider or proposal value of 2.6 becomes 3, not
                    // 2. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                    Set((int)Math.Round(raw));
                    return;
                default:
                    Set(raw);
                    return;
            }
        }

        // Texte affichable d'une valeur brute.
        public string Format(float raw)
        {
            switch (Type)
            {
                case ModConfigFieldType.Bool:
                    return raw == 0f
                        ? Translations.Text("Non", "No", "Nein", "No", "Hayır", "No")
                        : Translations.Text("Oui", "Yes", "Ja", "Sí", "Evet", "Sì");
                case ModConfigFieldType.Int:
                    return ((int)Math.Round(raw)).ToString();
                case ModConfigFieldType.Choice:
                    {
                        int index = (int)Math.Round(raw);
                        string[] options = Options;
                        // An index outside the options, or a field with no options, falls back to
                        // the number itself: 5 with three options shows "5".
                        if (options == null || index < 0 || index >= options.Length) return index.ToString();
                        return options[index];
                    }
                default:
                    // Keeps at most two decimals and drops trailing zeros, so 1.5 shows "1.5" and
                    // 1.256 shows "1.26".
                    return raw.ToString("0.##");
            }
        }
    }
}
