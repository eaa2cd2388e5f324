/*
 * Drives the minimap plug-in through the InWorld world and frame loop. F7 shows or hides the
 * panel, F8 switches fullscreen and F6 toggles the zone overlay, while held keys, the mouse wheel
 * and panel drags adjust the view. Checks read the state string from World.MinimapState and the
 * single camera's position, pitch and orthographic size. Dev mode gives free camera control and
 * coordinates, while player mode shows only the zone from a fixed low height and ignores input.
 */
using System.Linq;
using LycansMod.Minimap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace LycansMod.Tests
{
    /// <summary>The minimap, through the plug-in and the frame loop.</summary>
    public class MinimapTests : InWorld
    {
        /// <summary>
        /// Records RenderSettings.fog as the minimap camera starts to render, showing whether fog
        /// is off just for that render.
        /// </summary>
        private sealed class FogProbe : MonoBehaviour
        {
            public bool FogDuringRender = true;

            private void OnPreRender() => FogDuringRender = RenderSettings.fog;
        }

        /// <summary>
        /// The minimap camera is the only camera in the scene, so Single finds it.
        /// </summary>
        private static Camera MinimapCamera => Object.FindObjectsOfType<Camera>().Single();

        private RectTransform Panel => (RectTransform)World.FixedMenu.transform.Find("LycansDuckMinimapPanel");

        private static void AssertCamera(float x, float y, float z, float pitch, float ortho)
        {
            Transform camera = MinimapCamera.transform;
            Assert.Equal(x, camera.position.x, 2);
            Assert.Equal(y, camera.position.y, 2);
            Assert.Equal(z, camera.position.z, 2);
            Assert.Equal(ortho, MinimapCamera.orthographicSize, 2);
            // Rotation is compared exactly, so only a pure pitch about x passes.
            Assert.True(camera.rotation == Quaternion.Euler(pitch, 0f, 0f));
        }

        [Fact]
        public void DevModeShowsThePanelFollowsThePlayerFromTheMapDefaultsAndTakesInput()
        {
            Start(devMode: true);
            Assert.Equal("minimap: not built", World.MinimapState());

            Press(KeyCode.F7, 1f);
            // The camera sits 40 above the player's 22.3, giving 62.3. It looks straight down with
            // the map-1 size of 104.3.
            Assert.Equal("minimap: visible 260x260 | X: 160.0   Y: 22.3   Z: 176.0   Zone: Foret", World.MinimapState());
            AssertCamera(160f, 62.3f, 176f, 90f, 104.3f);

            EngineLoop.Hold(KeyCode.RightArrow, true);
            EngineLoop.Hold(KeyCode.Keypad2, true);
            EngineLoop.Hold(KeyCode.Keypad4, true);
            // One second with all three keys held moves x from 160 to 220, pitch from 90 to 35,
            // and size from 104.3 to 81.2.
            Frame(1f);
            AssertCamera(220f, 62.3f, 176f, 35f, 81.2f);

            // A fresh world resets the camera before the wheel check.
            Dispose();
            Start(devMode: true);
            Press(KeyCode.F7, 1f);
            Input.mousePosition = new Vector3(1700f, 900f, 0f);
            EngineLoop.Scroll(1f);
            Frame(1f);
            Frame(1f);
            // The mouse at (1700, 900) is over the panel, so one notch takes the size from 104.3
            // to 86.3.
            AssertCamera(160f, 62.3f, 176f, 90f, 86.3f);

            World.Player.transform.position = new Vector3(100f, 22.3f, 100f);
            Frame(1f);
            // Moving the player to (100, 100) updates the coordinates and the zone readout.
            Assert.EndsWith("X: 100.0   Y: 22.3   Z: 100.0   Zone: ECHEC -> Pecheur", World.MinimapState());
        }

        [Fact]
        public void DevInputIsClampedAndTheWheelZoomsOnlyOverThePanel()
        {
            Start(devMode: true);
            Press(KeyCode.F7, 1f);
            // At (100, 100) the mouse is off the panel, so this scroll is ignored.
            Input.mousePosition = new Vector3(100f, 100f, 0f);
            EngineLoop.Scroll(5f);
            EngineLoop.Hold(KeyCode.Keypad8, true);
            EngineLoop.Hold(KeyCode.Keypad6, true);
            Frame(1f);
            Frame(1f);
            // Two seconds of the held keys leave the pitch at its 90 limit and raise the size only
            // to 119.
            AssertCamera(160f, 62.3f, 176f, 90f, 119f);

            EngineLoop.Hold(KeyCode.Keypad8, false);
            Input.mousePosition = new Vector3(1890f, 1050f, 0f);
            for (int i = 0; i < 3; i++)
            {
                // Three notches of -2 would go far past the limit, so the size stops at 140.
                EngineLoop.Scroll(-2f);
                Frame(1f);
            }
            Frame(1f);
            AssertCamera(160f, 62.3f, 176f, 90f, 140f);
        }

        [Fact]
        public void DevDefaultsFollowTheMapAndApplyOncePerMap()
        {
            Start(devMode: true);
            World.Game._MapID = 2;
            World.Player.transform.position = new Vector3(400f, 23f, -120f);
            Press(KeyCode.F7, 1f);
            // On map 2 the camera takes that map's defaults near the player. It sits 40 above the
            // player's height of 23, giving 63, with size 46.8.
            AssertCamera(403.6f, 63f, -121.3f, 90f, 46.8f);
            Assert.EndsWith("Zone: Ferme", World.MinimapState());

            EngineLoop.Hold(KeyCode.UpArrow, true);
            Frame(0.5f);
            EngineLoop.Hold(KeyCode.UpArrow, false);
            Frame(1f);
            // Half a second of the up arrow moves z by 30, and the next frame keeps it, so
            // defaults are not reapplied on the same map.
            AssertCamera(403.6f, 63f, -91.3f, 90f, 46.8f);

            World.Game._MapID = 3;
            Frame(1f);
            Assert.EndsWith("Zone: ECHEC -> Inconnue", World.MinimapState());
            World.Game._MapID = 1;
            Frame(1f);
            // Back on map 1 its defaults apply again: x 160, z 176 and size 104.3. Height still
            // tracks the player, 23 plus 40.
            AssertCamera(160f, 63f, 176f, 90f, 104.3f);
        }

        [Fact]
        public void PlayerModeShowsTheZoneTopDownAtTheLowestHeightAndIgnoresInput()
        {
            Start(devMode: false);
            World.Player.transform.position = new Vector3(170f, 22.3f, 250f);
            Press(KeyCode.F7, 1f);
            var probe = MinimapCamera.gameObject.AddComponent<FogProbe>();
            RenderSettings.fog = true;

            EngineLoop.Hold(KeyCode.RightArrow, true);
            Input.mousePosition = new Vector3(1700f, 900f, 0f);
            EngineLoop.Scroll(1f);
            Frame(1f);
            Frame(1f);

            Assert.Equal("minimap: visible 260x260 | Zone: Ferme", World.MinimapState());
            // Player mode puts the camera only 5 above the player, at 27.3, with size 16.1; the
            // right arrow and the wheel changed nothing.
            AssertCamera(170f, 27.3f, 250f, 90f, 16.1f);
            Assert.False(probe.FogDuringRender);
            // Fog is off while the minimap renders and back on afterwards.
            Assert.True(RenderSettings.fog);

            Press(KeyCode.F8);
            // F8 also works in player mode.
            Assert.Equal("minimap: visible 1888x1048 | Zone: Ferme", World.MinimapState());
        }

        [Fact]
        public void FullscreenSizesTheTextureToTheScreenFreesTheCursorAndDrawsTheZoneOverlay()
        {
            Start(devMode: true);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            Press(KeyCode.F8, 1f);
            // The fullscreen panel is 32 smaller than the 1920 by 1080 screen in each direction.
            // In dev mode the state also lists the zone overlay.
            Assert.Equal("minimap: visible 1888x1048 | X: 160.0   Y: 22.3   Z: 176.0   Zone: Foret | zones: Zone_Foret, Zone_Plage, Zone_Ferme, Zone_Village, Zone_Ruine, Zone_Pecheur", World.MinimapState());
            Assert.Equal((1920, 1080), (MinimapCamera.targetTexture.width, MinimapCamera.targetTexture.height));
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));

            Transform ferme = Panel.Find("ZonesOverlay/Zone_Ferme");
            ZonePolygonGraphic fill = ferme.Find("Fill").GetComponent<ZonePolygonGraphic>();
            // Zone_Ferme draws seven active edges, and its fill has 8 vertices and 21 indices,
            // that is, seven triangles.
            Assert.Equal(7, ferme.Cast<Transform>().Count(t => t.gameObject.name == "Edge" && t.gameObject.activeSelf));
            Assert.Equal((8, 21), (fill.mesh.currentVertCount, fill.mesh.currentIndexCount));
            Assert.Equal("Ferme", ferme.Find("Label").GetComponent<Text>().text);

            Press(KeyCode.F6);
            // F6 hides the overlay. After it is turned back on, a player far outside every zone
            // still leaves it out of the state.
            Assert.DoesNotContain("zones:", World.MinimapState());
            Press(KeyCode.F6);
            World.Player.transform.position = new Vector3(5000f, 22.3f, 5000f);
            Frame(1f);
            Assert.DoesNotContain("zones:", World.MinimapState());

            Press(KeyCode.F8);
            Assert.StartsWith("minimap: visible 260x260", World.MinimapState());
            // Leaving fullscreen gives back the windowed 512 texture and hides and locks the
            // cursor again.
            Assert.Equal(512, MinimapCamera.targetTexture.width);
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));

            Screen.width = 800;
            Screen.height = 600;
            Press(KeyCode.F8);
            // At 800 by 600 the texture keeps a height of 1080 and takes the screen's ratio: 1080
            // × 800 / 600 = 1440.
            Assert.Equal((1440, 1080), (MinimapCamera.targetTexture.width, MinimapCamera.targetTexture.height));
            Press(KeyCode.F7);
            // F7 in fullscreen hides the panel at its windowed size and restores the locked
            // cursor.
            Assert.StartsWith("minimap: hidden 260x260", World.MinimapState());
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        }

        [Fact]
        public void AfterTheGameUiIsDestroyedTheMinimapIsRebuiltWholeAndHidden()
        {
            Start(devMode: true);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Press(KeyCode.F8);
            // Destroying the game UI while fullscreen takes the panel with it.
            Object.Destroy(World.Game.gameUI.gameObject);
            // The new UI fills the screen, as the game's does.
            RectTransform ui = (RectTransform)new GameObject("GameUI", typeof(RectTransform)).transform;
            (ui.anchorMin, ui.anchorMax, ui.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
            World.Game.gameUI = ui.gameObject.AddComponent<GameUI>();
            // One frame lets the plug-in find the new GameUI and rebuild under it.
            Frame();

            Press(KeyCode.F7);
            Transform panel = World.Game.gameUI.transform.Find("LycansDuckMinimapPanel");
            Assert.True(panel.gameObject.activeSelf);
            // The rebuilt panel comes back windowed with the 512 texture, not in the fullscreen
            // state it had before.
            Assert.Equal(512, MinimapCamera.targetTexture.width);
            Press(KeyCode.F7);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));

            Press(KeyCode.F8, 1f);
            // The rebuilt overlay shows all six zones.
            Assert.Equal(6, panel.Find("ZonesOverlay").Cast<Transform>().Count(zone => zone.gameObject.activeSelf));
        }

        [Fact]
        public void IsInsideNamedZoneTestsTheNamedZoneOfTheCurrentMap()
        {
            Start(devMode: false);
            var farm = new Vector3(170f, 0f, 250f);

            // Names match case-insensitively, and only zones of the current map count.
            Assert.True(Minimap3DService.IsInsideNamedZone(farm, "ferme"));
            Assert.False(Minimap3DService.IsInsideNamedZone(farm, "Ruine"));
            Assert.False(Minimap3DService.IsInsideNamedZone(farm, "Lac"));
            // A blank or unknown name is never inside.
            Assert.False(Minimap3DService.IsInsideNamedZone(farm, " "));
            World.Game._MapID = 2;
            Assert.False(Minimap3DService.IsInsideNamedZone(farm, "Ferme"));
            Assert.True(Minimap3DService.IsInsideNamedZone(new Vector3(400f, 0f, -120f), "Ferme"));
            // With map id 0, even Ferme does not match.
            World.Game._MapID = 0;
            Assert.False(Minimap3DService.IsInsideNamedZone(farm, "Ferme"));
        }

        [Fact]
        public void DraggingMovesThePanelAndFullscreenGivesTheMovedPanelBack()
        {
            Start(devMode: true);
            Press(KeyCode.F7);

            Panel.GetComponent<MinimapPanelDragHandler>().OnDrag(new PointerEventData { delta = new Vector2(-100f, -50f) });
            Press(KeyCode.F8);
            Press(KeyCode.F8);

            // The drag delta is added to the start position (-24 - 100 and -24 - 50). A fullscreen
            // round trip keeps that position and the 260 size.
            Assert.Equal(new Vector2(-124f, -74f), Panel.anchoredPosition);
            Assert.Equal(new Vector2(260f, 260f), Panel.sizeDelta);
        }
    }
}
