using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a complete robot assembly with links, joints, and sensors
    /// </summary>
    public class RobotAssembly
    {
        public string Name { get; set; }

        /// <summary>
        /// Robot type categorizing the machine's form and locomotion strategy.
        /// Allowed values: "End Effector", "Manipulator", "Humanoid", "Wheeled", "Holonomic",
        /// "Quadruped", "Mobile Manipulators", "Aerial".
        /// </summary>
        public string RobotType { get; set; }

        /// <summary>
        /// Collections start non-empty-safe (empty, not null). Merge relies on them being non-null.
        /// </summary>
        public List<RobotLink> Links { get; set; } = new List<RobotLink>();
        public List<RobotJoint> Joints { get; set; } = new List<RobotJoint>();
        public List<MimicJoint> MimicJoints { get; set; } = new List<MimicJoint>();
        public List<RobotSensor> Sensors { get; set; } = new List<RobotSensor>();
        public List<CollisionFilter> CollisionFilters { get; set; } = new List<CollisionFilter>();

        /// <summary>
        /// Named marker planes attached to specific links (tool TCP, grasp site, camera crop,
        /// sensor mount point, etc.).
        /// </summary>
        public List<NamedFrame> NamedFrames { get; set; } = new List<NamedFrame>();

        /// <summary>
        /// Allowed robot type values (for validation/normalization).
        /// </summary>
        public static readonly string[] AllowedRobotTypes = new[]
        {
            "End Effector",
            "Manipulator",
            "Humanoid",
            "Wheeled",
            "Holonomic",
            "Quadruped",
            "Mobile Manipulators",
            "Aerial"
        };

        public RobotAssembly() { }

        public RobotAssembly(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Appends the other assembly's items by reference with no de-duplication, so merging twice
        /// duplicates entries. Name is never changed.
        /// </summary>
        public void Merge(RobotAssembly other)
        {
            if (other == null) return;
            // Preserve the first explicitly set robot type; only fill it in if this side is empty.
            if (string.IsNullOrWhiteSpace(RobotType) && !string.IsNullOrWhiteSpace(other.RobotType))
                RobotType = other.RobotType;
            // The other side's Links, Joints, MimicJoints, Sensors and CollisionFilters must be
            // non-null. Only NamedFrames is checked.
            Links.AddRange(other.Links);
            Joints.AddRange(other.Joints);
            MimicJoints.AddRange(other.MimicJoints);
            Sensors.AddRange(other.Sensors);
            CollisionFilters.AddRange(other.CollisionFilters);
            if (other.NamedFrames != null) NamedFrames.AddRange(other.NamedFrames);
        }

        /// <summary>
        /// Returns the joints that should be emitted as structural joints, including a detached
        /// passive joint for every mimic definition that does not already exist in Joints.
        /// </summary>
        public List<RobotJoint> GetEffectiveJoints()
        {
            var effectiveJoints = new List<RobotJoint>();
            // Case-insensitive, so a mimic target "Elbow" is treated as the existing joint
            // "elbow".
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var joint in Joints)
            {
                // Null joints are dropped. Unnamed joints are kept but cannot block a mimic
                // target.
                if (joint == null) continue;
                effectiveJoints.Add(joint);
                if (!string.IsNullOrWhiteSpace(joint.Name))
                    existing.Add(joint.Name);
            }

            foreach (var mimic in MimicJoints)
            {
                // Mimics with no target, or whose target is already present, add nothing.
                if (mimic == null || string.IsNullOrWhiteSpace(mimic.TargetJoint) || existing.Contains(mimic.TargetJoint))
                    continue;

                RobotJoint resolved = mimic.GetResolvedTargetJoint();
                if (resolved == null)
                    continue;

                // The resolved joint takes the mimic's target name, overwriting any name it had.
                resolved.Name = mimic.TargetJoint;
                effectiveJoints.Add(resolved);
                // Recording the name stops a later mimic with the same target from adding a second
                // joint.
                existing.Add(resolved.Name);
            }

            return effectiveJoints;
        }
    }
}
