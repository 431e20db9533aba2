using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

// The tests share RhinoDoc.ActiveDoc and Mono's WinForms, neither safe across threads: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RobotExporterGH.Tests
{
    /// <summary>What the tests do as Grasshopper's user: type values, wire, solve, right-click, save and open, preview.</summary>
    internal static class Host
    {
        /// <summary>
        /// Clears the input first, so a second Set replaces the data rather than adding to it.
        /// Several values become several items.
        /// </summary>
        public static T Set<T>(this T component, int input, params object[] values) where T : GH_Component
        {
            component.Params.Input[input].PersistentData.Clear();
            component.Params.Input[input].PersistentData.AddRange(values);
            return component;
        }

        /// <summary>
        /// Adds a source without removing earlier ones. Wiring the same source twice feeds its data
        /// twice.
        /// </summary>
        public static T Wire<T>(this T component, int input, GH_Component source, int output = 0) where T : GH_Component
        {
            component.Params.Input[input].AddSource(source.Params.Output[output]);
            return component;
        }

        public static T Solve<T>(this T component) where T : GH_Component
        {
            component.ComputeData();
            return component;
        }

        public static List<object> Out(this GH_Component component, int output) => component.Params.Output[output].VolatileData;

        /// <summary>The first item of an output, unwrapped.</summary>
        public static TValue Out<TValue>(this GH_Component component, int output) => (TValue)component.Out(output)[0];

        public static IList<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

        public static IList<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);

        /// <summary>Clicks the right-click menu item with this text (searching submenus).</summary>
        public static void ClickMenu(this GH_Component component, string text)
        {
            var menu = new ContextMenuStrip();
            component.AppendMenuItems(menu);
            // Find returns null for unknown text, so a misspelt item fails here with a null
            // reference.
            Find(menu.Items, text).PerformClick();
        }

        /// <summary>
        /// Searches depth first and returns the first item whose text matches exactly.
        /// </summary>
        private static ToolStripMenuItem Find(ToolStripItemCollection items, string text)
        {
            foreach (var item in items.OfType<ToolStripMenuItem>())
            {
                if (item.Text == text) return item;
                var inner = Find(item.DropDownItems, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>Writes the component to an archive and reads it into a fresh one, as saving and opening a file does.</summary>
        public static T SaveAndOpen<T>(this T component) where T : GH_Component, new()
        {
            var chunk = new GH_Chunk();
            component.Write(chunk);
            // The reopened component is built fresh. Tests set its inputs again before solving it.
            var reopened = new T();
            reopened.Read(chunk);
            return reopened;
        }

        /// <summary>What the viewport draws for the component.</summary>
        public static DisplayPipeline Preview(this GH_Component component)
        {
            var display = new DisplayPipeline();
            var args = new GH_PreviewArgs(display);
            component.DrawViewportMeshes(args);
            component.DrawViewportWires(args);
            return display;
        }

        public static void Near(Point3d expected, Point3d actual) =>
            Xunit.Assert.True(expected.DistanceTo(actual) < 1e-6, $"expected {expected}, got {actual}");

        public static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1) =>
            Mesh.CreateFromBox(new Box(new BoundingBox(x0, y0, z0, x1, y1, z1)), 1, 1, 1);
    }
}
