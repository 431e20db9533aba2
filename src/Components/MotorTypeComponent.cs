/*
 * Outputs a joint drive configuration taken from a named preset in MotorDatabase, with optional
 * numeric inputs that replace individual preset values. The preset is picked from the right-click
 * menu and stored in _selectedType. Write and Read keep it in the document, and choosing a preset
 * triggers a recompute through ExpireSolution. SolveInstance looks up the preset, applies any
 * overrides, builds a summary and shows the preset key under the component.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class MotorTypeComponent : GH_Component
    {
        /// <summary>
        /// This preset key is used until the user picks another one or a saved document supplies
        /// one under "SelectedMotorType".
        /// </summary>
        private string _selectedType = "hiwonder_lx225";

        public MotorTypeComponent()
            : base("Joint Drive Library", "Drive",
                  "Select a USD joint drive preset with pre-configured max force, stiffness, and damping.\nRight-click to select a drive preset from the list.",
                  "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Max Force", "MaxF", "Override USD drive max force", GH_ParamAccess.item);
            // All five inputs are optional, so an unset input makes GetData return false and the
            // preset's own value is kept.
            pManager[0].Optional = true;
            pManager.AddNumberParameter("Stiffness", "Stiff", "Override USD drive stiffness", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Damping", "Damp", "Override USD drive damping", GH_ParamAccess.item);
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Max Velocity", "MaxVel", "Override max joint velocity (rad/s for revolute, m/s for prismatic)", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Joint Friction", "JFric", "Override passive joint friction (N*m)", GH_ParamAccess.item);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Drive Config", "Drive", "USD drive configuration (connect to Joint component)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Drive preset information", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Builds one submenu per family; a name that MotorDatabase does not return is skipped
            // without notice, and the entry matching the current selection is checked.
            void AddFamily(string label, string[] presetNames)
            {
                var familyMenu = Menu_AppendItem(menu, label);
                foreach (var presetName in presetNames)
                {
                    var motor = MotorDatabase.GetMotor(presetName);
                    if (motor == null) continue;
                    var item = new ToolStripMenuItem(presetName + " - " + motor.Description);
                    item.Checked = _selectedType == presetName;
                    item.Tag = presetName;
                    item.Click += OnSelectType;
                    familyMenu.DropDownItems.Add(item);
                }
            }

            // The base menu items come first, then a separator, then the preset families.
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);

            AddFamily("Hiwonder (JetAuto)", new[]
            {
                "hiwonder_lx225", "hiwonder_hx35h", "hiwonder_lx15d"
            });
            AddFamily("Dynamixel", new[]
            {
                "dynamixel_xl430", "dynamixel_xm430"
            });
            AddFamily("Generic", new[]
            {
                "generic_hobby", "generic_industrial"
            });
            AddFamily("Control modes", new[]
            {
                "velocity_motor", "torque_motor", "passive"
            });
        }

        private void OnSelectType(object sender, EventArgs e)
        {
            // The preset key is read from Tag and not from the item text, because the text also
            // contains the description.
            if (sender is ToolStripMenuItem item && item.Tag is string presetName)
            {
                _selectedType = presetName;
                // Expiring the solution makes SolveInstance run again with the new preset.
                ExpireSolution(true);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedMotorType", _selectedType);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SelectedMotorType"))
            {
                // A loaded name is passed through NormalizeMotorName before it is stored; a
                // document without the key keeps the default preset.
                _selectedType = MotorDatabase.NormalizeMotorName(reader.GetString("SelectedMotorType"));
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MotorConfig motor = MotorDatabase.GetMotor(_selectedType);
            // An unknown preset produces an error and returns before any output is set.
            if (motor == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Drive preset '{_selectedType}' not found. Right-click to select a valid preset.");
                return;
            }

            // Apply input overrides (only if provided).
            double overrideValue = 0;
            // A single variable is reused for every override, and each field is assigned only when
            // its GetData call reports data, so a leftover value is never applied to an unset
            // input.
            if (DA.GetData(0, ref overrideValue)) motor.MaxForce = overrideValue;
            if (DA.GetData(1, ref overrideValue)) motor.Stiffness = overrideValue;
            if (DA.GetData(2, ref overrideValue)) motor.Damping = overrideValue;
            if (DA.GetData(3, ref overrideValue)) motor.MaxVelocity = overrideValue;
            if (DA.GetData(4, ref overrideValue)) motor.JointFriction = overrideValue;

            // Build info string
            string info = $"Drive Preset: {motor.Name}\n";
            info += $"  Family: {motor.MotorType}\n";
            info += $"  {motor.Description}\n\n";
            info += $"USD Drive Properties:\n";
            info += $"  Max Force: {motor.MaxForce:F3} N*m\n";
            info += $"  Stiffness: {motor.Stiffness:F2} N*m/rad\n";
            info += $"  Damping:   {motor.Damping:F3} N*m*s/rad\n";
            // Max velocity and joint friction appear in the summary only when positive, so a value
            // of zero or below is left out of the text.
            if (motor.MaxVelocity > 0)
                info += $"  Max Velocity: {motor.MaxVelocity:F2} rad/s\n";
            if (motor.JointFriction > 0)
                info += $"  Joint Friction: {motor.JointFriction:F4} N*m\n";

            // Shows the active preset key under the component on the canvas.
            Message = _selectedType;

            DA.SetData(0, motor);
            DA.SetData(1, info);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => Icons.Motor;

        public override Guid ComponentGuid => new Guid("e1b01671-45fc-4ff4-9f2f-bafb3b1740cf");
    }
}
