namespace RobotExporterGH.Models
{
    /// <summary>
    /// Joint kinematic type. Revolute is a rotary hinge,
    /// Prismatic is a linear slider, Fixed has zero degrees of freedom.
    /// </summary>
    public enum JointType
    {
        /// <summary>
        /// Values count up from 0 in declaration order, so inserting or reordering members changes
        /// the numbers of those after.
        /// </summary>
        Revolute,
        Prismatic,
        Fixed
    }

    /// <summary>
    /// Actuator (motor) control mode.
    /// Position: target position.
    /// Velocity: target velocity.
    /// Torque:   effort / force-torque.
    /// </summary>
    public enum MotorType
    {
        Position,
        Velocity,
        Torque
    }

    /// <summary>
    /// Sensor type to export.
    /// </summary>
    public enum SensorType
    {
        /// <summary>
        /// CameraRgb is 0, so an unset SensorType reads as CameraRgb.
        /// </summary>
        CameraRgb,
        CameraDepth,
        CameraSemantic,
        Lidar2D,
        Lidar3D,
        IMU,
        ContactSensor,
        ForceTorque
    }
}
