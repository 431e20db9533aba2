// Stand-in for RhinoCommon's Rhino.Geometry (Rhino is the host CAD system and is not available here).
// Only the types and members the plug-in calls, with correct math.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool Unitize()
        {
            double l = Length;
            if (l <= 0 || !IsValid) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public void Transform(Transform t) { this = t * this; }
        public bool PerpendicularTo(Vector3d v)
        {
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            if (ax <= ay && ax <= az) this = new Vector3d(0, -v.Z, v.Y);
            else if (ay <= az) this = new Vector3d(-v.Z, 0, v.X);
            else this = new Vector3d(-v.Y, v.X, 0);
            return !IsZero;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public override bool Equals(object obj) => obj is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3f p) { X = p.X; Y = p.Y; Z = p.Z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double DistanceTo(Point3d p) => (this - p).Length;
        public void Transform(Transform t) { this = t * this; }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
    }

    /// <summary>4x4 row-major matrix acting on column vectors.</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public Transform(double diagonal) : this()
        {
            M00 = M11 = M22 = M33 = diagonal;
        }

        public static Transform Identity => new Transform(1.0);
        public static Transform ZeroTransformation => new Transform(0.0);

        /// <summary>
        /// Both accessors switch on row * 4 + column without checking the range, so a pair such as
        /// (0, 5) reaches M11 and any sum above 14 or below zero falls to M33 with no error in this
        /// stub; RhinoCommon's Transform indexer throws IndexOutOfRangeException for a row or
        /// column outside 0 to 3.
        /// </summary>
        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }

        public static Transform Translation(Vector3d v)
        {
            var t = Identity;
            t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z;
            return t;
        }


        /// <summary>Rotation by angle (radians) about an axis through a center point (right-hand rule).</summary>
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            var t = Identity;
            double l = axis.Length;
            if (l <= 0) return t;
            double x = axis.X / l, y = axis.Y / l, z = axis.Z / l;
            double c = Math.Cos(angle), s = Math.Sin(angle), C = 1 - c;
            t.M00 = x * x * C + c; t.M01 = x * y * C - z * s; t.M02 = x * z * C + y * s;
            t.M10 = y * x * C + z * s; t.M11 = y * y * C + c; t.M12 = y * z * C - x * s;
            t.M20 = z * x * C - y * s; t.M21 = z * y * C + x * s; t.M22 = z * z * C + c;
            t.M03 = center.X - (t.M00 * center.X + t.M01 * center.Y + t.M02 * center.Z);
            t.M13 = center.Y - (t.M10 * center.X + t.M11 * center.Y + t.M12 * center.Z);
            t.M23 = center.Z - (t.M20 * center.X + t.M21 * center.Y + t.M22 * center.Z);
            return t;
        }

        /// <summary>Maps world coordinates in plane "from" onto the same coordinates in plane "to".</summary>
        public static Transform PlaneToPlane(Plane from, Plane to) => ToWorld(to) * FromWorld(from);


        private static Transform ToWorld(Plane p)
        {
            var t = Identity;
            t.M00 = p.XAxis.X; t.M01 = p.YAxis.X; t.M02 = p.ZAxis.X; t.M03 = p.Origin.X;
            t.M10 = p.XAxis.Y; t.M11 = p.YAxis.Y; t.M12 = p.ZAxis.Y; t.M13 = p.Origin.Y;
            t.M20 = p.XAxis.Z; t.M21 = p.YAxis.Z; t.M22 = p.ZAxis.Z; t.M23 = p.Origin.Z;
            return t;
        }

        private static Transform FromWorld(Plane p)
        {
            ToWorld(p).TryGetInverse(out Transform inverse);
            return inverse;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            }
            return r;
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            double x = t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03;
            double y = t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13;
            double z = t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23;
            double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
            if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }

        public static Vector3d operator *(Transform t, Vector3d v) => new Vector3d(
            t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z,
            t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z,
            t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);

        public static bool operator ==(Transform a, Transform b)
        {
            for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false;
            return true;
        }

        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public override bool Equals(object obj) => obj is Transform t && t == this;
        public override int GetHashCode() => M03.GetHashCode() ^ M13.GetHashCode() ^ M23.GetHashCode();


        /// <summary>Gauss-Jordan inverse with partial pivoting.</summary>
        public bool TryGetInverse(out Transform inverse)
        {
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
                a[i, 4 + i] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                if (Math.Abs(a[pivot, c]) < 1e-15)
                {
                    inverse = ZeroTransformation;
                    return false;
                }
                for (int j = 0; j < 8; j++) { double tmp = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = tmp; }
                double d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    if (f == 0) continue;
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                }
            }
            inverse = new Transform();
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inverse[i, j] = a[i, 4 + j];
            return true;
        }

        public override string ToString() => $"R0=({M00},{M01},{M02},{M03}) R1=({M10},{M11},{M12},{M13}) R2=({M20},{M21},{M22},{M23}) R3=({M30},{M31},{M32},{M33})";
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection; XAxis.Unitize();
            YAxis = yDirection - XAxis * (yDirection * XAxis); YAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(XAxis, YAxis); ZAxis.Unitize();
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal; ZAxis.Unitize();
            XAxis = Vector3d.Zero;
            XAxis.PerpendicularTo(ZAxis); XAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis); YAxis.Unitize();
        }


        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };

        public bool IsValid => Origin.IsValid && XAxis.IsValid && YAxis.IsValid && ZAxis.IsValid
            && Math.Abs(XAxis.Length - 1) < 1e-6 && Math.Abs(YAxis.Length - 1) < 1e-6 && Math.Abs(ZAxis.Length - 1) < 1e-6
            && Math.Abs(XAxis * YAxis) < 1e-6;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        public bool Transform(Transform t)
        {
            Point3d o = t * Origin;
            Vector3d x = t * XAxis, y = t * YAxis;
            this = new Plane(o, x, y);
            return IsValid;
        }

        public override string ToString() => $"O({Origin}) Z({ZAxis})";
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            Min = new Point3d(minX, minY, minZ); Max = new Point3d(maxX, maxY, maxZ);
        }
        public BoundingBox(IEnumerable<Point3d> points) : this()
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => (Min + Max) / 2.0;
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min);
            Union(other.Max);
        }
    }

    public struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
    }

    public struct Circle
    {
        public Plane Plane;
        public double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    }

    public struct Arc
    {
        public Plane Plane;
        public double Radius;
        public double StartAngle, EndAngle;
        public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; StartAngle = 0; EndAngle = angleRadians; }
        public Point3d StartPoint => PointAt(StartAngle);
        public Point3d EndPoint => PointAt(EndAngle);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        /// <summary>
        /// Only the plane is transformed and the constructor re-unitizes its axes, so a scaling
        /// transform leaves Radius unchanged in this stub; RhinoCommon's Arc.Transform scales the
        /// radius of a uniformly scaled arc.
        /// </summary>
        public bool Transform(Transform xform) => Plane.Transform(xform);
    }

    public struct Cylinder
    {
        public Circle BaseCircle;
        public double Height1, Height2;
        public Cylinder(Circle baseCircle, double height) { BaseCircle = baseCircle; Height1 = 0; Height2 = height; }
    }

    /// <summary>A cone whose base circle lies at Height along the plane normal and whose apex is the plane origin.</summary>
    public struct Cone
    {
        public Plane Plane;
        public double Height, Radius;
        public Cone(Plane plane, double height, double radius) { Plane = plane; Height = height; Radius = radius; }
    }

    public struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
        public Box(BoundingBox bbox)
        {
            Plane = Plane.WorldXY;
            X = new Interval(bbox.Min.X, bbox.Max.X); Y = new Interval(bbox.Min.Y, bbox.Max.Y); Z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }
    }
}
