/*
 * Tests the validator component by building small robot assemblies from component instances,
 * wiring them into it and reading its outputs after a solve. The outputs read are the validity
 * flag (0), joint state text (2), posed meshes (3), collision pairs (4), warnings (6) and profile
 * report lines (7), plus its reported errors. Each test shares one fixture arm and changes one
 * thing at a time: the document units, a slider value, broken link and joint lists, a collision
 * filter, or a SimReady profile. Upstream components are solved before the validator so it sees
 * their current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using RobotExporterGH.Components;
using Xunit;

namespace RobotExporterGH.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void ValidArmAnimatesThroughItsLimitsAndWarnsOnMillimetres()
        {
            var arm = new Arm();
            var validator = new ValidatorComponent().Wire(11, arm.Assembly);
            // The active document is set to millimetres before solving so the validator raises its
            // unit warning. The finally block clears it again so later tests don't inherit this
            // document.
            RhinoDoc.ActiveDoc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };
            try
            {
                arm.Solve(validator);
            }
            finally
            {
                RhinoDoc.ActiveDoc = null;
            }

            // The unit mismatch only warns: the arm stays valid with no errors, and the shoulder
            // text reports the joint's 30 degree value.
            Assert.True(validator.Out<bool>(0));
            Assert.Empty(validator.Errors());
            Assert.Contains(validator.Out(6).Cast<string>(), w => w.StartsWith("Rhino document is in mm, not meters"));
            Assert.StartsWith("shoulder: 30.00 deg", validator.Out<string>(2));

            // A slider on Animation drives the shoulder through its -180..180 limits: 0.75 is 90 degrees about Y.
            var slider = new GH_Param("Number", "Slider", "Slider", "", GH_ParamAccess.item);
            slider.VolatileData.Add(0.75);
            // Adding a source to input 2 and solving again reposes the arm, so the joint text and
            // the meshes change together.
            validator.Params.Input[2].AddSource(slider);
            validator.Solve();
            Assert.StartsWith("shoulder: 90.00 deg", validator.Out<string>(2));
            var meshes = validator.Out(3).Cast<Mesh>().ToList();
            Host.Near(new Point3d(0, 0, 0.05), meshes[0].GetBoundingBox(true).Center);
            Host.Near(new Point3d(0.2, 0, 0.1), meshes[1].GetBoundingBox(true).Center);
            // The preview must draw the same posed meshes that output 3 returns.
            Assert.Equal(meshes, validator.Preview().ShadedMeshes);

            // Links wired beside the Assembly input are ignored with a warning; an assembly found in the Links list is used without it.
            const string ignored = "Assembly input is connected; Links/Joints/Collision Filters pin inputs are ignored.";
            // Wiring the link into input 0 of the validator that already has an Assembly produces
            // the ignored-inputs warning.
            Assert.Contains(ignored, validator.Wire(0, arm.Link).Solve().Out(6).Cast<string>());
            // Here the Assembly arrives on the Links input, so it is detected and used as the
            // source, and the ignored-inputs warning is not raised.
            var merged = new ValidatorComponent().Wire(0, arm.Link).Wire(0, arm.Assembly).Solve();
            Assert.Contains("Detected Assembly object on Links input; using it as full validation source.", merged.Out(6).Cast<string>());
            Assert.DoesNotContain(ignored, merged.Out(6).Cast<string>());
        }

        [Fact]
        public void StructuralErrorsAreReported()
        {
            var arm = new Arm().Solve();
            var extra = new LinkEnhancedComponent().Set(0, "extra").Set(1, Host.Box(1, 1, 1, 2, 2, 2)).Solve();
            var back = new JointComponent().Set(0, "back").Wire(1, arm.Link).Wire(2, arm.Base).Wire(3, arm.JointType)
                .Set(4, Plane.WorldXY).Solve();
            // Builds a fresh validator from the given link and joint lists, asserts the result is
            // invalid and returns its errors, so each case starts clean.
            IList<string> Errors(GH_Component[] links, GH_Component[] joints)
            {
                var validator = new ValidatorComponent();
                foreach (var link in links) validator.Wire(0, link);
                foreach (var joint in joints) validator.Wire(1, joint);
                validator.Solve();
                Assert.False(validator.Out<bool>(0));
                return validator.Errors();
            }

            // Only the base link is wired, so the shoulder joint's child cannot be found.
            Assert.Contains("Joint 'shoulder' references non-existent child link 'arm_link'", Errors(new GH_Component[] { arm.Base }, new GH_Component[] { arm.Joint }));
            // The extra link has no joint making it a child, so it counts as a second root beside
            // base_link.
            Assert.Contains("Expected exactly one root link, found 2: base_link, extra", Errors(new GH_Component[] { arm.Base, arm.Link, extra }, new GH_Component[] { arm.Joint }));
            var wrist = new JointComponent().Set(0, "wrist").Wire(1, arm.Link).Wire(2, extra).Wire(3, arm.JointType)
                .Set(4, Plane.WorldXY).Solve();
            // The wrist joint's parent is arm_link, which is not wired here, so both the shoulder
            // and the wrist references fail.
            var gap = Errors(new GH_Component[] { arm.Base, extra }, new GH_Component[] { arm.Joint, wrist });
            Assert.Contains("Joint 'shoulder' references non-existent child link 'arm_link'", gap);
            Assert.Contains("Joint 'wrist' references non-existent parent link 'arm_link'", gap);
            // The back joint runs from arm_link to base_link, closing a loop with the shoulder
            // joint.
            Assert.Contains("Cycle detected in parent-child joint graph", Errors(new GH_Component[] { arm.Base, arm.Link }, new GH_Component[] { arm.Joint, back }));
            // Wiring the same base link and joint twice yields duplicate names.
            var duplicates = Errors(new GH_Component[] { arm.Base, arm.Link, arm.Base }, new GH_Component[] { arm.Joint, arm.Joint });
            Assert.Contains("Duplicate link name: 'base_link'", duplicates);
            Assert.Contains("Duplicate joint name: 'shoulder'", duplicates);
        }

        [Fact]
        public void CheckCollisionsFindsUnfilteredOverlapsAndFiltersRemoveThem()
        {
            var arm = new Arm(0);
            var tool = new LinkEnhancedComponent().Set(0, "tool").Set(1, Host.Box(0.05, -0.05, 0.05, 0.15, 0.05, 0.2));
            var fixedType = new JointTypeComponent();
            var mount = new JointComponent().Set(0, "mount").Wire(1, arm.Link).Wire(2, tool).Wire(3, fixedType).Set(4, Plane.WorldXY);
            var filter = new CollisionFilterComponent().Wire(0, arm.Base).Wire(1, tool);
            // The mount joint is wired into the assembly so the tool link joins the arm.
            arm.Assembly.Wire(1, mount, 1).Wire(2, mount);
            var validator = new ValidatorComponent().Set(8, true).Wire(11, arm.Assembly);
            arm.Solve(tool, fixedType, mount, filter);
            // The menu click switches the joint type to fixed. The mount, the assembly and the
            // validator are then re-solved in that order so the new type reaches the validator.
            fixedType.ClickMenu("fixed - Rigid fixed connection");
            mount.Solve();
            arm.Assembly.Solve();
            validator.Solve();

            // The overlap between base_link and the tool is the only unfiltered pair reported. It
            // is a warning, so validity stays true.
            Assert.Equal(new[] { "base_link <-> tool" }, validator.Out(4));
            Assert.Contains(validator.Out(6).Cast<string>(), w => w.StartsWith("Detected collision bodies overlapping at rest that are not filtered"));
            Assert.True(validator.Out<bool>(0));

            // The filter naming the base and tool pair goes into assembly input 4, which removes
            // the pair from output 4.
            arm.Assembly.Wire(4, filter).Solve();
            validator.Solve();
            Assert.Empty(validator.Out(4));
        }

        [Fact]
        public void RunnableSimReadyProfileChecksTheArm()
        {
            var arm = new Arm();
            var robotType = new RobotTypeComponent();
            var profile = new SimReadyProfileComponent();
            arm.Assembly.Wire(9, robotType);
            var validator = new ValidatorComponent().Wire(11, arm.Assembly).Wire(12, profile);
            // Manipulator is chosen on the wired robot type before the arm is solved, so the
            // profile evaluates it.
            robotType.ClickMenu("Manipulator");
            arm.Solve(profile, validator);

            var lines = validator.Out(7).Cast<string>().ToList();
            Assert.Contains("[PASS] JT.001-003 joints reference existing links, single targets", lines);
            Assert.Contains("[PASS] BA.001 exactly one root link (base_link)", lines);
            // Collision checks are not enabled on this validator, so BA.002 is not applicable.
            Assert.Contains("[N/A] BA.002 enable Check Collisions to evaluate", lines);
            Assert.Contains("[PASS] RC.008 RobotType 'Manipulator' is in allowed list", lines);
            Assert.Contains("[FAIL] RC.009 RobotType 'Manipulator' requires pinned root; root link 'base_link' is not static", lines);
            // The RC.009 profile failure is the only error, and it alone makes the arm invalid.
            Assert.Equal(new[] { "[SimReady RC.009] root link must be static for stationary RobotType" }, validator.Errors());
            Assert.False(validator.Out<bool>(0));
        }
    }
}
