/*
 * Defines sensor presets and a shared, case-insensitive registry of them. Each SensorTypeConfig
 * bundles a sensor kind with an update rate, field of view, maximum range and resolution, and
 * SensorTypeDatabase fills a static dictionary with twenty-seven of them. A lookup turns spaces
 * into underscores and returns a fresh copy. The listing methods return every key or only the keys
 * of one sensor kind.
 */
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Configuration for sensor types with predefined parameters
    /// </summary>
    public class SensorTypeConfig
    {
        public string Name { get; set; }
        public SensorType SensorType { get; set; }
        public double Frequency { get; set; } // Hz
        public double Fov { get; set; } // Field of view in degrees
        public double MaxRange { get; set; } // Maximum range in meters
        /// <summary>
        /// Width and height are stored as two separate ints, whereas RobotSensor keeps its
        /// resolution as a two-element array.
        /// </summary>
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The parameterless constructor leaves the strings null and the numbers at zero.
        /// </summary>
        public SensorTypeConfig() { }

        /// <summary>
        /// Description is the only optional argument, and it defaults to an empty string.
        /// </summary>
        public SensorTypeConfig(string name, SensorType type, double frequency,
                                double fov, double maxRange, int resWidth, int resHeight,
                                string description = "")
        {
            Name = name;
            SensorType = type;
            Frequency = frequency;
            Fov = fov;
            MaxRange = maxRange;
            ResolutionWidth = resWidth;
            ResolutionHeight = resHeight;
            Description = description;
        }

        public override string ToString()
        {
            // Prints only the name and sensor kind; for example, the lidar_2d preset prints
            // "SensorType: lidar_2d (Lidar2D)".
            return $"SensorType: {Name} ({SensorType})";
        }
    }

    /// <summary>
    /// Database of common sensor types with industry-standard parameters
    /// </summary>
    public static class SensorTypeDatabase
    {
        /// <summary>
        /// Public, static and mutable, with case-insensitive keys that match each entry's Name. The
        /// IMU, contact and force/torque presets set field of view, range and resolution to zero.
        /// The 2D lidar presets use a resolution height of 1; for example, lidar_2d is 1080 by 1.
        /// </summary>
        public static Dictionary<string, SensorTypeConfig> SensorTypes = new Dictionary<string, SensorTypeConfig>(System.StringComparer.OrdinalIgnoreCase)
        {
            // RGB Cameras
            { "camera_rgb", new SensorTypeConfig("camera_rgb", SensorType.CameraRgb, 30, 60, 100, 640, 480, "Standard RGB camera") },
            { "camera_rgb_hd", new SensorTypeConfig("camera_rgb_hd", SensorType.CameraRgb, 30, 60, 100, 1280, 720, "HD RGB camera (720p)") },
            { "camera_rgb_fhd", new SensorTypeConfig("camera_rgb_fhd", SensorType.CameraRgb, 30, 60, 100, 1920, 1080, "Full HD RGB camera (1080p)") },
            { "camera_rgb_wide", new SensorTypeConfig("camera_rgb_wide", SensorType.CameraRgb, 30, 120, 100, 640, 480, "Wide-angle RGB camera") },
            { "camera_rgb_fisheye", new SensorTypeConfig("camera_rgb_fisheye", SensorType.CameraRgb, 30, 180, 50, 640, 480, "Fisheye RGB camera") },

            // Depth Cameras
            { "camera_depth", new SensorTypeConfig("camera_depth", SensorType.CameraDepth, 30, 60, 10, 640, 480, "Standard depth camera") },
            { "camera_depth_short", new SensorTypeConfig("camera_depth_short", SensorType.CameraDepth, 30, 60, 3, 640, 480, "Short-range depth camera (0-3m)") },
            { "camera_depth_long", new SensorTypeConfig("camera_depth_long", SensorType.CameraDepth, 30, 60, 20, 640, 480, "Long-range depth camera") },
            { "realsense_d435", new SensorTypeConfig("realsense_d435", SensorType.CameraDepth, 30, 87, 10, 1280, 720, "Intel RealSense D435 style") },
            { "kinect", new SensorTypeConfig("kinect", SensorType.CameraDepth, 30, 70, 4.5, 512, 424, "Kinect v2 style depth sensor") },

            // Semantic Camera
            { "camera_semantic", new SensorTypeConfig("camera_semantic", SensorType.CameraSemantic, 30, 60, 100, 640, 480, "Semantic segmentation camera") },

            // 2D Lidar
            { "lidar_2d", new SensorTypeConfig("lidar_2d", SensorType.Lidar2D, 10, 270, 30, 1080, 1, "Standard 2D lidar (270 deg)") },
            { "lidar_2d_360", new SensorTypeConfig("lidar_2d_360", SensorType.Lidar2D, 10, 360, 30, 1440, 1, "360-degree 2D lidar") },
            { "hokuyo_ust10", new SensorTypeConfig("hokuyo_ust10", SensorType.Lidar2D, 40, 270, 10, 1081, 1, "Hokuyo UST-10LX style") },
            { "rplidar_a1", new SensorTypeConfig("rplidar_a1", SensorType.Lidar2D, 5, 360, 12, 360, 1, "RPLidar A1 style") },

            // 3D Lidar
            { "lidar_3d", new SensorTypeConfig("lidar_3d", SensorType.Lidar3D, 10, 360, 100, 1024, 64, "Standard 3D lidar") },
            { "velodyne_vlp16", new SensorTypeConfig("velodyne_vlp16", SensorType.Lidar3D, 20, 360, 100, 1800, 16, "Velodyne VLP-16 (Puck) style") },
            { "velodyne_hdl32", new SensorTypeConfig("velodyne_hdl32", SensorType.Lidar3D, 10, 360, 100, 2200, 32, "Velodyne HDL-32E style") },
            { "ouster_os1", new SensorTypeConfig("ouster_os1", SensorType.Lidar3D, 10, 360, 120, 1024, 64, "Ouster OS1-64 style") },

            // IMU
            { "imu", new SensorTypeConfig("imu", SensorType.IMU, 100, 0, 0, 0, 0, "Standard IMU (accelerometer + gyroscope)") },
            { "imu_high_rate", new SensorTypeConfig("imu_high_rate", SensorType.IMU, 400, 0, 0, 0, 0, "High-rate IMU for fast dynamics") },
            { "imu_low_power", new SensorTypeConfig("imu_low_power", SensorType.IMU, 50, 0, 0, 0, 0, "Low-power IMU") },

            // Contact Sensor
            { "contact", new SensorTypeConfig("contact", SensorType.ContactSensor, 100, 0, 0, 0, 0, "Contact/touch sensor") },
            { "bumper", new SensorTypeConfig("bumper", SensorType.ContactSensor, 50, 0, 0, 0, 0, "Bumper contact sensor") },

            // Force/Torque Sensor
            { "force_torque", new SensorTypeConfig("force_torque", SensorType.ForceTorque, 1000, 0, 0, 0, 0, "6-axis force/torque sensor") },
            { "force_torque_wrist", new SensorTypeConfig("force_torque_wrist", SensorType.ForceTorque, 500, 0, 0, 0, 0, "Wrist-mounted F/T sensor") },
            { "load_cell", new SensorTypeConfig("load_cell", SensorType.ForceTorque, 100, 0, 0, 0, 0, "Simple load cell") }
        };

        /// <summary>
        /// The name must be non-null because Replace is called on it. Spaces become underscores
        /// before the case-insensitive lookup, so "Camera RGB HD" finds camera_rgb_hd; an unknown
        /// name returns null.
        /// </summary>
        public static SensorTypeConfig GetSensorType(string name)
        {
            // Copies every property through the full constructor, so the caller can change the
            // result without touching the shared preset.
            if (SensorTypes.TryGetValue(name.Replace(" ", "_"), out SensorTypeConfig st))
                return new SensorTypeConfig(st.Name, st.SensorType, st.Frequency, st.Fov,
                    st.MaxRange, st.ResolutionWidth, st.ResolutionHeight, st.Description);
            return null;
        }

        public static IEnumerable<string> GetSensorTypeNames()
        {
            // Returns the live key collection of the dictionary rather than a snapshot.
            return SensorTypes.Keys;
        }

        /// <summary>
        /// This is a lazy iterator, evaluated when the result is enumerated. For
        /// SensorType.ForceTorque it yields the three keys force_torque, force_torque_wrist and
        /// load_cell, and for SensorType.IMU it yields imu, imu_high_rate and imu_low_power. A kind
        /// with no presets yields nothing.
        /// </summary>
        public static IEnumerable<string> GetSensorTypeNamesByType(SensorType type)
        {
            foreach (var kvp in SensorTypes)
            {
                if (kvp.Value.SensorType == type)
                    yield return kvp.Key;
            }
        }
    }
}
