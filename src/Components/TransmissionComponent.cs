/*
 * Builds a transmission configuration from a named preset in TransmissionDatabase, applies any
 * wired overrides for ratio, efficiency, reflected inertia and backlash, validates it, and outputs
 * it for a Joint component. When a MotorConfig is also supplied, the transmission's Apply method
 * produces a geared motor config as a second output, and its values are added to the summary text.
 * The preset key is picked from a right-click menu grouped by family, kept in _selectedPreset and
 * saved with the document. The solve runs in a fixed order: lookup, overrides, validation, then
 * the optional motor preview.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class TransmissionComponent : GH_Component
    {
        /// <summary>
        /// This is the key into TransmissionDatabase. Read may set it to any saved string, so
        /// SolveInstance must handle a key with no entry.
        /// </summary>
        private string _selectedPreset = "direct";
        public TransmissionComponent()
            : base("Transmission", "Trans",
                "Apply a gearbox / belt / harmonic drive between a motor and the joint output.\n" +
                "Reshapes output stiffness, damping, max torque, and max velocity using:\n" +
                "  K_out = ratio^2 * K_motor\n" +
                "  B_out = ratio^2 * B_motor\n" +
                "  tau_out = ratio * efficiency * tau_motor\n" +
                "  omega_out = omega_motor / ratio\n" +
                "Right-click to pick a preset, or wire Ratio / Efficiency for custom hardware.",
                "Armature", "USD Export") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Motor", "Motor",
                "Optional input-side Motor preset. If connected, the output preview\n" +
                "shows the geared-output drive parameters. If left empty, the\n" +
                "Transmission still emits a config that the Joint component will apply.",
                GH_ParamAccess.item);
            pManager[0].Optional = true;

            pManager.AddNumberParameter("Ratio Override", "Ratio",
                "Reduction ratio (output revs per input rev). Overrides the preset.",
                GH_ParamAccess.item);
            pManager[1].Optional = true;

            pManager.AddNumberParameter("Efficiency Override", "Eta",
                "Mechanical efficiency, 0-1. Overrides the preset.",
                GH_ParamAccess.item);
            pManager[2].Optional = true;

            pManager.AddNumberParameter("Reflected Inertia", "Jrefl",
                "Additional inertia at the joint output (kg*m^2) - the gearbox itself, the output shaft, etc.",
                GH_ParamAccess.item);
            pManager[3].Optional = true;

            pManager.AddNumberParameter("Backlash", "Lash",
                "Backlash in degrees (revolute) or meters (prismatic). Informational - PhysX joints have no native backlash.",
                GH_ParamAccess.item);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Transmission", "Trans",
                "Transmission object - connect to the Joint component's Transmission input.",
                GH_ParamAccess.item);
            pManager.AddGenericParameter("Motor (geared)", "MotorOut",
                "Effective output-side motor config (Motor preset * Transmission).\n" +
                "Connect this to a Joint to skip the joint-side transmission math.",
                GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info",
                "Transmission summary including geared-output preview.",
                GH_ParamAccess.item);
        }

        // ---- Right-click menu ----

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // This local helper closes over menu and turns each family into a submenu. Keys the
            // database does not return are skipped, so a missing preset never shows an item.
            void AddFamily(string label, string[] names)
            {
                var sub = GH_DocumentObject.Menu_AppendItem(menu, label);
                foreach (var key in names)
                {
                    var t = TransmissionDatabase.GetTransmission(key);
                    if (t != null)
                    {
                        // The label joins the key and its description, for example "belt_2to1 - "
                        // plus that preset's text, while Tag keeps the bare key for
                        // OnSelectPreset.
                        var item = new ToolStripMenuItem($"{key} - {t.Description}")
                        {
                            Checked = _selectedPreset == key,
                            Tag = key
                        };
                        item.Click += OnSelectPreset;
                        sub.DropDownItems.Add(item);
                    }
                }
            }

            // Only the keys listed here appear in the menu, grouped by family.
            AddFamily("Direct", new[] { "direct" });
            AddFamily("Belts", new[] { "belt_2to1", "belt_3to1", "belt_4to1" });
            AddFamily("Spur gears", new[] { "gear_pair_5to1", "gear_pair_10to1" });
            AddFamily("Planetary", new[] { "planetary_27to1" });
            AddFamily("Harmonic", new[] { "harmonic_50to1", "harmonic_100to1", "harmonic_160to1" });
        }

        /// <summary>
        /// Stores the chosen key and reruns the solve so the outputs reflect the new preset.
        /// </summary>
        private void OnSelectPreset(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item && item.Tag is string key)
            {
                _selectedPreset = key;
                ExpireSolution(true);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedTransmission", _selectedPreset);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // There is no validation on restore; an unknown key is caught later by the null check
            // in SolveInstance.
            if (reader.ItemExists("SelectedTransmission"))
            {
                _selectedPreset = reader.GetString("SelectedTransmission");
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A null result stops the solve with an error and leaves all three outputs empty.
            var transmission = TransmissionDatabase.GetTransmission(_selectedPreset);
            if (transmission == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Transmission preset '{_selectedPreset}' not found. Right-click to select a valid preset.");
                return;
            }

            // Stays null when Motor is disconnected, which later suppresses the geared preview.
            object motorObj = null;
            DA.GetData(0, ref motorObj);

            // Each override replaces the preset value only when GetData returns true, that is,
            // when the input holds a value, so unwired inputs keep the preset's numbers. The
            // writes go directly onto the object returned by the lookup.
            double ratio = 0; if (DA.GetData(1, ref ratio)) transmission.Ratio = ratio;
            double eta = 0; if (DA.GetData(2, ref eta)) transmission.Efficiency = eta;
            double refl = 0; if (DA.GetData(3, ref refl)) transmission.ReflectedInertia = refl;
            double lash = 0; if (DA.GetData(4, ref lash)) transmission.Backlash = lash;

            // Sanity check
            if (transmission.Ratio == 0)
            {
                // This check runs after the overrides, so a wired Ratio of 0 is caught too; the
                // return leaves all outputs empty.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Ratio cannot be zero (would imply infinite gearing).");
                return;
            }
            // Out-of-range efficiency is clamped rather than rejected, each time with a warning:
            // 1.2 becomes 1.0 and -0.1 becomes 0.0.
            if (transmission.Efficiency < 0.0 || transmission.Efficiency > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Efficiency {transmission.Efficiency:F2} is outside [0,1]; clamping.");
                transmission.Efficiency = Math.Max(0.0, Math.Min(1.0, transmission.Efficiency));
            }

            // Preview geared output if a Motor was provided
            var motorIn = UnwrapMotor(motorObj);
            // Apply is called only when a motor was unwrapped; otherwise geared stays null and the
            // info text shows a hint instead.
            MotorConfig geared = (motorIn != null) ? transmission.Apply(motorIn) : null;

            // Build info string
            string info = $"Transmission: {transmission.Name}\n";
            info += $"  {transmission.Description}\n";
            // Ratio prints with two decimals against 1, so 27 appears as "27.00 : 1".
            info += $"  Ratio: {transmission.Ratio:F2} : 1\n";
            info += $"  Efficiency: {transmission.Efficiency:F2}\n";
            // The inertia and backlash lines appear only when positive, so zero or negative values
            // are left out of the summary.
            if (transmission.ReflectedInertia > 0) info += $"  Reflected inertia: {transmission.ReflectedInertia:G3} kg*m^2\n";
            if (transmission.Backlash > 0) info += $"  Backlash: {transmission.Backlash:F4} (informational)\n";

            if (geared != null)
            {
                info += $"\nGeared output (motor * transmission):\n";
                info += $"  Max torque/force: {geared.MaxForce:F2}\n";
                info += $"  Stiffness: {geared.Stiffness:F1}\n";
                info += $"  Damping:   {geared.Damping:F2}\n";
                // The velocity and friction lines are left out when they are not positive.
                if (geared.MaxVelocity > 0) info += $"  Max velocity: {geared.MaxVelocity:F2}\n";
                if (geared.JointFriction > 0) info += $"  Joint friction: {geared.JointFriction:F4}\n";
            }
            else
            {
                info += "\n(connect a Motor to preview geared output)";
            }

            Message = _selectedPreset;
            DA.SetData(0, transmission);
            // geared is null without a motor, which leaves the MotorOut output empty while the
            // Transmission output is still set.
            DA.SetData(1, geared);
            DA.SetData(2, info);
        }

        /// <summary>
        /// Returns the motor whether it arrives raw or inside a GH_ObjectWrapper, and null for null
        /// or any non-motor object, which SolveInstance treats as no motor connected.
        /// </summary>
        private static MotorConfig UnwrapMotor(object obj)
        {
            if (obj is MotorConfig mc) return mc;
            if (obj is GH_ObjectWrapper wrap) return wrap.Value as MotorConfig;
            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Icons.Motor;

        public override Guid ComponentGuid => new Guid("22a8f021-031d-4efd-a5f5-8e38db363f89");
    }
}
