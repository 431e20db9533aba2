using Rhino.Geometry;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a robot joint connecting two links
    /// </summary>
    public class RobotJoint
    {
        public string Name { get; set; }
        public JointType JointType { get; set; }

        /// <summary>
        /// Joint origin position [x, y, z]
        /// </summary>
        public double[] Origin { get; set; } = new double[3];

        /// <summary>
        /// Name of the parent link
        /// </summary>
        public string ParentLink { get; set; }

        /// <summary>
        /// Name of the child link
        /// </summary>
        public string ChildLink { get; set; }

        /// <summary>
        /// Axis direction of the joint [x, y, z]
        /// For revolute joints: rotation axis
        /// For prismatic joints: translation axis
        /// </summary>
        public double[] Axis { get; set; } = new double[] { 0, 0, 1 };

        /// <summary>
        /// Pose value of the joint
        /// </summary>
        public double PoseValue { get; set; }

        /// <summary>
        /// Motor configuration for this joint
        /// </summary>
        public MotorConfig Motor { get; set; }

        /// <summary>
        /// Joint lower limit position
        /// </summary>
        public double LowerLimit { get; set; }

        /// <summary>
        /// Joint upper limit position
        /// </summary>
        public double UpperLimit { get; set; }

        /// <summary>
        /// Whether the joint has limits
        /// </summary>
        public bool HasLimits { get; set; } = true;

        /// <summary>
        /// Joint stiffness (N*m/rad for revolute, N/m for prismatic)
        /// </summary>
        public double Stiffness { get; set; } = 50;

        /// <summary>
        /// Joint damping (N*m*s/rad for revolute, N*s/m for prismatic)
        /// </summary>
        public double Damping { get; set; } = 3;

        /// <summary>
        /// Maximum force/torque the joint can exert
        /// </summary>
        public double MaxForce { get; set; } = 5;

        /// <summary>
        /// Maximum velocity the joint can achieve
        /// </summary>
        public double MaxVelocity { get; set; }

        /// <summary>
        /// Transmission stage between the motor and this joint. Optional; null = not specified.
        /// </summary>
        public Transmission Transmission { get; set; }

        /// <summary>
        /// Passive friction of the drive in N·m (revolute) or N (prismatic).
        /// </summary>
        public double JointFriction { get; set; }

        /// <summary>
        /// Safety bounds (soft limits, max accel / jerk, emergency-stop torque).
        /// Optional; null = not specified.
        /// </summary>
        public DriveSafetyProfile Safety { get; set; }

        /// <summary>
        /// Per-joint calibration offset (radians for revolute, meters for prismatic).
        /// Zero = no offset.
        /// </summary>
        public double CalibrationOffset { get; set; }

        /// <summary>
        /// Nominal "rest" pose for this joint. Null = not specified.
        /// </summary>
        public double? HomePosition { get; set; }

        /// <summary>
        /// Fields not set by a constructor keep their defaults: origin at zero, axis +Z, limits on
        /// but both at 0, stiffness 50, damping 3, max force 5.
        /// </summary>
        public RobotJoint() { }

        public RobotJoint(string name, JointType type)
        {
            // Only name and type are set. Parent, child and motor stay null until assigned.
            Name = name;
            JointType = type;
        }

        public RobotJoint Clone()
        {
            // Every reference member gets its own copy, so editing the clone never changes this
            // joint. A new property must be added here too, or clones will silently drop it.
            return new RobotJoint
            {
                Name = Name,
                JointType = JointType,
                ParentLink = ParentLink,
                ChildLink = ChildLink,
                Origin = Origin != null ? (double[])Origin.Clone() : null,
                Axis = Axis != null ? (double[])Axis.Clone() : null,
                PoseValue = PoseValue,
                Motor = Motor != null ? new MotorConfig(Motor.Name, Motor.MotorType, Motor.MaxForce,
                    Motor.Stiffness, Motor.Damping, Motor.MaxVelocity, Motor.JointFriction, Motor.Description) : null,
                LowerLimit = LowerLimit,
                UpperLimit = UpperLimit,
                HasLimits = HasLimits,
                Stiffness = Stiffness,
                Damping = Damping,
                MaxForce = MaxForce,
                MaxVelocity = MaxVelocity,
                Transmission = Transmission == null ? null : new Transmission(Transmission.Name, Transmission.Ratio, Transmission.Efficiency, Transmission.Description) { ReflectedInertia = Transmission.ReflectedInertia, Backlash = Transmission.Backlash },
                Safety = Safety == null ? null : new DriveSafetyProfile { MaxAcceleration = Safety.MaxAcceleration, MaxJerk = Safety.MaxJerk, SoftLowerLimit = Safety.SoftLowerLimit, SoftUpperLimit = Safety.SoftUpperLimit, EmergencyStopTorque = Safety.EmergencyStopTorque },
                CalibrationOffset = CalibrationOffset,
                HomePosition = HomePosition,
                JointFriction = JointFriction
            };
        }

        /// <summary>
        /// Creates Origin array from a Plane
        /// </summary>
        public static double[] PlaneToOrigin(Plane plane)
        {
            // Only the origin is kept; the plane's orientation is discarded.
            return new double[] {
                plane.Origin.X,
                plane.Origin.Y,
                plane.Origin.Z
            };
        }

        /// <summary>
        /// Creates Axis array from a Plane (uses Z-axis of plane)
        /// </summary>
        public static double[] PlaneToAxis(Plane plane)
        {
            // The plane's Z axis is used as given. Its direction decides the sign of positive
            // joint motion.
            return new double[] {
                plane.ZAxis.X,
                plane.ZAxis.Y,
                plane.ZAxis.Z
            };
        }

        public override string ToString()
        {
            return $"Joint: {Name} ({JointType}) {ParentLink} -> {ChildLink}";
        }
    }
}
