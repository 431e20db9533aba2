/*
 * Describes joint presets and keeps a case-insensitive registry of them keyed by name. Each
 * JointTypeConfig bundles a joint kind, limits, stiffness, damping, force, friction and units, and
 * JointTypeDatabase stores fifteen of them in a shared static dictionary. A lookup turns spaces
 * into underscores and returns a fresh copy, so callers can edit the result without changing the
 * shared preset. The listing methods read straight from the dictionary and return either every key
 * or only the keys whose preset matches a given joint kind.
 */
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Configuration for joint types with predefined limits
    /// </summary>
    public class JointTypeConfig
    {
        public string Name { get; set; }
        public JointType JointType { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        /// <summary>
        /// Defaults to true; the full constructor also sets it, using its own hasLimits argument,
        /// which defaults to true.
        /// </summary>
        public bool HasLimits { get; set; } = true;
        public double Stiffness { get; set; }
        public double Damping { get; set; }
        public double MaxForce { get; set; }
        /// <summary>
        /// Passive friction at the joint in N·m (revolute) or N (prismatic).
        /// </summary>
        public double JointFriction { get; set; }
        /// <summary>Child link angular damping coefficient in Nm/(rad/s).</summary>
        public double ChildAngularDamping { get; set; }
        public string Description { get; set; }
        public string Units { get; set; } // "degrees", "meters", etc.

        public JointTypeConfig() { }

        /// <summary>
        /// Parameter order differs from property order: units come before description, and
        /// hasLimits, jointFriction and childAngularDamping are optional trailing arguments
        /// defaulting to true, 0 and 0.
        /// </summary>
        public JointTypeConfig(string name, JointType type, double lower, double upper,
                               double stiffness, double damping, double maxForce,
                               string units, string description = "", bool hasLimits = true,
                               double jointFriction = 0.0, double childAngularDamping = 0.0)
        {
            Name = name;
            JointType = type;
            LowerLimit = lower;
            UpperLimit = upper;
            HasLimits = hasLimits;
            Stiffness = stiffness;
            Damping = damping;
            MaxForce = maxForce;
            JointFriction = jointFriction;
            ChildAngularDamping = childAngularDamping;
            Units = units;
            Description = description;
        }

        public override string ToString()
        {
            // Fixed presets print without a range. Any other kind shows its limits and units, so
            // the elbow preset prints "JointType: elbow [-135, 135] degrees".
            if (JointType == JointType.Fixed)
                return $"JointType: {Name} (Fixed)";
            return $"JointType: {Name} [{LowerLimit}, {UpperLimit}] {Units}";
        }
    }

    /// <summary>
    /// Database of common joint types with industry-standard limits
    /// </summary>
    public static class JointTypeDatabase
    {
        /// <summary>
        /// Public, static and mutable, so an entry added or replaced here is seen by every later
        /// lookup. Keys compare case-insensitively and match each entry's Name. The continuous
        /// preset pairs a ±1e9 degree range with zero stiffness and force, 0.02 friction and 2.0
        /// child angular damping, while fixed and welded turn HasLimits off and leave units empty.
        /// </summary>
        public static Dictionary<string, JointTypeConfig> JointTypes = new Dictionary<string, JointTypeConfig>(System.StringComparer.OrdinalIgnoreCase)
        {
            // Revolute joints - rotation in degrees, mapped to LX/HX drive classes.
            { "revolute", new JointTypeConfig("revolute", JointType.Revolute, -180, 180, 50, 3, 5, "degrees", "Standard revolute joint with full rotation range (LX-225 class)", true, 0.0, 0.0) },
            { "revolute_limited", new JointTypeConfig("revolute_limited", JointType.Revolute, -90, 90, 50, 3, 5, "degrees", "Revolute joint limited to +/- 90 degrees", true, 0.0, 0.0) },
            { "revolute_270", new JointTypeConfig("revolute_270", JointType.Revolute, -135, 135, 50, 3, 5, "degrees", "Revolute joint with 270 degree range", true, 0.0, 0.0) },
            { "continuous", new JointTypeConfig("continuous", JointType.Revolute, -1e9, 1e9, 0, 0.05, 0, "degrees", "Continuous rotation (wheel, spinner) - passive damped", true, 0.02, 2.0) },

            // Mechanical-class configurations for quick authoring.
            { "shoulder", new JointTypeConfig("shoulder", JointType.Revolute, -180, 180, 200, 10, 3.5, "degrees", "High-torque shoulder joint (HX-35H class)", true, 0.0, 0.0) },
            { "elbow", new JointTypeConfig("elbow", JointType.Revolute, -135, 135, 60, 4.0, 2.0, "degrees", "Elbow joint with typical range (LX-225 class)", true, 0.0, 0.0) },
            { "wrist", new JointTypeConfig("wrist", JointType.Revolute, -180, 180, 35, 2.5, 1.1, "degrees", "Low-torque wrist joint (LX-15D class)", true, 0.0, 0.0) },
            { "finger", new JointTypeConfig("finger", JointType.Revolute, 0, 90, 35, 2.5, 1.1, "degrees", "Gripper finger joint (LX-15D class)", true, 0.0, 0.0) },

            // Prismatic joints - translation in meters
            { "prismatic", new JointTypeConfig("prismatic", JointType.Prismatic, 0, 1.0, 500, 30, 50, "meters", "Standard linear actuator (0-1m)", true, 0.0, 0.0) },
            { "prismatic_short", new JointTypeConfig("prismatic_short", JointType.Prismatic, 0, 0.1, 500, 30, 25, "meters", "Short stroke linear actuator (0-10cm)", true, 0.0, 0.0) },
            { "prismatic_long", new JointTypeConfig("prismatic_long", JointType.Prismatic, 0, 2.0, 800, 50, 100, "meters", "Long stroke linear actuator (0-2m)", true, 0.0, 0.0) },
            { "linear_rail", new JointTypeConfig("linear_rail", JointType.Prismatic, -1, 1, 1500, 80, 200, "meters", "Bidirectional linear rail (+/- 1m, industrial)", true, 0.0, 0.0) },
            { "gripper_slide", new JointTypeConfig("gripper_slide", JointType.Prismatic, 0, 0.05, 200, 15, 10, "meters", "Gripper sliding motion (0-5cm)", true, 0.0, 0.0) },

            // Fixed
            { "fixed", new JointTypeConfig("fixed", JointType.Fixed, 0, 0, 0, 0, 0, "", "Rigid fixed connection", false, 0.0, 0.0) },
            { "welded", new JointTypeConfig("welded", JointType.Fixed, 0, 0, 0, 0, 0, "", "Permanently welded connection", false, 0.0, 0.0) }
        };

        /// <summary>
        /// The name must be non-null because Replace is called on it. Spaces become underscores, so
        /// "Revolute Limited" finds revolute_limited; an unknown name returns null.
        /// </summary>
        public static JointTypeConfig GetJointType(string name)
        {
            // Rebuilds the preset field by field through the full constructor so the caller gets
            // an independent object. Any property added to JointTypeConfig must also be passed
            // here, or the copy will drop it.
            if (JointTypes.TryGetValue(name.Replace(" ", "_"), out JointTypeConfig jt))
                return new JointTypeConfig(jt.Name, jt.JointType, jt.LowerLimit, jt.UpperLimit,
                    jt.Stiffness, jt.Damping, jt.MaxForce, jt.Units, jt.Description, jt.HasLimits,
                    jt.JointFriction, jt.ChildAngularDamping);
            return null;
        }

        public static IEnumerable<string> GetJointTypeNames()
        {
            // Returns the live key collection, so it reflects entries added to the dictionary
            // later and keeps the keys' stored lower-case spelling.
            return JointTypes.Keys;
        }

        /// <summary>
        /// This is a lazy iterator, so the filter runs when the result is enumerated, not when the
        /// method is called. For JointType.Fixed it yields the two keys fixed and welded, and for
        /// Prismatic it yields five.
        /// </summary>
        public static IEnumerable<string> GetJointTypeNamesByType(JointType type)
        {
            foreach (var kvp in JointTypes)
            {
                if (kvp.Value.JointType == type)
                    yield return kvp.Key;
            }
        }
    }
}
