// Stand-in for the rest of the host the plug-in calls: Grasshopper.Kernel.Types, GH_IO.Serialization,
// the upgrade kernel, RhinoDoc and Rhino.Display (Grasshopper and Rhino, the host CAD system, are not available here).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }
        protected GH_Goo(T value) { Value = value; }
        public virtual T Value { get; set; }
        public virtual bool IsValid => Value != null;
        public override string ToString() => Value?.ToString() ?? "Null";
    }

    /// <summary>What a generic param hands over for any object that is not already goo.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override bool IsValid => true;
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string itemName, string itemValue);
    }

    public interface GH_IReader
    {
        bool ItemExists(string itemName);
        string GetString(string itemName);
    }

    /// <summary>Host entry: an in-memory archive chunk that a component writes to and reads from.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public void SetString(string itemName, string itemValue) => _items[itemName] = itemValue;
        public bool ItemExists(string itemName) => _items.ContainsKey(itemName);
        public string GetString(string itemName) => (string)Get(itemName);

        private object Get(string itemName)
        {
            if (!_items.TryGetValue(itemName, out object value)) throw new KeyNotFoundException($"Item '{itemName}' does not exist in the chunk.");
            return value;
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_UpgradeObject
    {
        Guid UpgradeFrom { get; }
        Guid UpgradeTo { get; }
        DateTime Version { get; }
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }

    /// <summary>The canvas.</summary>
    public class GH_Document
    {
    }

    public static class GH_UpgradeUtil
    {
        /// <summary>
        /// Creates the component whose ComponentGuid is newComponentId (found among the loaded types) and, with
        /// migrateParameters, carries the old component's inputs (wires and typed-in values) over by position.
        /// </summary>
        public static IGH_Component SwapComponents(IGH_Component component, Guid newComponentId, bool migrateParameters)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(IGH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .FirstOrDefault(t => ((IGH_Component)Activator.CreateInstance(t)).ComponentGuid == newComponentId);
            if (type == null) return null;
            var replacement = (IGH_Component)Activator.CreateInstance(type);
            for (int i = 0; migrateParameters && i < Math.Min(component.Params.Input.Count, replacement.Params.Input.Count); i++)
            {
                IGH_Param from = component.Params.Input[i], to = replacement.Params.Input[i];
                to.Sources.AddRange(from.Sources);
                to.PersistentData.AddRange(from.PersistentData);
            }
            return replacement;
        }
    }
}

namespace Rhino
{
    public enum UnitSystem { None = 0, Millimeters = 2, Centimeters = 3, Meters = 4, Inches = 8, Feet = 9 }

    /// <summary>The open Rhino document: null until the host sets one.</summary>
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
    }
}

namespace Rhino.Display
{
    public enum PointStyle { Simple, ControlPoint, RoundSimple, X }

    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse, double transparency) { }
    }

    /// <summary>The viewport: records what it is asked to draw so a preview can be read back.</summary>
    public class DisplayPipeline
    {
        public List<Mesh> ShadedMeshes { get; } = new List<Mesh>();
        public List<Mesh> WireMeshes { get; } = new List<Mesh>();
        public List<Line> Lines { get; } = new List<Line>();
        public List<Point3d> Points { get; } = new List<Point3d>();
        public List<string> Texts { get; } = new List<string>();
        public List<Circle> Circles { get; } = new List<Circle>();
        public List<Arc> Arcs { get; } = new List<Arc>();

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => ShadedMeshes.Add(mesh);
        public void DrawMeshWires(Mesh mesh, Color color) => WireMeshes.Add(mesh);
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) => WireMeshes.Add(mesh);
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) => Lines.Add(new Line(from, to));
        public void DrawArrow(Line line, Color color) => Lines.Add(line);
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) => Points.Add(point);
        public void Draw2dText(string text, Color color, Point3d worldPosition, bool middle, int height) => Texts.Add(text);
        public void DrawCircle(Circle circle, Color color, int thickness) => Circles.Add(circle);
        public void DrawArc(Arc arc, Color color, int thickness) => Arcs.Add(arc);
    }
}

namespace Grasshopper.Kernel.Special
{
    // Grasshopper's special objects (sliders, panels, groups): the plug-in names the namespace and calls none of them.
    internal static class SpecialObjects
    {
    }
}
