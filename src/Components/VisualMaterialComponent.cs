/*
 * Creates a VisualMaterial from either a named preset color or a color input, plus metallic,
 * roughness and opacity values limited to 0–1. The preset is chosen from the right-click menu,
 * kept in _selectedPreset, saved with the document, and triggers a recompute through
 * ExpireSolution. SolveInstance reads the inputs, falls back to the preset color when the color
 * input is missing or unreadable, resets an unknown preset to gray and builds the material and a
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Visual Material Component
    /// Creates visual/render material for robot links (color, metallic, roughness, opacity)
    /// </summary>
    public class VisualMaterialComponent : GH_Component
    {
        /// <summary>
        /// Key into ColorPresets; a value loaded by Read is not checked there, and SolveInstance
        /// replaces an unknown key with "gray".
        /// </summary>
        private string _selectedPreset = "gray";

        /// <summary>
        /// Lookups ignore case, so "Steel" finds "steel"; each entry is an RGB triple with
        /// components in 0–1.
        /// </summary>
        private static readonly Dictionary<string, double[]> ColorPresets = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "aluminum", new[] { 0.75, 0.75, 0.75 } },
            { "steel", new[] { 0.60, 0.60, 0.65 } },
            { "brass", new[] { 0.70, 0.60, 0.30 } },
            { "copper", new[] { 0.70, 0.45, 0.30 } },
            { "red", new[] { 1.0, 0.0, 0.0 } },
            { "blue", new[] { 0.0, 0.0, 1.0 } },
            { "green", new[] { 0.0, 1.0, 0.0 } },
            { "yellow", new[] { 1.0, 1.0, 0.0 } },
            { "black", new[] { 0.1, 0.1, 0.1 } },
            { "white", new[] { 0.9, 0.9, 0.9 } },
            { "gray", new[] { 0.5, 0.5, 0.5 } },
            { "rubber_black", new[] { 0.15, 0.15, 0.15 } }
        };

        public VisualMaterialComponent()
            : base("Visual Material", "VisMat",
                  "Create visual/render material for robot links (color, metallic, roughness, opacity).",
                  "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Material name (default: preset name)", GH_ParamAccess.item);
            pManager[0].Optional = true;
            // Color arrives as a generic object in SolveInstance and is converted by
            // TryExtractColor.
            pManager.AddColourParameter("Color", "Color", "Override color (optional). If not set, uses selected preset.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            // Metallic, roughness and opacity defaults match the local defaults in SolveInstance,
            // and each value is clamped there.
            pManager.AddNumberParameter("Metallic", "Metal", "Metallic value 0-1", GH_ParamAccess.item, 0.0);
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Roughness", "Rough", "Roughness value 0-1", GH_ParamAccess.item, 0.5);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Opacity", "Opacity", "Opacity value 0-1", GH_ParamAccess.item, 1.0);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Visual Material", "VisMat", "VisualMaterial object (connect to Link Enhanced)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Visual material properties summary", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);

            ToolStripMenuItem metalMenu = Menu_AppendItem(menu, "Metal Presets");
            AppendPresetItem(metalMenu, "aluminum");
            AppendPresetItem(metalMenu, "steel");
            AppendPresetItem(metalMenu, "brass");
            AppendPresetItem(metalMenu, "copper");

            ToolStripMenuItem colorMenu = Menu_AppendItem(menu, "Color Presets");
            AppendPresetItem(colorMenu, "red");
            AppendPresetItem(colorMenu, "blue");
            AppendPresetItem(colorMenu, "green");
            AppendPresetItem(colorMenu, "yellow");
            AppendPresetItem(colorMenu, "black");
            AppendPresetItem(colorMenu, "white");
            AppendPresetItem(colorMenu, "gray");
            AppendPresetItem(colorMenu, "rubber_black");
        }

        private void AppendPresetItem(ToolStripMenuItem parentMenu, string presetName)
        {
            // The check mark uses the same case-insensitive comparison as the dictionary, so a
            // saved "Gray" still marks "gray".
            var item = new ToolStripMenuItem(presetName)
            {
                Checked = string.Equals(_selectedPreset, presetName, StringComparison.OrdinalIgnoreCase),
                Tag = presetName
            };
            item.Click += OnSelectPreset;
            parentMenu.DropDownItems.Add(item);
        }

        private void OnSelectPreset(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item && item.Tag is string presetName)
            {
                _selectedPreset = presetName;
                ExpireSolution(true);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedVisualPreset", _selectedPreset);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SelectedVisualPreset"))
            {
                // The stored string is taken as is; an unknown value is handled when the solution
                // runs.
                _selectedPreset = reader.GetString("SelectedVisualPreset");
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            object colorOverrideInput = null;
            Color colorOverride = Color.Empty;
            double metallic = 0.0;
            double roughness = 0.5;
            double opacity = 1.0;

            DA.GetData(0, ref name);
            // hasColorInput records that something arrived, while hasColorOverride is true only
            // when it could also be read as a color; TryExtractColor is not called when no input
            // arrived.
            bool hasColorInput = DA.GetData(1, ref colorOverrideInput);
            bool hasColorOverride = hasColorInput && TryExtractColor(colorOverrideInput, out colorOverride);
            DA.GetData(2, ref metallic);
            DA.GetData(3, ref roughness);
            DA.GetData(4, ref opacity);

            // Data on the Color input that cannot be read as a color raises a warning instead of
            // an error, and the preset color is used.
            if (hasColorInput && !hasColorOverride)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Color input could not be read as RGB. Falling back to preset color.");
            }

            // The fallback also overwrites _selectedPreset, so the canvas label, the summary and
            // the next save all show "gray".
            if (!ColorPresets.TryGetValue(_selectedPreset, out var preset))
            {
                preset = ColorPresets["gray"];
                _selectedPreset = "gray";
            }

            // Input channels are scaled from 0–255 to 0–1; for example an input of (255, 128, 0)
            // becomes (1.0, 0.502, 0.0).
            double[] color = hasColorOverride
                ? new[] { colorOverride.R / 255.0, colorOverride.G / 255.0, colorOverride.B / 255.0 }
                : new[] { preset[0], preset[1], preset[2] };
            // Values outside the range are pinned, for example 1.4 becomes 1.0 and -0.2 becomes
            // 0.0.
            metallic = Clamp01(metallic);
            roughness = Clamp01(roughness);
            opacity = Clamp01(opacity);

            var visualMaterial = new VisualMaterial(
                string.IsNullOrWhiteSpace(name) ? _selectedPreset : name.Trim(),
                color[0], color[1], color[2])
            {
                Metallic = metallic,
                Roughness = roughness,
                Opacity = opacity
            };

            Message = _selectedPreset;

            string info = $"Visual Material: {visualMaterial.Name}\n";
            info += $"  Preset: {_selectedPreset}\n";
            info += $"  Color: RGB({visualMaterial.Color[0]:F2}, {visualMaterial.Color[1]:F2}, {visualMaterial.Color[2]:F2})\n";
            info += $"  Metallic: {visualMaterial.Metallic:F2}\n";
            info += $"  Roughness: {visualMaterial.Roughness:F2}\n";
            info += $"  Opacity: {visualMaterial.Opacity:F2}";

            DA.SetData(0, visualMaterial);
            DA.SetData(1, info);
        }

        /// <summary>
        /// Accepts a raw Color, a GH_Colour, or a GH_ObjectWrapper, which is unwrapped by a
        /// recursive call; anything else, including null, returns false with Color.Empty.
        /// </summary>
        private static bool TryExtractColor(object input, out Color color)
        {
            color = Color.Empty;
            if (input == null)
                return false;

            if (input is Color rawColor)
            {
                color = rawColor;
                return true;
            }

            if (input is GH_Colour ghColour)
            {
                color = ghColour.Value;
                return true;
            }

            if (input is GH_ObjectWrapper wrapper)
                return TryExtractColor(wrapper.Value, out color);

            return false;
        }

        /// <summary>
        /// A NaN input fails both comparisons and is returned unchanged.
        /// </summary>
        private static double Clamp01(double value)
        {
            if (value < 0.0) return 0.0;
            if (value > 1.0) return 1.0;
            return value;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Icons.Material;

        public override Guid ComponentGuid => new Guid("75e5e157-6fb5-4994-94ec-d862c11a5b97");
    }
}
