using System;
using System.Collections.Generic;
using System.IO;

namespace LycansMods.Shared
{
    // Résolution des fichiers d'un mod : dossier du mod, puis plugins, sous-dossiers
    // de plugins, racine du jeu et racine de BepInEx.
    public static class ModFiles
    {
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();

        /// <summary>
        /// Assembly.Location can be empty for assemblies loaded from bytes, leaving no usable
        /// directory; it is not handed to GetDirectoryName then, which throws on Mono.
        /// </summary>
        public static string ModDirectory
            => typeof(ModFiles).Assembly.Location.Length == 0 ? BepInEx.Paths.PluginPath
                : Path.GetDirectoryName(typeof(ModFiles).Assembly.Location) ?? BepInEx.Paths.PluginPath;

        public static string Resolve(string relativePath)
        {
            if (Path.IsPathRooted(relativePath))
                return File.Exists(relativePath) ? relativePath : null;

            // A cached path is reused only while the file still exists; otherwise the roots are
            // searched again.
            if (Cache.TryGetValue(relativePath, out string cached) && File.Exists(cached)) return cached;

            foreach (string root in Roots())
            {
                string candidate = Path.Combine(root, relativePath);
                if (File.Exists(candidate))
                    return Cache[relativePath] = Path.GetFullPath(candidate);
            }
            return null;
        }

        private static IEnumerable<string> Roots()
        {
            yield return ModDirectory;
            yield return BepInEx.Paths.PluginPath;

            string[] subDirectories;
            // An unreadable plugins folder just skips subfolder search instead of failing the
            // lookup.
            try { subDirectories = Directory.GetDirectories(BepInEx.Paths.PluginPath); }
            catch (Exception) { subDirectories = new string[0]; }
            foreach (string dir in subDirectories) yield return dir;

            yield return BepInEx.Paths.GameRootPath;
            yield return BepInEx.Paths.BepInExRootPath;
        }
    }
}
