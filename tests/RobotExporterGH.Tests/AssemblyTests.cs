/*
 * Tests the Assembly and Assembly Attach components end to end on the shared arm. The first test
 * merges an upstream assembly with a sensor, a collision filter, a mimic joint and a named frame.
 * The second renames links and joints when the same child is attached more than once. The third
 * checks that previews draw each link at the shoulder's posed angle, with or without rebased link
 * frames. Each test builds a graph with the Host helpers, solves it through Arm.Solve in
 * dependency order, then reads outputs and drawn meshes.
 */
using System.Linq;
using Rhino.Geometry;
using RobotExporterGH.Components;
using RobotExporterGH.Models;
using Xunit;

namespace RobotExporterGH.Tests
{
    public class AssemblyTests
    {
        [Fact]
        public void AssemblyMergesItsInputsWarnsOnRobotTypeAndPreviewsThePose()
        {
            var arm = new Arm();
            var sensorType = new SensorTypeComponent();
            var sensor = new SensorComponent().Set(0, "cam").Wire(1, sensorType).Wire(2, arm.Link).Set(3, new Plane(new Point3d(0, 0, 0.5), Vector3d.ZAxis));
            var filter = new CollisionFilterComponent().Wire(0, arm.Base).Wire(1, arm.Link);
            var frame = new NamedFrameComponent().Set(0, "tcp").Wire(1, arm.Link).Set(2, new Plane(new Point3d(0, 0, 0.5), Vector3d.ZAxis));
            var mimic = new MimicJointComponent().Wire(1, arm.Joint).Wire(2, arm.Joint); // only its merging counts here
            // Input 0 takes the arm's whole assembly, so its two links and shoulder merge with the
            // sensor, filter, mimic and frame wired beside them. Besides the name on input 5, this
            // component also gets a value on input 9, and exactly one warning is expected, about
            // the robot type.
            var robot = new AssemblyComponent().Wire(0, arm.Assembly).Wire(3, sensor).Wire(4, filter).Set(5, "robot")
                .Wire(7, mimic).Wire(8, frame).Set(9, "Robot Arm");
            arm.Solve(sensorType, sensor, filter, frame, mimic, robot);

            var assembly = robot.Out<RobotAssembly>(0);
            Assert.Equal(new[] { "base_link", "arm_link" }, assembly.Links.Select(l => l.Name));
            Assert.Equal("shoulder", assembly.Joints.Single().Name);
            Assert.Equal("cam", assembly.Sensors.Single().Name);
            // The filter was wired with Base first, so its first link is base_link.
            Assert.Equal("base_link", assembly.CollisionFilters.Single().Link1);
            Assert.Equal("shoulder", assembly.MimicJoints.Single().TargetJoint);
            Assert.Equal("tcp", assembly.NamedFrames.Single().Name);
            var info = robot.Out<string>(1);
            Assert.Contains("Links: 2", info);
            Assert.Contains("Sensors: 1", info);
            // Single also proves that no other warning is raised.
            Assert.Contains("not in the SimReady RC.008 allowed list", robot.Warnings().Single());

            // Only the selected component previews; the arm link is drawn where the 30 degree shoulder turns it.
            var posed = arm.Assembly;
            // An unselected component draws nothing, so the first preview must be empty.
            Assert.Empty(posed.Preview().ShadedMeshes);
            posed.Attributes.Selected = true;
            var meshes = posed.Preview().ShadedMeshes;
            Assert.Equal(2, meshes.Count);
            // The base box spans z 0 to 0.1, so its centre stays at z 0.05; the joint does not
            // move it.
            Host.Near(new Point3d(0, 0, 0.05), meshes[0].GetBoundingBox(true).Center);
            // The arm box centre starts at (0, 0, 0.3), 0.2 above the pivot at z 0.1. A 30 degree
            // turn about Y carries it to (0.2 sin 30, 0, 0.1 + 0.2 cos 30), which is (0.1, 0,
            // 0.2732).
            var s = System.Math.Sin(System.Math.PI / 6);
            var c = System.Math.Cos(System.Math.PI / 6);
            Host.Near(new Point3d(0.2 * s, 0, 0.1 + 0.2 * c), meshes[1].GetBoundingBox(true).Center);
        }

        [Fact]
        public void AttachNamespacesRepeatedChildrenAndMakesJointNamesSafeAndUnique()
        {
            var arm = new Arm();
            var palm = new LinkEnhancedComponent().Set(0, "palm").Set(1, Host.Box(-0.03, -0.03, 0.5, 0.03, 0.03, 0.55));
            var finger = new LinkEnhancedComponent().Set(0, "finger").Set(1, Host.Box(-0.01, -0.01, 0.55, 0.01, 0.01, 0.6));
            var fingerJoint = new JointComponent().Set(0, "finger_joint").Wire(1, palm).Wire(2, finger).Wire(3, arm.JointType)
                .Set(4, new Plane(new Point3d(0, 0, 0.55), Vector3d.XAxis));
            var gripper = new AssemblyComponent().Wire(1, palm).Wire(1, fingerJoint, 1).Wire(2, fingerJoint).Set(5, "Gripper");
            var tool = new LinkEnhancedComponent().Set(0, "tool").Set(1, Host.Box(-0.01, -0.01, 0.5, 0.01, 0.01, 0.52));
            // The gripper is wired twice and the bare tool once, so three children attach to
            // arm_link. Input 3 lists the child link to attach for each of them, in the same
            // order.
            var attach = new AssemblyAttachComponent().Wire(0, arm.Assembly).Wire(1, gripper).Wire(1, gripper).Wire(1, tool)
                .Set(2, "arm_link").Set(3, "palm", "palm", "tool").Wire(4, arm.JointType)
                .Set(5, new Plane(new Point3d(0, 0, 0.5), Vector3d.ZAxis)).Set(7, "temp wrist joint");
            var validator = new ValidatorComponent().Wire(11, attach);
            arm.Solve(palm, finger, fingerJoint, gripper, tool, attach, validator);

            var assembly = attach.Out<RobotAssembly>(0);
            // Each child's links are prefixed with its assembly name and its 1-based position
            // among the children. The tool is a bare link, not a named assembly, so its prefix is
            // Child3Assembly_3.
            Assert.Equal(new[] { "base_link", "arm_link", "Gripper_1_palm", "Gripper_1_finger", "Gripper_2_palm", "Gripper_2_finger", "Child3Assembly_3_tool" },
                assembly.Links.Select(l => l.Name));
            // Joints come out per child: the child's own joints first, then its attach joint. The
            // attach name is sanitized to wrist_joint, and the repeats get the suffixes _2 and _3.
            Assert.Equal(new[] { "shoulder", "Gripper_1_finger_joint", "wrist_joint", "Gripper_2_finger_joint", "wrist_joint_2", "wrist_joint_3" },
                assembly.Joints.Select(j => j.Name));
            // Index 4 is wrist_joint_2, the second gripper's attach joint. It must hang from
            // arm_link and hold that gripper's prefixed palm.
            var wrist = assembly.Joints[4];
            Assert.Equal(("arm_link", "Gripper_2_palm"), (wrist.ParentLink, wrist.ChildLink));
            var info = attach.Out<string>(1);
            Assert.Contains("Sanitized attach joint 'temp wrist joint' to 'wrist_joint'", info);
            Assert.Contains("Renamed attach joint 'wrist_joint' to 'wrist_joint_3'", info);
            // Output 3 returns arm_link, the value given on input 2.
            Assert.Equal("arm_link", attach.Out<string>(3));
            // The validator's errors become the failure message, so a failed validation shows why.
            Assert.True(validator.Out<bool>(0), string.Join("\n", validator.Errors()));
        }

        [Fact]
        public void LinkFramesKeepPosedPreviewsInPlace()
        {
            // The arm with its links rebased into their own frames previews where the plain arm does.
            var arm = new Arm();
            // Input 2 gives each link a frame of its own, and input 7 is set true. The base frame
            // sits at the base box centre; the arm frame sits at the arm box centre with an X
            // normal.
            arm.Base.Set(2, new Plane(new Point3d(0, 0, 0.05), Vector3d.ZAxis)).Set(7, true);
            arm.Link.Set(2, new Plane(new Point3d(0, 0, 0.3), Vector3d.XAxis)).Set(7, true);
            var tool = new LinkEnhancedComponent().Set(0, "tool").Set(1, Host.Box(-0.01, -0.01, 0.5, 0.01, 0.01, 0.52));
            var attach = new AssemblyAttachComponent().Wire(0, arm.Assembly).Wire(1, tool).Set(2, "arm_link").Set(3, "tool")
                .Wire(4, arm.JointType).Set(5, new Plane(new Point3d(0, 0, 0.5), Vector3d.ZAxis)).Set(9, false);
            var validator = new ValidatorComponent().Wire(11, arm.Assembly);
            arm.Solve(tool, attach, validator);
            arm.Assembly.Attributes.Selected = attach.Attributes.Selected = true;

            var s = System.Math.Sin(System.Math.PI / 6);
            var c = System.Math.Cos(System.Math.PI / 6);
            var armCentre = new Point3d(0.2 * s, 0, 0.1 + 0.2 * c);
            // Three previews must agree: the assembly's, the attach component's, and the meshes
            // the validator puts on output 3. Rebasing the link frames must move none of them.
            foreach (var meshes in new[] { arm.Assembly.Preview().ShadedMeshes, attach.Preview().ShadedMeshes, validator.Out(3).Cast<Mesh>().ToList() })
            {
                Host.Near(new Point3d(0, 0, 0.05), meshes[0].GetBoundingBox(true).Center);
                Host.Near(armCentre, meshes[1].GetBoundingBox(true).Center);
            }
            // The tool is attached to arm_link, so it turns with the shoulder. Its centre at z
            // 0.51 is 0.41 above the pivot, so it lands at (0.205, 0, 0.4551).
            Host.Near(new Point3d(0.41 * s, 0, 0.1 + 0.41 * c), attach.Preview().ShadedMeshes[2].GetBoundingBox(true).Center);
            // The validator's first drawn point is the shoulder plane's origin, at z 0.1.
            Host.Near(new Point3d(0, 0, 0.1), validator.Preview().Points[0]);
        }
    }
}
