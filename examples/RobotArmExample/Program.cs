/*
 * Loads the RobotExporterGH plug-in by assembly name, prints its assembly info and a palette of
 * its visible components grouped by category and subcategory. It then plays the host: Set types
 * values into a component input and Wire connects another component's output to an input, building
 * two box links, a joint between them, an assembly, a validator and two exporters. The components
 * are then solved one by one in a fixed array order, so each one is listed after every component
 * wired into it. The exit code tells the caller whether both exports reported success.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Components;

namespace RobotArmExample
{
    /// <summary>
    /// Plays Grasshopper's part, and no more: loads the Armature plug-in, lists its palette, then wires a
    /// two-link arm through the real components, solves them in order and exports it to USD and URDF.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns 2 on a wrong argument count, 0 when every item on the first output of both
        /// exporters equals true, and 1 otherwise.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RobotArmExample <output folder>");
                return 2;
            }

            Assembly plugin = Assembly.Load("RobotExporterGH");
            // Creates the first plug-in type deriving from GH_AssemblyInfo; First throws if there
            // is none, and CreateInstance throws if that type has no parameterless constructor.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine($"{info.Name} {info.Version} by {info.AuthorName}: {info.Description}");

            // Instantiates each public concrete component type through its parameterless
            // constructor, only to read its palette metadata; these instances are separate from
            // the ones wired below.
            var palette = plugin.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .Where(c => c.Exposure != GH_Exposure.hidden);
            // Groups are keyed "Category > SubCategory" and sorted by that text; inside a group
            // components are sorted by Name.
            foreach (var group in palette.GroupBy(c => c.Category + " > " + c.SubCategory).OrderBy(g => g.Key))
            {
                Console.WriteLine(group.Key);
                foreach (var component in group.OrderBy(c => c.Name)) Console.WriteLine($"  {component.Name} ({component.NickName})");
            }

            // One material component feeds both links.
            var material = new MaterialComponent();
            // Base box spans 0.2 by 0.2 in X and Y and rises from z 0 to 0.1; the arm box, 0.05 by
            // 0.05, runs from z 0.1 to 0.5, so it starts on the base's top face.
            var baseLink = Link("base_link", new BoundingBox(-0.1, -0.1, 0, 0.1, 0.1, 0.1), material);
            var armLink = Link("arm_link", new BoundingBox(-0.025, -0.025, 0.1, 0.025, 0.025, 0.5), material);
            var jointType = new JointTypeComponent();
            var drive = new MotorTypeComponent();

            var joint = new JointComponent();
            Set(joint, 0, "shoulder");
            Wire(joint, 1, baseLink, 0);
            Wire(joint, 2, armLink, 0);
            Wire(joint, 3, jointType, 0);
            // Plane origin sits at z 0.1, the face the two boxes share, and its normal points
            // along world Y.
            Set(joint, 4, new Plane(new Point3d(0, 0, 0.1), Vector3d.YAxis));
            Set(joint, 5, 30.0);
            Wire(joint, 6, drive, 0);

            var assembly = new AssemblyComponent();
            Wire(assembly, 1, baseLink, 0);
            // Input 1 now holds two wires, the base link and then output 1 of the joint, so it
            // receives both values in that order.
            Wire(assembly, 1, joint, 1);
            Wire(assembly, 2, joint, 0);
            Set(assembly, 5, "RobotArm");

            var validator = new ValidatorComponent();
            // Only input 11 is wired; every other validator input is left without data.
            Wire(validator, 11, assembly, 0);

            // Both exporters read output 0 of the same assembly and write into the same folder
            // under the same base name.
            var usdExport = Export(new AssemblyExportComponent(), assembly, args[0]);
            var urdfExport = Export(new AssemblyExportUrdfComponent(), assembly, args[0]);

            foreach (var component in new GH_Component[] { material, baseLink, armLink, jointType, drive, joint, assembly, validator, usdExport, urdfExport })
            {
                component.ComputeData();
                Console.WriteLine();
                Console.WriteLine($"== {component.Name}");
                // Components with no output named Info or Report print only their runtime
                // messages.
                var report = component.Params.Output.FirstOrDefault(p => p.Name == "Info" || p.Name == "Report");
                foreach (var line in report?.VolatileData ?? Enumerable.Empty<object>()) Console.WriteLine(line);
                foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"[{level}] {message}");
            }

            // All returns true on an empty sequence, so exporters that produced no items still
            // give exit code 0.
            return usdExport.Params.Output[0].VolatileData.Concat(urdfExport.Params.Output[0].VolatileData).All(v => Equals(v, true)) ? 0 : 1;
        }

        private static GH_Component Link(string name, BoundingBox box, GH_Component material)
        {
            var link = new LinkEnhancedComponent();
            Set(link, 0, name);
            // A box mesh with one face per side, built from the axis-aligned box.
            Set(link, 1, Mesh.CreateFromBox(new Box(box), 1, 1, 1));
            Wire(link, 3, material, 0);
            return link;
        }

        /// <summary>
        /// Export inputs are fixed by index: assembly, absolute folder ending in a directory
        /// separator, file base name, and true on input 3.
        /// </summary>
        private static GH_Component Export(GH_Component export, GH_Component assembly, string folder)
        {
            Wire(export, 0, assembly, 0);
            Set(export, 1, Path.GetFullPath(folder) + Path.DirectorySeparatorChar);
            Set(export, 2, "RobotArm");
            Set(export, 3, true);
            return export;
        }

        /// <summary>
        /// Appends rather than replaces, so a second Set on the same input adds more typed-in
        /// values.
        /// </summary>
        private static void Set(GH_Component component, int input, params object[] values) =>
            component.Params.Input[input].PersistentData.AddRange(values);

        /// <summary>
        /// Appends a wire; several calls on one input collect from every source in the order they
        /// were added.
        /// </summary>
        private static void Wire(GH_Component component, int input, GH_Component source, int output) =>
            component.Params.Input[input].AddSource(source.Params.Output[output]);
    }
}
