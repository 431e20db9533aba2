/*
 * Joins a parent robot assembly, or a lone link, to one or more child assemblies or links, adding
 * one joint per child from a named parent link to a named child link at a given plane.
 * SolveInstance copies the parent into a new assembly and then handles each child in turn. It can
 * clone the child with a per-instance name prefix, merges it, and builds a RobotJoint from the
 * joint type config plus per-index pose, name, motor and limit inputs. List inputs are matched to
 * children by index through GetItemOrDefault, which repeats single-item lists. BuildPreview then
 * walks the link/joint tree from root links and fills the shared _previewMeshes and _previewBox.
 * BeforeSolveInstance empties both, and DrawViewportMeshes draws them only while the component is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class AssemblyAttachComponent : GH_Component
    {
        /// <summary>
        /// Transformed duplicates of link visual meshes, added by AddPreviewMesh during
        /// BuildPreview and drawn by DrawViewportMeshes.
        /// </summary>
        private readonly List<Mesh> _previewMeshes = new List<Mesh>();
        /// <summary>
        /// Grows by union with each preview mesh's box and is reported as ClippingBox so the
        /// viewport does not clip the preview; reset to Empty before each solution.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;

        public AssemblyAttachComponent()
            : base("Assembly Attach", "Attach", "Attach two assemblies with a joint defined in the parent assembly frame.", "Armature", "USD Export") { }

        /// <summary>
        /// SolveInstance reads every input by position (0 to 12), and the Optional flags below are
        /// also set by position right after each add, so inserting or reordering inputs shifts all
        /// of these indices.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Parent Assembly/Link", "Parent", "Parent assembly object or a single Link (the assembly being attached from)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Child Assembly/Link", "Child", "Child assembly object(s) or single Link(s) (the assembly being attached to)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Parent Link", "ParentLink", "Link object or exact link name inside the Parent input to use as the attachment point", GH_ParamAccess.item);
            pManager.AddGenericParameter("Child Link", "ChildLink", "Link object(s) or exact link name(s) inside the Child input to use as the attachment point", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joint Type", "Type", "Joint type configuration from Joint Type Library component", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Joint Frame", "Frame", "Plane(s) at joint location (origin = joint position, Z-axis = motion axis) in the parent assembly frame", GH_ParamAccess.list);
            // A default of 0.0 means an unwired Pose gives every child a zero pose.
            pManager.AddNumberParameter("Pose", "Pose", "Joint pose value(s) (degrees for revolute, meters for prismatic)", GH_ParamAccess.list, 0.0);
            pManager[6].Optional = true;
            // The default "attach_joint" means that with nothing wired every child requests the
            // same joint name; only the uniqueness step under namespacing then tells them apart.
            pManager.AddTextParameter("Joint Name", "Name", "Joint name(s)", GH_ParamAccess.list, "attach_joint");
            pManager[7].Optional = true;
            pManager.AddGenericParameter("Motor", "Motor", "USD drive configuration(s) from Joint Drive Library component (optional)", GH_ParamAccess.list);
            pManager[8].Optional = true;
            // Defaults to true, so children are prefixed and attach joint names are made unique
            // unless the user turns it off.
            pManager.AddBooleanParameter("Namespace Child Instances", "Namespace", "Prefix each attached child assembly instance to avoid duplicate link/joint names when reusing the same assembly multiple times", GH_ParamAccess.item, true);
            pManager[9].Optional = true;
            pManager.AddNumberParameter("Lower Limit", "Lower", "Override lower limit (degrees for revolute, meters for prismatic)", GH_ParamAccess.list);
            pManager[10].Optional = true;
            pManager.AddNumberParameter("Upper Limit", "Upper", "Override upper limit (degrees for revolute, meters for prismatic)", GH_ParamAccess.list);
            pManager[11].Optional = true;
            pManager.AddBooleanParameter("Use Limits", "Limits", "Enable joint limits (if false, limits are omitted)", GH_ParamAccess.list);
            pManager[12].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Assembly", "Assembly", "Combined assembly with attach joint", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Attachment info", GH_ParamAccess.item);
            pManager.AddGenericParameter("Parent Link", "ParentLink", "Resolved parent link used for attachment (pass-through for cleaner graphs)", GH_ParamAccess.item);
            pManager.AddTextParameter("Parent Link Name", "ParentName", "Resolved parent link name", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // Grasshopper calls this once per solution before any SolveInstance iterations, so
            // meshes from every iteration of one solution accumulate and are drawn together.
            _previewMeshes.Clear();
            _previewBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object parentObj = null;
            object parentLinkObj = null;
            var childObjs = new List<object>();
            var childLinkObjs = new List<object>();
            var jointFrames = new List<Plane>();
            var poseValues = new List<double>();
            var jointNames = new List<string>();
            var motorObjs = new List<object>();
            var lowerLimits = new List<double>();
            var upperLimits = new List<double>();
            var useLimits = new List<bool>();
            bool namespaceChildren = true;

            // Inputs 0 to 4 are required and checked in order; the first failure adds a warning
            // and returns without setting any output.
            if (!DA.GetData(0, ref parentObj) || parentObj == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Parent assembly required");
                return;
            }

            if (!DA.GetDataList(1, childObjs) || childObjs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Child assembly required");
                return;
            }

            // A null parent link object gets past this check, but ResolveLinkName then returns
            // null and the name check below stops the solve.
            if (!DA.GetData(2, ref parentLinkObj))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Parent link input required");
                return;
            }

            if (!DA.GetDataList(3, childLinkObjs) || childLinkObjs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Child link input required");
                return;
            }

            object jointConfigObj = null;

            if (!DA.GetData(4, ref jointConfigObj) || jointConfigObj == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Joint type required");
                return;
            }

            // The remaining inputs are optional; if one is absent its list stays empty and
            // namespaceChildren keeps its true default, which the per-child lookups below treat as
            // "use the fallback".
            DA.GetDataList(5, jointFrames);
            DA.GetDataList(6, poseValues);
            DA.GetDataList(7, jointNames);
            DA.GetDataList(8, motorObjs);
            DA.GetData(9, ref namespaceChildren);
            DA.GetDataList(10, lowerLimits);
            DA.GetDataList(11, upperLimits);
            DA.GetDataList(12, useLimits);

            // An assembly is tried first; otherwise a single link is wrapped into a new assembly
            // named "ParentAssembly".
            RobotAssembly parent = UnwrapAssembly(parentObj) ?? WrapSingleLink(parentObj, "Parent");
            if (parent == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid assembly input");
                return;
            }

            string parentLinkName = ResolveLinkName(parentLinkObj);
            if (string.IsNullOrWhiteSpace(parentLinkName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Parent link name required");
                return;
            }

            // The config may arrive as the object itself or boxed in a GH_ObjectWrapper, so both
            // forms are accepted.
            JointTypeConfig config = jointConfigObj as JointTypeConfig;
            if (config == null && jointConfigObj is GH_ObjectWrapper wrapper)
            {
                config = wrapper.Value as JointTypeConfig;
            }

            if (config == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Joint type must be from Joint Type Library component");
                return;
            }

            // The result is a new assembly named after the parent, and the parent is merged into
            // it, so the child merges and attach joints below go into result's own collections.
            RobotAssembly result = new RobotAssembly(parent.Name);
            result.Merge(parent);
            // The link is looked up case-insensitively in the merged result; if absent, a Link
            // input is still passed through as-is, while an unmatched name string yields null.
            RobotLink parentAttachLink = FindLinkByName(result, parentLinkName) ?? UnwrapLink(parentLinkObj);
            // A missing parent link is only a Remark: the joints below still refer to
            // parentLinkName, so the output can name a link that does not exist.
            if (!HasLinkName(result, parentLinkName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Parent link not found: " + parentLinkName);
            }

            List<string> info = new List<string>();
            // Each child is handled on its own; any check that fails adds a Remark and skips that
            // child before its merge, so nothing of it reaches the result.
            for (int i = 0; i < childObjs.Count; i++)
            {
                object childObject = childObjs[i];
                // Single-link children are wrapped with a 1-based label, for example index 1 gives
                // "Child2Assembly".
                RobotAssembly child = UnwrapAssembly(childObject) ?? WrapSingleLink(childObject, string.Format("Child{0}", i + 1));
                if (child == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format("Invalid child assembly at index {0}", i));
                    continue;
                }

                // One child link entry is reused for every child; with 3 children and 2 entries,
                // index 2 gets null and that child is skipped.
                string childLinkName = ResolveLinkName(GetItemOrDefault(childLinkObjs, i, null));
                if (string.IsNullOrWhiteSpace(childLinkName))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format("Child link name required at index {0}", i));
                    continue;
                }

                // With no frames wired the fallback Plane.Unset is invalid, so in practice a frame
                // is required for each child or one is broadcast to all.
                Plane frame = GetItemOrDefault(jointFrames, i, Plane.Unset);
                if (!frame.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format("Joint frame required at index {0}", i));
                    continue;
                }

                double pose = GetItemOrDefault(poseValues, i, 0.0);
                // The fallback name is 1-based, so the first child falls back to "attach_joint_1".
                string fallbackName = string.Format("attach_joint_{0}", i + 1);
                string requestedJointName = GetItemOrDefault(jointNames, i, fallbackName);
                string sanitizedJointName = SanitizeAttachJointName(requestedJointName, fallbackName);
                object motorObj = GetItemOrDefault(motorObjs, i, null);
                // An override list is consulted only when it has items; past its end a single
                // value is repeated, while a longer list falls back to the config's limit.
                double lowerOverride = lowerLimits.Count > 0 ? GetItemOrDefault(lowerLimits, i, config.LowerLimit) : config.LowerLimit;
                double upperOverride = upperLimits.Count > 0 ? GetItemOrDefault(upperLimits, i, config.UpperLimit) : config.UpperLimit;
                // Fixed joints never get limits; Use Limits can switch limits on or off for other
                // joint types but cannot enable them for Fixed.
                bool limitsEnabled = config.HasLimits && config.JointType != JointType.Fixed;
                if (useLimits.Count > 0)
                {
                    limitsEnabled = GetItemOrDefault(useLimits, i, limitsEnabled) && config.JointType != JointType.Fixed;
                }

                // Example: a child named "Arm-A" at index 0 gets prefix "Arm_A_1_", and every
                // link, joint, mimic, sensor, filter and frame name in its clone gets that prefix.
                string instancePrefix = namespaceChildren ? BuildInstancePrefix(child, i) : string.Empty;
                // Without namespacing, the child is merged unchanged, so attaching the same
                // assembly twice duplicates link names; FindDuplicates reports these at the end.
                RobotAssembly childToMerge = namespaceChildren ? CloneAssemblyWithPrefix(child, instancePrefix) : child;
                result.Merge(childToMerge);

                // The Child Link input names the link as it is in the un-prefixed child, so the
                // prefix is added here to match the cloned names.
                string resolvedChildLinkName = namespaceChildren ? instancePrefix + childLinkName : childLinkName;
                // As with the parent, a missing child link is only a Remark and the joint is still
                // added.
                if (!HasLinkName(result, resolvedChildLinkName))
                {
                    string message = namespaceChildren
                        ? "Child link not found after attach namespacing: " + resolvedChildLinkName
                        : "Child link not found: " + resolvedChildLinkName;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, message);
                }

                // The name is checked case-insensitively against every joint already in result,
                // both merged ones and earlier attach joints. Without namespacing the sanitized
                // name is used even if it repeats.
                string jointName = namespaceChildren
                    ? EnsureUniqueJointName(result, sanitizedJointName)
                    : sanitizedJointName;

                // Reports only a real change of text; sanitizing never changes letter case, so the
                // case-insensitive compare misses nothing.
                if (!string.Equals(sanitizedJointName, requestedJointName, StringComparison.OrdinalIgnoreCase))
                {
                    info.Add("Sanitized attach joint '" + requestedJointName + "' to '" + sanitizedJointName + "' for export-safe naming.");
                }

                if (namespaceChildren && !string.Equals(jointName, sanitizedJointName, StringComparison.OrdinalIgnoreCase))
                {
                    info.Add("Renamed attach joint '" + sanitizedJointName + "' to '" + jointName + "' to avoid a duplicate.");
                }

                // A motor, when given, provides MaxForce; otherwise the joint type config's
                // MaxForce is used.
                MotorConfig motor = UnwrapMotor(motorObj);
                double maxForce = motor != null ? motor.MaxForce : config.MaxForce;
                // Origin and Axis come from the frame plane through RobotJoint's helpers;
                // PoseValue is kept in the input units, degrees for revolute and meters for
                // prismatic.
                RobotJoint joint = new RobotJoint(jointName, config.JointType)
                {
                    ParentLink = parentLinkName,
                    ChildLink = resolvedChildLinkName,
                    Origin = RobotJoint.PlaneToOrigin(frame),
                    Axis = RobotJoint.PlaneToAxis(frame),
                    PoseValue = pose,
                    Motor = motor,
                    LowerLimit = lowerOverride,
                    UpperLimit = upperOverride,
                    HasLimits = limitsEnabled,
                    Stiffness = config.Stiffness,
                    Damping = config.Damping,
                    MaxForce = maxForce
                };

                result.Joints.Add(joint);

                // Example: a revolute joint with limits -90 and 90 gives " limits [-90.000,
                // 90.000]"; a fixed joint adds no limit text.
                string limitsDescription = joint.JointType != JointType.Fixed
                    ? (limitsEnabled ? string.Format(" limits [{0:F3}, {1:F3}]", lowerOverride, upperOverride) : " limits none")
                    : string.Empty;

                info.Add("Attached: " + parentLinkName + " -> " + resolvedChildLinkName + " (" + jointName + ")" + limitsDescription);
            }

            // The check covers the whole result, parent links included, and is case-insensitive.
            var duplicates = FindDuplicates(result.Links);
            if (duplicates.Count > 0)
            {
                string warning = "Duplicate link names: " + string.Join(", ", duplicates);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);
                info.Add("WARNING: " + warning);
            }

            // The preview is built after all joints are added, so it shows every child placed at
            // its pose.
            BuildPreview(result);

            string infoText = string.Join("\n", info);
            DA.SetData(0, result);
            DA.SetData(1, infoText);
            DA.SetData(2, parentAttachLink);
            DA.SetData(3, parentLinkName);
        }

        /// <summary>
        /// Computes a forward-kinematics preview: it indexes links and joints by name, finds root
        /// links, and walks each tree applying link and joint transforms to copies of the visual
        /// meshes.
        /// </summary>
        private void BuildPreview(RobotAssembly assembly)
        {
            // Names are matched case-insensitively and the first link with a given name wins, so a
            // duplicated name previews only once.
            Dictionary<string, RobotLink> linkByName = new Dictionary<string, RobotLink>(StringComparer.OrdinalIgnoreCase);
            foreach (var link in assembly.Links)
            {
                if (link == null || string.IsNullOrWhiteSpace(link.Name))
                {
                    continue;
                }

                if (!linkByName.ContainsKey(link.Name))
                {
                    linkByName.Add(link.Name, link);
                }
            }

            // parentToJoints lists the outgoing joints of each parent link; childLinks collects
            // every link that is some joint's child, which is used below to find roots.
            Dictionary<string, List<RobotJoint>> parentToJoints = new Dictionary<string, List<RobotJoint>>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> childLinks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, RobotJoint> jointByName = new Dictionary<string, RobotJoint>(StringComparer.OrdinalIgnoreCase);
            // Built from the assembly's effective joints; joints missing a parent or child name
            // are left out of the tree.
            foreach (RobotJoint joint in assembly.GetEffectiveJoints())
            {
                if (joint == null || string.IsNullOrWhiteSpace(joint.ParentLink) || string.IsNullOrWhiteSpace(joint.ChildLink))
                {
                    continue;
                }

                if (!parentToJoints.TryGetValue(joint.ParentLink, out List<RobotJoint> childJoints))
                {
                    childJoints = new List<RobotJoint>();
                    parentToJoints[joint.ParentLink] = childJoints;
                }

                childJoints.Add(joint);
                childLinks.Add(joint.ChildLink);
                if (!string.IsNullOrWhiteSpace(joint.Name) && !jointByName.ContainsKey(joint.Name))
                {
                    jointByName.Add(joint.Name, joint);
                }
            }

            // Maps each target joint to the mimic that drives it; the first mimic for a target
            // wins.
            Dictionary<string, MimicJoint> mimicByTarget = new Dictionary<string, MimicJoint>(StringComparer.OrdinalIgnoreCase);
            foreach (MimicJoint mimic in assembly.MimicJoints)
            {
                if (mimic == null || string.IsNullOrWhiteSpace(mimic.TargetJoint) || string.IsNullOrWhiteSpace(mimic.ReferenceJoint))
                {
                    continue;
                }

                if (!mimicByTarget.ContainsKey(mimic.TargetJoint))
                {
                    mimicByTarget.Add(mimic.TargetJoint, mimic);
                }
            }

            // Shared by all pose lookups in this walk, so each named joint's preview pose is
            // worked out once.
            Dictionary<string, double> resolvedPoseByJoint = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

            // A root is any named link that is never a joint's child; each one starts its walk at
            // the identity transform.
            List<string> roots = new List<string>();
            foreach (string name in linkByName.Keys)
            {
                if (!childLinks.Contains(name))
                {
                    roots.Add(name);
                }
            }

            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string root in roots)
            {
                ApplyTransforms(root, Transform.Identity, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
            }

            // Links never reached from a root, such as links whose parent chain loops back on
            // itself, are placed from their own transform so they still show.
            foreach (var kvp in linkByName)
            {
                if (!visited.Contains(kvp.Key))
                {
                    ApplyTransforms(kvp.Key, Transform.Identity, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
                }
            }
        }

        /// <summary>
        /// Depth-first walk: places the link's mesh at parentTransform times its own transform,
        /// then follows each outgoing joint to its child with the joint motion added.
        /// </summary>
        private void ApplyTransforms(
            string linkName,
            Transform parentTransform,
            Dictionary<string, RobotLink> linkByName,
            Dictionary<string, List<RobotJoint>> parentToJoints,
            Dictionary<string, RobotJoint> jointByName,
            Dictionary<string, MimicJoint> mimicByTarget,
            Dictionary<string, double> resolvedPoseByJoint,
            HashSet<string> visited)
        {
            // A link reached a second time, through a cycle or a second parent, is skipped; the
            // first path to reach it decides its placement.
            if (visited.Contains(linkName))
            {
                return;
            }

            visited.Add(linkName);

            if (linkByName.TryGetValue(linkName, out RobotLink link))
            {
                // In Rhino, A * B applies B first, so the link's own transform is applied before
                // the transform inherited from its parent chain.
                AddPreviewMesh(link, parentTransform * GetLinkTransform(link));
            }

            if (!parentToJoints.TryGetValue(linkName, out List<RobotJoint> jointsFromParent))
            {
                return;
            }

            foreach (RobotJoint joint in jointsFromParent)
            {
                // Joints whose child link is unknown are skipped, which also stops the walk down
                // that branch.
                if (joint == null || string.IsNullOrWhiteSpace(joint.ChildLink) || !linkByName.ContainsKey(joint.ChildLink))
                {
                    continue;
                }

                // A fresh resolving set is used for each lookup, so it only spots mimic cycles
                // inside that one resolution.
                double jointPoseForPreview = ResolvePreviewJointPose(joint, jointByName, mimicByTarget, resolvedPoseByJoint, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                // BuildJointTransform expresses the motion in world coordinates, so it is applied
                // after parentTransform: the child first takes the parent's placement, then the
                // joint's rotation or slide.
                Transform jointTransform = BuildJointTransform(joint, parentTransform, jointPoseForPreview) * parentTransform;
                ApplyTransforms(joint.ChildLink, jointTransform, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
            }
        }

        private void AddPreviewMesh(RobotLink link, Transform transform)
        {
            // Links without a Rhino visual mesh add nothing to the preview.
            Mesh sourceMesh = link?.VisualMeshRhino;
            if (sourceMesh == null)
            {
                return;
            }

            // The mesh is duplicated so the transform changes only the preview copy, not the
            // link's own mesh.
            Mesh previewMesh = sourceMesh.DuplicateMesh();
            previewMesh.Transform(transform);
            _previewMeshes.Add(previewMesh);
            _previewBox.Union(previewMesh.GetBoundingBox(true));
        }

        /// <summary>
        /// Returns the preview pose of a joint: its own PoseValue, or, if a mimic targets it, a
        /// value derived from the mimic's reference joint.
        /// </summary>
        private static double ResolvePreviewJointPose(
            RobotJoint joint,
            Dictionary<string, RobotJoint> jointByName,
            Dictionary<string, MimicJoint> mimicByTarget,
            Dictionary<string, double> cache,
            HashSet<string> resolving)
        {
            // Unnamed joints cannot be cached or mimicked, so their raw pose is used.
            if (joint == null || string.IsNullOrWhiteSpace(joint.Name))
            {
                return joint?.PoseValue ?? 0.0;
            }

            if (cache.TryGetValue(joint.Name, out double cachedPose))
            {
                return cachedPose;
            }

            // If the name is already being resolved, the mimic chain has looped back, so the raw
            // pose is returned to stop the recursion.
            if (!resolving.Add(joint.Name))
            {
                return joint.PoseValue;
            }

            double result = joint.PoseValue;
            if (mimicByTarget.TryGetValue(joint.Name, out MimicJoint mimic) &&
                jointByName.TryGetValue(mimic.ReferenceJoint, out RobotJoint referenceJoint))
            {
                double referencePose = ResolvePreviewJointPose(referenceJoint, jointByName, mimicByTarget, cache, resolving);
                // Example: gearing 2, offset 5 and reference pose 10 give -(2 * 10 + 5) = -25.
                result = -(mimic.Gearing * referencePose + mimic.Offset);
            }

            // The name is removed again so later separate paths through this joint are not
            // mistaken for a loop; the cache then serves them.
            resolving.Remove(joint.Name);
            cache[joint.Name] = result;
            return result;
        }

        /// <summary>
        /// Builds the world-space motion of a joint at poseValue; parentTransform moves the joint's
        /// origin and axis from the parent chain's frame into world coordinates.
        /// </summary>
        private static Transform BuildJointTransform(RobotJoint joint, Transform parentTransform, double poseValue)
        {
            // A fixed joint, or any pose within 1e-9 of zero, gives no motion.
            if (joint == null || joint.JointType == JointType.Fixed || Math.Abs(poseValue) < 1e-9)
            {
                return Transform.Identity;
            }

            Point3d origin = new Point3d(joint.Origin[0], joint.Origin[1], joint.Origin[2]);
            Vector3d axis = new Vector3d(joint.Axis[0], joint.Axis[1], joint.Axis[2]);

            origin.Transform(parentTransform);
            axis.Transform(parentTransform);

            // Unitize fails on a zero-length axis, so the Z axis is used in its place.
            if (!axis.Unitize())
            {
                axis = Vector3d.ZAxis;
            }

            switch (joint.JointType)
            {
                case JointType.Revolute:
                    // The pose is in degrees and is turned into radians here, for example 90 gives
                    // PI/2, for a rotation about the axis through the origin.
                    return Transform.Rotation(poseValue * (Math.PI / 180.0), axis, origin);
                case JointType.Prismatic:
                    // Because the axis is unit length, the child slides by exactly poseValue along
                    // it.
                    return Transform.Translation(axis * poseValue);
                default:
                    return Transform.Identity;
            }
        }

        /// <summary>
        /// Reads a 16-value array in column-major order: values 12, 13 and 14 are the translation.
        /// The bottom row is set to 0, 0, 0 and value 15. Any other length gives identity.
        /// </summary>
        private static Transform GetLinkTransform(RobotLink link)
        {
            if (link?.Transform == null || link.Transform.Length != 16)
            {
                return Transform.Identity;
            }

            return new Transform
            {
                M00 = link.Transform[0], M01 = link.Transform[4], M02 = link.Transform[8], M03 = link.Transform[12],
                M10 = link.Transform[1], M11 = link.Transform[5], M12 = link.Transform[9], M13 = link.Transform[13],
                M20 = link.Transform[2], M21 = link.Transform[6], M22 = link.Transform[10], M23 = link.Transform[14],
                M30 = 0.0, M31 = 0.0, M32 = 0.0, M33 = link.Transform[15]
            };
        }

        /// <summary>
        /// Accepts a RobotAssembly directly or inside a GH_ObjectWrapper; anything else gives null,
        /// which lets callers try a single link next.
        /// </summary>
        private static RobotAssembly UnwrapAssembly(object obj)
        {
            if (obj is RobotAssembly assembly)
            {
                return assembly;
            }

            if (obj is GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as RobotAssembly;
            }

            return null;
        }

        /// <summary>
        /// Copies an assembly so that every name and every name reference carries the prefix,
        /// keeping parent/child, mimic, sensor, filter and frame references consistent within the
        /// copy. Blank references stay blank, and null entries are dropped.
        /// </summary>
        private static RobotAssembly CloneAssemblyWithPrefix(RobotAssembly source, string prefix)
        {
            // A blank source name gives the prefix without trailing underscores, for example
            // "child_1_" becomes "child_1".
            var result = new RobotAssembly(string.IsNullOrWhiteSpace(source?.Name)
                ? prefix.TrimEnd('_')
                : prefix + source.Name);

            if (source == null)
            {
                return result;
            }

            result.RobotType = source.RobotType;

            foreach (var link in source.Links)
            {
                if (link == null)
                {
                    continue;
                }

                // Each link is rebuilt with its meshes and arrays duplicated, so later edits to
                // the copy do not reach the source link's data.
                result.Links.Add(new RobotLink
                {
                    Name = prefix + (link.Name ?? string.Empty),
                    VisualMesh = CloneMeshData(link.VisualMesh),
                    CollisionMesh = CloneMeshData(link.CollisionMesh),
                    VisualMeshRhino = link.VisualMeshRhino?.DuplicateMesh(),
                    CollisionMeshRhino = link.CollisionMeshRhino?.DuplicateMesh(),
                    Mass = link.Mass,
                    Volume = link.Volume,
                    Transform = CloneArray(link.Transform),
                    Parent = string.IsNullOrWhiteSpace(link.Parent) ? link.Parent : prefix + link.Parent,
                    MassIsExplicit = link.MassIsExplicit,
                    CenterOfMass = CloneArray(link.CenterOfMass),
                    DiagonalInertia = CloneArray(link.DiagonalInertia),
                    InertiaFull = CloneArray(link.InertiaFull),
                    IsStatic = link.IsStatic,
                    VisualMaterial = link.VisualMaterial == null
                        ? null
                        : new VisualMaterial
                        {
                            Name = link.VisualMaterial.Name,
                            Color = CloneArray(link.VisualMaterial.Color),
                            Metallic = link.VisualMaterial.Metallic,
                            Roughness = link.VisualMaterial.Roughness,
                            Opacity = link.VisualMaterial.Opacity
                        },
                    CollisionFidelity = link.CollisionFidelity,
                    AngularDamping = link.AngularDamping,
                    MaterialProperties = link.MaterialProperties == null
                        ? null
                        : new MaterialProperties(
                            link.MaterialProperties.StaticFriction,
                            link.MaterialProperties.DynamicFriction,
                            link.MaterialProperties.Restitution)
                });
            }

            foreach (var joint in source.Joints)
            {
                if (joint == null)
                {
                    continue;
                }

                RobotJoint cloned = joint.Clone();
                // The joint is cloned first, then its name and link references are replaced with
                // prefixed ones.
                cloned.Name = prefix + (joint.Name ?? string.Empty);
                cloned.ParentLink = string.IsNullOrWhiteSpace(joint.ParentLink) ? joint.ParentLink : prefix + joint.ParentLink;
                cloned.ChildLink = string.IsNullOrWhiteSpace(joint.ChildLink) ? joint.ChildLink : prefix + joint.ChildLink;
                result.Joints.Add(cloned);
            }

            foreach (var mimic in source.MimicJoints)
            {
                if (mimic == null)
                {
                    continue;
                }

                var clonedMimic = new MimicJoint
                {
                    Name = prefix + (mimic.Name ?? string.Empty),
                    TargetJoint = string.IsNullOrWhiteSpace(mimic.TargetJoint) ? mimic.TargetJoint : prefix + mimic.TargetJoint,
                    ReferenceJoint = string.IsNullOrWhiteSpace(mimic.ReferenceJoint) ? mimic.ReferenceJoint : prefix + mimic.ReferenceJoint,
                    Gearing = mimic.Gearing,
                    Offset = mimic.Offset,
                    AllowTargetMotor = mimic.AllowTargetMotor,
                    TargetJointDefinition = mimic.TargetJointDefinition?.Clone()
                };

                if (clonedMimic.TargetJointDefinition != null)
                {
                    // A blank definition name takes the cloned TargetJoint, which already carries
                    // the prefix, so it is not prefixed twice.
                    clonedMimic.TargetJointDefinition.Name = string.IsNullOrWhiteSpace(clonedMimic.TargetJointDefinition.Name)
                        ? clonedMimic.TargetJoint
                        : prefix + clonedMimic.TargetJointDefinition.Name;
                    clonedMimic.TargetJointDefinition.ParentLink = string.IsNullOrWhiteSpace(clonedMimic.TargetJointDefinition.ParentLink)
                        ? clonedMimic.TargetJointDefinition.ParentLink
                        : prefix + clonedMimic.TargetJointDefinition.ParentLink;
                    clonedMimic.TargetJointDefinition.ChildLink = string.IsNullOrWhiteSpace(clonedMimic.TargetJointDefinition.ChildLink)
                        ? clonedMimic.TargetJointDefinition.ChildLink
                        : prefix + clonedMimic.TargetJointDefinition.ChildLink;
                }

                result.MimicJoints.Add(clonedMimic);
            }

            foreach (var sensor in source.Sensors)
            {
                if (sensor == null)
                {
                    continue;
                }

                result.Sensors.Add(new RobotSensor
                {
                    Name = prefix + (sensor.Name ?? string.Empty),
                    SensorType = sensor.SensorType,
                    ParentLink = string.IsNullOrWhiteSpace(sensor.ParentLink) ? sensor.ParentLink : prefix + sensor.ParentLink,
                    Transform = sensor.Transform == null
                        ? null
                        : new SensorTransform
                        {
                            Position = CloneArray(sensor.Transform.Position),
                            RotationMatrix = CloneArray(sensor.Transform.RotationMatrix)
                        },
                    Frequency = sensor.Frequency,
                    Fov = sensor.Fov,
                    MaxRange = sensor.MaxRange,
                    Resolution = sensor.Resolution != null ? (int[])sensor.Resolution.Clone() : null,
                    CameraForward = sensor.CameraForward,
                    Parameters = sensor.Parameters != null ? new Dictionary<string, object>(sensor.Parameters) : new Dictionary<string, object>()
                });
            }

            foreach (var filter in source.CollisionFilters)
            {
                if (filter == null)
                {
                    continue;
                }

                // Both sides of a collision filter are prefixed; a null Link2List becomes an empty
                // list.
                result.CollisionFilters.Add(new CollisionFilter(
                    string.IsNullOrWhiteSpace(filter.Link1) ? filter.Link1 : prefix + filter.Link1,
                    filter.Link2List?.Select(link2 => string.IsNullOrWhiteSpace(link2) ? link2 : prefix + link2).ToList() ?? new List<string>()));
            }

            foreach (var frame in source.NamedFrames)
            {
                if (frame == null)
                {
                    continue;
                }

                result.NamedFrames.Add(new NamedFrame
                {
                    Name = prefix + (frame.Name ?? string.Empty),
                    ParentLink = string.IsNullOrWhiteSpace(frame.ParentLink) ? frame.ParentLink : prefix + frame.ParentLink,
                    Role = frame.Role,
                    Position = CloneArray(frame.Position),
                    RotationMatrix = CloneArray(frame.RotationMatrix)
                });
            }

            return result;
        }

        /// <summary>
        /// Copies vertex and face arrays one by one; null vertex or face lists become empty lists,
        /// while null individual faces stay null.
        /// </summary>
        private static MeshData CloneMeshData(MeshData source)
        {
            if (source == null)
            {
                return null;
            }

            return new MeshData
            {
                Vertices = source.Vertices?.Select(CloneArray).ToList() ?? new List<double[]>(),
                Faces = source.Faces?.Select(face => face == null ? null : (int[])face.Clone()).ToList() ?? new List<int[]>()
            };
        }

        /// <summary>
        /// Cloning a double array copies all its values, so the result shares nothing with the
        /// source.
        /// </summary>
        private static double[] CloneArray(double[] source)
        {
            if (source == null)
            {
                return null;
            }

            return (double[])source.Clone();
        }

        /// <summary>
        /// Builds a per-instance prefix from the assembly name: each character that is not a letter
        /// or digit becomes an underscore, outer underscores are trimmed, and the 1-based index is
        /// appended. For example "My Robot" at index 2 gives "My_Robot_3_".
        /// </summary>
        private static string BuildInstancePrefix(RobotAssembly source, int index)
        {
            string baseName = string.IsNullOrWhiteSpace(source?.Name) ? "child" : source.Name;
            string safeBase = new string(baseName.Select(ch => char.IsLetterOrDigit(ch) ? ch : '_').ToArray());
            safeBase = safeBase.Trim('_');
            // A name made only of symbols trims to empty and falls back to "child".
            if (string.IsNullOrWhiteSpace(safeBase))
            {
                safeBase = "child";
            }

            return string.Format("{0}_{1}_", safeBase, index + 1);
        }

        /// <summary>
        /// Turns a requested joint name into letters, digits and single underscores, removing any
        /// standalone "temp" or "temp_N" token.
        /// </summary>
        private static string SanitizeAttachJointName(string requestedName, string fallbackName)
        {
            string candidate = string.IsNullOrWhiteSpace(requestedName) ? fallbackName : requestedName.Trim();
            // Example: "arm_temp_2" becomes "arm_" here and "arm" after the steps below;
            // "temperature" is untouched because the token must end at a space, underscore or the
            // end of the text.
            candidate = Regex.Replace(candidate, @"(?i)(^|[\s_])temp(?:_\d+)?(?=$|[\s_])", "$1").Trim();
            candidate = Regex.Replace(candidate, @"[^A-Za-z0-9_]", "_");
            candidate = Regex.Replace(candidate, @"_+", "_").Trim('_');
            // A name that reduces to nothing, such as "temp", returns the fallback.
            return string.IsNullOrWhiteSpace(candidate) ? fallbackName : candidate;
        }

        /// <summary>
        /// Returns requestedName if no joint in the assembly already has it, ignoring case;
        /// otherwise appends the first free number from 2, for example "attach_joint" taken gives
        /// "attach_joint_2", then "attach_joint_3".
        /// </summary>
        private static string EnsureUniqueJointName(RobotAssembly assembly, string requestedName)
        {
            string baseName = string.IsNullOrWhiteSpace(requestedName) ? "attach_joint" : requestedName;
            var existing = new HashSet<string>((assembly?.Joints?.Where(j => j != null && !string.IsNullOrWhiteSpace(j.Name))
                .Select(j => j.Name) ?? Enumerable.Empty<string>()), StringComparer.OrdinalIgnoreCase);

            if (!existing.Contains(baseName))
            {
                return baseName;
            }

            for (int suffix = 2; suffix < int.MaxValue; suffix++)
            {
                string candidate = string.Format("{0}_{1}", baseName, suffix);
                if (!existing.Contains(candidate))
                {
                    return candidate;
                }
            }

            // Only reached if every numbered suffix is taken; a GUID suffix is used then.
            return string.Format("{0}_{1:N}", baseName, Guid.NewGuid());
        }

        /// <summary>
        /// Gives a lone link an assembly of its own, named label + "Assembly", so the rest of the
        /// code can treat it like any assembly; the link object itself is added, not a copy.
        /// </summary>
        private RobotAssembly WrapSingleLink(object obj, string label)
        {
            RobotLink link = UnwrapLink(obj);
            if (link == null)
            {
                return null;
            }

            var assembly = new RobotAssembly(label + "Assembly");
            assembly.Links.Add(link);
            return assembly;
        }

        /// <summary>
        /// Accepts a RobotLink directly or inside a GH_ObjectWrapper; anything else gives null.
        /// </summary>
        private static RobotLink UnwrapLink(object obj)
        {
            if (obj is RobotLink link)
            {
                return link;
            }

            if (obj is GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as RobotLink;
            }

            return null;
        }

        /// <summary>
        /// Gets a link name from a string (used as-is, without trimming), a link, or either one
        /// inside a wrapper; any other object gives null, which SolveInstance reports as a missing
        /// name.
        /// </summary>
        private static string ResolveLinkName(object obj)
        {
            if (obj is string text)
            {
                return text;
            }

            var link = UnwrapLink(obj);
            if (link != null)
            {
                return link.Name;
            }

            if (obj is GH_ObjectWrapper wrapper)
            {
                if (wrapper.Value is string wrappedText)
                {
                    return wrappedText;
                }

                if (wrapper.Value is RobotLink wrappedLink)
                {
                    return wrappedLink.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Case-insensitive, matching the lookups used in the preview; a blank name is never found.
        /// </summary>
        private static bool HasLinkName(RobotAssembly assembly, string name)
        {
            if (assembly == null || string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            foreach (var link in assembly.Links)
            {
                if (link != null && string.Equals(link.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first link whose name matches, ignoring case.
        /// </summary>
        private static RobotLink FindLinkByName(RobotAssembly assembly, string name)
        {
            if (assembly == null || string.IsNullOrWhiteSpace(name) || assembly.Links == null)
            {
                return null;
            }

            foreach (var link in assembly.Links)
            {
                if (link != null && string.Equals(link.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return link;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts a MotorConfig directly or wrapped; anything else, including null, gives null so
        /// the joint type config's MaxForce is used.
        /// </summary>
        private static MotorConfig UnwrapMotor(object obj)
        {
            if (obj is MotorConfig config)
            {
                return config;
            }

            if (obj is GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as MotorConfig;
            }

            return null;
        }

        /// <summary>
        /// Matches list inputs to child indices: an in-range item is returned, a single-item list
        /// repeats its item for every index, and past the end of a longer list the fallback is
        /// used. For example [5] at index 3 gives 5, [5, 6] at index 3 gives the fallback.
        /// </summary>
        private static T GetItemOrDefault<T>(List<T> items, int index, T fallback = default(T))
        {
            if (items == null || items.Count == 0)
            {
                return fallback;
            }

            if (index < items.Count)
            {
                return items[index];
            }

            return items.Count == 1 ? items[0] : fallback;
        }

        /// <summary>
        /// Returns each link name that occurs more than once, ignoring case and blanks; each is
        /// listed once, in HashSet order.
        /// </summary>
        private static List<string> FindDuplicates(List<RobotLink> links)
        {
            var dupes = new List<string>();
            if (links == null || links.Count == 0)
            {
                return dupes;
            }

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var dupSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var link in links)
            {
                var name = link?.Name;
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                if (!seen.Add(name))
                {
                    dupSet.Add(name);
                }
            }

            dupes.AddRange(dupSet);
            return dupes;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Reporting the preview box keeps the preview meshes from being cut off by the viewport's
        /// clipping planes.
        /// </summary>
        public override BoundingBox ClippingBox => _previewBox;

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // The preview is drawn only while the component is selected, so several attach
            // components do not clutter the view.
            if (!Attributes.Selected || _previewMeshes.Count == 0)
            {
                return;
            }

            // A partly transparent shaded material, with wires drawn on top so mesh edges stay
            // visible.
            Rhino.Display.DisplayMaterial displayMaterial = new Rhino.Display.DisplayMaterial(
                Color.FromArgb(120, 60, 140, 255),
                0.3);

            foreach (Mesh previewMesh in _previewMeshes)
            {
                if (previewMesh == null)
                {
                    continue;
                }

                args.Display.DrawMeshShaded(previewMesh, displayMaterial);
                args.Display.DrawMeshWires(previewMesh, Color.FromArgb(180, 40, 90, 200));
            }
        }

        protected override System.Drawing.Bitmap Icon => Icons.Attach;

        /// <summary>
        /// Grasshopper uses this fixed ID to recognise the component in saved files, so it must
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid
            => new Guid("7b8091a1-d705-47c0-8981-28bc95a23a51");
    }
}
