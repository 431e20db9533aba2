/*
 * Outputs one physics material taken from a named preset chosen in the right-click menu, with
 * optional numeric inputs that override density, restitution and friction. The selected preset
 * name is a field that the menu click handler sets, Write and Read save and restore with the
 * document, and SolveInstance looks up in MaterialDatabase on every solve. The single friction
 * value is applied first, then the separate static and dynamic values, and finally dynamic
 * friction is clamped so it does not exceed static friction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components;

/// <summary>
/// Material library with physics properties
/// </summary>
public class MaterialComponent : GH_Component
{
    /// <summary>
    /// Preset key used until the user picks another one or a saved document restores one.
    /// </summary>
    private string _selectedMaterial = "aluminum";

    public MaterialComponent()
        : base("Material Library", "Material",
               "Select a physics material with density, friction, and restitution properties.\n" +
               "Right-click to select material from the list.",
               "Armature", "USD Export")
    {
    }

    /// <summary>
    /// SolveInstance reads these by index: 0 density, 1 single friction, 2 restitution, 3 static
    /// friction, 4 dynamic friction.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Custom Density", "Density", "Override density (kg/m³) - optional", GH_ParamAccess.item);
        pManager[0].Optional = true;

        pManager.AddNumberParameter("Custom Friction", "Friction",
            "Override BOTH static and dynamic friction (legacy single value, 0-1) - optional", GH_ParamAccess.item);
        pManager[1].Optional = true;

        pManager.AddNumberParameter("Custom Restitution", "Restitution", "Override restitution/bounciness (0-1) - optional", GH_ParamAccess.item);
        pManager[2].Optional = true;

        pManager.AddNumberParameter("Custom Static Friction", "StaticFrx",
            "Override static (mu_s) friction only - optional", GH_ParamAccess.item);
        pManager[3].Optional = true;

        pManager.AddNumberParameter("Custom Dynamic Friction", "DynFrx",
            "Override dynamic (mu_k) friction only - clamped to <= static", GH_ParamAccess.item);
        pManager[4].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Material", "Mat", "Physics material object (connect to Link component)", GH_ParamAccess.item);
        pManager.AddTextParameter("Info", "Info", "Material properties information", GH_ParamAccess.item);
    }

    /// <summary>
    /// Rebuilt each time the menu opens, so the check mark always matches the current selection;
    /// keys not found in MaterialDatabase are left out of the menu.
    /// </summary>
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);

        Menu_AppendSeparator(menu);

        // Metals
        var metalsMenu = Menu_AppendItem(menu, "Metals");
        // Each key serves as the database lookup key, part of the label, and the item Tag that
        // OnSelectMaterial reads back.
        var metals = new[] { "aluminum", "steel", "stainless_steel", "titanium", "brass", "copper" };
        foreach (var metal in metals)
        {
            var material = MaterialDatabase.GetMaterial(metal);
            if (material != null)
            {
                var item = new ToolStripMenuItem($"{metal} - {material.Description}");
                item.Checked = _selectedMaterial == metal;
                item.Tag = metal;
                item.Click += OnSelectMaterial;
                metalsMenu.DropDownItems.Add(item);
            }
        }

        // Plastics
        var plasticsMenu = Menu_AppendItem(menu, "Plastics");
        var plastics = new[] { "abs_plastic", "pla_plastic", "nylon", "polycarbonate", "acrylic", "rubber", "foam" };
        foreach (var plastic in plastics)
        {
            var material = MaterialDatabase.GetMaterial(plastic);
            if (material != null)
            {
                var item = new ToolStripMenuItem($"{plastic} - {material.Description}");
                item.Checked = _selectedMaterial == plastic;
                item.Tag = plastic;
                item.Click += OnSelectMaterial;
                plasticsMenu.DropDownItems.Add(item);
            }
        }

        // Gripper pads
        var padMenu = Menu_AppendItem(menu, "Gripper Pads");
        var pads = new[] { "tpu_rubber", "silicone_rubber" };
        foreach (var pad in pads)
        {
            var material = MaterialDatabase.GetMaterial(pad);
            if (material != null)
            {
                var item = new ToolStripMenuItem($"{pad} - {material.Description}");
                item.Checked = _selectedMaterial == pad;
                item.Tag = pad;
                item.Click += OnSelectMaterial;
                padMenu.DropDownItems.Add(item);
            }
        }

        // Composites
        var compositeMenu = Menu_AppendItem(menu, "Composites");
        var composites = new[] { "carbon_fiber", "fiberglass" };
        foreach (var composite in composites)
        {
            var material = MaterialDatabase.GetMaterial(composite);
            if (material != null)
            {
                var item = new ToolStripMenuItem($"{composite} - {material.Description}");
                item.Checked = _selectedMaterial == composite;
                item.Tag = composite;
                item.Click += OnSelectMaterial;
                compositeMenu.DropDownItems.Add(item);
            }
        }

        // Wood
        var woodMenu = Menu_AppendItem(menu, "Wood");
        var woods = new[] { "wood_pine", "wood_oak", "plywood", "mdf" };
        foreach (var wood in woods)
        {
            var material = MaterialDatabase.GetMaterial(wood);
            if (material != null)
            {
                var item = new ToolStripMenuItem($"{wood} - {material.Description}");
                item.Checked = _selectedMaterial == wood;
                item.Tag = wood;
                item.Click += OnSelectMaterial;
                woodMenu.DropDownItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Items whose Tag is not a string are ignored. ExpireSolution(true) re-solves at once, so the
    /// outputs and the Message label follow the new pick.
    /// </summary>
    private void OnSelectMaterial(object sender, EventArgs e)
    {
        if (sender is ToolStripMenuItem item && item.Tag is string materialName)
        {
            _selectedMaterial = materialName;
            ExpireSolution(true);
        }
    }

    /// <summary>
    /// Stores the selection under "SelectedMaterial" along with the base component state so it
    /// survives saving.
    /// </summary>
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetString("SelectedMaterial", _selectedMaterial);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // Files without the key keep the default preset.
        if (reader.ItemExists("SelectedMaterial"))
        {
            _selectedMaterial = reader.GetString("SelectedMaterial");
        }
        return base.Read(reader);
    }

    /// <summary>
    /// An unknown preset key stops with an error and sets no outputs.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Get material from database
        var material = MaterialDatabase.GetMaterial(_selectedMaterial);
        if (material == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Material '{_selectedMaterial}' not found. Right-click to select a valid material.");
            return;
        }

        // Override with custom values if provided
        double customValue = 0;
        if (DA.GetData(0, ref customValue))
        {
            material.Density = customValue;
        }

        if (DA.GetData(2, ref customValue))
        {
            material.Restitution = customValue;
        }

        // Legacy single-friction override: sets BOTH static and dynamic.
        if (DA.GetData(1, ref customValue))
        {
            material.Friction = customValue;
            material.StaticFriction = customValue;
            material.DynamicFriction = customValue;
        }

        // Explicit per-coefficient overrides — take precedence over the legacy single value.
        if (DA.GetData(3, ref customValue))
        {
            // Friction tracks static friction, so a later dynamic-only override does not change
            // it.
            material.StaticFriction = customValue;
            material.Friction = customValue; // keep legacy alias in sync
        }
        if (DA.GetData(4, ref customValue))
        {
            material.DynamicFriction = customValue;
        }

        // Dynamic friction must not exceed static friction.
        if (material.DynamicFriction > material.StaticFriction)
        {
            // Example: static 0.4 with dynamic 0.5 becomes dynamic 0.4, plus a remark. This also
            // applies to preset values without any overrides.
            material.DynamicFriction = material.StaticFriction;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Dynamic friction was > static; clamped to static.");
        }

        // Build info string
        string info = $"Material: {material.Name.Replace("_", " ")}\n";
        info += $"  {material.Description}\n\n";
        info += $"Properties:\n";
        info += $"  Density: {material.Density:F1} kg/m³\n";
        info += $"  Static friction:  {material.StaticFriction:F2}\n";
        info += $"  Dynamic friction: {material.DynamicFriction:F2}\n";
        info += $"  Restitution: {material.Restitution:F2}\n";

        // Set preview text
        Message = _selectedMaterial;

        DA.SetData(0, material);
        DA.SetData(1, info);
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override System.Drawing.Bitmap Icon => Icons.Material;

    public override Guid ComponentGuid => new Guid("7B7F22DA-1408-40D6-A89F-7784249FDAAC");
}
