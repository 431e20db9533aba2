/*
 * Builds the two-link test arm from real plugin components, either the current classes or their
 * legacy subclasses, and wires them the way a user would on the canvas. The constructor only sets
 * inputs and adds wires; nothing is computed until Solve runs. Solve computes every arm component
 * upstream first, then any extra components the caller wired to the arm. Those extra components
 * must therefore be passed to Solve rather than computed earlier.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Components;

namespace RobotExporterGH.Tests
{
    /// <summary>The two-link arm of examples/RobotArmExample wired through the real components (shoulder at 30 degrees about Y).</summary>
    internal sealed class Arm
    {
        public readonly MaterialComponent Material;
        public readonly LinkEnhancedComponent Base, Link;
        public readonly JointTypeComponent JointType;
        public readonly MotorTypeComponent Drive;
        public readonly JointComponent Joint;
        public readonly AssemblyComponent Assembly;

        /// <summary>With legacy, the same arm from the hidden components an old file holds.</summary>
        public Arm(double pose = 30.0, bool legacy = false)
        {
            Material = legacy ? new LegacyMaterialComponent() : new MaterialComponent();
            Base = legacy ? new LegacyLinkEnhancedComponent() : new LinkEnhancedComponent();
            Link = legacy ? new LegacyLinkEnhancedComponent() : new LinkEnhancedComponent();
            JointType = legacy ? new LegacyJointTypeComponent() : new JointTypeComponent();
            Drive = legacy ? new LegacyMotorTypeComponent() : new MotorTypeComponent();
            Joint = legacy ? new LegacyJointComponent() : new JointComponent();
            Assembly = legacy ? new LegacyAssemblyComponent() : new AssemblyComponent();
            // Each link gets a name, a box mesh and the shared material's output on input 3. The
            // base spans z 0 to 0.1, and the arm is a thin box from z 0.1 to 0.5.
            Base.Set(0, "base_link").Set(1, Host.Box(-0.1, -0.1, 0, 0.1, 0.1, 0.1)).Wire(3, Material);
            Link.Set(0, "arm_link").Set(1, Host.Box(-0.025, -0.025, 0.1, 0.025, 0.025, 0.5)).Wire(3, Material);
            // The shoulder joins Base as parent to Link as child, on a plane at z 0.1 whose normal
            // is Y, with the pose value on input 5. Tests later read back Y as its axis and 30 as
            // its pose.
            Joint.Set(0, "shoulder").Wire(1, Base).Wire(2, Link).Wire(3, JointType)
                .Set(4, new Plane(new Point3d(0, 0, 0.1), Vector3d.YAxis)).Set(5, pose).Wire(6, Drive);
            // Input 1 gets Base and also the joint's output 1, and input 2 gets the joint itself.
            // Both links reach the assembly without Link being wired there directly.
            Assembly.Wire(1, Base).Wire(1, Joint, 1).Wire(2, Joint).Set(5, "RobotArm");
        }

        /// <summary>Solves the arm's components in order, then the given downstream ones.</summary>
        public Arm Solve(params GH_Component[] downstream)
        {
            // Each component reads its sources' volatile data when it computes, so sources must
            // run before the components they feed.
            foreach (var component in new GH_Component[] { Material, Base, Link, JointType, Drive, Joint, Assembly }) component.ComputeData();
            foreach (var component in downstream) component.ComputeData();
            return this;
        }
    }
}
