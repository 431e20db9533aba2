/*
 * Hidden Grasshopper components that keep old saved definitions loadable by answering to fixed
 * component GUIDs those files still reference. Most classes subclass a current component, so they
 * inherit its parameters and solving unchanged and override only Exposure and ComponentGuid. The
 * Assembler placeholder is the exception: it derives from GH_Component, re-declares the old inputs
 * and outputs, and on each solve reports failure with a message pointing to the newer components.
 * Grasshopper identifies component types by ComponentGuid, so each value here must stay unique and
 * unchanged or files that stored it will no longer resolve.
 */
using System;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Compatibility component for old saved files that still reference the
    /// component GUID used by the former typed Joint component.
    /// It is intentionally hidden from the palette.
    /// </summary>
    public sealed class LegacyJointComponent : JointComponent
    {
        /// <summary>
        /// Hidden keeps the component off the toolbar, but Grasshopper can still create it when a
        /// saved document asks for this GUID.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Overriding the GUID makes this a separate component type from JointComponent while
        /// reusing all of its inputs, outputs and solve logic.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111003");
    }

    /// <summary>
    /// Compatibility placeholder for the removed all-in-one Assembler.
    /// This keeps very old files openable; users should upgrade them to Assembly
    /// plus Assembly Export.
    /// </summary>
    public sealed class LegacyAssemblerComponent : GH_Component
    {
        /// <summary>
        /// Category and subcategory decide which tab and panel the component would sit under; the
        /// hidden exposure keeps it from being listed there.
        /// </summary>
        public LegacyAssemblerComponent()
            : base("Assembler", "Assemble",
                "Legacy combined assembly/export component retained for old definitions.",
                "Armature", "USD Export")
        {
        }

        /// <summary>
        /// Inputs are registered in a fixed order, and the Optional flags below address them by
        /// index, so inserting or reordering a parameter would shift which slot each flag lands on.
        /// </summary>
        protected override void RegisterInputParams(
            GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Assemblies", "Asm",
                "Assembly objects to merge", GH_ParamAccess.list);
            // Index 0 is the Assemblies input added just above; the flag must be set after the
            // AddGenericParameter call that creates the slot.
            pManager[0].Optional = true;
            // Links, at index 1, is left required, unlike the other list inputs.
            pManager.AddGenericParameter("Links", "Links",
                "Robot links", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joints", "Joints",
                "Robot joints", GH_ParamAccess.list);
            // Index 2 is Joints, since Links took index 1.
            pManager[2].Optional = true;
            pManager.AddGenericParameter("Sensors", "Sensors",
                "Robot sensors", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddGenericParameter("Collision Filters", "ColFilter",
                "Collision filters", GH_ParamAccess.list);
            pManager[4].Optional = true;
            // Export Path has no default value and is not marked optional.
            pManager.AddTextParameter("Export Path", "Path",
                "Legacy export path", GH_ParamAccess.item);
            // The default "Robot" fills the input when nothing is connected.
            pManager.AddTextParameter("Robot Name", "Name",
                "Robot name", GH_ParamAccess.item, "Robot");
            // Defaults to false, so an unconnected trigger reads as no export requested.
            pManager.AddBooleanParameter("Export", "Export",
                "Legacy export trigger", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(
            GH_OutputParamManager pManager)
        {
            // Output 0 carries the boolean that SolveInstance sets.
            pManager.AddBooleanParameter("Success", "Success",
                "Legacy export status", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info",
                "Legacy component status", GH_ParamAccess.item);
        }

        /// <summary>
        /// None of the inputs are read; every solve writes the same two values, so this component
        /// never exports anything.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Success is false on every run, so downstream logic that gates on it stays off.
            DA.SetData(0, false);
            // Output 1 carries this fixed message to the Info panel.
            DA.SetData(1, "Legacy Assembler retained for file compatibility. Use Assembly plus Assembly Export for new workflows.");
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// This GUID belongs to a class with no current counterpart, so this placeholder is what
        /// lets old files holding it open.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111004");
    }

    /// <summary>
    /// Compatibility component for old saved files that still reference the
    /// component GUID used by the former typed Sensor component.
    /// </summary>
    public sealed class LegacySensorComponent : SensorComponent
    {
        /// <summary>
        /// Hidden like the other wrappers so the palette shows only the current SensorComponent.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Everything except this GUID comes from SensorComponent.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111005");
    }

    /// <summary>
    /// Compatibility component for old Joint Type enum inputs. Kept hidden
    /// so existing files can open without exposing another palette entry.
    /// </summary>
    public sealed class LegacyJointTypeComponent : JointTypeComponent
    {
        /// <summary>
        /// Hiding it avoids showing a second Joint Type entry beside JointTypeComponent.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111007");
    }

    /// <summary>
    /// Same wrapper pattern: inherited behavior, hidden exposure, its own fixed GUID.
    /// </summary>
    public sealed class LegacySensorTypeComponent : SensorTypeComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111008");
    }

    /// <summary>
    /// Inherits ValidatorComponent's behavior unchanged; only exposure and identity differ.
    /// </summary>
    public sealed class LegacyValidatorComponent : ValidatorComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111009");
    }

    public sealed class LegacyAssemblyComponent : AssemblyComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111010");
    }

    /// <summary>
    /// The export behavior comes entirely from AssemblyExportComponent.
    /// </summary>
    public sealed class LegacyAssemblyExportComponent : AssemblyExportComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111011");
    }

    public sealed class LegacyAssemblyAttachComponent : AssemblyAttachComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111012");
    }

    public sealed class LegacyMotorTypeComponent : MotorTypeComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111013");
    }

    /// <summary>
    /// Each wrapper uses a different GUID; two components sharing one would conflict when
    /// Grasshopper loads plug-in components.
    /// </summary>
    public sealed class LegacyVisualMaterialComponent : VisualMaterialComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111014");
    }

    public sealed class LegacyCollisionMatrixComponent : CollisionMatrixComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111015");
    }

    public sealed class LegacyMimicJointComponent : MimicJointComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111017");
    }

}

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Classes in these extra namespace blocks share the same RobotExporterGH.Components namespace
    /// as the ones above.
    /// </summary>
    public sealed class LegacyCollisionFilterComponent : CollisionFilterComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Numbered GUIDs are not in declaration order, so check every existing value before adding
        /// another wrapper to avoid a duplicate.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111006");
    }
}

namespace RobotExporterGH.Components
{
    public sealed class LegacyJointCalibrationComponent : JointCalibrationComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111016");
    }

    /// <summary>
    /// Wraps LinkDynamicsOverrideComponent the same way as the wrappers above.
    /// </summary>
    public sealed class LegacyLinkDynamicsOverrideComponent : LinkDynamicsOverrideComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111018");
    }

    public sealed class LegacyTransmissionComponent : TransmissionComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111020");
    }

}

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Old files that reference this GUID get the current drive safety behavior.
    /// </summary>
    public sealed class LegacyDriveSafetyComponent : DriveSafetyComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111021");
    }
}

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Wraps NamedFrameComponent with a hidden exposure and a fixed GUID.
    /// </summary>
    public sealed class LegacyNamedFrameComponent : NamedFrameComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("11111111-1111-1111-1111-111111111022");
    }
}

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Same pattern, with the getter written on one line.
    /// </summary>
    public sealed class LegacyMaterialComponent : MaterialComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("11111111-1111-1111-1111-111111111001");
    }

    /// <summary>
    /// Old links saved under this GUID open as LinkEnhancedComponent with its current inputs and
    /// outputs.
    /// </summary>
    public sealed class LegacyLinkEnhancedComponent : LinkEnhancedComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("11111111-1111-1111-1111-111111111002");
    }
}
