using System;
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Une seule entree d'admin pour TOUS les mods.
    /// La commande vit dans le mod, pas dans le noyau.
    /// </summary>
    public static class AdminCommands
    {
        /// <summary>
        /// Shared through AppDomain data so every mod adds to the same list. Each entry is {
        /// category, label, run, available }, and available may be null.
        /// </summary>
        private const string Key = "lycans.mods.admin.commands";

        public static void Register(string category, string label, Action run, Func<bool> available = null)
        {
            List<object[]> list = All();
            // The list is shared by all mods, so adding an entry takes a lock on it.
            lock (list) list.Add(new object[] { category, label, run, available });
        }

        public static List<object[]> All()
        {
            List<object[]> list = AppDomain.CurrentDomain.GetData(Key) as List<object[]>;
            if (list == null)
            {
                list = new List<object[]>();
                AppDomain.CurrentDomain.SetData(Key, list);
            }
            return list;
        }
    }
}
