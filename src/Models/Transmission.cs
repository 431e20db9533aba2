using System;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// A gearbox / belt / planetary stage sitting between an actuator and its joint. Motor
    /// quantities are reflected to the joint side through the ratio:
    ///   joint_velocity  = motor_velocity / ratio
    ///   joint_torque    = motor_torque * ratio * efficiency
    ///   stiffness and damping scale with ratio^2
    /// </summary>
    public class Transmission
    {
        public string Name { get; set; }

        /// <summary>Reduction ratio from motor shaft to joint output. Greater than 1 = reduction.</summary>
        public double Ratio { get; set; } = 1.0;

        /// <summary>Mechanical efficiency in [0,1]. Friction loss = (1 - efficiency).</summary>
        public double Efficiency { get; set; } = 0.95;

        /// <summary>Reflected rotor inertia at the joint axis (kg*m^2). Optional — 0 when unknown.</summary>
        public double ReflectedInertia { get; set; }

        /// <summary>Circumferential play at the output in degrees.</summary>
        public double Backlash { get; set; }

        public string Description { get; set; }

        public Transmission() { }

        public Transmission(string name, double ratio, double efficiency, string description = "")
        {
            Name = name;
            Ratio = ratio;
            Efficiency = efficiency;
            Description = description;
        }

        /// <summary>
        /// Returns a copy of the motor config expressed at the joint side of the transmission.
        /// </summary>
        public MotorConfig Apply(MotorConfig motor)
        {
            // Null in gives null out, so callers can chain without checking.
            if (motor == null) return null;
            // The absolute value keeps a negative ratio from flipping the sign of torque or
            // velocity. The 1e-6 floor prevents division by zero; a zero ratio then scales force
            // almost to nothing.
            double r = Math.Max(1e-6, Math.Abs(Ratio));
            // Efficiency is clamped to [0,1], so a value above 1 cannot add torque.
            double eta = Math.Max(0.0, Math.Min(1.0, Efficiency));

            // Example with ratio 10 and efficiency 0.9: MaxForce 2 becomes 2·10·0.9 = 18,
            // MaxVelocity 50 becomes 5, stiffness and damping grow ×100, and friction grows ×10. A
            // MaxVelocity of 0 or below yields 0. ReflectedInertia and Backlash are not applied.
            return new MotorConfig(
                motor.Name + "+" + Name,
                motor.MotorType,
                motor.MaxForce * r * eta,
                motor.Stiffness * r * r,
                motor.Damping * r * r,
                motor.MaxVelocity > 0 ? motor.MaxVelocity / r : 0.0,
                motor.JointFriction * r,
                $"{motor.Description} via {Name} (ratio {r:F2}:1, eta {eta:F2})"
            );
        }

        public override string ToString() => $"Transmission: {Name} (ratio {Ratio:F2}:1, eff {Efficiency:F2})";
    }
}
