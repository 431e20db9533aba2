using Rhino.Geometry;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Named marker plane attached to a specific link — tool TCP, grasp site, camera
    /// viewpoint, sensor mount, operational-space anchor.
    /// </summary>
    public class NamedFrame
    {
        public string Name { get; set; }
        public string ParentLink { get; set; }
        public double[] Position { get; set; } = new double[] { 0, 0, 0 };
        public double[] RotationMatrix { get; set; }

        /// <summary>
        /// Free-form role tag — "tool_tcp", "grasp_site", "sensor_mount", "inspection_site",
        /// "camera_main".
        /// </summary>
        public string Role { get; set; }

        public NamedFrame() { }

        public NamedFrame(string name, string parentLink, Plane plane, string role = null)
        {
            Name = name;
            ParentLink = parentLink;
            Role = role;
            // An invalid plane leaves Position at the origin and RotationMatrix null, so readers
            // must handle a missing rotation.
            if (plane.IsValid)
            {
                Position = new double[] { plane.Origin.X, plane.Origin.Y, plane.Origin.Z };
                // Nine values: the plane's X, Y and Z axes in turn, each given as x, y, z.
                RotationMatrix = new double[]
                {
                    plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z,
                    plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z,
                    plane.ZAxis.X, plane.ZAxis.Y, plane.ZAxis.Z
                };
            }
        }

        public override string ToString()
        {
            return $"Frame: {Name} on {ParentLink}" + (string.IsNullOrEmpty(Role) ? "" : $" [{Role}]");
        }
    }
}
