// Stand-in for the Vectrosity line package (not served by any registry), written from what ShadowFinder calls.
// Draw3D records the segments it would draw in SceneHost.segments.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public class VectorLine
    {
        public List<Vector3> points3;
        public LineType lineType;
        public Color color;
        public Material material;

        // The name and width only matter on screen
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType)
        {
            points3 = points;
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
