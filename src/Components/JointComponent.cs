/*
 * Builds robot joint objects for a USD export from parallel input lists, each joint tying a parent
 * link to a child link at a plane. SolveInstance reads every input, stops if any of the five
 * required lists is empty, and then loops to the longest list length, repeating the last item of
 * any shorter list. Each pass merges joint-type defaults with the limit and friction overrides and
 * an optional motor, which is passed through the one transmission input. It emits the joint, a
 * rebuilt child link carrying the parent name, an info text, and the parent link.
 * BeforeSolveInstance clears the preview state that SolveInstance fills and DrawViewportWires
 * draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Component to create a joint connection between two links
    /// </summary>
    public class JointComponent : GH_Component
    {
        /// <summary>
        /// Valid joint frames gathered during the current solution, drawn as axis triads while the
        /// component is selected.
        /// </summary>
        private readonly List<Plane> _previewFrames = new List<Plane>();
        /// <summary>
        /// Union of small cubes around every previewed frame origin, exposed as ClippingBox so the
        /// viewport does not clip the drawn axes.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;
        /// <summary>
        /// Axis length for the preview triads, also used as the half-size of each cube added to
        /// _previewBox; SolveInstance sets it back to 0.2 on every run.
        /// </summary>
        private double _previewAxisLength = 0.2;

        public JointComponent()
            : base("Joint", "Joint",
                "Create a joint connection between two robot links.\n" +
                "Supports revolute (rotating), prismatic (sliding), and fixed joints.",
                "Armature", "USD Export")
        {
        }

        /// <summary>
        /// SolveInstance reads inputs by index 0 to 12 and each Optional flag is set by index right
        /// after its parameter, so adding or reordering inputs must keep all three in step.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Joint name (e.g., 'shoulder_joint', 'wheel_joint')",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Parent Link", "Parent", "Parent link object (from Link component)",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Child Link", "Child", "Child link object (from Link component)",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Joint Type", "Type", "Joint type configuration from Joint Type Library component",
                GH_ParamAccess.list);
            pManager.AddPlaneParameter("Joint Frame", "Frame", "Plane at joint location (origin = joint position, Z-axis = motion axis)",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Pose", "Pose", "Joint pose value (degrees for revolute, meters for prismatic)",
                GH_ParamAccess.list);
            pManager[5].Optional = true;
            pManager.AddGenericParameter("Motor", "Motor", "USD drive configuration from Joint Drive Library component (optional)",
                GH_ParamAccess.list);
            pManager[6].Optional = true;
            pManager.AddNumberParameter("Lower Limit", "Lower", "Override lower limit (degrees for revolute, meters for prismatic)",
                GH_ParamAccess.list);
            pManager[7].Optional = true;
            pManager.AddNumberParameter("Upper Limit", "Upper", "Override upper limit (degrees for revolute, meters for prismatic)",
                GH_ParamAccess.list);
            pManager[8].Optional = true;
            pManager.AddBooleanParameter("Use Limits", "Limits", "Enable joint limits (if false, limits are omitted)",
                GH_ParamAccess.list);
            pManager[9].Optional = true;
            pManager.AddNumberParameter("Joint Friction", "Friction",
                "Passive joint friction override in N*m for revolute joints (optional)",
                GH_ParamAccess.list);
            pManager[10].Optional = true;
            // Transmission and Safety use item access, unlike the list inputs, so within one solve
            // a single transmission and safety profile is shared by every joint in the batch.
            pManager.AddGenericParameter(
                "Transmission", "Trans",
                "Optional Transmission preset (gearbox / belt / harmonic). When attached,\n" +
                "the motor's drive parameters are reflected to the joint output side.",
                GH_ParamAccess.item);
            pManager[11].Optional = true;
            pManager.AddGenericParameter(
                "Safety Profile", "Safety",
                "Optional Drive Safety Profile (accel / jerk caps + soft stops).\n" +
                "Authored as USD metadata for Isaac Lab safety filters.",
                GH_ParamAccess.item);
            pManager[12].Optional = true;
        }

        /// <summary>
        /// Output indices 0 to 3 here must match the SetDataList calls at the end of SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Joint", "Joint", "Joint object (connect to Assembler)",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Child Link", "ChildOut", "Updated child link with parent reference",
                GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Joint information",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Parent Link", "ParentOut", "Parent link object",
                GH_ParamAccess.list);
        }

        /// <summary>
        /// Clearing here rather than inside SolveInstance lets frames from several SolveInstance
        /// calls in one solution, such as one per data-tree branch, accumulate into a single
        /// preview.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _previewFrames.Clear();
            _previewBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inNames = new List<string>();
            var inParents = new List<object>();
            var inChildren = new List<object>();
            var inTypeObjects = new List<object>();
            var inFrames = new List<Plane>();
            var inPoseValues = new List<double>();
            var inMotors = new List<object>();
            var inLowerLimits = new List<double>();
            var inUpperLimits = new List<double>();
            var inUseLimits = new List<bool>();
            var inJointFriction = new List<double>();
            DA.GetDataList(0, inNames);
            DA.GetDataList(1, inParents);
            DA.GetDataList(2, inChildren);
            DA.GetDataList(3, inTypeObjects);
            DA.GetDataList(4, inFrames);
            DA.GetDataList(5, inPoseValues);
            DA.GetDataList(6, inMotors);
            DA.GetDataList(7, inLowerLimits);
            DA.GetDataList(8, inUpperLimits);
            DA.GetDataList(9, inUseLimits);
            DA.GetDataList(10, inJointFriction);

            // When the optional item inputs are unconnected these stay null, and the unwrap
            // helpers then return null, meaning no transmission or safety profile.
            object batchedTransObj = null;
            object batchedSafetyObj = null;
            DA.GetData(11, ref batchedTransObj);
            DA.GetData(12, ref batchedSafetyObj);
            var batchedTransmission = UnwrapTransmission(batchedTransObj);
            var batchedSafety = UnwrapSafety(batchedSafetyObj);

            // Only the five required lists are checked; the optional lists may be empty and are
            // handled by the broadcast helpers below.
            if (inNames.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Joint name required");
                return;
            }
            if (inParents.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parent link required");
                return;
            }
            if (inChildren.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Child link required");
                return;
            }
            if (inTypeObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Joint type required");
                return;
            }
            if (inFrames.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Joint frame required");
                return;
            }

            // Example: 1 name, 3 parents and 2 frames give count 3, so three joints are attempted.
            int count = MaxCount(inNames.Count, inParents.Count, inChildren.Count, inTypeObjects.Count,
                inFrames.Count, inPoseValues.Count, inMotors.Count, inLowerLimits.Count, inUpperLimits.Count,
                inUseLimits.Count, inJointFriction.Count);

            var joints = new List<RobotJoint>();
            var childLinks = new List<RobotLink>();
            var infoList = new List<string>();
            var parentLinks = new List<RobotLink>();
            // Case-insensitive, so parents named "Base" and "base" count as one, and only the
            // first one met is output.
            var parentNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            _previewAxisLength = 0.2;

            for (int i = 0; i < count; i++)
            {
                // A single name with a batch of 3, such as "wheel", becomes wheel_0, wheel_1 and
                // wheel_2 so the joints stay distinct.
                string name = ResolveName(inNames, i, count);
                object parentObj = GetBroadcast(inParents, i);
                object childObj = GetBroadcast(inChildren, i);
                object typeObj = GetBroadcast(inTypeObjects, i);
                // With 2 frames and count 3, index 2 reuses frames[1], the last one.
                Plane jointFrame = GetBroadcast(inFrames, i);
                // Pose falls back to 0 when the input is unconnected.
                double poseValue = GetBroadcast(inPoseValues, i, 0.0);
                object motorObj = GetBroadcast(inMotors, i);
                // The Try form separates "not supplied" from a real value, so an override of 0
                // still replaces the type's limit.
                bool hasLowerOverride = TryGetBroadcast(inLowerLimits, i, out double lowerOverride);
                bool hasUpperOverride = TryGetBroadcast(inUpperLimits, i, out double upperOverride);
                bool hasUseLimits = TryGetBroadcast(inUseLimits, i, out bool useLimitsInput);
                bool hasFriction = TryGetBroadcast(inJointFriction, i, out double userFriction);

                // An invalid frame skips the whole joint, so the outputs become shorter than count
                // and their indices no longer match the input indices.
                if (!jointFrame.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Joint frame invalid at index {i}");
                    continue;
                }

                // Preview is recorded before the link and type checks, so a frame whose joint is
                // rejected further down is still drawn.
                _previewFrames.Add(jointFrame);
                var previewDelta = new Vector3d(_previewAxisLength, _previewAxisLength, _previewAxisLength);
                // Example: origin (1,0,0) with length 0.2 adds the box from (0.8,-0.2,-0.2) to
                // (1.2,0.2,0.2); the first union into the empty box simply takes that box.
                _previewBox.Union(new BoundingBox(jointFrame.Origin - previewDelta, jointFrame.Origin + previewDelta));

                var parent = UnwrapRobotLink(parentObj);
                var child = UnwrapRobotLink(childObj);

                if (parent == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Invalid parent link object at index {i}. Expected RobotLink, got {DescribeObject(parentObj)}");
                    continue;
                }
                if (child == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Invalid child link object at index {i}. Expected RobotLink, got {DescribeObject(childObj)}");
                    continue;
                }

                // The type is accepted either as a JointTypeConfig directly or wrapped in a
                // GH_ObjectWrapper; anything else is rejected for this index.
                JointTypeConfig typeConfig = typeObj as JointTypeConfig;
                if (typeConfig == null)
                {
                    var typeWrapper = typeObj as GH_ObjectWrapper;
                    if (typeWrapper != null)
                    {
                        typeConfig = typeWrapper.Value as JointTypeConfig;
                    }
                }
                if (typeConfig == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Joint type must be from Joint Type Library component at index {i}");
                    continue;
                }

                JointType jointType = typeConfig.JointType;
                double lowerLimit = typeConfig.LowerLimit;
                double upperLimit = typeConfig.UpperLimit;
                double stiffness = typeConfig.Stiffness;
                double damping = typeConfig.Damping;
                double maxForce = typeConfig.MaxForce;
                string units = typeConfig.Units;
                string typeName = typeConfig.Name;
                // Fixed joints never carry limits, whatever the type config or the Use Limits
                // input says.
                bool hasLimits = typeConfig.HasLimits && jointType != JointType.Fixed;

                // Each override replaces its bound on its own; the units text still comes from the
                // type config.
                if (hasLowerOverride)
                {
                    lowerLimit = lowerOverride;
                }
                if (hasUpperOverride)
                {
                    upperLimit = upperOverride;
                }
                if (hasUseLimits)
                {
                    hasLimits = useLimitsInput && jointType != JointType.Fixed;
                }

                // The transmission is applied only when a motor is present, and its result
                // replaces the motor, so the joint and the info text show the reflected values.
                MotorConfig motor = UnwrapMotor(motorObj);
                if (batchedTransmission != null && motor != null)
                {
                    motor = batchedTransmission.Apply(motor);
                }
                double maxVelocity = 0;

                // The motor's MaxForce always replaces the type value, even when it is zero, while
                // stiffness and damping replace the type values only when positive; without a
                // motor, max velocity stays 0.
                if (motor != null)
                {
                    maxForce = motor.MaxForce;
                    if (motor.Stiffness > 0)
                        stiffness = motor.Stiffness;
                    if (motor.Damping > 0)
                        damping = motor.Damping;
                    maxVelocity = motor.MaxVelocity;
                }

                // The type's friction default applies only to revolute joints without a motor, but
                // a user override applies to any joint type and wins; negative values are clamped,
                // so -2 becomes 0.
                double jointFriction = 0.0;
                if (jointType == JointType.Revolute && motor == null)
                {
                    jointFriction = Math.Max(0.0, typeConfig.JointFriction);
                }
                if (hasFriction)
                {
                    jointFriction = Math.Max(0.0, userFriction);
                }

                // A positive damping already set on the child link is kept; otherwise the type's
                // child damping is used, clamped to be non-negative.
                double childDamping = child.AngularDamping > 0
                    ? child.AngularDamping
                    : Math.Max(0.0, typeConfig.ChildAngularDamping);

                // Transmission and Safety are stored even when no motor was given.
                var robotJoint = new RobotJoint(name, jointType)
                {
                    ParentLink = parent.Name,
                    ChildLink = child.Name,
                    Origin = RobotJoint.PlaneToOrigin(jointFrame),
                    Axis = RobotJoint.PlaneToAxis(jointFrame),
                    PoseValue = poseValue,
                    Motor = motor,
                    LowerLimit = lowerLimit,
                    UpperLimit = upperLimit,
                    HasLimits = hasLimits,
                    Stiffness = stiffness,
                    Damping = damping,
                    MaxForce = maxForce,
                    MaxVelocity = maxVelocity,
                    JointFriction = jointFriction,
                    Transmission = batchedTransmission,
                    Safety = batchedSafety
                };

                // A new RobotLink is assembled from the child's properties instead of changing the
                // input child object; only AngularDamping and Parent differ from the input.
                var childLink = new RobotLink(child.Name)
                {
                    VisualMesh = child.VisualMesh,
                    CollisionMesh = child.CollisionMesh,
                    VisualMeshRhino = child.VisualMeshRhino,
                    CollisionMeshRhino = child.CollisionMeshRhino,
                    Mass = child.Mass,
                    Volume = child.Volume,
                    MassIsExplicit = child.MassIsExplicit,
                    CenterOfMass = child.CenterOfMass,
                    DiagonalInertia = child.DiagonalInertia,
                    InertiaFull = child.InertiaFull,
                    IsStatic = child.IsStatic,
                    CollisionFidelity = child.CollisionFidelity,
                    AngularDamping = childDamping,
                    Transform = child.Transform,
                    Parent = parent.Name,
                    MaterialProperties = child.MaterialProperties,
                    VisualMaterial = child.VisualMaterial
                };

                string info = $"Joint: {name}\n";
                info += $"  Type: {jointType}";
                if (!string.IsNullOrEmpty(typeName))
                    info += $" ({typeName})";
                info += "\n";
                info += $"  Parent: {parent.Name}\n";
                info += $"  Child: {child.Name}\n";
                // Origin and Axis come from the frame through the RobotJoint helpers and are shown
                // to three decimals, for example 0.1234 as 0.123.
                info += $"  Origin: ({robotJoint.Origin[0]:F3}, {robotJoint.Origin[1]:F3}, {robotJoint.Origin[2]:F3})\n";
                info += $"  Axis: ({robotJoint.Axis[0]:F3}, {robotJoint.Axis[1]:F3}, {robotJoint.Axis[2]:F3})\n";
                if (jointType != JointType.Fixed)
                {
                    // Prismatic poses are reported in meters and all other non-fixed types in
                    // degrees, matching the Pose input description.
                    string poseUnits = jointType == JointType.Prismatic ? "meters" : "degrees";
                    info += $"  Pose: {poseValue:F3} {poseUnits}\n";
                }
                // Joint friction is listed only when there is no drive, matching when the type
                // default applies above, though a user friction override on a driven joint is not
                // shown.
                if (robotJoint.Motor != null)
                {
                    info += $"  Drive: {robotJoint.Motor.Name} ({robotJoint.Motor.MotorType})\n";
                }
                else if (robotJoint.JointType == JointType.Revolute && robotJoint.JointFriction > 0)
                {
                    info += $"  Joint Friction: {robotJoint.JointFriction:F3} N*m\n";
                }
                if (childLink.AngularDamping > 0)
                {
                    info += $"  Child Angular Damping: {childLink.AngularDamping:F2}\n";
                }
                if (jointType != JointType.Fixed)
                {
                    if (hasLimits)
                    {
                        // Limits print with one decimal, so -45 shows as -45.0, followed by the
                        // type's units when it has any.
                        info += $"  Limits: [{lowerLimit:F1}, {upperLimit:F1}]";
                        if (!string.IsNullOrEmpty(units))
                            info += $" {units}";
                        info += "\n";
                    }
                    else
                    {
                        info += "  Limits: none\n";
                    }
                    // Scientific format with two decimals, so a stiffness of 1000 prints as
                    // 1.00E+003.
                    info += $"  Stiffness: {stiffness:E2}\n";
                    info += $"  Damping: {damping:E2}\n";
                    info += $"  Max Force: {maxForce:F0}\n";
                }

                joints.Add(robotJoint);
                childLinks.Add(childLink);
                infoList.Add(info);
                // HashSet.Add returns false for a name already seen, which keeps duplicate parents
                // out of the parent output.
                if (parentNames.Add(parent.Name))
                {
                    parentLinks.Add(parent);
                }
            }

            // Joints, child links and info stay index-aligned with each other, but the
            // de-duplicated parent list does not line up with them.
            DA.SetDataList(0, joints);
            DA.SetDataList(1, childLinks);
            DA.SetDataList(2, infoList);
            DA.SetDataList(3, parentLinks);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override BoundingBox ClippingBox => _previewBox;

        /// <summary>
        /// Draws only while the component is selected: X in red, Y in green and Z, the motion axis,
        /// in blue, each _previewAxisLength long, with a white point at the origin.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (!Attributes.Selected || _previewFrames.Count == 0)
                return;

            foreach (var frame in _previewFrames)
            {
                if (!frame.IsValid)
                    continue;

                var origin = frame.Origin;
                var xTip = frame.XAxis * _previewAxisLength;
                var yTip = frame.YAxis * _previewAxisLength;
                var zTip = frame.ZAxis * _previewAxisLength;

                args.Display.DrawLine(origin, origin + xTip, Color.Red, 2);
                args.Display.DrawLine(origin, origin + yTip, Color.Green, 2);
                args.Display.DrawLine(origin, origin + zTip, Color.Blue, 2);
                args.Display.DrawPoint(origin, Rhino.Display.PointStyle.ControlPoint, 4, Color.White);
            }
        }

        protected override Bitmap Icon => Icons.Joint;

        public override Guid ComponentGuid => new Guid("0E8A44BB-E5D1-4A74-B285-3EEE72C286C3");

        /// <summary>
        /// Accepts a raw MotorConfig or one inside a GH_ObjectWrapper; any other value, including
        /// null, yields null, which SolveInstance treats as no motor.
        /// </summary>
        private static MotorConfig UnwrapMotor(object obj)
        {
            var motor = obj as MotorConfig;
            if (motor != null) return motor;
            var wrapper = obj as GH_ObjectWrapper;
            if (wrapper != null) return wrapper.Value as MotorConfig;
            return null;
        }

        /// <summary>
        /// Same raw-or-wrapped unwrapping as UnwrapMotor, for the single Transmission input; null
        /// means no transmission is applied.
        /// </summary>
        private static Transmission UnwrapTransmission(object obj)
        {
            var t = obj as Transmission;
            if (t != null) return t;
            var wrapper = obj as GH_ObjectWrapper;
            if (wrapper != null) return wrapper.Value as Transmission;
            return null;
        }

        /// <summary>
        /// Same raw-or-wrapped unwrapping for the DriveSafetyProfile; null leaves the joint without
        /// a safety profile.
        /// </summary>
        private static DriveSafetyProfile UnwrapSafety(object obj)
        {
            var s = obj as DriveSafetyProfile;
            if (s != null) return s;
            var wrapper = obj as GH_ObjectWrapper;
            if (wrapper != null) return wrapper.Value as DriveSafetyProfile;
            return null;
        }

        /// <summary>
        /// Returns null for anything but a RobotLink, raw or wrapped, which SolveInstance reports
        /// as an invalid link at that index.
        /// </summary>
        private static RobotLink UnwrapRobotLink(object obj)
        {
            var link = obj as RobotLink;
            if (link != null) return link;
            var wrapper = obj as GH_ObjectWrapper;
            if (wrapper != null) return wrapper.Value as RobotLink;
            return null;
        }

        /// <summary>
        /// Reports the type name inside a wrapper rather than "GH_ObjectWrapper", so error messages
        /// show what was actually connected.
        /// </summary>
        private static string DescribeObject(object obj)
        {
            var wrapper = obj as GH_ObjectWrapper;
            if (wrapper != null)
                return wrapper.Value?.GetType().Name ?? "null";
            return obj?.GetType().Name ?? "null";
        }

        /// <summary>
        /// Returns the largest count, never below 1, so the loop runs at least once even when every
        /// count is 0.
        /// </summary>
        private static int MaxCount(params int[] counts)
        {
            int max = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                if (counts[i] > max)
                    max = counts[i];
            }
            return Math.Max(1, max);
        }

        /// <summary>
        /// Broadcast rule: an empty list yields default, and an index past the end reuses the last
        /// item, so [a, b] at index 5 gives b; the single-item branch gives the same result as the
        /// general case.
        /// </summary>
        private static T GetBroadcast<T>(List<T> list, int index)
        {
            if (list == null || list.Count == 0)
                return default;
            if (list.Count == 1)
                return list[0];
            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// Same broadcast rule, but an empty list returns the caller's fallback instead of default.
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
        /// Same broadcast rule, returning false only for a null or empty list so callers can tell
        /// an unsupplied input from a supplied default-like value.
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

        /// <summary>
        /// With several names but fewer than count, the last name repeats unsuffixed, so ["a", "b"]
        /// with count 3 gives a, b, b; only a single name gets index suffixes.
        /// </summary>
        private static string ResolveName(List<string> names, int index, int count)
        {
            if (names == null || names.Count == 0)
                return $"joint_{index}";
            if (names.Count == 1 && count > 1)
                return $"{names[0]}_{index}";
            return names[Math.Min(index, names.Count - 1)];
        }
    }
}
