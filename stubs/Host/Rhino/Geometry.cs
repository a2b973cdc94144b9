// Stand-in for Rhino (RhinoCommon): Rhino.Geometry as plain, Json.NET-friendly classes; breps and meshes are planar faces with real area and volume.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Marks each coordinate with NaN, whereas RhinoCommon uses RhinoMath.UnsetValue, so
        /// comparisons against it behave differently.
        /// </summary>
        public static Point3d Unset => new Point3d(double.NaN, double.NaN, double.NaN);

        public static Point3d Add(Point3d point, Vector3d vector) => point + vector;

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);

        public override string ToString() => X + "," + Y + "," + Z;
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public override string ToString() => X + "," + Y + "," + Z;
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        [JsonIgnore]
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3d Add(Vector3d a, Vector3d b) => a + b;

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);

        internal static Vector3d Cross(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override string ToString() => X + "," + Y + "," + Z;
    }

    public struct Plane
    {
        /// <summary>
        /// Keeps both axes exactly as given and computes no Z axis, whereas RhinoCommon's
        /// constructor unitizes the axes and makes the Y axis perpendicular to X.
        /// </summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection;
            YAxis = yDirection;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public BoundingBox(IEnumerable<Point3d> points) : this(Empty.Min, Empty.Max)
        {
            foreach (Point3d p in points)
                Union(new BoundingBox(p, p));
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(double.MaxValue, double.MaxValue, double.MaxValue), new Point3d(double.MinValue, double.MinValue, double.MinValue));

        [JsonIgnore]
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }
    }

    public abstract class GeometryBase
    {
        /// <summary>Host part: the faces as closed polygons of points.</summary>
        internal abstract IEnumerable<Point3d[]> Polygons();

        /// <summary>Host part: true when every edge is shared by exactly two faces.</summary>
        internal bool IsClosedShell()
        {
            List<Point3d[]> polygons = Polygons().ToList();
            if (polygons.Count == 0) return false;
            Dictionary<string, int> edges = new Dictionary<string, int>();
            foreach (Point3d[] polygon in polygons)
            {
                for (int i = 0; i < polygon.Length; i++)
                {
                    string a = polygon[i].ToString(), b = polygon[(i + 1) % polygon.Length].ToString();
                    string key = string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
                    edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            }
            return edges.Values.All(n => n == 2);
        }
    }

    public class BrepVertex
    {
        public Point3d Location { get; set; }
    }

    /// <summary>A planar face: the indices of its boundary vertices, in order.</summary>
    public class BrepFace
    {
        public List<int> VertexIndices { get; set; } = new List<int>();
    }

    public class Brep : GeometryBase
    {
        public Brep()
        {
        }

        /// <summary>A brep of planar faces, each given by the indices of its vertices in order (outward by the right-hand rule for a solid).</summary>
        public Brep(IEnumerable<Point3d> vertices, IEnumerable<IEnumerable<int>> faces)
        {
            Vertices = vertices.Select(p => new BrepVertex { Location = p }).ToList();
            Faces = faces.Select(f => new BrepFace { VertexIndices = f.ToList() }).ToList();
        }

        public List<BrepVertex> Vertices { get; set; } = new List<BrepVertex>();
        public List<BrepFace> Faces { get; set; } = new List<BrepFace>();

        [JsonIgnore]
        public bool IsSolid => IsClosedShell();

        internal override IEnumerable<Point3d[]> Polygons() => Faces.Select(f => f.VertexIndices.Select(i => Vertices[i].Location).ToArray());
    }

    /// <summary>A single planar patch bounded by its corner points.</summary>
    public class Surface : GeometryBase
    {
        /// <summary>
        /// Concrete here, whereas RhinoCommon's Surface is abstract and is not limited to planar
        /// patches.
        /// </summary>
        public Surface()
        {
        }

        public Surface(IEnumerable<Point3d> corners)
        {
            Corners = corners.ToList();
        }

        public List<Point3d> Corners { get; set; } = new List<Point3d>();

        public Brep ToBrep() => new Brep(Corners, new[] { Enumerable.Range(0, Corners.Count) });

        internal override IEnumerable<Point3d[]> Polygons() => new[] { Corners.ToArray() };
    }

    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c)
        {
        }

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }

        [JsonIgnore]
        public bool IsQuad => C != D;
    }

    public class Mesh : GeometryBase
    {
        public List<Point3f> Vertices { get; set; } = new List<Point3f>();
        public List<MeshFace> Faces { get; set; } = new List<MeshFace>();

        [JsonIgnore]
        public bool IsClosed => IsClosedShell();

        internal override IEnumerable<Point3d[]> Polygons() =>
            Faces.Select(f => (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(i => (Point3d)Vertices[i]).ToArray());
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }

        /// <summary>Twice the polygon's vector area (Newell): its length is twice the area of a planar polygon.</summary>
        internal static Vector3d Newell(Point3d[] polygon)
        {
            Vector3d sum = new Vector3d();
            for (int i = 0; i < polygon.Length; i++)
                sum += Vector3d.Cross(polygon[i] - new Point3d(), polygon[(i + 1) % polygon.Length] - new Point3d());
            return sum;
        }

        private static AreaMassProperties Compute(GeometryBase geometry) =>
            new AreaMassProperties { Area = geometry.Polygons().Sum(p => Newell(p).Length / 2.0) };

        /// <summary>
        /// Always returns a result here, whereas RhinoCommon's Compute returns null when the
        /// computation fails.
        /// </summary>
        public static AreaMassProperties Compute(Brep brep) => Compute((GeometryBase)brep);
        public static AreaMassProperties Compute(Mesh mesh) => Compute((GeometryBase)mesh);
    }

    public class VolumeMassProperties
    {
        public double Volume { get; private set; }

        /// <summary>Divergence theorem over the (consistently oriented) faces: V = |sum of centroid . vector area| / 3.</summary>
        private static VolumeMassProperties Compute(GeometryBase geometry)
        {
            double sum = 0;
            foreach (Point3d[] polygon in geometry.Polygons())
            {
                Point3d centroid = new Point3d();
                foreach (Point3d p in polygon)
                    centroid += p / polygon.Length;
                sum += Vector3d.Dot(centroid - new Point3d(), AreaMassProperties.Newell(polygon)) / 2.0;
            }
            return new VolumeMassProperties { Volume = Math.Abs(sum) / 3.0 };
        }

        /// <summary>
        /// As with area, never null here, unlike RhinoCommon when the computation fails.
        /// </summary>
        public static VolumeMassProperties Compute(Brep brep) => Compute((GeometryBase)brep);
        public static VolumeMassProperties Compute(Mesh mesh) => Compute((GeometryBase)mesh);
    }
}
