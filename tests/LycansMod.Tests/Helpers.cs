using System;
using System.IO;

namespace LycansMod.Tests
{
    /// <summary>What the tests share: clearing AppDomain keys, and reading what was logged.</summary>
    internal static class Helpers
    {
        public static void Clear(params string[] keys)
        {
            foreach (string key in keys) AppDomain.CurrentDomain.SetData(key, null);
        }

        public static void ClearHooks() => Clear("lycans.mods.hooks.steps", "lycans.mods.hooks.conflicts", "lycans.mods.hooks.cache");

        /// <summary>Runs the action and returns what it wrote to the console (where the log goes).</summary>
        public static string Logged(Action action)
        {
            TextWriter previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }
    }
}
