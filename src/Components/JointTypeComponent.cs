/*
 * Exposes a named joint preset from JointTypeDatabase as a Grasshopper output and lets optional
 * inputs replace single values in it. The preset name lives in _selectedType. The right-click menu
 * sets it through OnSelectType, Write and Read persist it with the document, and SolveInstance
 * reads it on every solve. SolveInstance looks the name up, applies any connected overrides, turns
 * limits off for fixed joints, and outputs the configuration object with a formatted text summary.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Grasshopper component for selecting predefined joint types
    /// </summary>
    public class JointTypeComponent : GH_Component
    {
        /// <summary>
        /// Preset name looked up in JointTypeDatabase; it is the only state kept between solves,
        /// and it must match a database name or SolveInstance reports an error.
        /// </summary>
        private string _selectedType = "revolute";

        public JointTypeComponent()
            : base(
                "Joint Type Library",
                "JointType",
                "Select a joint type with pre-configured limits, stiffness, and damping.\nRight-click to select joint type from the list.",
                "Armature",
                "USD Export")
        {
        }

        /// <summary>
        /// Every input is optional, so an unconnected input leaves the preset value untouched;
        /// SolveInstance reads these inputs by index 0 through 7, so reordering them here means
        /// changing those reads too.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Lower Limit", "Lower", "Override lower limit (degrees for revolute, meters for prismatic)", GH_ParamAccess.item);
            pManager[0].Optional = true;

            pManager.AddNumberParameter("Upper Limit", "Upper", "Override upper limit (degrees for revolute, meters for prismatic)", GH_ParamAccess.item);
            pManager[1].Optional = true;

            pManager.AddNumberParameter("Stiffness", "Stiff", "Override joint stiffness", GH_ParamAccess.item);
            pManager[2].Optional = true;

            pManager.AddNumberParameter("Damping", "Damp", "Override joint damping", GH_ParamAccess.item);
            pManager[3].Optional = true;

            pManager.AddNumberParameter("Max Force", "MaxF", "Override maximum force/torque", GH_ParamAccess.item);
            pManager[4].Optional = true;

            // When connected, this sets the preset's HasLimits, except for fixed joints, where
            // SolveInstance turns limits off afterwards anyway.
            pManager.AddBooleanParameter("Use Limits", "Limits", "Enable joint limits (if false, limits are omitted)", GH_ParamAccess.item);
            pManager[5].Optional = true;

            pManager.AddNumberParameter("Joint Friction", "Friction", "Default passive joint friction for this joint type", GH_ParamAccess.item);
            pManager[6].Optional = true;

            pManager.AddNumberParameter("Child Angular Damping", "AngDamp", "Default child-link angular damping for this joint type", GH_ParamAccess.item);
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 carries the configuration object itself for a downstream Joint component;
            // output 1 is the readable summary.
            pManager.AddGenericParameter("Joint Type Config", "Config", "Joint type configuration (connect to Joint component)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Joint type information", GH_ParamAccess.item);
        }

        /// <summary>
        /// Builds one submenu per joint category, listing that category's database names with their
        /// descriptions; the entry equal to _selectedType is shown checked, and each entry keeps
        /// its name in Tag for OnSelectType to read.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Revolute joints
            var revoluteMenu = Menu_AppendItem(menu, "Revolute Joints");
            foreach (var typeName in JointTypeDatabase.GetJointTypeNamesByType(JointType.Revolute))
            {
                var config = JointTypeDatabase.GetJointType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                revoluteMenu.DropDownItems.Add(item);
            }

            // Prismatic joints
            var prismaticMenu = Menu_AppendItem(menu, "Prismatic Joints");
            foreach (var typeName in JointTypeDatabase.GetJointTypeNamesByType(JointType.Prismatic))
            {
                var config = JointTypeDatabase.GetJointType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                prismaticMenu.DropDownItems.Add(item);
            }

            // Fixed joints
            var fixedMenu = Menu_AppendItem(menu, "Fixed Joints");
            foreach (var typeName in JointTypeDatabase.GetJointTypeNamesByType(JointType.Fixed))
            {
                var config = JointTypeDatabase.GetJointType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                fixedMenu.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Ignores senders that are not menu items with a string Tag; otherwise stores the name and
        /// expires the solution so SolveInstance reruns with the new preset.
        /// </summary>
        private void OnSelectType(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            var typeName = item?.Tag as string;
            if (typeName != null)
            {
                _selectedType = typeName;
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Saves the selection under its own key before the base state, so the chosen preset
        /// survives saving and reopening the definition.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedJointType", _selectedType);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files saved without the key keep the revolute default.
            if (reader.ItemExists("SelectedJointType"))
            {
                _selectedType = reader.GetString("SelectedJointType");
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var config = JointTypeDatabase.GetJointType(_selectedType);
            // A null lookup, for example a name read from a file that the database does not
            // contain, stops the solve with an error and leaves both outputs empty.
            if (config == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Joint type '{_selectedType}' not found. Right-click to select a valid type.");
                return;
            }

            // Apply overrides
            double overrideValue = 0;
            // Each override is applied only when GetData succeeds for that input, so a
            // disconnected input keeps the preset value; one scratch variable serves all the
            // numeric inputs.
            if (DA.GetData(0, ref overrideValue)) config.LowerLimit = overrideValue;
            if (DA.GetData(1, ref overrideValue)) config.UpperLimit = overrideValue;
            if (DA.GetData(2, ref overrideValue)) config.Stiffness = overrideValue;
            if (DA.GetData(3, ref overrideValue)) config.Damping = overrideValue;
            if (DA.GetData(4, ref overrideValue)) config.MaxForce = overrideValue;
            bool useLimits = true;
            if (DA.GetData(5, ref useLimits)) config.HasLimits = useLimits;
            // Friction and angular damping are clamped at zero, so an input of -0.5 becomes 0.0,
            // while limits, stiffness, damping and force pass through unclamped.
            if (DA.GetData(6, ref overrideValue)) config.JointFriction = Math.Max(0.0, overrideValue);
            if (DA.GetData(7, ref overrideValue)) config.ChildAngularDamping = Math.Max(0.0, overrideValue);

            // Runs after the overrides, so a fixed joint reports no limits even when Use Limits is
            // true.
            if (config.JointType == JointType.Fixed) config.HasLimits = false;

            // Build info string
            string info = $"Joint Type: {config.Name}\n";
            info += $"  Type: {config.JointType}\n";
            info += $"  {config.Description}\n\n";

            if (config.JointType != JointType.Fixed)
            {
                info += "Properties:\n";
                if (config.HasLimits)
                {
                    // F2 keeps two decimals, so a limit of 1.5708 prints as 1.57; the unit text
                    // comes from the preset.
                    info += $"  Lower Limit: {config.LowerLimit:F2} {config.Units}\n";
                    info += $"  Upper Limit: {config.UpperLimit:F2} {config.Units}\n";
                }
                else info += "  Limits: none\n";
                // E2 prints scientific notation, so a stiffness of 1000 shows as 1.00E+003; the F0
                // force below rounds 87.6 to 88.
                info += $"  Stiffness: {config.Stiffness:E2}\n";
                info += $"  Damping: {config.Damping:E2}\n";
                info += $"  Max Force: {config.MaxForce:F0}\n";
                info += $"  Joint Friction: {config.JointFriction:F3}\n";
                info += $"  Child Angular Damping: {config.ChildAngularDamping:F2}\n";
            }

            // Message shows the preset name beneath the component on the canvas.
            Message = _selectedType;
            DA.SetData(0, config);
            DA.SetData(1, info);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Icons.JointType;
        /// <summary>
        /// Grasshopper identifies this component type in saved definitions by this GUID, so
        /// changing it would stop existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AADAAF6D-FCE6-4D22-986D-DC53580568CF");
    }
}
