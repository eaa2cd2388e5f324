using UnityEngine;
using UnityEngine.EventSystems;

namespace LycansMod.Minimap
{
    /// <summary>
    /// Sits on the minimap panel. Each drag event moves the panel by the pointer's delta.
    /// </summary>
    internal sealed class MinimapPanelDragHandler : MonoBehaviour, IDragHandler
    {
        private RectTransform _panelRect;

        public void Configure(RectTransform panelRect)
        {
            _panelRect = panelRect;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _panelRect.anchoredPosition += eventData.delta;
        }
    }
}
