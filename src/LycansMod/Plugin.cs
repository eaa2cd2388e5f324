using BepInEx;
using LycansMod.Minimap;
using LycansMods.Shared;
using UnityEngine;

namespace LycansMod
{
    /// <summary>
    /// BepInEx entry point of the minimap mod. F7 shows or hides the minimap, F8 toggles its
    /// fullscreen view; without ModeDev in lycans.core.cfg it runs in Player mode.
    /// </summary>
    [BepInPlugin(Guid, ModName, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "lycans.minimap";
        public const string ModName = "Lycans Minimap";
        public const string Version = "1.0.0";
        /// <summary>
        /// Not "dev" or "private": the mod loads whatever ModeDev says, and dev mode only picks the
        /// minimap's mode.
        /// </summary>
        private const string Status = "public";

        private void Awake()
        {
            Log.Use(Logger);
            if (!DevMode.Guard(this, ModName, Status))
            {
                return;
            }

            ModConfigPanel.EnsureInstalled();
            if (DevMode.Enabled)
            {
                Minimap3DService.Instance.EnsureDevMode();
            }
            else
            {
                Minimap3DService.Instance.EnsurePlayerMode();
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F7))
            {
                Minimap3DService.Instance.Toggle();
            }
            if (Input.GetKeyDown(KeyCode.F8))
            {
                Minimap3DService.Instance.ToggleFullscreen();
            }
            Minimap3DService.Instance.Tick();
        }

        private void OnDestroy()
        {
            Minimap3DService.Instance.Dispose();
        }
    }
}
