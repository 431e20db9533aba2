/*
 * Tests the USD and URDF export components on generated chains of box links. Output goes to a
 * per-test temporary folder, which Dispose deletes, also clearing any active Rhino document a test
 * set. Chain solves the material, links and joint type by hand, fills each joint's parent and
 * child links from the solved link output, then solves the joints and the assembly. Export wires
 * an assembly to an export component and solves it with a path, a package name and input 3 set
 * true. Tests read the written files back for units, limits, frames, inertia, mimic values and
 * mesh sizes, and check that export refuses without a path or with a missing link.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using RobotExporterGH.Components;
using Xunit;

namespace RobotExporterGH.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test writes into its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "armature-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Clearing the document keeps one test's millimetre units from leaking into the next
            // test's export.
            RhinoDoc.ActiveDoc = null;
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>A chain of box links along +Z (size s each), joined by revolute joints about Y with limits of +/-90 degrees.</summary>
        private static (AssemblyComponent Assembly, JointComponent Joints) Chain(int links, double s, bool withMimic = false)
        {
            var material = new MaterialComponent();
            var link = new LinkEnhancedComponent()
                .Set(0, Enumerable.Range(0, links).Select(i => (object)("link" + i)).ToArray())
                .Set(1, Enumerable.Range(0, links).Select(i => (object)Host.Box(-s / 4, -s / 4, i * s, s / 4, s / 4, (i + 1) * s)).ToArray())
                .Wire(3, material);
            // Inputs 0 and 1 are the limits in degrees: USD writes them as -90 and 90, URDF as
            // -π/2 and π/2 radians.
            var type = new JointTypeComponent().Set(0, -90.0).Set(1, 90.0);
            var joints = new JointComponent()
                .Set(0, Enumerable.Range(1, links - 1).Select(i => (object)("joint" + i)).ToArray())
                .Set(4, Enumerable.Range(1, links - 1).Select(i => (object)new Plane(new Point3d(0, 0, i * s), Vector3d.YAxis)).ToArray())
                .Wire(3, type)
                .Wire(6, new MotorTypeComponent().Solve());
            var assembly = new AssemblyComponent().Wire(2, joints).Set(5, "Arm");
            var linkOut = new GH_Component[] { material, link, type };
            // These must be solved before the link output can be read.
            foreach (var c in linkOut) c.Solve();
            var all = link.Out(0);
            // Parents are the first n-1 links and children the last n-1, matched by position.
            // Joint i therefore gets link i-1 as parent and link i as child.
            joints.Params.Input[1].PersistentData.AddRange(all.Take(links - 1));
            joints.Params.Input[2].PersistentData.AddRange(all.Skip(1));
            joints.Solve();
            // The assembly gets the links as typed values rather than through a wire.
            assembly.Set(1, all.ToArray());
            if (withMimic)
            {
                // joint2 follows joint1 with 2.0 on input 3 and 10.0 on input 4. The URDF test
                // expects multiplier -2 and offset -10 degrees, given in radians, on joint2's
                // mimic element.
                var mimic = new MimicJointComponent().Set(1, joints.Out(0)[1]).Set(2, joints.Out(0)[0]).Set(3, 2.0).Set(4, 10.0).Solve();
                assembly.Wire(7, mimic);
            }
            return (assembly.Solve(), joints);
        }

        /// <summary>
        /// The trailing separator is part of the path on input 1, and the package folder and files
        /// take the name on input 2.
        /// </summary>
        private GH_Component Export(GH_Component export, GH_Component assembly) =>
            export.Wire(0, assembly).Set(1, _folder + Path.DirectorySeparatorChar).Set(2, "Arm").Set(3, true).Solve();

        [Fact]
        public void UsdExportWritesPackageMeshesAndStageInMeters()
        {
            // Millimetre model units exercise the conversion to a stage in metres.
            RhinoDoc.ActiveDoc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };
            // Two 100 mm links put joint1 at z 100 mm.
            var (assembly, _) = Chain(2, 100);
            // A 1 kg tray on an open mesh (its top removed): 200 x 200 x 60 mm at x 300..500.
            var tray = Host.Box(300, 0, 0, 500, 200, 60);
            // Dropping a face leaves the mesh open, and the export then treats it as having no
            // mesh inertia.
            tray.Faces.RemoveAt(0);
            assembly.Params.Input[1].PersistentData.Add(new LinkEnhancedComponent().Set(0, "tray").Set(1, tray).Solve().Out(0)[0]);

            var export = Export(new AssemblyExportComponent(), assembly.Solve());

            Assert.True(export.Out<bool>(0), export.Out<string>(1));
            string dir = Path.Combine(_folder, "Arm");
            Assert.Contains("\"rhino_units\": \"mm\"", File.ReadAllText(Path.Combine(dir, "Arm.json")));
            Assert.True(File.Exists(Path.Combine(dir, "Arm_assets", "meshes", "link0_visual.obj")));
            Assert.True(File.Exists(Path.Combine(dir, "Arm_assets", "meshes", "link1_collision.obj")));
            string usda = File.ReadAllText(Path.Combine(dir, "Arm.usda"));
            Assert.Contains("metersPerUnit = 1", usda);
            Assert.Contains("def Xform \"link0\"", usda);
            Assert.Contains("def Xform \"link1\"", usda);
            Assert.Contains("def PhysicsRevoluteJoint \"joint1\"", usda);
            Assert.Contains("rel physics:body0 = </Arm/link0>", usda);
            Assert.Contains("float physics:lowerLimit = -90", usda);
            Assert.Contains("float physics:upperLimit = 90", usda);
            Assert.Contains("drive:angular:physics:maxForce", usda);
            // The joint at z = 100 mm sits 0.1 m up the stage.
            Assert.Contains("point3f physics:localPos0 = (0, 0, 0.1)", usda);
            // The tray has no mesh inertia: a solid box of its bounds stands in.
            string trayPrim = usda.Substring(usda.IndexOf("def Xform \"tray\""));
            // The box spans 300..500 by 0..200 by 0..60 mm, so its centre in metres is (0.4, 0.1,
            // 0.03). For 1 kg, x and y get (0.2² + 0.06²) / 12 = 0.0036333 and z gets (0.2² +
            // 0.2²) / 12 = 0.0066667.
            Assert.Contains("point3f physics:centerOfMass = (0.4, 0.1, 0.03)", trayPrim);
            Assert.Contains("float3 physics:diagonalInertia = (0.00363333333, 0.00363333333, 0.00666666667)", trayPrim);
        }

        [Fact]
        public void UrdfExportWritesLinksJointsInRadiansMimicAndStlMeshes()
        {
            // Three 0.1 m links, with joint2 mimicking joint1.
            var (assembly, joints) = Chain(3, 0.1, withMimic: true);
            // A wheel on link2, on the continuous preset and without a motor.
            var spin = new JointTypeComponent();
            // The preset is picked by its exact menu text; any change to that text breaks the
            // lookup.
            spin.ClickMenu("continuous - Continuous rotation (wheel, spinner) - passive damped");
            var wheel = new LinkEnhancedComponent().Set(0, "wheel").Set(1, Host.Box(-0.05, -0.05, 0.3, 0.05, 0.05, 0.35)).Solve();
            // The second item of the joints' output 1 is link2, the child of joint2, which becomes
            // the wheel's parent.
            var axle = new JointComponent().Set(0, "axle").Set(1, joints.Out(1)[1]).Wire(2, wheel).Wire(3, spin)
                .Set(4, new Plane(new Point3d(0, 0, 0.3), Vector3d.ZAxis)).Solve();
            assembly.Params.Input[1].PersistentData.Add(wheel.Out(0)[0]);
            assembly.Wire(2, axle).Solve();

            var export = Export(new AssemblyExportUrdfComponent(), assembly);

            Assert.True(export.Out<bool>(0), export.Out<string>(1));
            string dir = Path.Combine(_folder, "Arm");
            var robot = XDocument.Load(Path.Combine(dir, "Arm.urdf")).Root;
            Assert.Equal(new[] { "link0", "link1", "link2", "wheel" }, robot.Elements("link").Select(l => (string)l.Attribute("name")));
            var joint2 = robot.Elements("joint").Single(j => (string)j.Attribute("name") == "joint2");
            Assert.Equal("revolute", (string)joint2.Attribute("type"));
            Assert.Equal("link1", (string)joint2.Element("parent").Attribute("link"));
            Assert.Equal(-Math.PI / 2, (double)joint2.Element("limit").Attribute("lower"), 6);
            Assert.Equal(Math.PI / 2, (double)joint2.Element("limit").Attribute("upper"), 6);
            // Parent frame sits at joint1 (z = 0.1), so joint2 (z = 0.2) is 0.1 above it.
            Assert.Equal("0 0 0.1", (string)joint2.Element("origin").Attribute("xyz"));
            var wheelAxle = robot.Elements("joint").Single(j => (string)j.Attribute("name") == "axle");
            Assert.Equal("continuous", (string)wheelAxle.Attribute("type"));
            // A continuous joint writes no lower limit, but its limit still carries a velocity:
            // 1.745329 rad/s is 100 degrees per second.
            Assert.Null(wheelAxle.Element("limit").Attribute("lower"));
            Assert.Equal(1.745329, (double)wheelAxle.Element("limit").Attribute("velocity"), 6);
            var mimic = joint2.Element("mimic");
            Assert.Equal("joint1", (string)mimic.Attribute("joint"));
            Assert.Equal(-2.0, (double)mimic.Attribute("multiplier"), 6);
            Assert.Equal(-10 * Math.PI / 180, (double)mimic.Attribute("offset"), 6);
            // The first link's collision mesh file is named relative to the package folder.
            string mesh = (string)robot.Element("link").Element("collision").Element("geometry").Element("mesh").Attribute("filename");
            byte[] stl = File.ReadAllBytes(Path.Combine(dir, mesh));
            // Binary STL has an 80-byte header, then a 32-bit triangle count. The box's six quads
            // give 12 triangles of 50 bytes each, so the file is 84 + 600 = 684 bytes.
            Assert.Equal(12, BitConverter.ToInt32(stl, 80));
            Assert.Equal(84 + 12 * 50, stl.Length);
        }

        [Fact]
        public void UsdExportRefusesWithoutPathOrWithUnresolvedLinks()
        {
            var (assembly, joints) = Chain(2, 1);
            // With no path on input 1, export must fail and raise this error.
            var noPath = new AssemblyExportComponent().Wire(0, assembly).Set(3, true).Solve();
            Assert.False(noPath.Out<bool>(0));
            Assert.Contains("Export path required", noPath.Errors());

            // Only the first item of the joints' output 3 is given as links, so joint1's child
            // link1 cannot be resolved.
            var missingChild = new AssemblyComponent().Wire(2, joints).Set(1, joints.Out(3)[0]).Solve();
            var blocked = Export(new AssemblyExportComponent(), missingChild);
            Assert.False(blocked.Out<bool>(0));
            Assert.Contains("Export blocked due to unresolved references", blocked.Out<string>(1));
            Assert.Contains("- Joint 'joint1' child link not found: 'link1'", blocked.Out<string>(1));
            // A blocked export must not write the stage file.
            Assert.False(File.Exists(Path.Combine(_folder, "Arm", "Arm.usda")));
        }
    }
}
