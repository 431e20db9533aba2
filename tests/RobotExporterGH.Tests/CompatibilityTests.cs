/*
 * Checks that files referencing Legacy components still open and behave. Each hidden Legacy class
 * must mirror the visible class it derives from, and each upgrade object must turn its source GUID
 * into a visible current component. PluginTypes is loaded once by reflection and shared by both
 * tests. Each test then builds the legacy arm, solves it and checks results that match the current
 * arm's. OldComponent carries nothing but a GUID, so an upgrade can run even when its source has
 * no class in the plugin.
 */
using System;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Components;
using RobotExporterGH.Models;
using Xunit;

namespace RobotExporterGH.Tests
{
    public class CompatibilityTests
    {
        /// <summary>
        /// Loading the plugin by name yields all its types without listing them. The fixed counts
        /// below change whenever a Legacy class or an upgrade is added or removed.
        /// </summary>
        private static readonly Type[] PluginTypes = Assembly.Load("RobotExporterGH").GetTypes();

        [Fact]
        public void OldFilesOpenWithHiddenLegacyComponentsThatWorkAsTheCurrentOnes()
        {
            var legacyTypes = PluginTypes.Where(t => t.Name.StartsWith("Legacy") && typeof(GH_Component).IsAssignableFrom(t)).ToList();
            Assert.Equal(21, legacyTypes.Count);
            foreach (var type in legacyTypes)
            {
                var legacy = (GH_Component)Activator.CreateInstance(type);
                Assert.Equal(GH_Exposure.hidden, legacy.Exposure);
                // Every legacy GUID must begin with this fixed prefix.
                Assert.StartsWith("11111111-1111-1111-1111-1111111110", legacy.ComponentGuid.ToString());
                // The legacy assembler is not compared with its base type here; its behaviour is
                // checked separately below.
                if (type == typeof(LegacyAssemblerComponent)) continue;
                // Each legacy class derives from its current one, so the base type builds the
                // component it must match in name and in input and output names.
                var current = (GH_Component)Activator.CreateInstance(type.BaseType);
                Assert.NotEqual(GH_Exposure.hidden, current.Exposure);
                Assert.Equal(current.Name, legacy.Name);
                Assert.Equal(current.Params.Input.Select(p => p.Name), legacy.Params.Input.Select(p => p.Name));
                Assert.Equal(current.Params.Output.Select(p => p.Name), legacy.Params.Output.Select(p => p.Name));
            }

            // The arm of an old file, all legacy components, solves and validates as the current one does.
            var arm = new Arm(legacy: true);
            var validator = new LegacyValidatorComponent().Wire(11, arm.Assembly);
            arm.Solve(validator);
            Assert.True(validator.Out<bool>(0));
            // The validator's text output starts with the shoulder's pose in degrees, formatted to
            // two decimals.
            Assert.StartsWith("shoulder: 30.00 deg", validator.Out<string>(2));
            Assert.Equal(2, arm.Assembly.Out<RobotAssembly>(0).Links.Count);

            // Even with input 7 set true, the assembler reports false and returns its retention
            // message on output 1.
            var assembler = new LegacyAssemblerComponent().Wire(1, arm.Base).Set(5, "/tmp/out").Set(7, true).Solve();
            Assert.False(assembler.Out<bool>(0));
            Assert.Equal("Legacy Assembler retained for file compatibility. Use Assembly plus Assembly Export for new workflows.", assembler.Out<string>(1));
        }

        /// <summary>An old component whose class is gone (first-beta GUIDs): only its GUID is known.</summary>
        private sealed class OldComponent : GH_Component
        {
            private readonly Guid _guid;

            public OldComponent(Guid guid)
                : base("Old", "Old", "", "Armature", "USD Export")
            {
                _guid = guid;
            }

            protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
            }

            protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
            }

            protected override void SolveInstance(IGH_DataAccess DA)
            {
            }

            /// <summary>
            /// Returns the GUID given at construction, so an OldComponent can carry any source
            /// GUID.
            /// </summary>
            public override Guid ComponentGuid => _guid;
        }

        [Fact]
        public void UpgradesSwapOldComponentsForTheCurrentOnesKeepingInputs()
        {
            var upgrades = PluginTypes.Where(t => typeof(IGH_UpgradeObject).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IGH_UpgradeObject)Activator.CreateInstance(t)).ToList();
            // Each of the 37 upgrades must come from a different GUID, as the next line checks.
            Assert.Equal(37, upgrades.Count);
            Assert.Equal(upgrades.Count, upgrades.Select(u => u.UpgradeFrom).Distinct().Count());
            var legacyByGuid = PluginTypes.Where(t => t.Name.StartsWith("Legacy") && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToDictionary(c => c.ComponentGuid);
            // Every legacy component except the assembler must be the source of some upgrade.
            // Upgrades from GUIDs that have no Legacy class are allowed beyond these.
            Assert.Equal(legacyByGuid.Values.Where(c => !(c is LegacyAssemblerComponent)).Select(c => c.ComponentGuid).OrderBy(g => g),
                upgrades.Select(u => u.UpgradeFrom).Where(legacyByGuid.ContainsKey).OrderBy(g => g));
            var document = new GH_Document();
            foreach (var upgrade in upgrades)
            {
                legacyByGuid.TryGetValue(upgrade.UpgradeFrom, out var legacy);
                // When a Legacy class exists for the GUID, the upgrade runs on an instance of it;
                // otherwise it runs on an OldComponent holding that GUID.
                var upgraded = (GH_Component)upgrade.Upgrade(legacy ?? new OldComponent(upgrade.UpgradeFrom), document);
                Assert.Equal(upgrade.UpgradeTo, upgraded.ComponentGuid);
                Assert.NotEqual(GH_Exposure.hidden, upgraded.Exposure);
                // Upgrading a legacy component must yield exactly its current base class.
                if (legacy != null) Assert.Equal(legacy.GetType().BaseType, upgraded.GetType());
            }

            // A joint of an old file keeps its typed-in values and wires.
            var arm = new Arm(legacy: true);
            // The legacy arm's components still feed the upgraded joint's wires. Solving it after
            // them shows that the typed values and sources of arm.Joint carried over.
            var upgradedJoint = (GH_Component)new Upgrades.UpgradeJointDevGuid().Upgrade(arm.Joint, document);
            arm.Solve(upgradedJoint);
            var joint = upgradedJoint.Out<RobotJoint>(0);
            Assert.Equal(("shoulder", "base_link", "arm_link", 30.0), (joint.Name, joint.ParentLink, joint.ChildLink, joint.PoseValue));
            // The axis is the Y normal of the shoulder plane.
            Assert.Equal(new[] { 0.0, 1.0, 0.0 }, joint.Axis);
        }
    }
}
