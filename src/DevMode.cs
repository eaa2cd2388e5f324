using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;

namespace LycansMods.Shared
{
    /// <summary>
    /// Statut d'un mod de la collection :
    /// - "dev"      : mod en developpement, charge UNIQUEMENT si ModeDev est
    ///                active dans le lycans.core.cfg;
    /// - "private"  : mod PRIVE, memes regles que DEV;
    /// - tout autre statut : mod charge normalement.
    /// </summary>
    public static class DevMode
    {
        private const string LoadedDevKey = "lycans.mods.devmode.loaded";
        private const string SkippedKey = "lycans.mods.devmode.skipped";

        /// <summary>
        /// Read once from the file and cached for the life of this copy of the class.
        /// </summary>
        private static bool? _enabled;
        public static bool Enabled
        {
            get
            {
                if (_enabled != null) return (bool)_enabled;
                // Set to false before reading, so a missing or unreadable file leaves dev mode
                // off.
                _enabled = false;
                try
                {
                    string path = Path.Combine(Paths.ConfigPath, "lycans.core.cfg");
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            // Lines with more than one '=' are ignored. If ModeDev appears more
                            // than once, the last line wins.
                            string[] kv = line.Split(new[] { '=' });
                            if (kv.Length == 2 && kv[0].Trim() == "ModeDev")
                                _enabled = kv[1].Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
                catch (Exception ex) { Log.Warning("[DevMode] Lecture de lycans.core.cfg impossible : " + ex.Message); }
                return (bool)_enabled;
            }
        }

        public static bool IsDevOnly(string status)
        {
            // The comparison is case-sensitive: "Dev" is not treated as dev-only.
            return status == "dev" || status == "private";
        }

        /// <summary>
        /// A appeler au Awake de chaque mod. Retourne false : le mod s'eteint
        /// et son code ne tournera jamais (son plugin est desactive).
        /// </summary>
        public static bool Guard(BaseUnityPlugin plugin, string modName, string status)
        {
            if (!IsDevOnly(status)) return true;
            if (!Enabled)
            {
                // Recorded as skipped before the plugin is disabled, so other mods can list it.
                List(SkippedKey).Add(modName);
                plugin.enabled = false;
                Log.Info("[DevMode] « " + modName + " » (" + status + ") non chargé : mode DEV désactivé (ModeDev dans lycans.core.cfg).");
                return false;
            }
            List(LoadedDevKey).Add(modName);
            return true;
        }

        public static bool IsLoadedDevMod(string modName)
        {
            return List(LoadedDevKey).Contains(modName);
        }

        /// <summary>
        /// The set is returned as is, not as a copy, so later Guard calls show up in it.
        /// </summary>
        public static IReadOnlyCollection<string> Skipped { get { return List(SkippedKey); } }

        private static HashSet<string> List(string key)
        {
            HashSet<string> list = AppDomain.CurrentDomain.GetData(key) as HashSet<string>;
            if (list == null)
            {
                list = new HashSet<string>();
                AppDomain.CurrentDomain.SetData(key, list);
            }
            return list;
        }
    }
}
