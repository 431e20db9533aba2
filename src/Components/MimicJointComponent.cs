/*
 * Builds PhysX mimic relations, each tying a target revolute joint to a reference joint through
 * q_target + gearing * q_reference + offset = 0. SolveInstance reads six lists, walks the longest
 * one and pairs items by index through broadcast helpers, using defaults where a list is empty.
 * Each pair is checked in order for unwrapping, names, joint type and limits. The first failed
 * check reports an error and leaves that pair out. Pairs that pass become MimicJoint objects
 * carrying both joint names and a clone of the target, each with a matching info line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class MimicJointComponent : GH_Component
    {
        public MimicJointComponent()
            : base("Mimic Joint", "Mimic",
                "Create a PhysX mimic relationship between two existing revolute joints with limits.\n" +
                "PhysX uses q_target + gearing * q_reference + offset = 0.\n" +
                "Equivalent solved form: q_target = -(gearing * q_reference + offset).",
                "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // With this default, ResolveName gives mimic_0, mimic_1 and so on when more than one
            // relation is built, and plain "mimic" when only one is built.
            pManager.AddTextParameter("Name", "Name", "Optional mimic relation name", GH_ParamAccess.list, "mimic");
            pManager[0].Optional = true;
            pManager.AddGenericParameter("Target Joint", "Target", "Joint that receives PhysxMimicJointAPI", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reference Joint", "Reference", "Joint to mimic", GH_ParamAccess.list);
            // Worked example: gearing -1 with offset 0 and q_reference = 30 gives q_target = -(-30
            // + 0) = 30, so both joints move the same way. Gearing 1 would give -30 instead.
            pManager.AddNumberParameter("Gearing", "Gear", "PhysX gearing coefficient in q_target + gearing * q_reference + offset = 0.\n" +
                "For same-direction coupling in joint coordinates, this is usually -1, not +1.",
                GH_ParamAccess.list, 1.0);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Offset", "Offset", "PhysX mimic offset in joint units (degrees for revolute joints).\n" +
                "Equivalent solved form is q_target = -(gearing * q_reference + offset).",
                GH_ParamAccess.list, 0.0);
            pManager[4].Optional = true;
            pManager.AddBooleanParameter("Allow Target Motor", "AllowMotor", "If true, keep any authored motor drive on the mimic target joint. Default is false.", GH_ParamAccess.list, false);
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Mimic Joint", "Mimic", "Mimic joint relationship object (connect to Assembly)", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Mimic relationship information", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> names = new List<string>();
            List<object> targetObjects = new List<object>();
            List<object> referenceObjects = new List<object>();
            List<double> gearings = new List<double>();
            List<double> offsets = new List<double>();
            List<bool> allowMotor = new List<bool>();

            DA.GetDataList(0, names);
            DA.GetDataList(1, targetObjects);
            DA.GetDataList(2, referenceObjects);
            DA.GetDataList(3, gearings);
            DA.GetDataList(4, offsets);
            DA.GetDataList(5, allowMotor);

            // Only the two joint inputs are required to have items. The other lists fall back to
            // defaults through GetBroadcast.
            if (targetObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Target joint required");
                return;
            }

            if (referenceObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Reference joint required");
                return;
            }

            // With 1 target, 3 references and the other inputs left at their defaults, count is 3,
            // so the single target is paired with each reference in turn.
            int count = MaxCount(names.Count, targetObjects.Count, referenceObjects.Count, gearings.Count, offsets.Count, allowMotor.Count);
            List<MimicJoint> mimics = new List<MimicJoint>();
            List<string> infoLines = new List<string>();

            for (int i = 0; i < count; i++)
            {
                RobotJoint target = UnwrapJoint(GetBroadcast(targetObjects, i));
                RobotJoint reference = UnwrapJoint(GetBroadcast(referenceObjects, i));
                string name = ResolveName(names, i, count);
                double gearing = GetBroadcast(gearings, i, 1.0);
                double offset = GetBroadcast(offsets, i, 0.0);
                bool keepMotor = GetBroadcast(allowMotor, i, false);

                // Every failed check below skips its pair with continue, so mimics can end up with
                // fewer items than count.
                if (target == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid target joint at index {i}");
                    continue;
                }

                if (reference == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid reference joint at index {i}");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(target.Name))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Target joint at index {i} is missing a name");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(reference.Name))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Reference joint at index {i} is missing a name");
                    continue;
                }

                if (target.JointType != JointType.Revolute || reference.JointType != JointType.Revolute)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"PhysX mimic currently supports revolute joints only: {target.Name}, {reference.Name}");
                    continue;
                }

                // HasLimits is checked on both joints; a revolute joint without limits is rejected
                // even when the other joint has them.
                if (!target.HasLimits || !reference.HasLimits)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"PhysX mimic requires both revolute joints to have limits: {target.Name}, {reference.Name}");
                    continue;
                }

                // The joints are referenced by name, which is why blank names were rejected above.
                // The target also travels along as target.Clone() rather than as the input object
                // itself.
                MimicJoint mimic = new MimicJoint(name, target.Name, reference.Name)
                {
                    TargetJointDefinition = target.Clone(),
                    Gearing = gearing,
                    Offset = offset,
                    AllowTargetMotor = keepMotor
                };
                mimics.Add(mimic);

                // Gearing and offset print with three decimals, e.g. gearing -1 as -1.000, in both
                // the equation form and the solved form.
                infoLines.Add(
                    $"Mimic: {name}\n" +
                    $"  Target: {target.Name}\n" +
                    $"  Reference: {reference.Name}\n" +
                    $"  Keep Target Motor: {keepMotor}\n" +
                    $"  Equation: q_target + ({gearing:F3} * q_reference) + {offset:F3} = 0\n" +
                    $"  Solved: q_target = -(({gearing:F3} * q_reference) + {offset:F3})");
            }

            DA.SetDataList(0, mimics);
            DA.SetDataList(1, infoLines);
        }

        /// <summary>
        /// Accepts a RobotJoint either directly or inside a GH_ObjectWrapper; anything else, null
        /// included, yields null.
        /// </summary>
        private static RobotJoint UnwrapJoint(object obj)
        {
            if (obj is RobotJoint joint)
                return joint;
            return (obj as Grasshopper.Kernel.Types.GH_ObjectWrapper)?.Value as RobotJoint;
        }

        /// <summary>
        /// Returns the item at index, or the last item once index runs past the end. An empty or
        /// null list gives null, which UnwrapJoint then passes through.
        /// </summary>
        private static object GetBroadcast(List<object> list, int index)
        {
            if (list == null || list.Count == 0)
                return null;

            if (list.Count == 1)
                return list[0];

            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// Returns defaultValue only for an empty list. Gearing, Offset and AllowMotor carry
        /// persistent defaults, so these fallbacks apply only when such an input yields no items.
        /// </summary>
        private static T GetBroadcast<T>(List<T> list, int index, T defaultValue)
        {
            if (list == null || list.Count == 0)
                return defaultValue;

            if (list.Count == 1)
                return list[0];

            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// Returns the largest count, but never less than 1: counts 0, 2 and 5 give 5, and all
        /// zeros give 1.
        /// </summary>
        private static int MaxCount(params int[] counts)
        {
            int result = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                if (counts[i] > result)
                    result = counts[i];
            }
            return Math.Max(1, result);
        }

        /// <summary>
        /// Names ["a", "b"] with count 3 give a, b, b, so a list shorter than count repeats its
        /// last name. A single name gets an index suffix only when count is above 1, and an empty
        /// list yields mimic_0, mimic_1 and so on.
        /// </summary>
        private static string ResolveName(List<string> names, int index, int count)
        {
            if (names == null || names.Count == 0)
                return $"mimic_{index}";

            if (names.Count == 1 && count > 1)
                return $"{names[0]}_{index}";

            return names[Math.Min(index, names.Count - 1)];
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Icons.Mimic;

        /// <summary>
        /// Grasshopper matches saved definitions to the component through this value, so it has to
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("FA553C73-199C-4743-9B04-389154B2F016");
    }
}
