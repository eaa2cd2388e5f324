using System;
using System.Collections.Generic;
using LycansMods.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace LycansMod.Minimap
{
    /// <summary>
    /// Singleton that owns the minimap panel, an offscreen orthographic camera and its render
    /// texture. Everything is built lazily on first Toggle, ToggleFullscreen or visible Tick.
    /// </summary>
    internal sealed class Minimap3DService : IDisposable
    {
        private static readonly Vector2 CompactPanelSize = new Vector2(260f, 260f);
        /// <summary>
        /// Zone outlines in world X/Z, where each Vector2.y is world z. Polygons may overlap, for
        /// example Ruine inside Foret. Overlaps are settled by GetZoneTypePriority, not by array
        /// order. Names serve as labels and as the case-insensitive keys for IsInsideNamedZone.
        /// </summary>
        private static readonly MinimapZone[] Map1Zones = new MinimapZone[]
        {
            new MinimapZone
            {
                Name = "Ferme",
                Type = MinimapZoneType.Settlement,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(169.0f, 212.9f),
                    new Vector2(148.0f, 230.6f),
                    new Vector2(146.1f, 246.5f),
                    new Vector2(143.0f, 264.5f),
                    new Vector2(166.0f, 273.2f),
                    new Vector2(180.2f, 268.5f),
                    new Vector2(211.8f, 244.2f)
                }
            },
            new MinimapZone
            {
                Name = "Foret",
                Type = MinimapZoneType.Nature,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(151.3f, 168.1f),
                    new Vector2(156.3f, 191.5f),
                    new Vector2(169.3f, 212.5f),
                    new Vector2(220.4f, 237.5f),
                    new Vector2(236.8f, 208.4f),
                    new Vector2(237.7f, 188.4f),
                    new Vector2(219.9f, 170.1f),
                    new Vector2(182.1f, 148.9f)
                }
            },
            new MinimapZone
            {
                Name = "Ruine",
                Type = MinimapZoneType.Ruins,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(188.0f, 184.0f),
                    new Vector2(246.0f, 174.0f),
                    new Vector2(266.0f, 226.0f),
                    new Vector2(206.0f, 244.0f)
                }
            },
            new MinimapZone
            {
                Name = "Plage",
                Type = MinimapZoneType.Coast,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(99.7f, 227.6f),
                    new Vector2(118.7f, 226.4f),
                    new Vector2(139.9f, 250.1f),
                    new Vector2(138.6f, 263.5f)
                }
            },
            new MinimapZone
            {
                Name = "Pecheur",
                Type = MinimapZoneType.Fishing,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(147.3f, 157.3f),
                    new Vector2(165.5f, 146.0f),
                    new Vector2(180.3f, 132.3f),
                    new Vector2(175.6f, 110.5f),
                    new Vector2(174.1f, 107.8f),
                    new Vector2(156.4f, 89.2f),
                    new Vector2(123.4f, 106.0f),
                    new Vector2(122.6f, 107.6f),
                    new Vector2(100.8f, 140.4f)
                }
            },
            new MinimapZone
            {
                Name = "Village",
                Type = MinimapZoneType.Settlement,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(119.0f, 210.1f),
                    new Vector2(132.1f, 209.9f),
                    new Vector2(137.3f, 209.1f),
                    new Vector2(140.5f, 206.2f),
                    new Vector2(142.1f, 200.6f),
                    new Vector2(141.9f, 164.6f),
                    new Vector2(89.9f, 164.8f),
                    new Vector2(86.3f, 181.6f),
                    new Vector2(90.4f, 210.1f)
                }
            }
        };
        /// <summary>
        /// Same rules as Map1Zones. Which table is used depends only on GameManager._MapID being 1
        /// or 2.
        /// </summary>
        private static readonly MinimapZone[] Map2Zones = new MinimapZone[]
        {
            new MinimapZone
            {
                Name = "Ferme",
                Type = MinimapZoneType.Settlement,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(374.0f, -144.0f),
                    new Vector2(432.0f, -144.0f),
                    new Vector2(436.0f, -98.0f),
                    new Vector2(370.0f, -96.0f)
                }
            },
            new MinimapZone
            {
                Name = "Foret",
                Type = MinimapZoneType.Nature,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(268.0f, -122.0f),
                    new Vector2(348.0f, -138.0f),
                    new Vector2(390.0f, -60.0f),
                    new Vector2(300.0f, -36.0f)
                }
            },
            new MinimapZone
            {
                Name = "Ruine",
                Type = MinimapZoneType.Ruins,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(414.0f, -112.0f),
                    new Vector2(486.0f, -104.0f),
                    new Vector2(498.0f, -42.0f),
                    new Vector2(432.0f, -26.0f)
                }
            },
            new MinimapZone
            {
                Name = "Plage",
                Type = MinimapZoneType.Coast,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(446.0f, -204.0f),
                    new Vector2(524.0f, -196.0f),
                    new Vector2(530.0f, -132.0f),
                    new Vector2(456.0f, -126.0f)
                }
            },
            new MinimapZone
            {
                Name = "Pecheur",
                Type = MinimapZoneType.Fishing,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(410.0f, -232.0f),
                    new Vector2(470.0f, -228.0f),
                    new Vector2(472.0f, -176.0f),
                    new Vector2(404.0f, -176.0f)
                }
            },
            new MinimapZone
            {
                Name = "Village",
                Type = MinimapZoneType.Settlement,
                PolygonXZ = new Vector2[]
                {
                    new Vector2(334.0f, -176.0f),
                    new Vector2(414.0f, -176.0f),
                    new Vector2(416.0f, -120.0f),
                    new Vector2(336.0f, -118.0f)
                }
            }
        };

        private static Minimap3DService _instance;
        /// <summary>
        /// Created on first access. The constructor builds no Unity objects; those come from
        /// TryInitialize.
        /// </summary>
        public static Minimap3DService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Minimap3DService();
                }
                return _instance;
            }
        }

        private GameObject _panelGO;
        private RectTransform _panelRect;
        private RectTransform _viewportRect;
        private RectTransform _zonesOverlayRect;
        private RawImage _rawImage;
        private AspectRatioFitter _viewportAspectFitter;
        private Text _coordsText;
        private GameObject _cameraGO;
        private Camera _camera;
        private RenderTexture _renderTexture;
        private readonly Dictionary<string, ZoneVisual> _zoneVisuals = new Dictionary<string, ZoneVisual>();
        private bool _isVisible;
        private bool _isFullscreen;
        private bool _hasSavedWindowLayout;
        private bool _cursorInteractionEnabled;
        private bool _savedCursorVisible;
        private CursorLockMode _savedCursorLockState;
        private Vector2 _savedAnchorMin;
        private Vector2 _savedAnchorMax;
        private Vector2 _savedPivot;
        private Vector2 _savedSizeDelta;
        private Vector2 _savedAnchoredPosition;
        private const float FollowHeight = 80f;
        private const float FollowLerpSpeed = 8f;
        private const int RenderTextureSize = 512;
        private const int FullscreenRenderTextureHeight = 1080;
        private const float MinZoom = 12f;
        private const float MaxZoom = 140f;
        private const float ZoomScrollSpeed = 18f;
        /// <summary>
        /// The camera's real height above the target never exceeds this, while _followHeight can
        /// rise to MaxHeight. Height beyond 40 only widens the orthographic size. For example, a
        /// height of 215 keeps the camera 40 above the target, with ortho 14 + 215 * 0.42 = 104.3.
        /// </summary>
        private const float MaxPhysicalHeightNoFog = 40f;
        private const float BaseOrthoSize = 14f;
        private const float HeightToOrthoFactor = 0.42f;
        private const float MinHeight = 5f;
        private const float MaxHeight = 250f;
        private const float HeightAdjustSpeed = 55f;
        private const float MinAngle = 35f;
        private const float MaxAngle = 90f;
        private const float AngleAdjustSpeed = 65f;
        private const float PanSpeed = 60f;
        private const float Map1DefaultTargetX = 160f;
        private const float Map1DefaultTargetY = 22.3f;
        private const float Map1DefaultTargetZ = 176f;
        private const float Map1DefaultHeight = 215f;
        private const float Map1DefaultAngle = 90f;
        private const float Map2DefaultTargetX = 403.6f;
        private const float Map2DefaultTargetY = 23.1f;
        private const float Map2DefaultTargetZ = -121.3f;
        private const float Map2DefaultHeight = 78.1f;
        private const float Map2DefaultAngle = 90f;
        private const KeyCode DebugZonesToggleKey = KeyCode.F6;
        private float _followHeight = FollowHeight;
        private float _cameraPitch = MaxAngle;
        private Vector2 _panOffset = Vector2.zero;
        private float _manualZoomOffset = 0f;
        /// <summary>
        /// Starts at -1, the same value GetCurrentMapId returns without a GameManager, so an early
        /// tick with no map marks the defaults as applied without changing anything.
        /// </summary>
        private int _defaultsMapId = -1;
        private bool _defaultsAppliedForCurrentScene;
        /// <summary>
        /// Starting at -30 lets the first failure log at once, since the 5 s window has already
        /// passed.
        /// </summary>
        private float _lastInitFailLogTime = -30f;
        private MinimapMode _mode = MinimapMode.Dev;
        private bool _debugZonesVisible = true;

        private Minimap3DService()
        {
        }

        public void Toggle()
        {
            // While the game UI is missing, the press is dropped and the minimap stays hidden.
            if (!EnsureInitialized())
            {
                return;
            }
            _isVisible = !_isVisible;

            // Hiding also leaves fullscreen and restores the cursor, so the cursor is never left
            // unlocked behind a hidden panel.
            if (!_isVisible)
            {
                SetFullscreen(false);
                SetCursorInteraction(false);
            }

            if (_panelGO != null)
            {
                _panelGO.SetActive(_isVisible);
            }
        }

        public void ToggleFullscreen()
        {
            if (!EnsureInitialized())
            {
                return;
            }

            // Going fullscreen also shows a hidden panel.
            if (!_isVisible)
            {
                _isVisible = true;
                _panelGO.SetActive(true);
            }

            SetFullscreen(!_isFullscreen);
        }

        public void EnsureDevMode()
        {
            SetMode(MinimapMode.Dev);
        }

        public void EnsurePlayerMode()
        {
            SetMode(MinimapMode.Player);
        }

        /// <summary>
        /// Tests only the first zone whose name matches, ignoring case and priority. The result is
        /// false for a blank or unknown name, or for a map without zones. Needs no initialisation.
        /// </summary>
        public static bool IsInsideNamedZone(Vector3 worldPosition, string zoneName)
        {
            if (string.IsNullOrWhiteSpace(zoneName))
            {
                return false;
            }

            MinimapZone[] zones = GetZonesForCurrentMap();
            if (zones == null || zones.Length == 0)
            {
                return false;
            }

            Vector2 playerXZ = new Vector2(worldPosition.x, worldPosition.z);
            for (int i = 0; i < zones.Length; i++)
            {
                if (string.Equals(zones[i].Name, zoneName, StringComparison.OrdinalIgnoreCase))
                {
                    return IsPointInPolygon(playerXZ, zones[i].PolygonXZ);
                }
            }

            return false;
        }

        public void Tick()
        {
            if (!_isVisible)
            {
                return;
            }

            if (!EnsureInitialized() || _camera == null)
            {
                return;
            }

            PlayerController local = PlayerController.Local;
            if (local == null)
            {
                return;
            }

            Vector3 p = local.transform.position;
            Vector3 followTarget;

            // Player mode overwrites these every frame. Dev adjustments never carry over, and the
            // view is always top-down over the player at minimum height.
            if (_mode == MinimapMode.Player)
            {
                _panOffset = Vector2.zero;
                _manualZoomOffset = 0f;
                _followHeight = MinHeight;
                _cameraPitch = MaxAngle;
                followTarget = p;
            }
            else
            {
                // Defaults are applied before reading input, so the first frame on a new map
                // starts from the map defaults and input adds on top.
                ApplySceneDefaultsIfNeeded(local);
                ProcessPanInputs();
                ProcessHeightAndAngleInputs();
                // Pan is an offset from the player, so the view moves with the player. Map
                // defaults become a fixed offset at the moment they are applied.
                followTarget = p + new Vector3(_panOffset.x, 0f, _panOffset.y);
            }

            float cameraHeightNoFog = Mathf.Min(_followHeight, MaxPhysicalHeightNoFog);
            Vector3 targetCamPosNoFog = followTarget + new Vector3(0f, cameraHeightNoFog, 0f);
            // The lerp factor is deltaTime * 8, about 0.13 per frame at 60 fps. Lerp clamps t at
            // 1, so a frame longer than 0.125 s snaps straight to the target.
            _camera.transform.position = Vector3.Lerp(_camera.transform.position, targetCamPosNoFog, Time.deltaTime * FollowLerpSpeed);
            // Pitch changes apply at once, without smoothing. Yaw stays at 0 so that world +Z is
            // always up in the image.
            _camera.transform.rotation = Quaternion.Euler(_cameraPitch, 0f, 0f);
            // View half-height in world units, taken from height plus scroll offset and then
            // clamped to 12..140. At the Map 2 default height of 78.1 this gives 14 + 32.8 = 46.8.
            // In Player mode (height 5) it gives 16.1.
            float desiredOrtho = Mathf.Clamp(BaseOrthoSize + (_followHeight * HeightToOrthoFactor) + _manualZoomOffset, MinZoom, MaxZoom);
            _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, desiredOrtho, Time.deltaTime * FollowLerpSpeed);

            if (_coordsText != null)
            {
                if (_mode == MinimapMode.Player)
                {
                    _coordsText.text = "Zone: " + ResolveZoneName(p);
                }
                else
                {
                    string exactZoneResult;
                    // When no polygon contains the player, the text shows "ECHEC ->" followed by
                    // the nearest zone.
                    bool hasExactMatch = TryResolveZoneName(p, out exactZoneResult);
                    string detectedZone = ResolveZoneName(p);
                    _coordsText.text = string.Format("X: {0:0.0}   Y: {1:0.0}   Z: {2:0.0}", p.x, p.y, p.z)
                        + "   Zone: " + (hasExactMatch ? exactZoneResult : "ECHEC -> " + detectedZone);
                }
            }

            // Wheel zoom works only in Dev mode with the mouse over the panel. Scrolling up lowers
            // the offset, which zooms in. The offset is kept within -35..65, and the final size is
            // clamped again.
            if (_mode == MinimapMode.Dev && _panelRect != null && RectTransformUtility.RectangleContainsScreenPoint(_panelRect, Input.mousePosition))
            {
                float wheel = Input.GetAxis("Mouse ScrollWheel");
                if (Math.Abs(wheel) > 0.0001f)
                {
                    _manualZoomOffset = Mathf.Clamp(_manualZoomOffset - (wheel * ZoomScrollSpeed), -35f, 65f);
                }
            }

            if (_mode == MinimapMode.Dev && Input.GetKeyDown(DebugZonesToggleKey))
            {
                _debugZonesVisible = !_debugZonesVisible;
                Log.Info("[Minimap3DService] debug zones " + (_debugZonesVisible ? "enabled" : "disabled"));
            }

            // Zone outlines appear only in Dev mode, fullscreen, with F6 on.
            if (_mode == MinimapMode.Dev && _isFullscreen && _debugZonesVisible)
            {
                UpdateZoneOverlayVisuals();
            }
            else
            {
                HideZoneOverlayVisuals();
            }
        }

        /// <summary>
        /// Leave fullscreen and restore the cursor first, because SetFullscreen does nothing once
        /// _panelRect is null; the fullscreen flag and zone visuals are cleared even when the panel
        /// went with its UI. The texture is detached from the camera before it is released. After
        /// this, _instance still points here, and the next EnsureInitialized rebuilds everything.
        /// </summary>
        public void Dispose()
        {
            _isVisible = false;
            SetFullscreen(false);
            SetCursorInteraction(false);

            if (_camera != null)
            {
                _camera.targetTexture = null;
            }

            if (_renderTexture != null)
            {
                _renderTexture.Release();
                UnityEngine.Object.Destroy(_renderTexture);
                _renderTexture = null;
            }

            if (_cameraGO != null)
            {
                UnityEngine.Object.Destroy(_cameraGO);
                _cameraGO = null;
                _camera = null;
            }

            if (_panelGO != null)
            {
                UnityEngine.Object.Destroy(_panelGO);
                _panelGO = null;
                _panelRect = null;
                _viewportRect = null;
                _zonesOverlayRect = null;
                _rawImage = null;
                _viewportAspectFitter = null;
                _coordsText = null;
            }

            _isFullscreen = false;
            _zoneVisuals.Clear();
        }

        /// <summary>
        /// If any of the four pieces is missing, for example when the panel was destroyed along
        /// with its parent UI, what is left goes through Dispose and the whole panel and camera
        /// are built again, hidden and windowed.
        /// </summary>
        private bool EnsureInitialized()
        {
            if (_panelGO != null && _panelRect != null && _camera != null && _renderTexture != null)
            {
                return true;
            }
            Dispose();
            return TryInitialize();
        }

        /// <summary>
        /// Entering Player mode forces the windowed panel and restores the cursor.
        /// </summary>
        private void SetMode(MinimapMode mode)
        {
            if (_mode == mode)
            {
                return;
            }

            _mode = mode;
            if (_mode == MinimapMode.Player)
            {
                SetFullscreen(false);
                SetCursorInteraction(false);
            }
        }

        private bool TryInitialize()
        {
            if (GameManager.Instance?.gameUI == null)
            {
                LogInitFailure("Game UI unavailable");
                return false;
            }

            // The panel is placed under fixedMenu when it exists, otherwise under the game UI
            // root.
            UnityEngine.Transform parent = GameManager.Instance.gameUI.fixedMenu != null
                ? GameManager.Instance.gameUI.fixedMenu.transform
                : GameManager.Instance.gameUI.transform;
            if (parent == null)
            {
                LogInitFailure("Could not resolve minimap parent transform");
                return false;
            }

            BuildPanel(parent);
            BuildCamera();
            if (_rawImage != null)
            {
                _rawImage.texture = _renderTexture;
            }

            if (_panelGO != null)
            {
                // Built hidden; Toggle and ToggleFullscreen activate it.
                _panelGO.SetActive(false);
            }

            Log.Info("[Minimap3DService] 3D minimap initialized");
            return _panelGO != null && _camera != null && _renderTexture != null;
        }

        private void BuildPanel(UnityEngine.Transform parent)
        {
            _panelGO = new GameObject("LycansDuckMinimapPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            _panelRect = _panelGO.GetComponent<RectTransform>();
            _panelRect.SetParent(parent, false);
            _panelRect.anchorMin = new Vector2(1.0f, 1.0f);
            _panelRect.anchorMax = new Vector2(1.0f, 1.0f);
            _panelRect.pivot = new Vector2(1.0f, 1.0f);
            _panelRect.anchoredPosition = new Vector2(-24f, -24f);
            _panelRect.sizeDelta = CompactPanelSize;

            Image panelImage = _panelGO.GetComponent<Image>();
            panelImage.color = new Color(0.05f, 0.08f, 0.12f, 0.68f);

            _panelGO.AddComponent<MinimapPanelDragHandler>().Configure(_panelRect);

            GameObject viewportGO = new GameObject("Viewport", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            _viewportRect = viewportGO.GetComponent<RectTransform>();
            _viewportRect.SetParent(_panelGO.transform, false);
            _viewportRect.anchorMin = Vector2.zero;
            _viewportRect.anchorMax = Vector2.one;
            // 8 px inset on the sides and top. The bottom leaves 58 px for the coordinate strip,
            // which sits 18 px up and is 28 px tall.
            _viewportRect.offsetMin = new Vector2(8f, 58f);
            _viewportRect.offsetMax = new Vector2(-8f, -8f);

            _rawImage = viewportGO.GetComponent<RawImage>();
            _rawImage.color = Color.white;
            _viewportAspectFitter = viewportGO.AddComponent<AspectRatioFitter>();
            // EnvelopeParent fills the viewport at the texture's aspect and crops any overflow.
            _viewportAspectFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            _viewportAspectFitter.aspectRatio = 1f;

            GameObject zonesGO = new GameObject("ZonesOverlay", typeof(RectTransform));
            _zonesOverlayRect = zonesGO.GetComponent<RectTransform>();
            _zonesOverlayRect.SetParent(_panelGO.transform, false);
            _zonesOverlayRect.anchorMin = Vector2.zero;
            _zonesOverlayRect.anchorMax = Vector2.one;
            // The overlay copies the viewport insets and is drawn above the camera image. The
            // coordinate strip, added later, stays above it.
            _zonesOverlayRect.offsetMin = _viewportRect.offsetMin;
            _zonesOverlayRect.offsetMax = _viewportRect.offsetMax;
            _zonesOverlayRect.SetAsLastSibling();

            BuildCoordinatesText();
        }

        /// <summary>
        /// Renders every layer (~0) into a texture only. The initial size of 42 lerps toward the
        /// computed size from the first Tick.
        /// </summary>
        private void BuildCamera()
        {
            _cameraGO = new GameObject("LycansDuckMinimapCamera");
            _camera = _cameraGO.AddComponent<Camera>();
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0.020f, 0.030f, 0.050f, 1f);
            _camera.orthographic = true;
            _camera.orthographicSize = 42f;
            _camera.nearClipPlane = 0.3f;
            _camera.farClipPlane = 1200f;
            _camera.cullingMask = ~0;
            _camera.depth = -100f;
            _cameraGO.AddComponent<MinimapNoFogCamera>();

            // 512 square with a 16-bit depth buffer.
            _renderTexture = new RenderTexture(RenderTextureSize, RenderTextureSize, 16, RenderTextureFormat.ARGB32);
            _renderTexture.name = "LycansDuckMinimapRT";
            _renderTexture.Create();

            _camera.targetTexture = _renderTexture;
            _camera.enabled = true;
        }

        private void BuildCoordinatesText()
        {
            if (_panelGO == null)
            {
                return;
            }

            GameObject backgroundGO = new GameObject("CoordsBackground", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform backgroundRect = backgroundGO.GetComponent<RectTransform>();
            backgroundRect.SetParent(_panelGO.transform, false);
            backgroundRect.anchorMin = new Vector2(0.5f, 0.0f);
            backgroundRect.anchorMax = new Vector2(0.5f, 0.0f);
            backgroundRect.pivot = new Vector2(0.5f, 0.0f);
            backgroundRect.anchoredPosition = new Vector2(0f, 18f);
            backgroundRect.sizeDelta = new Vector2(246f, 28f);

            Image bgImage = backgroundGO.GetComponent<Image>();
            bgImage.color = new Color(0.03f, 0.05f, 0.08f, 0.82f);

            GameObject textGO = new GameObject("CoordsText", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text), typeof(Outline));
            RectTransform rect = textGO.GetComponent<RectTransform>();
            rect.SetParent(backgroundGO.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(6f, 2f);
            rect.offsetMax = new Vector2(-6f, -2f);

            _coordsText = textGO.GetComponent<Text>();
            _coordsText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            _coordsText.fontSize = 14;
            _coordsText.alignment = TextAnchor.MiddleCenter;
            _coordsText.color = new Color(0.88f, 0.92f, 0.98f, 1.0f);
            _coordsText.text = "X: 0.0   Y: 0.0   Z: 0.0";

            Outline outline = textGO.GetComponent<Outline>();
            outline.effectColor = new Color(0.0f, 0.0f, 0.0f, 0.90f);
            outline.effectDistance = new Vector2(1f, -1f);
        }

        /// <summary>
        /// Keypad 8/2 change height and 4/6 change pitch, each clamped after the change. At 55
        /// units/s, going from 5 to 250 takes about 4.5 s.
        /// </summary>
        private void ProcessHeightAndAngleInputs()
        {
            if (Input.GetKey(KeyCode.Keypad8))
            {
                _followHeight += HeightAdjustSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad2))
            {
                _followHeight -= HeightAdjustSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad6))
            {
                _cameraPitch += AngleAdjustSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.Keypad4))
            {
                _cameraPitch -= AngleAdjustSpeed * Time.deltaTime;
            }

            _followHeight = Mathf.Clamp(_followHeight, MinHeight, MaxHeight);
            _cameraPitch = Mathf.Clamp(_cameraPitch, MinAngle, MaxAngle);
        }

        /// <summary>
        /// Diagonals are normalised so panning stays at 60 world units/s. Arrows move along world
        /// X/Z, which matches screen axes at top-down view.
        /// </summary>
        private void ProcessPanInputs()
        {
            float horizontal = 0f;
            float vertical = 0f;

            if (Input.GetKey(KeyCode.LeftArrow)) horizontal -= 1f;
            if (Input.GetKey(KeyCode.RightArrow)) horizontal += 1f;
            if (Input.GetKey(KeyCode.UpArrow)) vertical += 1f;
            if (Input.GetKey(KeyCode.DownArrow)) vertical -= 1f;

            Vector2 input = new Vector2(horizontal, vertical);
            if (input.sqrMagnitude > 1f)
            {
                input.Normalize();
            }

            _panOffset += input * (PanSpeed * Time.deltaTime);
        }

        /// <summary>
        /// Runs once per change of map ID. An unrecognised ID marks itself as applied without
        /// changing anything. This is only reached in Dev mode, and switching back from Player mode
        /// on the same map does not reapply the defaults.
        /// </summary>
        private void ApplySceneDefaultsIfNeeded(PlayerController localPlayer)
        {
            int currentMapId = GetCurrentMapId();
            if (_defaultsMapId != currentMapId)
            {
                _defaultsMapId = currentMapId;
                _defaultsAppliedForCurrentScene = false;
            }

            if (_defaultsAppliedForCurrentScene)
            {
                return;
            }

            _defaultsAppliedForCurrentScene = true;

            if (currentMapId == 1)
            {
                ApplyMapDefaults(localPlayer, "MAP 1", Map1DefaultTargetX, Map1DefaultTargetY, Map1DefaultTargetZ, Map1DefaultHeight, Map1DefaultAngle);
                return;
            }

            if (currentMapId == 2)
            {
                ApplyMapDefaults(localPlayer, "MAP 2", Map2DefaultTargetX, Map2DefaultTargetY, Map2DefaultTargetZ, Map2DefaultHeight, Map2DefaultAngle);
            }
        }

        private void ApplyMapDefaults(PlayerController localPlayer, string mapLabel, float targetX, float targetY, float targetZ, float height, float angle)
        {
            Vector3 p = localPlayer.transform.position;
            // Converts the absolute target into an offset from where the player stands now.
            // targetY only reaches the log; camera height comes from height.
            _panOffset = new Vector2(targetX - p.x, targetZ - p.z);
            _followHeight = height;
            _cameraPitch = angle;
            _manualZoomOffset = 0f;
            Log.Info(string.Format("[Minimap3DService] {0} defaults applied: X={1:0.0} Y={2:0.0} Z={3:0.0} H={4:0.0} A={5:0.0}", mapLabel, targetX, targetY, targetZ, height, angle));
        }

        /// <summary>
        /// Tries an exact polygon match first. Otherwise it returns the zone whose vertex average
        /// is closest. "Inconnue" is returned only when the current map has no zone table.
        /// </summary>
        private static string ResolveZoneName(Vector3 playerPosition)
        {
            string resolvedZone;
            if (TryResolveZoneName(playerPosition, out resolvedZone))
            {
                return resolvedZone;
            }

            MinimapZone[] zones = GetZonesForCurrentMap();
            if (zones == null || zones.Length == 0)
            {
                return "Inconnue";
            }

            Vector2 playerXZ = new Vector2(playerPosition.x, playerPosition.z);
            // Seeded with the first zone, so any finite distance replaces it.
            string nearestName = zones[0].Name;
            float nearestDistanceSqr = float.MaxValue;
            int bestPriority = int.MinValue;
            string bestName = string.Empty;

            for (int i = 0; i < zones.Length; i++)
            {
                if (IsPointInPolygon(playerXZ, zones[i].PolygonXZ))
                {
                    int priority = GetZoneTypePriority(zones[i].Type);
                    if (priority > bestPriority)
                    {
                        bestPriority = priority;
                        bestName = zones[i].Name;
                    }
                }

                Vector2 center = ComputePolygonCentroid(zones[i].PolygonXZ);
                Vector2 delta = playerXZ - center;
                float distSqr = delta.sqrMagnitude;
                if (distSqr < nearestDistanceSqr)
                {
                    nearestDistanceSqr = distSqr;
                    nearestName = zones[i].Name;
                }
            }

            if (bestPriority != int.MinValue)
            {
                return bestName;
            }

            return nearestName;
        }

        /// <summary>
        /// The containing zone with the highest priority wins. Ties keep the earlier array entry
        /// because the comparison is strict. When nothing contains the point, zoneName is empty and
        /// the result is false.
        /// </summary>
        private static bool TryResolveZoneName(Vector3 playerPosition, out string zoneName)
        {
            zoneName = string.Empty;
            MinimapZone[] zones = GetZonesForCurrentMap();
            if (zones == null || zones.Length == 0)
            {
                return false;
            }

            Vector2 playerXZ = new Vector2(playerPosition.x, playerPosition.z);
            int bestPriority = int.MinValue;
            for (int i = 0; i < zones.Length; i++)
            {
                if (IsPointInPolygon(playerXZ, zones[i].PolygonXZ))
                {
                    int priority = GetZoneTypePriority(zones[i].Type);
                    if (priority > bestPriority)
                    {
                        bestPriority = priority;
                        zoneName = zones[i].Name;
                    }
                }
            }

            return bestPriority != int.MinValue;
        }

        private static int GetCurrentMapId()
        {
            return GameManager.Instance != null ? GameManager.Instance._MapID : -1;
        }

        private static MinimapZone[] GetZonesForCurrentMap()
        {
            int mapId = GetCurrentMapId();
            if (mapId == 1)
            {
                return Map1Zones;
            }

            if (mapId == 2)
            {
                return Map2Zones;
            }

            return null;
        }

        /// <summary>
        /// Even-odd ray cast toward +X in the X/Z plane, where Vector2.y holds world z. Either
        /// winding works, and j wraps so the last-to-first edge is included. Fewer than 3 points is
        /// never inside. Points lying exactly on an edge may fall either way.
        /// </summary>
        private static bool IsPointInPolygon(Vector2 point, Vector2[] polygon)
        {
            if (polygon == null || polygon.Length < 3)
            {
                return false;
            }

            bool inside = false;
            int j = polygon.Length - 1;
            for (int i = 0; i < polygon.Length; i++)
            {
                // An edge counts only when its ends lie on opposite sides of point.y. The strict
                // ">" makes this half-open, so a vertex exactly at point.y is counted once, not
                // twice. Because of this test, the division below only runs for edges whose two y
                // values differ.
                bool intersects = ((polygon[i].y > point.y) != (polygon[j].y > point.y))
                    && (point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y + Mathf.Epsilon) + polygon[i].x);
                if (intersects)
                {
                    inside = !inside;
                }
                j = i;
            }
            return inside;
        }

        /// <summary>
        /// Plain average of the vertices, not the area centroid, so it leans toward densely sampled
        /// sides. Example: Map 1 Ruine gives (906 / 4, 828 / 4) = (226.5, 207). Empty input gives
        /// the zero vector.
        /// </summary>
        private static Vector2 ComputePolygonCentroid(Vector2[] polygon)
        {
            if (polygon == null || polygon.Length == 0)
            {
                return Vector2.zero;
            }

            Vector2 sum = Vector2.zero;
            for (int i = 0; i < polygon.Length; i++)
            {
                sum += polygon[i];
            }
            return sum / polygon.Length;
        }

        private static Color GetZoneBorderColor(MinimapZoneType type)
        {
            switch (type)
            {
                case MinimapZoneType.Settlement:
                    return new Color(0.95f, 0.79f, 0.23f, 0.95f);
                case MinimapZoneType.Nature:
                    return new Color(0.25f, 0.86f, 0.42f, 0.95f);
                case MinimapZoneType.Ruins:
                    return new Color(0.92f, 0.38f, 0.32f, 0.95f);
                case MinimapZoneType.Coast:
                    return new Color(0.21f, 0.66f, 0.96f, 0.95f);
                case MinimapZoneType.Fishing:
                    return new Color(0.64f, 0.52f, 0.96f, 0.95f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Border colour at alpha 0.22.
        /// </summary>
        private static Color GetZoneFillColor(MinimapZoneType type)
        {
            Color border = GetZoneBorderColor(type);
            border.a = 0.22f;
            return border;
        }

        /// <summary>
        /// Higher values win where zones overlap and are drawn above lower ones.
        /// </summary>
        private static int GetZoneTypePriority(MinimapZoneType type)
        {
            switch (type)
            {
                case MinimapZoneType.Fishing:
                    return 5;
                case MinimapZoneType.Ruins:
                    return 4;
                case MinimapZoneType.Settlement:
                    return 3;
                case MinimapZoneType.Coast:
                    return 2;
                case MinimapZoneType.Nature:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// At most one warning every 5 s, measured in real time, since init is retried every frame.
        /// </summary>
        private void LogInitFailure(string reason)
        {
            if (Time.realtimeSinceStartup - _lastInitFailLogTime < 5f)
            {
                return;
            }

            _lastInitFailLogTime = Time.realtimeSinceStartup;
            Log.Warning("[Minimap3DService] init failed: " + reason);
        }

        /// <summary>
        /// Does nothing without a panel or when the state is unchanged. Entering fullscreen saves
        /// the windowed layout, stretches the panel to a 16 px margin, resizes the texture and
        /// frees the cursor.
        /// </summary>
        private void SetFullscreen(bool enabled)
        {
            if (_panelRect == null || enabled == _isFullscreen)
            {
                return;
            }

            if (enabled)
            {
                _savedAnchorMin = _panelRect.anchorMin;
                _savedAnchorMax = _panelRect.anchorMax;
                _savedPivot = _panelRect.pivot;
                _savedSizeDelta = _panelRect.sizeDelta;
                _savedAnchoredPosition = _panelRect.anchoredPosition;
                _hasSavedWindowLayout = true;

                _panelRect.anchorMin = Vector2.zero;
                _panelRect.anchorMax = Vector2.one;
                _panelRect.pivot = new Vector2(0.5f, 0.5f);
                _panelRect.anchoredPosition = Vector2.zero;
                _panelRect.offsetMin = new Vector2(16f, 16f);
                _panelRect.offsetMax = new Vector2(-16f, -16f);

                // The texture width follows the screen aspect at 1080 high, with at least 640.
                // Examples: 1920x1080 gives 1920, and 800x600 gives 1440. Max(1, height) avoids
                // dividing by zero.
                int fullscreenWidth = Mathf.Max(
                    640,
                    Mathf.RoundToInt(FullscreenRenderTextureHeight * ((float)Screen.width / Mathf.Max(1, Screen.height))));
                RecreateRenderTexture(fullscreenWidth, FullscreenRenderTextureHeight);

                _isFullscreen = true;
                SetCursorInteraction(true);
                return;
            }

            if (_hasSavedWindowLayout)
            {
                _panelRect.anchorMin = _savedAnchorMin;
                _panelRect.anchorMax = _savedAnchorMax;
                _panelRect.pivot = _savedPivot;
                _panelRect.sizeDelta = _savedSizeDelta;
                _panelRect.anchoredPosition = _savedAnchoredPosition;
            }

            _isFullscreen = false;
            // The saved position, for example after dragging, is kept, but the size always returns
            // to 260x260.
            _panelRect.sizeDelta = CompactPanelSize;
            RecreateRenderTexture(RenderTextureSize, RenderTextureSize);
            SetCursorInteraction(false);
        }

        /// <summary>
        /// The old texture is detached from the camera before it is released. The aspect fitter
        /// gets the new ratio so the image keeps its proportions in the viewport. Zero or negative
        /// sizes are ignored.
        /// </summary>
        private void RecreateRenderTexture(int width, int height)
        {
            if (_camera == null || width <= 0 || height <= 0)
            {
                return;
            }

            if (_renderTexture != null)
            {
                _camera.targetTexture = null;
                _renderTexture.Release();
                UnityEngine.Object.Destroy(_renderTexture);
            }

            _renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
            _renderTexture.name = "LycansDuckMinimapRT";
            _renderTexture.Create();
            _camera.targetTexture = _renderTexture;

            if (_rawImage != null)
            {
                _rawImage.texture = _renderTexture;
            }

            if (_viewportAspectFitter != null)
            {
                _viewportAspectFitter.aspectRatio = width / (float)height;
            }
        }

        /// <summary>
        /// The cursor state is saved only on the off-to-on change and restored on on-to-off.
        /// Repeated calls are no-ops, so the saved state is never overwritten by the unlocked
        /// state.
        /// </summary>
        private void SetCursorInteraction(bool enabled)
        {
            if (enabled == _cursorInteractionEnabled)
            {
                return;
            }

            if (enabled)
            {
                _savedCursorVisible = Cursor.visible;
                _savedCursorLockState = Cursor.lockState;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                _cursorInteractionEnabled = true;
                return;
            }

            Cursor.lockState = _savedCursorLockState;
            Cursor.visible = _savedCursorVisible;
            _cursorInteractionEnabled = false;
        }

        private void UpdateZoneOverlayVisuals()
        {
            if (_zonesOverlayRect == null || _camera == null)
            {
                return;
            }

            MinimapZone[] zones = GetZonesForCurrentMap();
            if (zones == null || zones.Length == 0)
            {
                HideZoneOverlayVisuals();
                return;
            }

            HashSet<string> updatedKeys = new HashSet<string>();

            // halfHeight is the orthographic size; halfWidth scales it by the camera aspect.
            float halfHeight = _camera.orthographicSize;
            float halfWidth = halfHeight * _camera.aspect;
            if (halfHeight <= 0f || halfWidth <= 0f)
            {
                return;
            }

            Rect overlayRect = _zonesOverlayRect.rect;
            // Skips the frame until layout has given the overlay a real size.
            if (overlayRect.width <= 1f || overlayRect.height <= 1f)
            {
                return;
            }
            // The camera image envelops the overlay at the camera's aspect and overflows it on one
            // axis, so world points map onto the image's size, centred on the overlay.
            Rect imageRect = new Rect(0f, 0f, Mathf.Max(overlayRect.width, overlayRect.height * _camera.aspect), Mathf.Max(overlayRect.height, overlayRect.width / _camera.aspect));

            List<int> priorityOrder = new List<int>(zones.Length);
            for (int i = 0; i < zones.Length; i++)
            {
                priorityOrder.Add(i);
            }

            // Sorted by ascending priority. Combined with SetSiblingIndex(order), higher-priority
            // zones draw on top, matching which zone wins the name lookup.
            priorityOrder.Sort((a, b) =>
            {
                int ra = GetZoneTypePriority(zones[a].Type);
                int rb = GetZoneTypePriority(zones[b].Type);
                return ra.CompareTo(rb);
            });

            for (int order = 0; order < priorityOrder.Count; order++)
            {
                int zoneIndex = priorityOrder[order];
                // Visuals are keyed by name plus array index. A zone with the same name at the
                // same index on the other map, such as "Ferme_0", reuses the same objects.
                string key = zones[zoneIndex].Name + "_" + zoneIndex.ToString();
                updatedKeys.Add(key);

                ZoneVisual visual;
                if (!_zoneVisuals.TryGetValue(key, out visual))
                {
                    visual = CreateZoneVisual(zones[zoneIndex]);
                    _zoneVisuals[key] = visual;
                }

                Color borderColor = GetZoneBorderColor(zones[zoneIndex].Type);
                Color fillColor = GetZoneFillColor(zones[zoneIndex].Type);

                int pointCount = zones[zoneIndex].PolygonXZ != null ? zones[zoneIndex].PolygonXZ.Length : 0;
                if (pointCount < 3)
                {
                    // A polygon with fewer than 3 points cannot be drawn, so its visual is hidden.
                    visual.Root.gameObject.SetActive(false);
                    continue;
                }

                EnsureEdgePool(visual, pointCount);
                Vector2 centerWorldXZ = ComputePolygonCentroid(zones[zoneIndex].PolygonXZ);
                // The root sits at the vertex average. Edges and fill are placed relative to it,
                // so the label anchored on the root ends up above that point.
                Vector2 centerLocal = WorldToOverlayLocal(centerWorldXZ, _camera.transform.position, imageRect, halfWidth, halfHeight);
                visual.Root.anchoredPosition = centerLocal;
                visual.Root.SetSiblingIndex(order);

                visual.Label.text = zones[zoneIndex].Name;
                visual.Label.color = borderColor;

                Vector2[] localPoints = new Vector2[pointCount];
                float minX = float.MaxValue;
                float minY = float.MaxValue;
                float maxX = float.MinValue;
                float maxY = float.MinValue;

                for (int i = 0; i < pointCount; i++)
                {
                    int next = (i + 1) % pointCount;
                    Vector2 fromWorld = zones[zoneIndex].PolygonXZ[i];
                    Vector2 toWorld = zones[zoneIndex].PolygonXZ[next];
                    Vector2 fromLocal = WorldToOverlayLocal(fromWorld, _camera.transform.position, imageRect, halfWidth, halfHeight);
                    Vector2 toLocal = WorldToOverlayLocal(toWorld, _camera.transform.position, imageRect, halfWidth, halfHeight);
                    Vector2 fromRel = fromLocal - centerLocal;
                    Vector2 toRel = toLocal - centerLocal;

                    localPoints[i] = fromRel;

                    if (fromLocal.x < minX) minX = fromLocal.x;
                    if (fromLocal.y < minY) minY = fromLocal.y;
                    if (fromLocal.x > maxX) maxX = fromLocal.x;
                    if (fromLocal.y > maxY) maxY = fromLocal.y;

                    Image edge = visual.Edges[i];
                    edge.gameObject.SetActive(true);
                    edge.color = borderColor;
                    PositionEdge(edge.rectTransform, fromRel, toRel);
                }

                if (visual.Edges.Count > pointCount)
                {
                    for (int i = pointCount; i < visual.Edges.Count; i++)
                    {
                        visual.Edges[i].gameObject.SetActive(false);
                    }
                }

                Rect zoneRect = Rect.MinMaxRect(minX, minY, maxX, maxY);
                // The test area spans 0.75 of the width and height each way from centre, while the
                // overlay edge is at 0.5. That leaves a 25% margin per side, so a zone is hidden
                // only when it lies entirely well outside. For example, on a 244 px wide overlay
                // the limit is ±183 against edges at ±122.
                Rect visibleRect = Rect.MinMaxRect(-overlayRect.width * 0.75f, -overlayRect.height * 0.75f, overlayRect.width * 0.75f, overlayRect.height * 0.75f);
                bool visible = zoneRect.Overlaps(visibleRect, true);
                visual.Root.gameObject.SetActive(visible);

                // The fill is rebuilt only while the zone is active, so a zone coming back into
                // view gets fresh points the same frame.
                if (visual.Root.gameObject.activeSelf && visual.FillGraphic != null)
                {
                    visual.FillGraphic.SetPolygon(localPoints, fillColor);
                }
            }

            // Visuals not touched this frame are hidden, for example the other map's zones.
            foreach (KeyValuePair<string, ZoneVisual> pair in _zoneVisuals)
            {
                if (!updatedKeys.Contains(pair.Key))
                {
                    pair.Value.Root.gameObject.SetActive(false);
                }
            }
        }

        private ZoneVisual CreateZoneVisual(MinimapZone zone)
        {
            GameObject rootGO = new GameObject("Zone_" + zone.Name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform rootRect = rootGO.GetComponent<RectTransform>();
            rootRect.SetParent(_zonesOverlayRect, false);
            rootRect.anchorMin = new Vector2(0.5f, 0.5f);
            rootRect.anchorMax = new Vector2(0.5f, 0.5f);
            rootRect.pivot = new Vector2(0.5f, 0.5f);
            rootRect.sizeDelta = new Vector2(18f, 18f);
            rootGO.GetComponent<Image>().color = Color.clear;

            GameObject fillGO = new GameObject("Fill", typeof(RectTransform), typeof(CanvasRenderer), typeof(ZonePolygonGraphic));
            RectTransform fillRect = fillGO.GetComponent<RectTransform>();
            fillRect.SetParent(rootRect, false);
            fillRect.anchorMin = new Vector2(0.5f, 0.5f);
            fillRect.anchorMax = new Vector2(0.5f, 0.5f);
            fillRect.pivot = new Vector2(0.5f, 0.5f);
            fillRect.sizeDelta = new Vector2(1f, 1f);
            ZonePolygonGraphic fillGraphic = fillGO.GetComponent<ZonePolygonGraphic>();
            fillGraphic.raycastTarget = false;

            GameObject labelGO = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text), typeof(Outline));
            RectTransform labelRect = labelGO.GetComponent<RectTransform>();
            labelRect.SetParent(rootRect, false);
            labelRect.anchorMin = new Vector2(0.5f, 1.0f);
            labelRect.anchorMax = new Vector2(0.5f, 1.0f);
            labelRect.pivot = new Vector2(0.5f, 0.0f);
            labelRect.anchoredPosition = new Vector2(0f, 6f);
            labelRect.sizeDelta = new Vector2(140f, 20f);

            Text label = labelGO.GetComponent<Text>();
            label.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            label.fontSize = 14;
            label.alignment = TextAnchor.MiddleCenter;
            label.color = GetZoneBorderColor(zone.Type);
            label.text = zone.Name;

            Outline outline = labelGO.GetComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
            outline.effectDistance = new Vector2(1f, -1f);

            return new ZoneVisual
            {
                Root = rootRect,
                Label = label,
                FillGraphic = fillGraphic
            };
        }

        /// <summary>
        /// Draws an edge as a 2.5 px bar centred on the midpoint and rotated to the edge angle. The
        /// length is at least 1 px. Example: (0,0) to (30,40) gives length 50, centre (15,20) and
        /// about 53.13°.
        /// </summary>
        private static void PositionEdge(RectTransform rect, Vector2 from, Vector2 to)
        {
            Vector2 delta = to - from;
            float length = Mathf.Max(1f, delta.magnitude);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = (from + to) * 0.5f;
            rect.sizeDelta = new Vector2(length, 2.5f);

            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            rect.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        /// <summary>
        /// Maps a world X/Z point to overlay pixels relative to the overlay centre. This assumes
        /// the camera looks straight down with yaw 0, so world +X is right and +Z is up. For
        /// example, with the camera at x = 160, halfWidth 50 and overlay width 244, world x = 185
        /// gives 0.75, so 61 px right of centre.
        /// </summary>
        private static Vector2 WorldToOverlayLocal(Vector2 worldXZ, Vector3 cameraPosition, Rect overlayRect, float halfWidth, float halfHeight)
        {
            float normalizedX = 0.5f + ((worldXZ.x - cameraPosition.x) / (2f * halfWidth));
            float normalizedY = 0.5f + ((worldXZ.y - cameraPosition.z) / (2f * halfHeight));
            return new Vector2((normalizedX - 0.5f) * overlayRect.width, (normalizedY - 0.5f) * overlayRect.height);
        }

        private static bool IsLocalPointNearOverlay(Vector2 localPoint, Rect overlayRect, float marginRatio)
        {
            float minX = (-0.5f - marginRatio) * overlayRect.width;
            float maxX = (0.5f + marginRatio) * overlayRect.width;
            float minY = (-0.5f - marginRatio) * overlayRect.height;
            float maxY = (0.5f + marginRatio) * overlayRect.height;
            return localPoint.x >= minX && localPoint.x <= maxX && localPoint.y >= minY && localPoint.y <= maxY;
        }

        /// <summary>
        /// Only grows; extra edges are hidden by the caller.
        /// </summary>
        private static void EnsureEdgePool(ZoneVisual visual, int required)
        {
            while (visual.Edges.Count < required)
            {
                GameObject edgeGO = new GameObject("Edge", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                RectTransform edgeRect = edgeGO.GetComponent<RectTransform>();
                edgeRect.SetParent(visual.Root, false);
                Image edgeImage = edgeGO.GetComponent<Image>();
                edgeImage.raycastTarget = false;
                visual.Edges.Add(edgeImage);
            }
        }

        private void HideZoneOverlayVisuals()
        {
            foreach (KeyValuePair<string, ZoneVisual> pair in _zoneVisuals)
            {
                // Root can be a destroyed Unity object, which compares equal to null.
                if (pair.Value != null && pair.Value.Root != null)
                {
                    pair.Value.Root.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// One per zone key, reused every frame with its pooled edge images.
        /// </summary>
        private sealed class ZoneVisual
        {
            public RectTransform Root;
            public Text Label;
            public ZonePolygonGraphic FillGraphic;
            public readonly List<Image> Edges = new List<Image>();
        }

        /// <summary>
        /// PolygonXZ stores world X in x and world Z in y.
        /// </summary>
        private struct MinimapZone
        {
            public string Name;
            public MinimapZoneType Type;
            public Vector2[] PolygonXZ;
        }

        private enum MinimapZoneType
        {
            Settlement,
            Nature,
            Ruins,
            Coast,
            Fishing
        }
    }
}
