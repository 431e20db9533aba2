/*
 * Exposes a single SimReady robot type string chosen from RobotAssembly.AllowedRobotTypes through
 * the right-click menu. The choice lives in _selectedType and is persisted with the document under
 * the "SelectedRobotType" key. Each solve writes it to both outputs and the component Message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class RobotTypeComponent : GH_Component
    {
        /// <summary>
        /// Holds the current menu choice. The default is used until the user picks a type or a
        /// saved file restores one.
        /// </summary>
        private string _selectedType = "Mobile Manipulators";

        public RobotTypeComponent()
            : base("Robot Type Library", "RobotType",
                "Select a canonical SimReady robot type.\n" +
                "Right-click to select the robot type from the list.",
                "Armature", "USD Export") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs needed; selection happens via context menu
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Robot Type", "Type",
                "Canonical SimReady robot type (connect to Assembly Robot Type)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info",
                "Selected SimReady robot type", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Adds one checkable item per allowed type, and also puts the type string in Tag so
            // OnSelectType can read it back.
            foreach (var type in RobotAssembly.AllowedRobotTypes)
            {
                var item = GH_DocumentObject.Menu_AppendItem(menu, type, OnSelectType, true, _selectedType == type);
                item.Tag = type;
            }
        }

        private void OnSelectType(object sender, EventArgs e)
        {
            // Ignores events from anything other than a menu item tagged with a string.
            if (!(sender is ToolStripMenuItem item && item.Tag is string type))
                return;
            _selectedType = type;
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedRobotType", _selectedType);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SelectedRobotType"))
            {
                var restored = reader.GetString("SelectedRobotType");
                // Restores only a value that exactly matches an allowed type by ordinal
                // comparison. A stale or differently cased name such as "mobile manipulators"
                // leaves the current selection unchanged.
                foreach (var t in RobotAssembly.AllowedRobotTypes)
                {
                    if (string.Equals(restored, t, StringComparison.Ordinal))
                    {
                        _selectedType = t;
                        break;
                    }
                }
            }
            return base.Read(reader);
        }

        /// <summary>
        /// No inputs are read and the outputs depend only on the menu state, which is why the menu
        /// handler must expire the solution.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = _selectedType;
            DA.SetData(0, _selectedType);
            DA.SetData(1, $"SimReady Robot Type: {_selectedType}");
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Icons.Assembly;

        public override Guid ComponentGuid => new Guid("55d89bbb-3e96-4f75-a5f4-3a9a064ccbd9");
    }
}
