/*
 * Builds small robots from the real components, wiring outputs of one into inputs of the next, and
 * checks what comes out of the chain. Links get mass, centre of mass and inertia from their mesh
 * and material, and these can be re-expressed in a frame or replaced by a dynamics override.
 * Joints pick up motor, transmission and safety settings, and calibration, mimic relations,
 * sensors and collision filters build on those joints and links. Viewport previews appear only
 * once a component is selected, and bad wiring produces errors or warnings instead of output. The
 * Link, Joint and TypeFromMenu helpers cut the repeated setup down.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Components;
using RobotExporterGH.Models;
using Xunit;

namespace RobotExporterGH.Tests
{
    /// <summary>Links, joints, calibration, mimic, sensors and collision filters through the real components.</summary>
    public class LinkAndJointTests
    {
        /// <summary>
        /// Input 0 is the name and input 1 the mesh. No material is wired, and the component is
        /// solved right away.
        /// </summary>
        private static LinkEnhancedComponent Link(string name, Mesh mesh) => new LinkEnhancedComponent().Set(0, name).Set(1, mesh).Solve();

        /// <summary>
        /// Inputs 0-3 are the name and the wired parent link, child link and joint type. Input 4
        /// gets one plane per joint.
        /// </summary>
        private static JointComponent Joint(string name, GH_Component parent, GH_Component child, GH_Component type, params Plane[] frames)
        {
            var joint = new JointComponent().Set(0, name).Wire(1, parent).Wire(2, child).Wire(3, type);
            // The component is returned unsolved so callers can wire motor, transmission and other
            // inputs before the first Solve.
            return joint.Set(4, frames.Cast<object>().ToArray());
        }

        private static JointTypeComponent TypeFromMenu(string menuText)
        {
            var type = new JointTypeComponent();
            type.ClickMenu(menuText);
            return type;
        }

        [Fact]
        public void LinkTakesMassComAndSolidBoxInertiaFromItsMaterialAndPreviewsOnlyWhenSelected()
        {
            var material = new MaterialComponent().Solve();
            // A Mass Override is ignored when a material is given: the mass stays density x volume.
            var link = new LinkEnhancedComponent().Set(0, "base").Set(1, Host.Box(0, 0, 0, 0.2, 0.1, 0.05)).Wire(3, material).Set(5, 99.0).Solve();

            var l = link.Out<RobotLink>(0);
            double m = 0.2 * 0.1 * 0.05 * 2700;
            Assert.Equal(0.001, l.Volume, 9);
            Assert.Equal(m, l.Mass, 6);
            Assert.False(l.MassIsExplicit);
            // The centre of mass is the box centre.
            Assert.Equal(new[] { 0.1, 0.05, 0.025 }, l.CenterOfMass.Select(v => Math.Round(v, 6)));
            // Solid-box inertia is m/12 × (sum of the two other sides squared). For example, Ixx =
            // m/12 × (0.1² + 0.05²) = m/12 × 0.0125. The three off-diagonal terms are zero.
            double[] solidBox = { m / 12 * (0.01 + 0.0025), m / 12 * (0.04 + 0.0025), m / 12 * (0.04 + 0.01), 0, 0, 0 };
            Assert.Equal(solidBox.Select(v => Math.Round(v, 7)), l.InertiaFull.Select(v => Math.Round(v, 7)));
            // The material's dynamic friction of 0.35 is carried onto the link.
            Assert.Equal(0.35, l.MaterialProperties.DynamicFriction, 6);
            Assert.Contains("Mass: 2.700 kg (calculated from aluminum", link.Out<string>(1));
            Assert.Empty(link.Warnings());

            // Nothing is drawn until the component is selected. After selection there is one
            // shaded mesh and one wire mesh.
            Assert.Empty(link.Preview().ShadedMeshes);
            link.Attributes.Selected = true;
            var preview = link.Preview();
            Assert.Single(preview.ShadedMeshes);
            Assert.Single(preview.WireMeshes);
        }

        [Fact]
        public void LinkFrameRebasesMeshComAndInertiaWhileMassOverrideAndColorApply()
        {
            // A 0.2 x 0.1 x 0.05 box turned 45 degrees about Z around (1, 2, 3), and its own frame.
            var frame = new Plane(new Point3d(1, 2, 3), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0));
            // The box is built in the turned frame, so its edges are not aligned with the world
            // axes.
            var mesh = Mesh.CreateFromBox(new Box(frame, new Interval(-0.1, 0.1), new Interval(-0.05, 0.05), new Interval(-0.025, 0.025)), 1, 1, 1);
            // With no material wired, the mass override on input 5 is used. Input 8 sets the
            // colour.
            var link = new LinkEnhancedComponent().Set(0, "arm").Set(1, mesh).Set(2, frame).Set(5, 5.0).Set(8, Color.Red).Solve();

            var world = link.Out<RobotLink>(0);
            Assert.Equal(5.0, world.Mass);
            Assert.True(world.MassIsExplicit);
            // Input 7 is left off, so the link stays in world coordinates: Transform is null and
            // the centre of mass lands at the frame origin (1, 2, 3).
            Assert.Null(world.Transform);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, world.CenterOfMass.Select(v => Math.Round(v, 5)));
            double i1 = 5.0 / 12 * (0.01 + 0.0025), i2 = 5.0 / 12 * (0.04 + 0.0025), i3 = 5.0 / 12 * 0.05;
            // i1, i2 and i3 are the box's own principal moments for 5 kg. Turned 45° about Z, the
            // world Ixy the test expects is (i1 - i2) / 2.
            Assert.Equal((i1 - i2) / 2, world.InertiaFull[3], 6);   // Ixy of the turned box, seen from the world
            Assert.Equal(new[] { 1.0, 0.0, 0.0 }, world.VisualMaterial.Color);
            Assert.Contains("Mass: 5.000 kg (manual input)", link.Out<string>(1));

            // Input 7 on expresses the link in its frame. Transform becomes the frame's matrix,
            // the centre of mass moves to the origin, and the inertia becomes diagonal.
            var local = link.Set(7, true).Solve().Out<RobotLink>(0);
            Assert.Equal(RobotLink.PlaneToMatrix(frame), local.Transform);
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, local.CenterOfMass.Select(v => Math.Round(v, 5)));
            Assert.Equal(new[] { i1, i2, i3, 0, 0, 0 }.Select(v => Math.Round(v, 6)), local.InertiaFull.Select(v => Math.Round(v, 6)));
            // In the frame, the mesh bounding box is no longer rotated, so it measures 0.2 by 0.1.
            var box = local.VisualMeshRhino.GetBoundingBox(true);
            Assert.Equal(0.2, box.Diagonal.X, 5);
            Assert.Equal(0.1, box.Diagonal.Y, 5);
            Assert.Contains("Transform: Custom frame", link.Out<string>(1));
        }

        [Fact]
        public void LinkDynamicsOverrideReplacesMassComAndInertiaOnACopy()
        {
            var link = new LinkEnhancedComponent().Set(0, "base").Set(1, Host.Box(0, 0, 0, 0.2, 0.1, 0.05)).Wire(3, new MaterialComponent().Solve()).Solve();
            // Input 1 sets mass, 2 the centre of mass, 3 the diagonal inertia and 4 angular
            // damping. The -1.0 damping comes out as 0.0.
            var dynamics = new LinkDynamicsOverrideComponent().Wire(0, link).Set(1, 3.0).Set(2, new Point3d(0.1, 0, 0)).Set(3, new Vector3d(0.1, 0.2, 0.3)).Set(4, -1.0).Solve();

            var l = dynamics.Out<RobotLink>(0);
            Assert.Equal(3.0, l.Mass);
            Assert.True(l.MassIsExplicit);
            Assert.Equal(new[] { 0.1, 0, 0 }, l.CenterOfMass);
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, l.DiagonalInertia);
            // The full inertia is cleared, so only DiagonalInertia describes the link.
            Assert.Null(l.InertiaFull);
            Assert.Equal(0.0, l.AngularDamping);
            Assert.Contains("Mass: 3.000 kg (explicit)", dynamics.Out<string>(1));
            // The upstream link still has 2.7 kg and full inertia, so the override changed only
            // its own copy.
            Assert.Equal(2.7, link.Out<RobotLink>(0).Mass, 6);
            Assert.NotNull(link.Out<RobotLink>(0).InertiaFull);
        }

        [Fact]
        public void JointReflectsMotorThroughTransmissionCarriesSafetyBroadcastsAndPreviewsAxes()
        {
            var parent = Link("base", Host.Box(-0.1, -0.1, 0, 0.1, 0.1, 0.1));
            var child = Link("arm", Host.Box(-0.02, -0.02, 0.1, 0.02, 0.02, 0.5));
            var motor = new MotorTypeComponent().Solve();
            var transmission = new TransmissionComponent();
            transmission.ClickMenu("belt_2to1 - GT2 timing belt 2:1 reduction");
            var safety = new DriveSafetyComponent().Set(0, 5.0).Set(2, -45.0).Set(3, 45.0).Solve();
            var frames = new[] { new Plane(new Point3d(0, 0, 0.1), Vector3d.YAxis), new Plane(new Point3d(0, 0, 0.3), Vector3d.XAxis) };
            // Two frames produce two joints named with _0 and _1 suffixes. Input 6 is the motor,
            // 11 the transmission and 12 the safety profile.
            var joint = Joint("shoulder", parent, child, new JointTypeComponent().Solve(), frames)
                .Wire(6, motor).Wire(11, transmission).Wire(12, safety).Solve();

            Assert.Empty(joint.Errors());
            var joints = joint.Out(0).Cast<RobotJoint>().ToList();
            Assert.Equal(new[] { "shoulder_0", "shoulder_1" }, joints.Select(j => j.Name));
            // The axis is the normal of the first plane, Y.
            Assert.Equal(new[] { 0.0, 1.0, 0.0 }, joints[0].Axis);
            Assert.Equal(new[] { 0.0, 0.0, 0.3 }, joints[1].Origin);
            var j0 = joints[0];
            // The 2:1 belt with efficiency 0.92 gives 1.8 × 2 × 0.92 = 3.312. The joint's MaxForce
            // matches the geared motor's.
            Assert.Equal(1.8 * 2 * 0.92, j0.Motor.MaxForce, 9);
            Assert.Equal(1.8 * 2 * 0.92, j0.MaxForce, 9);
            // Stiffness 240 is 60 × 2², and max velocity 2.5 is 5.0 / 2.
            Assert.Equal(240.0, j0.Stiffness, 9);
            Assert.Equal(16.0, j0.Damping, 9);
            Assert.Equal(2.5, j0.MaxVelocity, 9);
            Assert.Equal("belt_2to1", j0.Transmission.Name);
            Assert.Equal(5.0, j0.Safety.MaxAcceleration);
            Assert.Equal(45.0, j0.Safety.SoftUpperLimit);
            // Output 1 gives one child link per joint, each with "base" as its parent.
            Assert.Equal(new[] { "base", "base" }, joint.Out(1).Cast<RobotLink>().Select(c => c.Parent));
            Assert.Single(joint.Out(3));
            Assert.Contains("Drive: hiwonder_lx225+belt_2to1 (Position)", joint.Out<string>(2));

            // Once selected, the joint draws three axis lines per frame (six in all) and one point
            // per frame origin.
            Assert.Empty(joint.Preview().Lines);
            joint.Attributes.Selected = true;
            var preview = joint.Preview();
            Assert.Equal(6, preview.Lines.Count);
            Assert.Equal(frames.Select(f => f.Origin), preview.Points);
            // The third line of the first frame runs 0.2 along that frame's normal (Y), starting
            // from (0, 0, 0.1).
            Assert.Equal(new Point3d(0, 0.2, 0.1), preview.Lines[2].To);
        }

        [Fact]
        public void JointFrictionComesFromTheTypeOnlyWithoutMotorAndTheFrictionInputWins()
        {
            var parent = Link("chassis", Host.Box(-0.1, -0.1, 0, 0.1, 0.1, 0.1));
            var wheel = Link("wheel", Host.Box(0.1, -0.05, 0, 0.12, 0.05, 0.1));
            var continuous = TypeFromMenu("continuous - Continuous rotation (wheel, spinner) - passive damped");
            var joint = Joint("wheel_joint", parent, wheel, continuous, new Plane(new Point3d(0.1, 0, 0.05), Vector3d.XAxis)).Solve();

            // With no motor wired, friction comes from the continuous preset (0.02), and the child
            // link gets the preset's angular damping of 2.0.
            Assert.Equal(0.02, joint.Out<RobotJoint>(0).JointFriction);
            Assert.Equal(2.0, joint.Out<RobotLink>(1).AngularDamping);
            Assert.Contains("Joint Friction: 0.020 N*m", joint.Out<string>(2));

            // Wiring a motor drops the type's friction to 0.
            joint.Wire(6, new MotorTypeComponent().Solve()).Solve();
            Assert.Equal(0.0, joint.Out<RobotJoint>(0).JointFriction);

            // An explicit value on input 10 beats both the type and the motor.
            joint.Set(10, 0.3).Solve();
            Assert.Equal(0.3, joint.Out<RobotJoint>(0).JointFriction);
        }

        [Fact]
        public void JointCalibrationAddsOffsetAndHomeAndKeepsEveryOtherSetting()
        {
            var parent = Link("base", Host.Box(-0.1, -0.1, 0, 0.1, 0.1, 0.1));
            var child = Link("arm", Host.Box(-0.02, -0.02, 0.1, 0.02, 0.02, 0.5));
            var transmission = new TransmissionComponent();
            transmission.ClickMenu("harmonic_50to1 - Strain-wave harmonic drive 50:1");
            var joint = Joint("elbow", parent, child, new JointTypeComponent().Solve(), new Plane(new Point3d(0, 0, 0.1), Vector3d.YAxis))
                .Wire(6, new MotorTypeComponent().Solve()).Wire(11, transmission).Wire(12, new DriveSafetyComponent().Set(1, 100.0).Solve()).Solve();
            // Input 1 is the offset and input 2 the home position, both in degrees. The home
            // position also becomes the PoseValue.
            var calibration = new JointCalibrationComponent().Wire(0, joint).Set(1, 5.0).Set(2, 30.0).Solve();

            var original = joint.Out<RobotJoint>(0);
            var calibrated = calibration.Out<RobotJoint>(0);
            Assert.Equal(5.0, calibrated.CalibrationOffset);
            Assert.Equal(30.0, calibrated.HomePosition);
            Assert.Equal(30.0, calibrated.PoseValue);
            Assert.Equal("Joint Calibration: elbow\n  Offset: 5.000 deg\n  Home: 30.000 deg", calibration.Out<string>(1));
            // Max velocity is still the harmonic drive's 5.0 / 50 = 0.1, which shows that
            // calibration keeps the drive settings.
            Assert.Equal(0.1, calibrated.MaxVelocity, 9);
            Assert.Equal(original.MaxForce, calibrated.MaxForce);
            Assert.Equal("harmonic_50to1", calibrated.Transmission?.Name);
            Assert.Equal(100.0, calibrated.Safety?.MaxJerk);
            // The upstream joint keeps offset 0 and no home position, so calibration works on a
            // copy.
            Assert.Equal(0.0, original.CalibrationOffset);
            Assert.Null(original.HomePosition);
        }

        [Fact]
        public void MimicJointCouplesTwoLimitedRevoluteJointsAndRefusesAPrismaticOne()
        {
            var palm = Link("palm", Host.Box(-0.05, -0.05, 0, 0.05, 0.05, 0.02));
            var left = Link("finger_l", Host.Box(-0.04, -0.01, 0.02, -0.03, 0.01, 0.08));
            var right = Link("finger_r", Host.Box(0.03, -0.01, 0.02, 0.04, 0.01, 0.08));
            var finger = TypeFromMenu("finger - Gripper finger joint (LX-15D class)");
            var leftJoint = Joint("left", palm, left, finger, new Plane(new Point3d(-0.035, 0, 0.02), Vector3d.YAxis)).Wire(6, new MotorTypeComponent().Solve()).Solve();
            var rightJoint = Joint("right", palm, right, finger, new Plane(new Point3d(0.035, 0, 0.02), Vector3d.YAxis)).Wire(6, new MotorTypeComponent().Solve()).Solve();
            // Input 1 is the target joint, 2 the reference joint and 3 the gearing. Input 0 (name)
            // is left unset and falls back to "mimic".
            var mimic = new MimicJointComponent().Wire(1, rightJoint).Wire(2, leftJoint).Set(3, -1.0).Solve();

            Assert.Empty(mimic.Errors());
            var relation = mimic.Out<MimicJoint>(0);
            Assert.Equal(("mimic", "right", "left", -1.0), (relation.Name, relation.TargetJoint, relation.ReferenceJoint, relation.Gearing));
            Assert.NotNull(relation.TargetJointDefinition.Motor);
            // The stored target definition still has its motor, but the resolved target has none,
            // because it follows the reference joint.
            Assert.Null(relation.GetResolvedTargetJoint().Motor);
            Assert.Contains("Solved: q_target = -((-1.000 * q_reference) + 0.000)", mimic.Out<string>(1));

            var slide = TypeFromMenu("gripper_slide - Gripper sliding motion (0-5cm)");
            var slideJoint = Joint("slide", palm, right, slide, new Plane(new Point3d(0.035, 0, 0.02), Vector3d.XAxis)).Solve();
            mimic = new MimicJointComponent().Wire(1, slideJoint).Wire(2, leftJoint).Solve();
            Assert.Empty(mimic.Out(0));
            // A prismatic target is refused with one error naming both joints, and there is no
            // output.
            Assert.Equal(new[] { "PhysX mimic currently supports revolute joints only: slide, left" }, mimic.Errors());
        }

        [Fact]
        public void SensorCarriesItsTypeAndPreviewsCameraFrustumAndLidarArcAndNeedsAName()
        {
            var type = new SensorTypeComponent().Solve();
            var link = Link("head", Host.Box(-0.05, -0.05, 0, 0.05, 0.05, 0.1));
            // Input 0 is the name, 1 the sensor type, 2 the parent link and 3 the mounting plane
            // at (0, 0, 0.5).
            var sensor = new SensorComponent().Set(0, "front_camera").Wire(1, type).Wire(2, link).Set(3, new Plane(new Point3d(0, 0, 0.5), Vector3d.XAxis, Vector3d.YAxis)).Solve();

            var s = sensor.Out<RobotSensor>(0);
            // The default camera has a 60° field of view.
            Assert.Equal(("head", SensorType.CameraRgb, 60.0), (s.ParentLink, s.SensorType, s.Fov));
            Assert.Equal(new[] { 0, 0, 0.5 }, s.Transform.Position);
            Assert.Empty(sensor.Preview().Points);

            sensor.Attributes.Selected = true;
            var camera = sensor.Preview();
            Assert.Equal(new[] { new Point3d(0, 0, 0.5) }, camera.Points);
            // The camera preview is a cone mesh that spans Z 0.5 to 0.5625 above the mount.
            var cone = camera.WireMeshes.Single().GetBoundingBox(true);
            Assert.Equal(0.5, cone.Min.Z, 6);
            Assert.Equal(0.5625, cone.Max.Z, 6);
            Assert.Equal(12, camera.Lines.Count);
            // The frustum's half-width at depth 0.25 is 0.25 × tan(30°), half the 60° field of
            // view. Its half-height is that value × 0.75.
            Assert.Equal(0.25 * Math.Tan(Math.PI / 6), camera.Lines.Max(l => l.To.X), 6);
            Assert.Equal(0.25 * Math.Tan(Math.PI / 6) * 0.75, camera.Lines.Max(l => l.To.Y), 6);

            // The menu is clicked on the wired type component, and the sensor sees the change
            // after its next Solve.
            type.ClickMenu("lidar_2d - Standard 2D lidar (270 deg)");
            var lidar = sensor.Solve().Preview();
            var arc = lidar.Arcs.Single();
            // The 270° lidar scan is a 1.5π arc of radius 0.25. It starts at -135°, so both start
            // coordinates are -0.25 × √0.5.
            Assert.Equal(1.5 * Math.PI, arc.EndAngle - arc.StartAngle, 9);
            Assert.Equal(-0.25 * Math.Sqrt(0.5), arc.StartPoint.X, 6);
            Assert.Equal(-0.25 * Math.Sqrt(0.5), arc.StartPoint.Y, 6);
            Assert.Contains("scan 0", lidar.Texts);

            // A camera config without resolution frames at the default aspect, not the lidar's.
            sensor.Params.Input[1].Sources.Clear();
            // The custom camera config has zero resolution, and the test expects the same 0.75
            // height-to-width ratio as the default camera.
            sensor.Set(1, new SensorTypeConfig("custom", SensorType.CameraRgb, 30, 60, 100, 0, 0)).Solve();
            Assert.Equal(0.25 * Math.Tan(Math.PI / 6) * 0.75, sensor.Preview().Lines.Max(l => l.To.Y), 6);

            // A type that is not a config still draws its view arrow inside the clipping box.
            sensor.Set(1, "camera").Solve();
            // A plain string on input 1 gives an error, but the preview still draws one 0.25 arrow
            // along Z and a clipping box whose corner reaches (0.375, 0.375, 0.875).
            Assert.Single(sensor.Errors());
            Assert.Equal(new Line(new Point3d(0, 0, 0.5), new Point3d(0, 0, 0.75)), sensor.Preview().Lines.Single());
            Assert.Equal(new Point3d(0.375, 0.375, 0.875), sensor.ClippingBox.Max);

            // An empty name gives exactly one error, no output and no preview points.
            sensor.Set(0, "").Solve();
            Assert.Empty(sensor.Out(0));
            Assert.Equal(new[] { "Sensor name required" }, sensor.Errors());
            Assert.Empty(sensor.Preview().Points);
        }

        [Fact]
        public void CollisionFilterExcludesEachOtherLinkOnceAndSkipsTheLinkItself()
        {
            var body = Link("base", Host.Box(0, 0, 0, 1, 1, 1));
            var arm = Link("arm", Host.Box(0, 0, 1, 1, 1, 2));
            var hand = Link("hand", Host.Box(0, 0, 2, 1, 1, 3));
            // Input 0 is the link to filter. Input 1 lists arm, hand, base and arm again. The
            // second arm is dropped, and base is skipped with a warning because it is the link
            // itself.
            var filter = new CollisionFilterComponent().Wire(0, body).Wire(1, arm).Wire(1, hand).Wire(1, body).Wire(1, arm).Solve();

            var f = filter.Out<CollisionFilter>(0);
            Assert.Equal("base", f.Link1);
            Assert.Equal(new[] { "arm", "hand" }, f.Link2List);
            Assert.EndsWith("Total pairs: 2", filter.Out<string>(1));
            Assert.Equal(new[] { "Skipping self-collision filter for 'base'" }, filter.Warnings());
        }

        [Fact]
        public void CollisionMatrixFiltersAllPairsInOneGroupOrTheCrossProductOfTwo()
        {
            // Four unit boxes named a to d, placed side by side along X.
            var links = new[] { "a", "b", "c", "d" }.Select((n, i) => Link(n, Host.Box(i, 0, 0, i + 1, 1, 1))).ToArray();
            var matrix = new CollisionMatrixComponent().Wire(0, links[0]).Wire(0, links[1]).Wire(0, links[2]).Solve();

            // Writes each filtered pair as Link1 followed by the other link's name.
            string Pairs() => string.Join(" ", matrix.Out(0).Cast<CollisionFilter>().SelectMany(f => f.Link2List.Select(o => f.Link1 + o)));
            // With one group, every unordered pair within it is filtered once.
            Assert.Equal("ab ac bc", Pairs());
            Assert.Contains("Generated Pairs: 3", matrix.Out<string>(1));

            matrix.Wire(1, links[2]).Wire(1, links[3]).Solve();
            // With a second group {c, d}, the pairs are the cross product of {a, b, c} and {c, d},
            // minus the c–c pair. That gives five pairs spread over three filter objects.
            Assert.Equal("ac ad bc bd cd", Pairs());
            Assert.EndsWith("Generated Pairs: 5\n  Filter Objects: 3", matrix.Out<string>(1));
        }

        [Fact]
        public void ComponentsFlagAUsersHarmlessMistakes()
        {
            // An open mesh and a mesh drawn far too small.
            var open = Host.Box(0, 0, 0, 0.2, 0.1, 0.05);
            // Removing one face leaves the mesh open.
            open.Faces.RemoveAt(0);
            // The two names pair with the two meshes by position. The tiny box measures 0.001 ×
            // 0.001 × 0.0005 and triggers the units warning.
            var links = new LinkEnhancedComponent().Set(0, "open", "tiny").Set(1, open, Host.Box(0, 0, 0, 0.001, 0.001, 0.0005)).Solve();
            Assert.Equal(2, links.Out(0).Count);
            Assert.Equal(new[] { "Open mesh - volume is approximate", "Very small volume - check mesh units (should be meters)" }, links.Warnings());
            // The open box reports volume 0.0005 instead of the closed box's 0.001. It has no full
            // inertia, and the summary names the bounding-box fallback.
            Assert.Equal(0.0005, links.Out<RobotLink>(0).Volume, 9);
            Assert.Null(links.Out<RobotLink>(0).InertiaFull);
            Assert.Contains("Inertia: bbox fallback (mesh open or VMP unavailable)", links.Out<string>(1));

            // A dynamics override with nothing to override passes the link through.
            var dynamics = new LinkDynamicsOverrideComponent().Wire(0, links).Solve();
            // With no override values, both links pass through unchanged, with one warning per
            // link.
            Assert.Equal(2, dynamics.Out(0).Count);
            Assert.Equal(new[] { "No dynamics override values supplied for 'open'", "No dynamics override values supplied for 'tiny'" }, dynamics.Warnings());

            // A material wired where a link belongs, and a link wired where a joint belongs.
            var material = new MaterialComponent().Solve();
            // The material sits in the child-link input, so no joint is built and there is one
            // error each for index 0 and index 1.
            var joint = Joint("j", links, material, new JointTypeComponent().Solve(), Plane.WorldXY).Solve();
            Assert.Empty(joint.Out(0));
            Assert.Equal(new[] { "Invalid child link object at index 0. Expected RobotLink, got PhysicsMaterial", "Invalid child link object at index 1. Expected RobotLink, got PhysicsMaterial" }, joint.Errors());
            var calibration = new JointCalibrationComponent().Wire(0, links).Solve();
            Assert.Empty(calibration.Out(0));
            // Links fed into calibration fail as joints, starting with index 0.
            Assert.Equal("Invalid joint at index 0", calibration.Errors()[0]);

            // A collision matrix fed a material among its links.
            var matrix = new CollisionMatrixComponent().Wire(0, links).Wire(0, material).Solve();
            // The material is skipped with one warning, and the two remaining links still make one
            // filter.
            Assert.Single(matrix.Out(0));
            Assert.Equal(new[] { "Group A: invalid link skipped" }, matrix.Warnings());
        }
    }
}
