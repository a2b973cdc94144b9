// Stand-in for Rhino (RhinoCommon): Rhino.Display - a display pipeline that records what is drawn, and a viewport.
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle
    {
        X,
        RoundSimple
    }

    public class DisplayMaterial
    {
        public Color Diffuse { get; set; }
        public Color BackDiffuse { get; set; }
        public bool IsTwoSided { get; set; }
        public double Transparency { get; set; }
        public double BackTransparency { get; set; }
    }

    /// <summary>Host part: one recorded draw call.</summary>
    public class DisplayRecord
    {
        public string Kind { get; set; }
        public object Geometry { get; set; }
        public Color Color { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Draws nothing, unlike RhinoCommon: each call only appends a record, and point style, radius,
    /// shading beyond diffuse colour and text size are dropped.
    /// </summary>
    public class DisplayPipeline
    {
        public List<DisplayRecord> Records { get; } = new List<DisplayRecord>();
        public bool DepthTesting { get; private set; } = true;

        private void Record(string kind, object geometry, Color color, string text = null) =>
            Records.Add(new DisplayRecord { Kind = kind, Geometry = geometry, Color = color, Text = text });

        public void EnableDepthTesting(bool enable) => DepthTesting = enable;
        public void DrawBrepWires(Brep brep, Color color) => Record("BrepWires", brep, color);
        public void DrawMeshWires(Mesh mesh, Color color) => Record("MeshWires", mesh, color);
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => Record("BrepShaded", brep, material.Diffuse);
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Record("MeshShaded", mesh, material.Diffuse);
        public void DrawLine(Line line, Color color) => Record("Line", line, color);
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) => Record("Point", point, color);

        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface, bool bold, bool italic,
            TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment) => Record("Text", textPlane.Origin, color, text);
    }

    /// <summary>A front view: its near plane faces the world Y axis.</summary>
    public class RhinoViewport
    {
        /// <summary>
        /// Fixed plane and always true, whatever the camera, unlike RhinoCommon.
        /// </summary>
        public bool GetFrustumNearPlane(out Plane plane)
        {
            plane = new Plane(new Point3d(0, -1000, 0), new Vector3d(1, 0, 0), new Vector3d(0, 0, 1));
            return true;
        }
    }
}
