/*
 * Drives each preset-based library component the way a user would: a right-click menu pick,
 * overrides fed into numbered inputs, then a save and reopen. Most tests follow the same path. A
 * menu pick sets the component's Message and its output config. SaveAndOpen gives a copy that must
 * still show the same pick. The copy's Set calls override single fields, and Solve rebuilds the
 * outputs. Other tests check how bad values are clamped or rejected, and whether the component
 * then reports a remark, a warning or an error. Menu text is matched exactly, usually as "name -
 * description".
 */
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Components;
using RobotExporterGH.Models;
using Xunit;

namespace RobotExporterGH.Tests
{
    /// <summary>The library components: right-click presets, overrides, the choice kept in the file, and their checks.</summary>
    public class LibraryComponentTests
    {
        [Fact]
        public void MaterialPresetFromMenuTakesOverridesAndIsKeptInTheFile()
        {
            // With nothing picked, the material component starts from aluminum at 2700 kg/m³.
            var material = new MaterialComponent().Solve();
            Assert.Equal(("aluminum", 2700.0), (material.Message, material.Out<PhysicsMaterial>(0).Density));

            material.ClickMenu("steel - Heavy-duty structural metal");
            Assert.Equal(("steel", 7850.0), (material.Message, material.Out<PhysicsMaterial>(0).Density));

            // On the reopened copy, input 0 overrides density, input 1 gives one friction value
            // (it becomes both static and dynamic friction), and input 2 gives restitution. The
            // name stays "steel" even though the density is no longer steel's.
            var reopened = material.SaveAndOpen().Set(0, 1000.0).Set(1, 0.6).Set(2, 0.3).Solve();
            var m = reopened.Out<PhysicsMaterial>(0);
            Assert.Equal("steel", reopened.Message);
            Assert.Equal(("steel", 1000.0, 0.6, 0.6, 0.3), (m.Name, m.Density, m.StaticFriction, m.DynamicFriction, m.Restitution));
            // The info output prints density with one decimal, so 1000 appears as "1000.0".
            Assert.Contains("Density: 1000.0", reopened.Out<string>(1));
        }

        [Fact]
        public void MaterialStaticFrictionWinsOverTheLegacyValueAndDynamicIsClampedToIt()
        {
            // Input 1 (legacy friction 0.8), input 3 (static 0.3) and input 4 (dynamic 0.9)
            // disagree. Static friction beats the legacy value, so static is 0.3. Dynamic friction
            // 0.9 is above static, so it is clamped down to 0.3, and Friction follows as 0.3.
            // Exactly one remark mentions the clamp.
            var material = new MaterialComponent().Set(1, 0.8).Set(3, 0.3).Set(4, 0.9).Solve();
            var m = material.Out<PhysicsMaterial>(0);
            Assert.Equal((0.3, 0.3, 0.3), (m.StaticFriction, m.DynamicFriction, m.Friction));
            Assert.Contains("clamped", material.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Single());
        }

        [Fact]
        public void VisualMaterialPresetFromMenuColourOverrideAndClampedValues()
        {
            var visual = new VisualMaterialComponent();
            // The visual material menu is matched by the bare preset name, with no " -
            // description" part.
            visual.ClickMenu("copper");
            var v = visual.Out<VisualMaterial>(0);
            Assert.Equal(("copper", "copper"), (visual.Message, v.Name));
            Assert.Equal(new[] { 0.70, 0.45, 0.30 }, v.Color);

            // Colour (255, 0, 51) becomes 1.0, 0.0, 0.2 after dividing by 255. Metallic 1.5 is
            // clamped to 1.0, roughness -0.2 to 0.0 and opacity -0.5 to 0.0.
            var reopened = visual.SaveAndOpen().Set(1, Color.FromArgb(255, 0, 51)).Set(2, 1.5).Set(3, -0.2).Set(4, -0.5).Solve();
            v = reopened.Out<VisualMaterial>(0);
            Assert.Equal("copper", reopened.Message);
            Assert.Equal(new[] { 1.0, 0.0, 0.2 }, v.Color);
            Assert.Equal((1.0, 0.0, 0.0), (v.Metallic, v.Roughness, v.Opacity));
            // These clamps happen without any warning, unlike the transmission efficiency clamp
            // tested below.
            Assert.Empty(reopened.Warnings());
        }

        [Fact]
        public void JointTypePresetFromMenuTakesOverridesAndIsKeptInTheFile()
        {
            var joint = new JointTypeComponent();
            joint.ClickMenu("prismatic_short - Short stroke linear actuator (0-10cm)");
            var config = joint.Out<JointTypeConfig>(0);
            // The upper limit is in metres: 0.1 for the 0-10 cm stroke.
            Assert.Equal(("prismatic_short", JointType.Prismatic, 0.1), (joint.Message, config.JointType, config.UpperLimit));

            // Inputs 0-4 are lower limit, upper limit, stiffness, damping and max force. Input 6
            // is joint friction, and -1.0 comes out as 0.0. Input 7 is child angular damping.
            // Input 5 (limits on/off) is left unset, so HasLimits stays true.
            var reopened = joint.SaveAndOpen().Set(0, -0.02).Set(1, 0.05).Set(2, 900.0).Set(3, 40.0).Set(4, 60.0).Set(6, -1.0).Set(7, 0.5).Solve();
            config = reopened.Out<JointTypeConfig>(0);
            Assert.Equal("prismatic_short", reopened.Message);
            Assert.Equal((-0.02, 0.05, 900.0, 40.0, 60.0, 0.0, 0.5, true),
                (config.LowerLimit, config.UpperLimit, config.Stiffness, config.Damping, config.MaxForce, config.JointFriction, config.ChildAngularDamping, config.HasLimits));

            // Setting input 5 to false turns the limits off, and the summary then reads "Limits:
            // none".
            reopened.Set(5, false).Solve();
            Assert.False(reopened.Out<JointTypeConfig>(0).HasLimits);
            Assert.Contains("Limits: none", reopened.Out<string>(1));
        }

        [Fact]
        public void PresetWithoutLimitsKeepsThemOffAndFixedNeverHasThem()
        {
            var joint = new JointTypeComponent();
            joint.ClickMenu("fixed - Rigid fixed connection");
            // A fixed joint ignores a true limits input.
            Assert.False(joint.Set(5, true).Solve().Out<JointTypeConfig>(0).HasLimits);

            // Adds an entry to the shared static JointTypeDatabase.JointTypes dictionary. The test
            // expects this entry to produce no limits (HasLimits false) and the menu label
            // "free_spin - Unlimited spinner".
            JointTypeDatabase.JointTypes["free_spin"] = new JointTypeConfig("free_spin", JointType.Revolute, 0, 0, 0, 0, 0, "degrees", "Unlimited spinner", false, 0.0, 0.0);
            // The finally block removes the entry again, because the dictionary is shared and a
            // leftover entry would show up in other components' menus and tests.
            try
            {
                var spinner = new JointTypeComponent();
                spinner.ClickMenu("free_spin - Unlimited spinner");
                Assert.False(spinner.Out<JointTypeConfig>(0).HasLimits);
                Assert.Contains("Limits: none", spinner.Out<string>(1));
            }
            finally
            {
                JointTypeDatabase.JointTypes.Remove("free_spin");
            }
        }

        [Fact]
        public void JointDrivePresetFromMenuTakesOverridesAndLegacyNamesOpenAsLx225()
        {
            var drive = new MotorTypeComponent();
            drive.ClickMenu("dynamixel_xm430 - Robotis Dynamixel XM430-W350-T (~4.1 N*m, 46 rpm)");
            // The preset sets the drive's MaxForce to 3.6.
            Assert.Equal(("dynamixel_xm430", 3.6), (drive.Message, drive.Out<MotorConfig>(0).MaxForce));

            // Inputs 0-4 override MaxForce, Stiffness, Damping, MaxVelocity and JointFriction, in
            // that order.
            var reopened = drive.SaveAndOpen().Set(0, 4.0).Set(1, 250.0).Set(2, 12.0).Set(3, 3.0).Set(4, 0.05).Solve();
            var m = reopened.Out<MotorConfig>(0);
            Assert.Equal("dynamixel_xm430", reopened.Message);
            Assert.Equal((4.0, 250.0, 12.0, 3.0, 0.05), (m.MaxForce, m.Stiffness, m.Damping, m.MaxVelocity, m.JointFriction));

            // Builds a file chunk by hand. Only the "SelectedMotorType" key is set, to a name that
            // is not a current preset.
            var legacyFile = new GH_Chunk();
            legacyFile.SetString("SelectedMotorType", "servo");
            var legacy = new MotorTypeComponent();
            // Read must come before Solve so the stored name is in place when the outputs are
            // built.
            legacy.Read(legacyFile);
            legacy.Solve();
            // "servo" resolves to hiwonder_lx225 without raising any error.
            Assert.Equal(("hiwonder_lx225", "hiwonder_lx225"), (legacy.Message, legacy.Out<MotorConfig>(0).Name));
            Assert.Empty(legacy.Errors());

            // Reusing the chunk overwrites the key. The outer spaces are dropped and the inner
            // space becomes an underscore, so the value resolves to dynamixel_xl430.
            legacyFile.SetString("SelectedMotorType", " dynamixel xl430 ");
            var spaced = new MotorTypeComponent();
            spaced.Read(legacyFile);
            Assert.Equal("dynamixel_xl430", spaced.Solve().Message);
        }

        [Fact]
        public void TransmissionPresetFromMenuGearsTheWiredMotorAndIsKeptInTheFile()
        {
            var motor = new MotorTypeComponent().Solve();
            // The default drive (hiwonder_lx225) is wired into input 0, and output 1 returns it
            // geared through the transmission.
            var transmission = new TransmissionComponent().Wire(0, motor);
            transmission.ClickMenu("harmonic_50to1 - Strain-wave harmonic drive 50:1");
            Assert.Equal(("harmonic_50to1", 50.0), (transmission.Message, transmission.Out<Transmission>(0).Ratio));
            var geared = transmission.Out<MotorConfig>(1);
            // Geared force is motor force × ratio × efficiency: 1.8 × 50 × 0.78 = 70.2.
            Assert.Equal(1.8 * 50 * 0.78, geared.MaxForce, 9);
            // Stiffness grows by 2500, which is the ratio squared (50²): 60 × 2500 = 150000. Max
            // velocity is divided by the ratio: 5.0 / 50 = 0.1.
            Assert.Equal((60.0 * 2500, 5.0 / 50), (geared.Stiffness, geared.MaxVelocity));

            // The reopened copy is wired to the motor again. Input 1 overrides the ratio to 10 and
            // input 2 the efficiency to 0.5, giving 1.8 × 10 × 0.5 = 9.0.
            var reopened = transmission.SaveAndOpen().Wire(0, motor).Set(1, 10.0).Set(2, 0.5).Solve();
            Assert.Equal("harmonic_50to1", reopened.Message);
            Assert.Equal((10.0, 0.5), (reopened.Out<Transmission>(0).Ratio, reopened.Out<Transmission>(0).Efficiency));
            Assert.Equal(1.8 * 10 * 0.5, reopened.Out<MotorConfig>(1).MaxForce, 9);
        }

        [Fact]
        public void TransmissionRejectsRatioZeroAndClampsEfficiency()
        {
            // A zero ratio is an error and leaves output 0 empty.
            var zero = new TransmissionComponent().Set(1, 0.0).Solve();
            Assert.Contains("Ratio cannot be zero", zero.Errors().Single());
            Assert.Empty(zero.Out(0));

            // Efficiency 1.5 is outside [0,1]. It raises a single warning and is clamped to 1.0,
            // but output is still produced.
            var lossy = new TransmissionComponent().Set(2, 1.5).Solve();
            Assert.Contains("outside [0,1]", lossy.Warnings().Single());
            Assert.Equal(1.0, lossy.Out<Transmission>(0).Efficiency);
        }

        [Fact]
        public void DriveSafetyProfileFromInputsAndItsSoftStopCheck()
        {
            // Inputs are max acceleration, max jerk, soft lower stop, soft upper stop and
            // emergency-stop torque. The negative jerk -2.0 comes out as 0.0.
            var safety = new DriveSafetyComponent().Set(0, 5.0).Set(1, -2.0).Set(2, -30.0).Set(3, 30.0).Set(4, 1.5).Solve();
            var p = safety.Out<DriveSafetyProfile>(0);
            Assert.Equal((5.0, 0.0, -30.0, 30.0, 1.5), (p.MaxAcceleration, p.MaxJerk, p.SoftLowerLimit, p.SoftUpperLimit, p.EmergencyStopTorque));
            // The summary pads the label, so two spaces come before the value.
            Assert.Contains("Soft upper stop:  30", safety.Out<string>(1));

            // A lower stop equal to the upper stop (30 = 30) fails the strictly-less check: there
            // is one error and output 0 is empty.
            safety.Set(2, 30.0).Solve();
            Assert.Contains("strictly less", safety.Errors().Single());
            Assert.Empty(safety.Out(0));
        }

        [Fact]
        public void SensorTypePresetFromMenuIsKeptInTheFile()
        {
            var sensor = new SensorTypeComponent().Solve();
            Assert.Equal("camera_rgb", sensor.Message);
            sensor.ClickMenu("velodyne_vlp16 - Velodyne VLP-16 (Puck) style");
            var config = sensor.Out<SensorTypeConfig>(0);
            // The 3D lidar preset sets the resolution to 1800 × 16.
            Assert.Equal(("velodyne_vlp16", SensorType.Lidar3D, 1800, 16), (sensor.Message, config.SensorType, config.ResolutionWidth, config.ResolutionHeight));

            var reopened = sensor.SaveAndOpen().Solve();
            Assert.Equal(("velodyne_vlp16", "velodyne_vlp16"), (reopened.Message, reopened.Out<SensorTypeConfig>(0).Name));
        }

        [Fact]
        public void NamedFrameRoleFromMenuOrOverrideAndKeptInTheFile()
        {
            var link = new RobotLink("wrist");
            var plane = new Plane(new Point3d(0.1, 0.2, 0.3), Vector3d.XAxis, Vector3d.YAxis);
            // Gives two names but only one link and one plane, so both frames share them. Input 3
            // holds roles: the empty role for "tool" takes the menu pick, while "camera_mount"
            // overrides it for "cam".
            var frame = new NamedFrameComponent().Set(0, "tool", "cam").Set(1, link).Set(2, plane).Set(3, "", "camera_mount");
            frame.ClickMenu("tool_flange");
            var frames = frame.Out(0).Cast<NamedFrame>().ToList();
            Assert.Equal("tool_flange", frame.Message);
            Assert.Equal(new[] { "tool:wrist:tool_flange", "cam:wrist:camera_mount" }, frames.Select(f => $"{f.Name}:{f.ParentLink}:{f.Role}"));
            // Position is taken from the plane origin.
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, frames[0].Position);

            // The role input is not set on the reopened copy, so the saved menu pick "tool_flange"
            // decides the role.
            var reopened = frame.SaveAndOpen().Set(0, "tool").Set(1, link).Set(2, plane).Solve();
            Assert.Equal(("tool_flange", "tool_flange"), (reopened.Message, reopened.Out<NamedFrame>(0).Role));
        }

        [Fact]
        public void NamedFrameWithoutALinkAsParentIsAnError()
        {
            // A plain string in the parent-link input is rejected. There is one error and no frame
            // is produced.
            var frame = new NamedFrameComponent().Set(0, "tool").Set(1, "wrist").Set(2, Plane.WorldXY).Solve();
            Assert.Contains("parent link required", frame.Errors().Single());
            Assert.Empty(frame.Out(0));
        }

        [Fact]
        public void RobotTypeFromMenuIsKeptInTheFile()
        {
            var robotType = new RobotTypeComponent().Solve();
            // The robot type component starts on "Mobile Manipulators".
            Assert.Equal("Mobile Manipulators", robotType.Out<string>(0));
            robotType.ClickMenu("Humanoid");
            Assert.Equal(("Humanoid", "Humanoid"), (robotType.Message, robotType.Out<string>(0)));

            var reopened = robotType.SaveAndOpen().Solve();
            Assert.Equal(("Humanoid", "Humanoid"), (reopened.Message, reopened.Out<string>(0)));
        }

        [Fact]
        public void SimReadyProfileFromMenuIsKeptInTheFile()
        {
            var profile = new SimReadyProfileComponent().Solve();
            Assert.Equal(("Robot-Body-Runnable", "Robot-Body-Runnable"), (profile.Message, profile.Out<string>(0)));
            profile.ClickMenu("None");
            // Picking "None" shows "None" as the Message but outputs an empty string.
            Assert.Equal(("None", ""), (profile.Message, profile.Out<string>(0)));

            var reopened = profile.SaveAndOpen().Solve();
            Assert.Equal(("None", ""), (reopened.Message, reopened.Out<string>(0)));
        }
    }
}
