namespace RobotExporterGH.Models
{
    /// <summary>
    /// Safety bounds for a joint: soft limits, acceleration and jerk ceilings, and an
    /// emergency-stop torque.
    /// </summary>
    public class DriveSafetyProfile
    {
        /// <summary>Soft lower bound (same units as joint). NaN = no soft limit.</summary>
        public double SoftLowerLimit { get; set; } = double.NaN;

        /// <summary>Soft upper bound (same units as joint). NaN = no soft limit.</summary>
        public double SoftUpperLimit { get; set; } = double.NaN;

        /// <summary>Maximum acceleration (rad/s² for revolute, m/s² for prismatic). 0 = unbounded.</summary>
        public double MaxAcceleration { get; set; } = 0.0;

        /// <summary>Maximum jerk (rad/s³ or m/s³). 0 = unbounded.</summary>
        public double MaxJerk { get; set; } = 0.0;

        /// <summary>
        /// Emergency-stop torque / force override. 0 = not specified.
        /// </summary>
        public double EmergencyStopTorque { get; set; } = 0.0;

        /// <summary>
        /// True when any bound is set: a positive acceleration, jerk or stop torque, or a soft
        /// limit that is not NaN. Negative values count as unset, just like zero.
        /// </summary>
        public bool HasAnyLimit => MaxAcceleration > 0 || MaxJerk > 0 ||
                                   !double.IsNaN(SoftLowerLimit) || !double.IsNaN(SoftUpperLimit) ||
                                   EmergencyStopTorque > 0;
    }
}
