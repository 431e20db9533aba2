// Stand-in for Grasshopper.Kernel (Grasshopper runs inside Rhino, the host CAD system, and is not available here).
// Only the members the plug-in calls, plus the few public host entry points by which the example and the
// tests play Grasshopper: wiring and typing values into params, ComputeData, menus, Write/Read, selection, preview.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    /// <summary>
    /// Only three exposure values exist here; Grasshopper's enum also has tertiary and further
    /// levels.
    /// </summary>
    [Flags]
    public enum GH_Exposure
    {
        hidden = -1,
        primary = 2,
        secondary = 4
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Version => null;
    }

    public interface IGH_DocumentObject
    {
        Guid ComponentGuid { get; }
        string Name { get; }
        string NickName { get; }
    }

    public interface IGH_Component : IGH_DocumentObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public class GH_Attributes
    {
        public bool Selected { get; set; }
    }

    /// <summary>A component input or output: typed-in values, wires (sources) and the data of the last solve.</summary>
    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        bool Optional { get; set; }
        List<IGH_Param> Sources { get; }
        int SourceCount { get; }
        List<object> PersistentData { get; }
        List<object> VolatileData { get; }
        void AddSource(IGH_Param source);
    }

    public class GH_Param : IGH_Param
    {
        /// <summary>
        /// The access argument is dropped, so a param keeps no item, list or tree mode; in
        /// Grasshopper it is stored and decides how often SolveInstance runs.
        /// </summary>
        public GH_Param(string kind, string name, string nickName, string description, GH_ParamAccess access)
        {
            Kind = kind; Name = name; NickName = nickName; Description = description;
        }

        /// <summary>Generic, Text, Number, Integer, Boolean, Plane, Mesh, Colour, Vector or Point.</summary>
        public string Kind { get; }
        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public bool Optional { get; set; }
        public List<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public int SourceCount => Sources.Count;
        public List<object> PersistentData { get; } = new List<object>();
        public List<object> VolatileData { get; } = new List<object>();
        internal List<object> Defaults { get; } = new List<object>();

        public void AddSource(IGH_Param source) => Sources.Add(source);

        /// <summary>The values a solve reads: wires, else typed-in values, else the registered default.</summary>
        internal List<object> Collect()
        {
            if (Sources.Count > 0) return Sources.SelectMany(s => s.VolatileData).Where(v => v != null).ToList();
            return new List<object>(PersistentData.Count > 0 ? PersistentData : Defaults);
        }

        /// <summary>Converts one item to what the component asks for, as Grasshopper's casts do.</summary>
        internal bool TryCast<T>(object value, out T result)
        {
            result = default(T);
            if (value == null) return false;
            if (typeof(T) == typeof(object) || typeof(IGH_Goo).IsAssignableFrom(typeof(T)))
            {
                if (Kind == "Colour" && value is Color colour) value = new GH_Colour(colour);
                else if (Kind == "Generic" && !(value is IGH_Goo)) value = new GH_ObjectWrapper(value);
                if (value is T goo) { result = goo; return true; }
                return false;
            }
            if (value is GH_ObjectWrapper wrapper) value = wrapper.Value;
            if (value is GH_Colour ghColour) value = ghColour.Value;
            if (value is T typed) { result = typed; return true; }
            if (value is IConvertible && (typeof(T) == typeof(double) || typeof(T) == typeof(int) || typeof(T) == typeof(bool) || typeof(T) == typeof(string)))
            {
                try
                {
                    if (typeof(T) == typeof(int) && !(value is int)) value = Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            if (typeof(T) == typeof(string)) { result = (T)(object)value.ToString(); return true; }
            return false;
        }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, System.Collections.IEnumerable data);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        private readonly List<List<object>> _inputs;

        internal GH_DataAccess(GH_Component owner)
        {
            _owner = owner;
            _inputs = owner.Params.Input.Select(p => ((GH_Param)p).Collect()).ToList();
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= _inputs.Count || _inputs[index].Count == 0) return false;
            // Only the first collected item is read; Grasshopper would instead run SolveInstance
            // once per item when an item input receives several values.
            if (!Cast(index, _inputs[index][0], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= _inputs.Count || _inputs[index].Count == 0) return false;
            foreach (var item in _inputs[index])
            {
                if (!Cast(index, item, out T value)) return false;
                list.Add(value);
            }
            return true;
        }

        private bool Cast<T>(int index, object item, out T value)
        {
            var param = (GH_Param)_owner.Params.Input[index];
            if (param.TryCast(item, out value)) return true;
            _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Data conversion failed from {item.GetType().Name} to {typeof(T).Name} in {param.Name}");
            return false;
        }

        public bool SetData(int index, object data)
        {
            if (index < 0 || index >= _owner.Params.Output.Count) return false;
            var output = _owner.Params.Output[index].VolatileData;
            output.Clear();
            output.Add(data);
            return true;
        }

        public bool SetDataList(int index, System.Collections.IEnumerable data)
        {
            if (index < 0 || index >= _owner.Params.Output.Count) return false;
            var output = _owner.Params.Output[index].VolatileData;
            output.Clear();
            if (data != null) output.AddRange(data.Cast<object>());
            return true;
        }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>Host entry: what the viewport hands a component when it draws its preview.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        /// <summary>Host entry: the 24x24 palette icon.</summary>
        public Bitmap Icon_24x24 => Icon;
        public GH_Attributes Attributes { get; } = new GH_Attributes();

        /// <summary>
        /// Empty here; in Grasshopper this marks the object expired and, with recompute, schedules
        /// a new solution of the document.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public string Message { get; set; }
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }
        /// <summary>
        /// The preview methods draw nothing in this stub, while Grasshopper's component base draws
        /// the preview of its output geometry.
        /// </summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        /// <summary>
        /// Write and Read store nothing and always succeed here; Grasshopper's base writes and
        /// reads the component's own state, such as its params.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();


        public void ClearRuntimeMessages() => _messages.Clear();

        /// <summary>Host entry: one solve (collect each input, BeforeSolveInstance, SolveInstance once, AfterSolveInstance).</summary>
        public void ComputeData()
        {
            // SolveInstance runs exactly once per call, even when an input that is not Optional
            // collected no data; Grasshopper warns about such an input and skips the solve.
            ClearRuntimeMessages();
            foreach (var output in Params.Output) output.VolatileData.Clear();
            var access = new GH_DataAccess(this);
            BeforeSolveInstance();
            SolveInstance(access);
            AfterSolveInstance();
        }

        public override void ExpireSolution(bool recompute)
        {
            // Solves only this component, immediately; Grasshopper would also expire every
            // downstream object and solve them later as part of the document.
            if (recompute) ComputeData();
        }

        /// <summary>Host entry: fills the component's right-click menu.</summary>
        public void AppendMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner.Params.Input) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner.Params.Output) { }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> _params;

            internal GH_ParamManager(List<IGH_Param> list) { _params = list; }

            public IGH_Param this[int index] => _params[index];

            private int Add(string kind, string name, string nickname, string description, GH_ParamAccess access, object[] defaults)
            {
                var param = new GH_Param(kind, name, nickname, description, access);
                if (defaults != null) param.Defaults.AddRange(defaults);
                _params.Add(param);
                return _params.Count - 1;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) => Add("Text", name, nickname, description, access, new object[] { defaultValue });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) => Add("Number", name, nickname, description, access, new object[] { defaultValue });
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) => Add("Integer", name, nickname, description, access, new object[] { defaultValue });
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Boolean", name, nickname, description, access, null);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) => Add("Boolean", name, nickname, description, access, new object[] { defaultValue });
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Plane", name, nickname, description, access, null);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access, null);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Colour", name, nickname, description, access, null);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Vector", name, nickname, description, access, null);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, description, access, null);
        }
    }
}
