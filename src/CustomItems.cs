using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Items personnalises, au meme titre que les effets de potion : definis
    /// par les mods dans une liste triee par nom, et crees par l'implementation
    /// que mod_core publie via AppDomain.
    /// </summary>
    public static class CustomItems
    {
        private const string DefinitionsKey = "lycans.mods.items.definitions";
        private const string SpawnKey = "lycans.mods.items.spawn";

        /// <summary>
        /// Tuple : (Type itemType, Func visual, float visualScale, Func enabled).
        /// </summary>
        public static void Define(string key, Type itemType, Func<GameObject> visual, float visualScale, Func<bool> enabled)
        {
            // Stored in this order; KeyOf reads entry 0 as a Type.
            Definitions()[key] = new object[] { itemType, visual, visualScale, enabled };
        }

        public static Item Spawn(string key, Vector3 position, Quaternion rotation)
        {
            Func<string, Vector3, Quaternion, Item> spawn = AppDomain.CurrentDomain.GetData(SpawnKey) as Func<string, Vector3, Quaternion, Item>;
            // Returns null when no spawn implementation is published.
            return spawn == null ? null : spawn(key, position, rotation);
        }

        /// <summary>La cle sous laquelle le type de l'instance a ete enregistre, null si inconnue.</summary>
        public static string KeyOf(Item item)
        {
            if (item == null) return null;
            // A linear search in key order. If two keys share a type, the first key in sort order
            // is returned.
            foreach (KeyValuePair<string, object[]> pair in Definitions())
            {
                if ((Type)pair.Value[0] == item.GetType()) return pair.Key;
            }
            return null;
        }

        /// <summary>mod_core republie ses implementations a chaque reload du domaine.</summary>
        public static void PublishSpawn(Func<string, Vector3, Quaternion, Item> spawn)
        {
            AppDomain.CurrentDomain.SetData(SpawnKey, spawn);
        }

        public static SortedDictionary<string, object[]> Definitions()
        {
            SortedDictionary<string, object[]> list =
                AppDomain.CurrentDomain.GetData(DefinitionsKey) as SortedDictionary<string, object[]>;
            if (list == null)
            {
                // Ordinal, so the order of items is the same on every client.
                list = new SortedDictionary<string, object[]>(StringComparer.Ordinal);
                AppDomain.CurrentDomain.SetData(DefinitionsKey, list);
            }
            return list;
        }
    }

}
