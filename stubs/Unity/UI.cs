// Stand-in for Unity's UI (UnityEngine.UI graphics, CanvasRenderer, VertexHelper, and the
// EventSystems drag interface). Plain fields; nothing is drawn, but a graphic whose vertices are
// marked dirty is rebuilt at once through OnPopulateMesh, and the mesh's counts can be read.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public Vector2 delta { get; set; }
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public sealed class VertexHelper
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _positions.Count;
        public int currentIndexCount => _indices.Count;

        public void Clear()
        {
            _positions.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => _positions.Add(position);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }

    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The mesh built by the last rebuild (stand-in only: the engine keeps it in the canvas).</summary>
        public VertexHelper mesh { get; } = new VertexHelper();

        public virtual void SetVerticesDirty() => OnPopulateMesh(mesh);

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Outline : EventSystems.UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        public enum AspectMode
        {
            EnvelopeParent = 4,
        }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }
}
