using System.Collections.Generic;
using Rhino.Geometry;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a sensor in a robot assembly
    /// </summary>
    public class RobotSensor
    {
        public string Name { get; set; }
        public SensorType SensorType { get; set; }

        /// <summary>
        /// Parent link this sensor is attached to
        /// </summary>
        public string ParentLink { get; set; }

        /// <summary>
        /// Transform from parent frame to sensor frame
        /// </summary>
        public SensorTransform Transform { get; set; }

        /// <summary>
        /// Sensor frequency in Hz
        /// </summary>
        public double Frequency { get; set; } = 30;

        /// <summary>
        /// Resolution for cameras [width, height]
        /// </summary>
        public int[] Resolution { get; set; } = new int[] { 640, 480 };

        /// <summary>
        /// Field of view in degrees
        /// </summary>
        public double Fov { get; set; } = 60;

        /// <summary>
        /// Maximum range for sensors in meters
        /// </summary>
        public double MaxRange { get; set; } = 10;

        /// <summary>
        /// Additional sensor parameters
        /// </summary>
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Forward direction convention for camera sensors
        /// </summary>
        public string CameraForward { get; set; } = "+z";

        /// <summary>
        /// The defaults apply to every sensor type, so an IMU built here still carries 640x480, a
        /// 60° field of view and a 10 m range. Transform stays null until it is set.
        /// </summary>
        public RobotSensor() { }

        /// <summary>
        /// Only the name and type are set here. ParentLink and Transform stay null, and ToString
        /// then prints an empty parent.
        /// </summary>
        public RobotSensor(string name, SensorType type)
        {
            Name = name;
            SensorType = type;
        }

        public override string ToString()
        {
            return $"Sensor: {Name} ({SensorType}) on {ParentLink}";
        }
    }
}
