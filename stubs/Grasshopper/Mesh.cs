// Stand-in for RhinoCommon's Rhino.Geometry.Mesh, VolumeMassProperties and Intersection
// (Rhino is the host CAD system and is not available here). Only what the plug-in calls, computed for real.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public int A, B, C, D;
        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsTriangle => C == D;
        public bool IsQuad => C != D;
        public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && A != C;
    }

    public class MeshVertexList : List<Point3f>
    {
        public int Add(double x, double y, double z) { base.Add(new Point3f((float)x, (float)y, (float)z)); return Count - 1; }
        public int Add(Point3d p) => Add(p.X, p.Y, p.Z);
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int a, int b, int c) { Add(new MeshFace(a, b, c)); return Count - 1; }
        public int AddFace(int a, int b, int c, int d) { Add(new MeshFace(a, b, c, d)); return Count - 1; }
    }

    public class MeshVertexNormalList : List<Vector3d>
    {
        internal Mesh Owner;

        /// <summary>Area-weighted vertex normals from the faces.</summary>
        public bool ComputeNormals()
        {
            Clear();
            var sums = new Vector3d[Owner.Vertices.Count];
            foreach (var tri in Owner.Triangles())
            {
                Point3d a = Owner.Vertices[tri[0]], b = Owner.Vertices[tri[1]], c = Owner.Vertices[tri[2]];
                Vector3d n = Vector3d.CrossProduct(b - a, c - a);
                foreach (int i in tri) sums[i] += n;
            }
            foreach (var s in sums)
            {
                var n = s;
                n.Unitize();
                Add(n);
            }
            return true;
        }
    }

    public class MeshVertexColorList : List<Color>
    {
    }

    public class Mesh
    {
        public Mesh()
        {
            Normals = new MeshVertexNormalList { Owner = this };
        }

        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexNormalList Normals { get; }
        public MeshVertexColorList VertexColors { get; } = new MeshVertexColorList();

        public bool IsValid => Vertices.Count > 0 && Faces.Count > 0
            && Faces.All(f => f.IsValid() && Math.Max(Math.Max(f.A, f.B), Math.Max(f.C, f.D)) < Vertices.Count);

        /// <summary>Closed when, with coincident vertices welded, every edge is shared by exactly two faces.</summary>
        public bool IsClosed
        {
            get
            {
                if (Faces.Count == 0) return false;
                var weld = new Dictionary<Point3f, int>();
                var topo = Vertices.Select(v => weld.TryGetValue(v, out int id) ? id : (weld[v] = weld.Count)).ToArray();
                var edges = new Dictionary<(int, int), int>();
                foreach (var f in Faces)
                {
                    var ring = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                    for (int i = 0; i < ring.Length; i++)
                    {
                        int u = topo[ring[i]], w = topo[ring[(i + 1) % ring.Length]];
                        var key = (Math.Min(u, w), Math.Max(u, w));
                        edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
                    }
                }
                return edges.Values.All(n => n == 2);
            }
        }

        /// <summary>Each face as triangles (quads split along A-C).</summary>
        internal IEnumerable<int[]> Triangles()
        {
            foreach (var f in Faces)
            {
                yield return new[] { f.A, f.B, f.C };
                if (f.IsQuad) yield return new[] { f.A, f.C, f.D };
            }
        }

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.AddRange(Vertices);
            m.Faces.AddRange(Faces);
            m.Normals.AddRange(Normals);
            m.VertexColors.AddRange(VertexColors);
            return m;
        }

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point3d p = xform * (Point3d)Vertices[i];
                Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
            // Unlike RhinoCommon, which transforms a mesh's stored vertex normals along with its
            // vertices, this stub discards them and rebuilds area-weighted normals from the faces,
            // and does so only when the normal list was not empty before the call.
            if (Normals.Count > 0) Normals.ComputeNormals();
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => (Point3d)v));


        /// <summary>Removes vertices that no face uses.</summary>
        public bool Compact()
        {
            var used = new SortedSet<int>(Faces.SelectMany(f => new[] { f.A, f.B, f.C, f.D }));
            var map = new Dictionary<int, int>();
            var vertices = new List<Point3f>();
            var colors = new List<Color>();
            foreach (int i in used)
            {
                map[i] = vertices.Count;
                vertices.Add(Vertices[i]);
                if (VertexColors.Count == Vertices.Count) colors.Add(VertexColors[i]);
            }
            var faces = Faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            Vertices.Clear(); Vertices.AddRange(vertices);
            Faces.Clear(); Faces.AddRange(faces);
            VertexColors.Clear(); VertexColors.AddRange(colors);
            Normals.Clear();
            return true;
        }

        /// <summary>Closed box; each side split into xCount/yCount/zCount quads along the box's axes, facing out.</summary>
        public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount)
        {
            var m = new Mesh();
            double x0 = box.X.Min, x1 = box.X.Max, y0 = box.Y.Min, y1 = box.Y.Max, z0 = box.Z.Min, z1 = box.Z.Max;
            Point3d P(double x, double y, double z) => box.Plane.PointAt(x, y, z);
            Vector3d dx = P(x1, 0, 0) - P(x0, 0, 0), dy = P(0, y1, 0) - P(0, y0, 0), dz = P(0, 0, z1) - P(0, 0, z0);
            m.AddGrid(P(x0, y0, z0), dy, dx, yCount, xCount);   // bottom, normal -Z
            m.AddGrid(P(x0, y0, z1), dx, dy, xCount, yCount);   // top, +Z
            m.AddGrid(P(x0, y0, z0), dx, dz, xCount, zCount);   // front, -Y
            m.AddGrid(P(x0, y1, z0), dz, dx, zCount, xCount);   // back, +Y
            m.AddGrid(P(x0, y0, z0), dz, dy, zCount, yCount);   // left, -X
            m.AddGrid(P(x1, y0, z0), dy, dz, yCount, zCount);   // right, +X
            return m;
        }

        private void AddGrid(Point3d origin, Vector3d u, Vector3d v, int nu, int nv)
        {
            nu = Math.Max(1, nu); nv = Math.Max(1, nv);
            int start = Vertices.Count;
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                    Vertices.Add(origin + u * ((double)i / nu) + v * ((double)j / nv));
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                {
                    int a = start + j * (nu + 1) + i;
                    Faces.AddFace(a, a + 1, a + nu + 2, a + nu + 1);
                }
        }

        /// <summary>Capped cylinder: around = faces around the axis, along = faces along it.</summary>
        public static Mesh CreateFromCylinder(Cylinder cylinder, int around, int along)
        {
            Plane p = cylinder.BaseCircle.Plane;
            double r = cylinder.BaseCircle.Radius;
            return Revolve(p, around, along, t => p.ZAxis * (cylinder.Height1 + (cylinder.Height2 - cylinder.Height1) * t), t => r);
        }

        /// <summary>Cone with apex at the plane origin and a capped base at Height: around and along as for the cylinder.</summary>
        public static Mesh CreateFromCone(Cone cone, int around, int along)
        {
            Plane p = cone.Plane;
            return Revolve(p, around, along, t => p.ZAxis * (cone.Height * t), t => cone.Radius * t);
        }

        private static Mesh Revolve(Plane p, int around, int along, Func<double, Vector3d> offset, Func<double, double> radius)
        {
            var m = new Mesh();
            around = Math.Max(3, around); along = Math.Max(1, along);
            for (int j = 0; j <= along; j++)
            {
                double t = (double)j / along;
                for (int i = 0; i < around; i++)
                {
                    double a = 2 * Math.PI * i / around;
                    m.Vertices.Add(p.Origin + offset(t) + p.XAxis * (radius(t) * Math.Cos(a)) + p.YAxis * (radius(t) * Math.Sin(a)));
                }
            }
            bool pointed = radius(0) == 0;
            for (int j = 0; j < along; j++)
                for (int i = 0; i < around; i++)
                {
                    int a = j * around + i, b = j * around + (i + 1) % around;
                    if (pointed && j == 0) m.Faces.AddFace(a, b + around, a + around);
                    else m.Faces.AddFace(a, b, b + around, a + around);
                }
            int bottom = m.Vertices.Add(p.Origin + offset(0));
            int top = m.Vertices.Add(p.Origin + offset(1));
            int last = along * around;
            for (int i = 0; i < around; i++)
            {
                if (!pointed) m.Faces.AddFace(bottom, (i + 1) % around, i);
                m.Faces.AddFace(top, last + i, last + (i + 1) % around);
            }
            m.Compact();
            return m;
        }
    }

    /// <summary>Volume properties of a closed mesh per unit density, from the divergence theorem.</summary>
    public class VolumeMassProperties
    {
        public double Volume { get; private set; }
        public Point3d Centroid { get; private set; }
        /// <summary>Integrals of y²+z², z²+x², x²+y² about axes through the centroid.</summary>
        public Vector3d CentroidCoordinatesMomentsOfInertia { get; private set; }
        /// <summary>Integrals of xy, yz, zx about the centroid.</summary>
        public Vector3d CentroidCoordinatesProductMoments { get; private set; }

        public static VolumeMassProperties Compute(Mesh mesh)
        {
            if (mesh == null || !mesh.IsValid || !mesh.IsClosed) return null;
            double v = 0, sx = 0, sy = 0, sz = 0, xx = 0, yy = 0, zz = 0, xy = 0, yz = 0, zx = 0;
            foreach (var t in mesh.Triangles())
            {
                Point3d a = mesh.Vertices[t[0]], b = mesh.Vertices[t[1]], c = mesh.Vertices[t[2]];
                // Signed tetrahedron (origin, a, b, c).
                double dv = (a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X)) / 6.0;
                double px = a.X + b.X + c.X, py = a.Y + b.Y + c.Y, pz = a.Z + b.Z + c.Z;
                v += dv;
                sx += dv * px / 4.0; sy += dv * py / 4.0; sz += dv * pz / 4.0;
                xx += dv / 20.0 * (a.X * a.X + b.X * b.X + c.X * c.X + px * px);
                yy += dv / 20.0 * (a.Y * a.Y + b.Y * b.Y + c.Y * c.Y + py * py);
                zz += dv / 20.0 * (a.Z * a.Z + b.Z * b.Z + c.Z * c.Z + pz * pz);
                xy += dv / 20.0 * (a.X * a.Y + b.X * b.Y + c.X * c.Y + px * py);
                yz += dv / 20.0 * (a.Y * a.Z + b.Y * b.Z + c.Y * c.Z + py * pz);
                zx += dv / 20.0 * (a.Z * a.X + b.Z * b.X + c.Z * c.X + pz * px);
            }
            if (Math.Abs(v) < 1e-300) return null;
            var g = new Point3d(sx / v, sy / v, sz / v);
            // Second moments about the centroid (parallel axis theorem).
            double cxx = xx - v * g.X * g.X, cyy = yy - v * g.Y * g.Y, czz = zz - v * g.Z * g.Z;
            return new VolumeMassProperties
            {
                Volume = v,
                Centroid = g,
                CentroidCoordinatesMomentsOfInertia = new Vector3d(cyy + czz, czz + cxx, cxx + cyy),
                CentroidCoordinatesProductMoments = new Vector3d(xy - v * g.X * g.Y, yz - v * g.Y * g.Z, zx - v * g.Z * g.X)
            };
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>One line per pair of intersecting triangles; empty when the meshes do not meet.</summary>
        public static Line[] MeshMeshFast(Mesh meshA, Mesh meshB)
        {
            var result = new List<Line>();
            if (meshA == null || meshB == null) return result.ToArray();
            var trisB = meshB.Triangles().Select(t => Tri(meshB, t)).ToList();
            var boxB = meshB.GetBoundingBox(true);
            foreach (var t in meshA.Triangles())
            {
                var a = Tri(meshA, t);
                var boxA = new BoundingBox(a);
                if (!Overlap(boxA, boxB)) continue;
                foreach (var b in trisB)
                {
                    if (!Overlap(boxA, new BoundingBox(b))) continue;
                    if (TriTri(a, b, out Line segment)) result.Add(segment);
                }
            }
            return result.ToArray();
        }

        private static Point3d[] Tri(Mesh m, int[] t) => new Point3d[] { m.Vertices[t[0]], m.Vertices[t[1]], m.Vertices[t[2]] };

        private static bool Overlap(BoundingBox a, BoundingBox b) =>
            a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;

        /// <summary>Collects the points where edges of each triangle cross the other; two or more points mean they meet.</summary>
        private static bool TriTri(Point3d[] a, Point3d[] b, out Line segment)
        {
            var points = new List<Point3d>();
            EdgeHits(a, b, points);
            EdgeHits(b, a, points);
            segment = new Line();
            if (points.Count == 0) return false;
            Point3d p0 = points[0], p1 = points.OrderByDescending(p => p.DistanceTo(p0)).First();
            segment = new Line(p0, p1);
            return true;
        }

        private static void EdgeHits(Point3d[] edges, Point3d[] tri, List<Point3d> points)
        {
            for (int i = 0; i < 3; i++)
            {
                Point3d p = edges[i], q = edges[(i + 1) % 3];
                if (SegmentTriangle(p, q, tri, out Point3d hit)) points.Add(hit);
            }
        }

        // Möller-Trumbore restricted to the segment p-q.
        private static bool SegmentTriangle(Point3d p, Point3d q, Point3d[] tri, out Point3d hit)
        {
            hit = p;
            Vector3d dir = q - p, e1 = tri[1] - tri[0], e2 = tri[2] - tri[0];
            Vector3d h = Vector3d.CrossProduct(dir, e2);
            double det = e1 * h;
            if (Math.Abs(det) < 1e-14) return false;
            double f = 1.0 / det;
            Vector3d s = p - tri[0];
            double u = f * (s * h);
            if (u < 0 || u > 1) return false;
            Vector3d qv = Vector3d.CrossProduct(s, e1);
            double v = f * (dir * qv);
            if (v < 0 || u + v > 1) return false;
            double t = f * (e2 * qv);
            if (t < 0 || t > 1) return false;
            hit = p + dir * t;
            return true;
        }
    }
}
