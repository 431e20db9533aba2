namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a mimic joint relationship where one joint follows another.
    /// Used primarily for parallel grippers where one side mirrors the other.
    /// </summary>
    public class MimicJoint
    {
        /// <summary>
        /// Name of the mimic relationship
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name of the target joint (the one that mimics)
        /// </summary>
        public string TargetJoint { get; set; }

        /// <summary>
        /// The reference joint that is mimicked
        /// </summary>
        public string ReferenceJoint { get; set; }

        /// <summary>
        /// Gearing ratio between joints (target = gearing * reference + offset)
        /// </summary>
        public double Gearing { get; set; } = 1.0;

        /// <summary>
        /// Constant offset added to the mimiced value
        /// </summary>
        public double Offset { get; set; } = 0.0;

        /// <summary>
        /// Optional embedded joint definition for the target side of the mimic pair.
        /// </summary>
        public RobotJoint TargetJointDefinition { get; set; }

        /// <summary>
        /// Whether the target joint retains an independent motor command while following the reference joint.
        /// </summary>
        public bool AllowTargetMotor { get; set; }

        public MimicJoint() { }

        public MimicJoint(string name, string targetJoint, string referenceJoint)
        {
            Name = name;
            TargetJoint = targetJoint;
            ReferenceJoint = referenceJoint;
        }

        public override string ToString()
        {
            // Gearing and Offset print with three decimals; for example, gearing -1 and offset 0
            // show as G=-1.000, Offset=0.000.
            return $"Mimic: {TargetJoint} <= {ReferenceJoint} (G={Gearing:F3}, Offset={Offset:F3})";
        }

        /// <summary>
        /// Returns a detached clone of the embedded target joint definition.
        /// Unless <see cref="AllowTargetMotor"/> is enabled, the clone's motor is removed so the
        /// target joint stays passive.
        /// </summary>
        public RobotJoint GetResolvedTargetJoint()
        {
            // With no embedded definition there is nothing to resolve, so callers get null rather
            // than a default joint.
            if (TargetJointDefinition == null)
                return null;

            // The name and motor changes below are made on the Clone result, not on
            // TargetJointDefinition.
            RobotJoint resolved = TargetJointDefinition.Clone();
            // A blank embedded name falls back to TargetJoint, so the resolved joint carries the
            // name this mimic refers to.
            if (string.IsNullOrWhiteSpace(resolved.Name))
                resolved.Name = TargetJoint;

            // Without AllowTargetMotor the target has no motor and moves only through target =
            // Gearing * reference + Offset.
            if (!AllowTargetMotor)
                resolved.Motor = null;

            return resolved;
        }
    }
}
