/*
 * Stores a sensor pose as an origin point and a nine-value rotation array; the parameterless
 * constructor leaves the rotation null.
 */
using Rhino.Geometry;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents sensor transform
    /// </summary>
    public class SensorTransform
    {
        public double[] Position { get; set; } = new double[] { 0, 0, 0 };
        public double[] RotationMatrix { get; set; }

        public SensorTransform() { }

        public SensorTransform(Plane plane)
        {
            Position = new double[] { plane.Origin.X, plane.Origin.Y, plane.Origin.Z };
            // The rows are the plane's X, Y and Z axes, in that order.
            RotationMatrix = new double[] {
                plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z,
                plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z,
                plane.ZAxis.X, plane.ZAxis.Y, plane.ZAxis.Z
            };
        }
    }
}
