using UnityEngine;

namespace LycansMod.Minimap
{
    /// <summary>
    /// Sits on the minimap camera. Fog is turned off for this camera's render only and put back
    /// after it, so the minimap sees the map without fog while the game view keeps it.
    /// </summary>
    internal sealed class MinimapNoFogCamera : MonoBehaviour
    {
        private bool _savedFog;

        private void OnPreRender()
        {
            _savedFog = RenderSettings.fog;
            RenderSettings.fog = false;
        }

        private void OnPostRender()
        {
            RenderSettings.fog = _savedFog;
        }
    }
}
