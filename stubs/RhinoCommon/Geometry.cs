// Stand-in for Rhino (RhinoCommon), which is on no registry: points, boxes, transforms and meshes.
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>A point that stands for "no value", far outside any model.</summary>
        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
    }

    /// <summary>An axis-aligned box; it is valid when Min lies nowhere above Max.</summary>
    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        /// <summary>An invalid box, since its Min.X lies above its Max.X.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public static BoundingBox Union(BoundingBox a, BoundingBox b) => new BoundingBox(
            new Point3d(System.Math.Min(a.Min.X, b.Min.X), System.Math.Min(a.Min.Y, b.Min.Y), System.Math.Min(a.Min.Z, b.Min.Z)),
            new Point3d(System.Math.Max(a.Max.X, b.Max.X), System.Math.Max(a.Max.Y, b.Max.Y), System.Math.Max(a.Max.Z, b.Max.Z)));
    }

    /// <summary>A 4x4 matrix, row by row, that acts on points as column vectors.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
            return new Point3d(
                (t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w,
                (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w,
                (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
        }
    }

    public abstract class GeometryBase
    {
        /// <summary>The box around the geometry; <paramref name="accurate"/> changes nothing here.</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    /// <summary>A face of a mesh: a triangle repeats C as D.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }
        public bool IsQuad => C != D;
    }

    public class Mesh : GeometryBase
    {
        public List<Point3d> Vertices { get; } = new List<Point3d>();
        public List<MeshFace> Faces { get; } = new List<MeshFace>();

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            if (Vertices.Count == 0)
                return BoundingBox.Empty;
            return new BoundingBox(
                new Point3d(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Min(v => v.Z)),
                new Point3d(Vertices.Max(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.Z)));
        }

        /// <summary>
        /// The box's eight corners and six outward-facing quads; this stand-in makes one face a
        /// side whatever the counts.
        /// </summary>
        public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
        {
            var mesh = new Mesh();
            // Bit 0 of a corner's index picks Max.X, bit 1 Max.Y and bit 2 Max.Z.
            for (int i = 0; i < 8; i++)
            {
                mesh.Vertices.Add(new Point3d(
                    (i & 1) == 0 ? box.Min.X : box.Max.X,
                    (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                    (i & 4) == 0 ? box.Min.Z : box.Max.Z));
            }
            mesh.Faces.Add(new MeshFace(0, 2, 3, 1));
            mesh.Faces.Add(new MeshFace(4, 5, 7, 6));
            mesh.Faces.Add(new MeshFace(0, 1, 5, 4));
            mesh.Faces.Add(new MeshFace(2, 6, 7, 3));
            mesh.Faces.Add(new MeshFace(0, 4, 6, 2));
            mesh.Faces.Add(new MeshFace(1, 3, 7, 5));
            return mesh;
        }
    }
}
