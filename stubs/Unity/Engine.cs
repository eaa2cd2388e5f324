// Stand-in for the Unity engine's runtime: the frame loop (EngineLoop, the host's part), Time,
// Input, Screen, Cursor, Application, Camera, RenderTexture, RenderSettings, Resources and Font.
// Nothing is drawn: a camera's render only sends OnPreRender and OnPostRender.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: input for the next frame, then one call that runs a frame
    /// (Time, Update, camera renders, OnGUI) and keeps what the IMGUI drew as text.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly HashSet<KeyCode> Pending = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static float PendingWheel;
        internal static float Wheel;

        /// <summary>What the IMGUI drew in the last frame, one line a control.</summary>
        public static string GuiText { get; private set; } = "";

        public static void Press(KeyCode key) => Pending.Add(key);

        public static void Hold(KeyCode key, bool held)
        {
            if (held) Held.Add(key); else Held.Remove(key);
        }

        public static void Scroll(float wheel) => PendingWheel = wheel;

        /// <summary>Clicks the IMGUI control of that number in the next frame.</summary>
        public static void Click(int control) => GUI.Clicks.Add(control);

        /// <summary>Sets the value of a slider or text field of that number in the next frame.</summary>
        public static void Set(int control, string value) => GUI.Values[control] = value;

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Down.UnionWith(Pending);
            Pending.Clear();
            Wheel = PendingWheel;
            PendingWheel = 0f;

            foreach (Behaviour b in Running<Behaviour>()) if (b.Runs) b.Send("Update");
            foreach (Camera camera in Running<Camera>()) if (camera.Runs) camera.Render();
            GUI.BeginFrame();
            foreach (Behaviour b in Running<Behaviour>()) if (b.Runs) b.Send("OnGUI");
            GuiText = GUI.EndFrame();

            Down.Clear();
            Wheel = 0f;
        }

        /// <summary>Quitting: every object is destroyed, with its OnDisable and OnDestroy.</summary>
        public static void Quit()
        {
            foreach (Component c in Component.Live.ToArray()) Object.Destroy(c.gameObject);
        }

        private static T[] Running<T>() where T : Behaviour => Component.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum KeyCode
    {
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Keypad2,
        Keypad4,
        Keypad6,
        Keypad8,
        F6,
        F7,
        F8,
        F11,
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => EngineLoop.Down.Contains(key);

        public static bool GetKey(KeyCode key) => EngineLoop.Held.Contains(key) || EngineLoop.Down.Contains(key);

        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? EngineLoop.Wheel : 0f;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Spanish,
        Turkish,
        Italian,
        Unknown,
    }

    public static class Application
    {
        /// <summary>From the process's UI culture.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "tr": return SystemLanguage.Turkish;
                    case "it": return SystemLanguage.Italian;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public enum CameraClearFlags
    {
        SolidColor = 2,
    }

    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;
        public RenderTexture targetTexture;

        public float aspect => targetTexture != null
            ? targetTexture.width / (float)targetTexture.height
            : Screen.width / (float)Screen.height;

        public void Render()
        {
            foreach (Component c in GetComponents<Component>()) c.Send("OnPreRender");
            foreach (Component c in GetComponents<Component>()) c.Send("OnPostRender");
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum RenderTextureFormat
    {
        ARGB32,
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is drawn here, so there is no video memory to allocate or free.
        public bool Create() => true;

        public void Release() { }
    }

    public sealed class Font : Object
    {
    }

    public enum TextAnchor
    {
        MiddleCenter = 4,
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Builtin = new Dictionary<string, Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            if (!Builtin.TryGetValue(path, out Object found)) Builtin[path] = found = new T { name = path };
            return (T)found;
        }
    }
}
