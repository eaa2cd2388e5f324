/*
 * Builds a hosted lobby world in which the minimap plug-in is loaded and run outside the game.
 * Start sets up a server runner with an open session in Pregame state, a stretched UI root with a
 * fixed menu, lighting, audio and player-registry objects, one local player, and a GameManager on
 * map 1. It registers an example mod, adds the plug-in while GameManager is still inactive, then
 * activates GameManager and calls Spawned. MinimapState reads the panel the plug-in builds under
 * the fixed menu and turns it into one line of text, and Quit destroys every object.
 */
using Fusion;
using LycansMods.Shared;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The part that the game and BepInEx play: a game world on map 1 in the lobby, hosted with an
    /// open session, and the plug-in loaded into it as BepInEx's chainloader does.
    /// </summary>
    public sealed class World
    {
        public NetworkRunner Runner { get; private set; }
        public GameManager Game { get; private set; }
        public PlayerController Player { get; private set; }
        public GameObject FixedMenu { get; private set; }
        public LycansMod.Plugin Plugin { get; private set; }

        // The example mod's settings, shown by the config panel.
        public static bool ExampleEnabled = true;
        public static bool ExampleFlag = true;
        public static int ExampleCount = 3;
        public static float ExampleSpeed = 1.5f;
        public static int ExampleMode;

        public static World Start()
        {
            var world = new World();
            // This one runner is shared by the lighting manager, the player and the game manager
            // set up below.
            world.Runner = new NetworkRunner { IsServer = true, IsRunning = true };
            world.Runner.SessionInfo.IsOpen = true;
            // GameManager.LocalGameState reads this static, so the world starts in the lobby's
            // Pregame state.
            GameManager.State = new GameState { Current = GameState.EGameState.Pregame };

            var ui = new GameObject("GameUI", typeof(RectTransform));
            Stretch((RectTransform)ui.transform);
            world.FixedMenu = new GameObject("FixedMenu", typeof(RectTransform));
            world.FixedMenu.transform.SetParent(ui.transform, false);
            Stretch((RectTransform)world.FixedMenu.transform);
            GameUI gameUI = ui.AddComponent<GameUI>();
            // MinimapState looks for the minimap panel under this fixed menu object.
            gameUI.fixedMenu = world.FixedMenu;

            var lighting = new GameObject("LightingManager").AddComponent<LightingManager>();
            lighting.Runner = world.Runner;
            GameManager.LightingManager = lighting;
            new GameObject("AudioManager").AddComponent<AudioManager>();
            PlayerRegistry.Instance = new GameObject("PlayerRegistry").AddComponent<PlayerRegistry>();

            world.Player = new GameObject("Player").AddComponent<PlayerController>();
            world.Player.Runner = world.Runner;
            world.Player.HasInputAuthority = true;
            world.Player.Ref = new PlayerRef(1);
            world.Player.transform.position = new Vector3(160f, 22.3f, 176f);
            // PlayerController.Local and the registry both point at this single player, which has
            // input authority and PlayerRef 1.
            PlayerController.Local = world.Player;
            PlayerRegistry.Instance.Players.Add(world.Player);

            // Made inactive so that its Awake waits until the plug-ins are loaded, as in the game.
            var gameObject = new GameObject("GameManager");
            gameObject.SetActive(false);
            world.Game = gameObject.AddComponent<GameManager>();
            world.Game.Runner = world.Runner;
            world.Game.gameUI = gameUI;
            world.Game._MapID = 1;

            // Another mod of the collection, with one setting of each kind.
            ModConfigRegistry.RegisterMod("Lycans Example", () => ExampleEnabled, v => ExampleEnabled = v)
                .AddBool("Flag", () => ExampleFlag, v => ExampleFlag = v)
                .AddInt("Count", () => ExampleCount, v => ExampleCount = v, 0, 10)
                .AddFloat("Speed", () => ExampleSpeed, v => ExampleSpeed = v, 0f, 5f)
                .AddChoice("Mode", new[] { "Calm", "Wild", "Chaos" }, () => ExampleMode, v => ExampleMode = v);

            // The plug-in is added after the example mod is registered and while GameManager is
            // still inactive.
            world.Plugin = new GameObject("BepInEx_Manager").AddComponent<LycansMod.Plugin>();
            // Activating the object runs GameManager's Awake through On.GameManager.RunAwake, so
            // any Awake hooks added by now wrap it, and the innermost call sets Instance.
            gameObject.SetActive(true);
            // Spawned is called by hand and runs through RunSpawned, so Spawned hooks see the
            // runner, UI and map ID already set.
            world.Game.Spawned();
            return world;
        }

        /// <summary>The game quits: every object is destroyed.</summary>
        public void Quit() => EngineLoop.Quit();

        /// <summary>The minimap panel's state and text, as the screen would show it.</summary>
        public string MinimapState()
        {
            Transform panel = FixedMenu.transform.Find("LycansDuckMinimapPanel");
            if (panel == null) return "minimap: not built";
            Rect rect = ((RectTransform)panel).rect;
            var text = panel.Find("CoordsBackground/CoordsText").GetComponent<UnityEngine.UI.Text>();
            var zones = new System.Collections.Generic.List<string>();
            Transform overlay = panel.Find("ZonesOverlay");
            // Only active children of ZonesOverlay are listed by name, and the zones part is left
            // out when none are active.
            foreach (Transform zone in overlay)
            {
                if (zone.gameObject.activeSelf) zones.Add(zone.gameObject.name);
            }
            return "minimap: " + (panel.gameObject.activeSelf ? "visible" : "hidden") + " " + rect.width + "x" + rect.height
                + " | " + text.text + (zones.Count > 0 ? " | zones: " + string.Join(", ", zones) : "");
        }

        private static void Stretch(RectTransform rect)
        {
            // Full-span anchors with a zero sizeDelta make the rect exactly its parent's size.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
        }
    }
}
