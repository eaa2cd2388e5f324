using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Effets de potion ajoutes par les mods. La liste est triee par nom
    /// (ordinal) : cet ordre STABLE donne a chaque effet sa place.
    /// </summary>
    public static class CustomEffects
    {
        private const string DefinitionsKey = "lycans.mods.effects.definitions";
        private const string ApplyKey = "lycans.mods.effects.apply";

        public static void Define(string key, Type effectType, Func<bool> enabled, Func<float> duration,
            Action<PlayerController, bool> onDrink = null)
        {
            // Stored as { effectType, enabled, duration, onDrink }. onDrink may be null, and
            // reusing a key replaces the definition.
            Definitions()[key] = new object[] { effectType, enabled, duration, onDrink };
        }

        public static void Apply(string key, PlayerController target, float duration)
        {
            if (target == null) return;
            Action<string, PlayerController, float> apply = AppDomain.CurrentDomain.GetData(ApplyKey) as Action<string, PlayerController, float>;
            // Does nothing for a null target or before mod_core has published apply.
            if (apply != null) apply(key, target, duration);
        }

        /// <summary>mod_core republie a chaque reload du domaine.</summary>
        public static void PublishApply(Action<string, PlayerController, float> apply)
        {
            AppDomain.CurrentDomain.SetData(ApplyKey, apply);
        }

        /// <summary>Tuple: (Type effectType, Func enabled, Func duration, Action onDrink).</summary>
        public static SortedDictionary<string, object[]> Definitions()
        {
            SortedDictionary<string, object[]> list =
                AppDomain.CurrentDomain.GetData(DefinitionsKey) as SortedDictionary<string, object[]>;
            if (list == null)
            {
                // The Ordinal comparer makes the order independent of culture, so every client
                // sorts the same effects in the same order.
                list = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
                AppDomain.CurrentDomain.SetData(DefinitionsKey, list);
            }
            return list;
        }
    }

}
