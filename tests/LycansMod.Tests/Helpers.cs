using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using LycansMods.Shared;
using UnityEngine;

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

        /// <summary>A game folder whose lycans.core.cfg holds these lines; DevMode reads it afresh.</summary>
        public static string GameRoot(string name, string config)
        {
            string root = Path.Combine(Path.GetTempPath(), "lycans-tests", name);
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(root, "BepInEx", "config", "lycans.core.cfg"), config);
            Paths.GameRootPath = root;
            typeof(DevMode).GetField("_enabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return root;
        }
    }

    /// <summary>A test in the example host's world, quit afterwards.</summary>
    public abstract class InWorld : IDisposable
    {
        protected Host.World World { get; private set; }

        protected void Start(bool devMode)
        {
            Helpers.GameRoot(devMode ? "dev" : "player", "ModeDev = " + devMode);
            // The minimap service lives as long as the process; each test starts from a new one.
            typeof(Minimap.Minimap3DService).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            World = Host.World.Start();
        }

        protected static string Frame(float deltaTime = 1f / 60f)
        {
            EngineLoop.Frame(deltaTime);
            return EngineLoop.GuiText;
        }

        protected static string Press(KeyCode key, float deltaTime = 1f / 60f)
        {
            EngineLoop.Press(key);
            return Frame(deltaTime);
        }

        /// <summary>The number of the IMGUI control whose line holds this text (the first, or a later one).</summary>
        protected static int Control(string text, int occurrence = 0)
        {
            string line = EngineLoop.GuiText.Split('\n').Where(l => l.StartsWith("[") && l.Contains(text)).ElementAt(occurrence);
            return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
        }

        protected static string Click(string text)
        {
            EngineLoop.Click(Control(text));
            return Frame();
        }

        public void Dispose()
        {
            World?.Quit();
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) EngineLoop.Hold(key, false);
            Screen.width = 1920;
            Screen.height = 1080;
        }
    }
}
