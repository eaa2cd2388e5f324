using UnityEngine;
using UnityEngine.UI;

namespace LycansMod.Minimap
{
    /// <summary>
    /// Filled zone polygon on the overlay. Points are relative to the zone root, which sits at the
    /// zone's vertex average, so the polygon is filled as a triangle fan around the local origin.
    /// </summary>
    internal sealed class ZonePolygonGraphic : MaskableGraphic
    {
        private Vector2[] _points;

        public void SetPolygon(Vector2[] points, Color color)
        {
            _points = points;
            this.color = color;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (_points == null || _points.Length < 3)
            {
                return;
            }

            Color32 fill = color;
            vh.AddVert(Vector3.zero, fill, Vector2.zero);
            for (int i = 0; i < _points.Length; i++)
            {
                vh.AddVert(_points[i], fill, Vector2.zero);
            }

            // Vertex 0 is the origin; triangle i joins it to points i and i + 1, wrapping at the end.
            for (int i = 0; i < _points.Length; i++)
            {
                vh.AddTriangle(0, i + 1, (i + 1) % _points.Length + 1);
            }
        }
    }
}
