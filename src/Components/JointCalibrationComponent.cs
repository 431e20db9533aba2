/*
 * Copies each incoming joint, then writes a calibration offset and, when one is supplied, a home
 * position onto the copy, so the input joints keep their values. SolveInstance walks the longest
 * of its three input lists and pairs items by index through the broadcast helpers. A list with
 * only one item, or one shorter than the rest, keeps reusing its last item. CloneJoint runs before
 * any property is set, and BuildInfo then reports what the copy holds, so each output joint gets a
 * matching info line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class JointCalibrationComponent : GH_Component
    {
        public JointCalibrationComponent()
            : base("Joint Calibration", "JointCal",
                "Add calibration offset and optional home position metadata to joints.\n" +
                "This is additive and only affects joints passed through this component.",
                "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Joint", "Joint", "Joint object from Joint component", GH_ParamAccess.list);
            // This optional input has a default of 0.0, so an unconnected Offset still yields one
            // value. That value is broadcast and replaces any offset the incoming joints already
            // hold with 0.
            pManager.AddNumberParameter("Calibration Offset", "Offset", "Offset added to authored joint limits and home target, in degrees for revolute or meters for prismatic", GH_ParamAccess.list, 0.0);
            pManager[1].Optional = true;
            // There is no default here, so an unconnected Home list stays empty and each copy
            // keeps its home position and pose.
            pManager.AddNumberParameter("Home Position", "Home", "Optional exported home/target position, in degrees for revolute or meters for prismatic", GH_ParamAccess.list);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Joint", "Joint", "Updated joint object", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Calibration summary", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> jointObjects = new List<object>();
            List<double> offsets = new List<double>();
            List<double> homePositions = new List<double>();

            if (!DA.GetDataList(0, jointObjects) || jointObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one joint is required");
                return;
            }

            DA.GetDataList(1, offsets);
            DA.GetDataList(2, homePositions);

            List<RobotJoint> outputJoints = new List<RobotJoint>();
            List<string> infoLines = new List<string>();

            // The loop runs to the longest list, so extra values produce extra outputs: 2 joints
            // with 4 home values give 4 joints, and indices 2 and 3 reuse the second joint.
            int count = Math.Max(jointObjects.Count, Math.Max(offsets.Count, homePositions.Count));
            count = Math.Max(1, count);

            for (int i = 0; i < count; i++)
            {
                // A joint that cannot be unwrapped is reported and skipped, so the outputs can
                // hold fewer items than count and then no longer line up by index with the inputs.
                RobotJoint joint = UnwrapJoint(GetBroadcast(jointObjects, i));
                if (joint == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid joint at index {i}");
                    continue;
                }

                RobotJoint calibrated = CloneJoint(joint);

                if (TryGetBroadcast(offsets, i, out double offset))
                {
                    calibrated.CalibrationOffset = offset;
                }

                if (TryGetBroadcast(homePositions, i, out double home))
                {
                    calibrated.HomePosition = home;
                    // PoseValue is set to the same value, so the copy's pose equals its home
                    // position.
                    calibrated.PoseValue = home;
                }

                outputJoints.Add(calibrated);
                infoLines.Add(BuildInfo(calibrated));
            }

            DA.SetDataList(0, outputJoints);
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
        /// The Origin and Axis arrays are copied, so writes to them don't reach the input joint.
        /// Every other property is assigned as-is, so any reference-type value among them stays
        /// shared with the input.
        /// </summary>
        private static RobotJoint CloneJoint(RobotJoint joint)
        {
            return new RobotJoint(joint.Name, joint.JointType)
            {
                ParentLink = joint.ParentLink,
                ChildLink = joint.ChildLink,
                Origin = joint.Origin != null ? (double[])joint.Origin.Clone() : null,
                Axis = joint.Axis != null ? (double[])joint.Axis.Clone() : null,
                PoseValue = joint.PoseValue,
                Motor = joint.Motor,
                LowerLimit = joint.LowerLimit,
                UpperLimit = joint.UpperLimit,
                HasLimits = joint.HasLimits,
                Stiffness = joint.Stiffness,
                Damping = joint.Damping,
                MaxForce = joint.MaxForce,
                MaxVelocity = joint.MaxVelocity,
                Transmission = joint.Transmission,
                Safety = joint.Safety,
                CalibrationOffset = joint.CalibrationOffset,
                HomePosition = joint.HomePosition,
                JointFriction = joint.JointFriction
            };
        }

        private static string BuildInfo(RobotJoint joint)
        {
            // Every joint type other than Prismatic is labelled deg, and values print with three
            // decimals, e.g. 0.5 as 0.500.
            string unit = joint.JointType == JointType.Prismatic ? "m" : "deg";
            string info = $"Joint Calibration: {joint.Name}\n";
            info += $"  Offset: {joint.CalibrationOffset:F3} {unit}\n";
            if (joint.HomePosition.HasValue)
            {
                info += $"  Home: {joint.HomePosition.Value:F3} {unit}";
            }
            else
            {
                info += "  Home: unchanged";
            }
            return info;
        }

        /// <summary>
        /// Returns the item at index, or the last item once index runs past the end. A one-item
        /// list gives that item for every index, and an empty or null list gives null.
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
        /// Uses the same indexing as GetBroadcast, but the return value says whether the list had
        /// any item, so the caller can leave a property as copied when an input is empty.
        /// </summary>
        private static bool TryGetBroadcast<T>(List<T> list, int index, out T value)
        {
            value = default;
            if (list == null || list.Count == 0)
                return false;

            if (list.Count == 1)
            {
                value = list[0];
                return true;
            }

            value = list[Math.Min(index, list.Count - 1)];
            return true;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Icons.JointCalibration;

        /// <summary>
        /// Grasshopper matches saved definitions to the component through this value, so it has to
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("18FB650F-4E08-43B5-BCDE-950589B7F6F4");
    }
}
