/*
 * Tests cover the plug-in's start and teardown and the log it routes. Start sends log lines out
 * with a source prefix, creates exactly one config panel, and uses devMode to decide whether the
 * minimap status includes coordinates. Destroying the plug-in removes the minimap and its camera
 * and leaves the cursor state as the game set it, and a new Plugin component rebuilds the minimap
 * on next use. A last test checks per-key log throttling and the console fallback.
 */
using LycansMods.Shared;
using UnityEngine;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>The plug-in's start and end, and the log it routes.</summary>
    public class PluginTests : InWorld
    {
        [Fact]
        public void StartRoutesTheLogInstallsTheConfigPanelAndTakesTheMinimapModeFromDevMode()
        {
            string log = Helpers.Logged(() => Start(devMode: false));
            // F7 shows the minimap so its status line can be read; without devMode the line shows
            // only the zone.
            Press(KeyCode.F7);

            Assert.Contains("[Info   :Lycans Minimap] [ModConfigPanel] Carrier créé (LycansModConfigPanel).", log);
            Assert.Single(Object.FindObjectsOfType<ModConfigPanelBehaviour>());
            Assert.True(World.Plugin.enabled);
            Assert.Equal("minimap: visible 260x260 | Zone: Foret", World.MinimapState());

            // Disposing and restarting with devMode on adds the X, Y and Z readout to the same
            // line.
            Dispose();
            Start(devMode: true);
            Press(KeyCode.F7);
            Assert.Equal("minimap: visible 260x260 | X: 160.0   Y: 22.3   Z: 176.0   Zone: Foret", World.MinimapState());
        }

        [Fact]
        public void DestroyingThePluginDisposesTheMinimapAndTheNextUseRebuildsIt()
        {
            Start(devMode: true);
            // The cursor is hidden and locked before teardown, so the later assertion shows
            // destruction does not alter it.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Press(KeyCode.F8);

            Object.Destroy(World.Plugin.gameObject);
            Assert.Equal("minimap: not built", World.MinimapState());
            Assert.Empty(Object.FindObjectsOfType<Camera>());
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));

            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Press(KeyCode.F7);
            Assert.StartsWith("minimap: visible 260x260", World.MinimapState());
        }

        [Fact]
        public void ThrottledLogsAKeyAtMostOncePerIntervalAndTheLogFallsBackToTheConsole()
        {
            string log = Helpers.Logged(() =>
            {
                Log.Use(null);
                // Trace with a 5 s interval: "tick" at 0 s is logged, "tock" at 3 s is dropped,
                // the separate key "other" is logged, and "tack" at 6 s is logged again.
                Log.Throttled("test.throttle", 5f, "tick");
                Frame(3f);
                Log.Throttled("test.throttle", 5f, "tock");
                Log.Throttled("test.other", 5f, "other");
                Frame(3f);
                Log.Throttled("test.throttle", 5f, "tack");
                Log.Warning("careful");
            });

            // Carriage returns are stripped so the comparison holds whatever line ending the
            // console writes.
            Assert.Equal("[Info] tick\n[Info] other\n[Info] tack\n[Warning] careful\n", log.Replace("\r", ""));
        }
    }
}
