// Stand-in for the Vectrosity line package (not served by any registry), written from what ShadowFinder calls.
// Draw3D records the segments it would draw in SceneHost.segments.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public class VectorLine
    {
        public string name;
        public List<Vector3> points3;
        public float lineWidth;
        public LineType lineType;
        public Color color;
        public Material material;

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType)
        {
            this.name = name;
            points3 = points;
            lineWidth = width;
            this.lineType = lineType;
        }

        // Discrete lines join each pair of points, continuous ones each point to the next
        public void Draw3D()
        {
            int step = lineType == LineType.Discrete ? 2 : 1;
            for (int i = 0; i + 1 < points3.Count; i += step)
                SceneHost.segments.Add(new[] { points3[i], points3[i + 1] });
        }
    }
}
