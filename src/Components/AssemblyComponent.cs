/*
 * Builds one robot assembly object from Grasshopper inputs and outputs it together with a text
 * summary. Existing assemblies are passed to Merge first, then the links, joints, sensors,
 * collision filters, mimic joints and named frames are appended. When preview is on, it walks the
 * link tree from root links, posing each child link by its joint's pose value (with mimic joints
 * following their reference joint), and stores transformed mesh copies. BeforeSolveInstance
 * empties the shared mesh list and bounding box. DrawViewportMeshes draws that list and
 * ClippingBox reports the box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class AssemblyComponent : GH_Component
    {
        /// <summary>
        /// Posed copies of link meshes in world position, filled by AddPreviewMesh and read by
        /// DrawViewportMeshes; the source link meshes are never transformed.
        /// </summary>
        private readonly List<Mesh> _previewMeshes = new List<Mesh>();
        /// <summary>
        /// Union of every preview mesh's box, returned by ClippingBox so the viewport does not clip
        /// the preview.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;

        public AssemblyComponent()
            : base("Assembly", "Assembly",
                  "Build a reusable robot assembly from links, joints, sensors, and sub-assemblies.\nSupports pose preview using joint pose values.",
                  "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Assemblies", "Asm", "Existing assembly objects to merge (optional)", GH_ParamAccess.list);
            // Parameter indices follow registration order, and SolveInstance reads by the same
            // numbers, so inserting a parameter shifts every later index in both places.
            pManager[0].Optional = true;

            pManager.AddGenericParameter("Links", "Links", "List of Link objects from Link components (optional)", GH_ParamAccess.list);
            pManager[1].Optional = true;

            pManager.AddGenericParameter("Joints", "Joints", "List of Joint objects from Joint components (optional)", GH_ParamAccess.list);
            pManager[2].Optional = true;

            pManager.AddGenericParameter("Sensors", "Sensors", "List of Sensor objects from Sensor components (optional)", GH_ParamAccess.list);
            pManager[3].Optional = true;

            pManager.AddGenericParameter("Collision Filters", "ColFilter", "Collision filter objects (optional)", GH_ParamAccess.list);
            pManager[4].Optional = true;

            // Name and Preview carry defaults, so they are left required rather than marked
            // optional.
            pManager.AddTextParameter("Name", "Name", "Assembly name", GH_ParamAccess.item, "Assembly");
            pManager.AddBooleanParameter("Preview Pose", "Preview", "Preview joint poses in the viewport", GH_ParamAccess.item, true);
            // Mimic joints sit at index 7, after Name and Preview, so indices are not grouped by
            // kind.
            pManager.AddGenericParameter("Mimic Joints", "Mimic", "PhysX mimic joint relationships (optional)", GH_ParamAccess.list);
            pManager[7].Optional = true;
            pManager.AddGenericParameter("Named Frames", "Frames", "Named coordinate frames (TCP, end-effector, camera mount, etc.) (optional)", GH_ParamAccess.list);
            pManager[8].Optional = true;
            pManager.AddTextParameter("Robot Type", "Type",
                "SimReady robotType (optional). One of: End Effector, Manipulator, Humanoid, Wheeled, Holonomic, Quadruped, Mobile Manipulators, Aerial.",
                GH_ParamAccess.item, "");
            pManager[9].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Assembly", "Assembly", "Robot assembly object (connect to Export component)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Assembly summary and warnings", GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs once per solution before any SolveInstance call, so meshes from every iteration in
        /// one solution accumulate and are cleared only at the next solution.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _previewMeshes.Clear();
            _previewBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var assemblies = new List<object>();
            var links = new List<object>();
            var joints = new List<object>();
            var sensors = new List<object>();
            var collFilters = new List<object>();
            var mimicInputs = new List<object>();
            var frameInputs = new List<object>();
            var name = "Assembly";
            var preview = true;

            DA.GetDataList(0, assemblies);
            DA.GetDataList(1, links);
            DA.GetDataList(2, joints);
            DA.GetDataList(3, sensors);
            DA.GetDataList(4, collFilters);
            DA.GetData(5, ref name);
            DA.GetData(6, ref preview);
            DA.GetDataList(7, mimicInputs);
            DA.GetDataList(8, frameInputs);

            var robotTypeInput = "";
            DA.GetData(9, ref robotTypeInput);

            var assembly = new RobotAssembly(name);
            // A blank or whitespace type leaves RobotType as the constructor set it.
            if (!string.IsNullOrWhiteSpace(robotTypeInput))
            {
                // The trimmed value is stored even when it fails the check below; an unknown type
                // only raises a warning.
                assembly.RobotType = robotTypeInput.Trim();
                // Soft validation against the SimReady RC.008 allowed list.
                bool valid = false;
                foreach (string allowed in RobotAssembly.AllowedRobotTypes)
                {
                    // Ordinal comparison, so a value that differs from an allowed entry only in
                    // letter case still warns.
                    if (string.Equals(allowed, assembly.RobotType, StringComparison.Ordinal))
                    {
                        valid = true;
                        break;
                    }
                }
                if (!valid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Robot Type '{assembly.RobotType}' is not in the SimReady RC.008 allowed list: "
                        + string.Join(", ", RobotAssembly.AllowedRobotTypes));
                }
            }

            // Merged assemblies go in before the direct inputs, so directly supplied links and
            // joints end up after the merged ones. Null items are skipped without a message.
            foreach (var item in assemblies)
            {
                var unwrapped = UnwrapAssembly(item);
                if (unwrapped != null)
                {
                    assembly.Merge(unwrapped);
                }
                else if (item != null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Invalid assembly object type: {DescribeObject(item)}");
                }
            }

            // Items of the wrong type are dropped silently here, unlike the assembly input, which
            // warns.
            assembly.Links.AddRange(UnwrapList<RobotLink>(links));
            assembly.Joints.AddRange(UnwrapList<RobotJoint>(joints));
            assembly.Sensors.AddRange(UnwrapList<RobotSensor>(sensors));
            assembly.CollisionFilters.AddRange(UnwrapList<CollisionFilter>(collFilters));
            assembly.MimicJoints.AddRange(UnwrapList<MimicJoint>(mimicInputs));
            assembly.NamedFrames.AddRange(UnwrapList<NamedFrame>(frameInputs));

            var info = BuildInfo(assembly);

            // With preview off the mesh list stays empty from BeforeSolveInstance, so nothing is
            // drawn.
            if (preview)
            {
                BuildPreview(assembly);
            }

            DA.SetData(0, assembly);
            DA.SetData(1, info);
        }

        /// <summary>
        /// Accepts either a direct T or a GH_ObjectWrapper whose Value is a T. Null or any other
        /// type yields null.
        /// </summary>
        private static T UnwrapValue<T>(object obj)
            where T : class
        {
            if (obj is T value)
            {
                return value;
            }

            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper && wrapper.Value is T wrappedValue)
            {
                return wrappedValue;
            }

            return null;
        }

        private static RobotAssembly UnwrapAssembly(object obj)
        {
            return UnwrapValue<RobotAssembly>(obj);
        }

        private static List<T> UnwrapList<T>(List<object> input)
            where T : class
        {
            var result = new List<T>();
            foreach (var item in input)
            {
                var value = UnwrapValue<T>(item);
                if (value != null)
                {
                    result.Add(value);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the wrapped payload's type rather than the wrapper's, so the warning names what
        /// was actually connected.
        /// </summary>
        private static string DescribeObject(object obj)
        {
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                return wrapper.Value?.GetType().Name ?? "null";
            }

            return obj?.GetType().Name ?? "null";
        }

        private string BuildInfo(RobotAssembly assembly)
        {
            var info = $"Assembly: {assembly.Name}\n";
            if (!string.IsNullOrWhiteSpace(assembly.RobotType))
            {
                info += $"  Robot Type: {assembly.RobotType}\n";
            }
            info += $"  Links: {assembly.Links.Count}\n";
            // The joint count uses GetEffectiveJoints, but the duplicate check below looks only at
            // the Joints list.
            info += $"  Joints: {assembly.GetEffectiveJoints().Count}\n";
            info += $"  Mimic Joints: {assembly.MimicJoints.Count}\n";
            info += $"  Sensors: {assembly.Sensors.Count}\n";
            info += $"  Collision Filters: {assembly.CollisionFilters.Count}\n";

            var duplicateLinkNames = FindDuplicates(assembly.Links.Select(l => l?.Name));
            if (duplicateLinkNames.Count > 0)
            {
                info += "\nWARNING: Duplicate link names: " + string.Join(", ", duplicateLinkNames);
            }

            var duplicateJointNames = FindDuplicates(assembly.Joints.Select(j => j?.Name));
            if (duplicateJointNames.Count > 0)
            {
                info += "\nWARNING: Duplicate joint names: " + string.Join(", ", duplicateJointNames);
            }

            return info;
        }

        /// <summary>
        /// Case-insensitive and skips blank names. Each duplicate is listed once, spelled as its
        /// first repeat. For "Base", "base", "BASE": "Base" is seen, "base" fails Add and is
        /// recorded, and "BASE" matches the existing entry, so the result is ["base"].
        /// </summary>
        private static List<string> FindDuplicates(IEnumerable<string> names)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var duplicates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in names)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                if (!seen.Add(name))
                {
                    duplicates.Add(name);
                }
            }

            return duplicates.ToList();
        }

        /// <summary>
        /// Builds name lookups, finds root links and walks the tree from each one. In every lookup
        /// the first entry for a name wins, matching without case.
        /// </summary>
        private void BuildPreview(RobotAssembly assembly)
        {
            var linkByName = new Dictionary<string, RobotLink>(StringComparer.OrdinalIgnoreCase);
            foreach (var link in assembly.Links)
            {
                if (link == null || string.IsNullOrWhiteSpace(link.Name)) continue;
                if (!linkByName.ContainsKey(link.Name))
                {
                    linkByName.Add(link.Name, link);
                }
            }

            // Joints are grouped by parent link for the downward walk. childLinks marks every link
            // that some joint points to, which is how roots are found.
            var parentToJoints = new Dictionary<string, List<RobotJoint>>(StringComparer.OrdinalIgnoreCase);
            var childLinks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var jointByName = new Dictionary<string, RobotJoint>(StringComparer.OrdinalIgnoreCase);
            foreach (var joint in assembly.GetEffectiveJoints())
            {
                if (joint == null || string.IsNullOrWhiteSpace(joint.ParentLink) || string.IsNullOrWhiteSpace(joint.ChildLink))
                {
                    continue;
                }

                if (!parentToJoints.TryGetValue(joint.ParentLink, out var list))
                {
                    list = new List<RobotJoint>();
                    parentToJoints[joint.ParentLink] = list;
                }

                list.Add(joint);
                childLinks.Add(joint.ChildLink);
                if (!string.IsNullOrWhiteSpace(joint.Name) && !jointByName.ContainsKey(joint.Name))
                {
                    jointByName.Add(joint.Name, joint);
                }
            }

            var mimicByTarget = new Dictionary<string, MimicJoint>(StringComparer.OrdinalIgnoreCase);
            foreach (var mimic in assembly.MimicJoints)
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

            // Shared across the whole walk so each joint's pose, including mimic chains, is
            // computed once.
            var resolvedPoseByJoint = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Roots are links that no joint names as a child. With joints A→B and B→C, childLinks
            // is {B, C} and the only root is A.
            var roots = linkByName.Keys.Where(name => !childLinks.Contains(name)).ToList();
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var root in roots)
            {
                ApplyTransforms(root, Transform.Identity, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
            }

            // Reaches links that no root leads to, for example links whose joints form a loop such
            // as B→C and C→B. Those start from identity.
            foreach (var entry in linkByName)
            {
                if (!visited.Contains(entry.Key))
                {
                    ApplyTransforms(entry.Key, Transform.Identity, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
                }
            }
        }

        /// <summary>
        /// Depth-first walk. The shared visited set stops endless recursion on joint loops and
        /// draws a link once even when several joints name it as a child.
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
            if (visited.Contains(linkName))
            {
                return;
            }

            visited.Add(linkName);
            if (linkByName.TryGetValue(linkName, out var link))
            {
                // The link's own transform positions only its mesh. Children receive
                // parentTransform without it.
                AddPreviewMesh(link, parentTransform * GetLinkTransform(link));
            }

            if (!parentToJoints.TryGetValue(linkName, out var childJoints))
            {
                return;
            }

            foreach (var joint in childJoints)
            {
                // Joints whose child is not a known link are skipped, so their subtrees are not
                // drawn unless reached from elsewhere.
                if (joint == null || string.IsNullOrWhiteSpace(joint.ChildLink) || !linkByName.ContainsKey(joint.ChildLink))
                {
                    continue;
                }

                // A fresh set per call tracks only the mimic chain currently being resolved. The
                // cache is still shared.
                var poseValue = ResolvePreviewJointPose(joint, jointByName, mimicByTarget, resolvedPoseByJoint, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                // The joint motion is already in world space, because its origin and axis were
                // moved by parentTransform. Rhino applies the right operand first, so this places
                // the child by the parent and then rotates or slides it.
                var jointTransform = BuildJointTransform(joint, parentTransform, poseValue) * parentTransform;
                ApplyTransforms(joint.ChildLink, jointTransform, linkByName, parentToJoints, jointByName, mimicByTarget, resolvedPoseByJoint, visited);
            }
        }

        /// <summary>
        /// Works on a duplicate so the link's mesh keeps its original position across solves.
        /// </summary>
        private void AddPreviewMesh(RobotLink link, Transform transform)
        {
            var mesh = link?.VisualMeshRhino;
            if (mesh == null)
            {
                return;
            }

            var clone = mesh.DuplicateMesh();
            clone.Transform(transform);
            _previewMeshes.Add(clone);
            _previewBox.Union(clone.GetBoundingBox(true));
        }

        /// <summary>
        /// Returns the joint's own PoseValue unless it is the target of a mimic whose reference
        /// joint exists. In that case the result is -(Gearing × referencePose + Offset). With
        /// Gearing 2, Offset 5 and reference pose 10, the result is -(20 + 5) = -25.
        /// </summary>
        private static double ResolvePreviewJointPose(
            RobotJoint joint,
            Dictionary<string, RobotJoint> jointByName,
            Dictionary<string, MimicJoint> mimicByTarget,
            Dictionary<string, double> cache,
            HashSet<string> resolving)
        {
            // Unnamed joints cannot be cached or mimic-matched, so they use their raw pose, and a
            // null joint uses 0.
            if (joint == null || string.IsNullOrWhiteSpace(joint.Name))
            {
                return joint?.PoseValue ?? 0.0;
            }

            if (cache.TryGetValue(joint.Name, out var cached))
            {
                return cached;
            }

            // The joint is already being resolved further up this chain, as when A mimics B and B
            // mimics A. Returning the raw pose ends the loop.
            if (!resolving.Add(joint.Name))
            {
                return joint.PoseValue;
            }

            var resolved = joint.PoseValue;
            if (mimicByTarget.TryGetValue(joint.Name, out var mimic) && jointByName.TryGetValue(mimic.ReferenceJoint, out var reference))
            {
                var referencePose = ResolvePreviewJointPose(reference, jointByName, mimicByTarget, cache, resolving);
                resolved = -(mimic.Gearing * referencePose + mimic.Offset);
            }

            // Removed before caching so a sibling chain sees it as finished rather than in
            // progress.
            resolving.Remove(joint.Name);
            cache[joint.Name] = resolved;
            return resolved;
        }

        private static Transform BuildJointTransform(RobotJoint joint, Transform parentTransform, double poseValue)
        {
            // Fixed joints and near-zero poses (below 1e-9) produce no motion. The origin and axis
            // arrays are read only past this check.
            if (joint == null || joint.JointType == JointType.Fixed || Math.Abs(poseValue) < 1e-9)
            {
                return Transform.Identity;
            }

            var origin = new Point3d(joint.Origin[0], joint.Origin[1], joint.Origin[2]);
            var axis = new Vector3d(joint.Axis[0], joint.Axis[1], joint.Axis[2]);
            // Vector transformation ignores translation, so the axis is only rotated and scaled
            // while the origin point also moves.
            origin.Transform(parentTransform);
            axis.Transform(parentTransform);

            // A zero-length axis cannot be unitized, so world Z is used instead.
            if (!axis.Unitize())
            {
                axis = Vector3d.ZAxis;
            }

            if (joint.JointType == JointType.Revolute)
            {
                // Revolute pose is in degrees: 90 becomes π/2 radians about the axis through the
                // moved origin.
                return Transform.Rotation(poseValue * Math.PI / 180.0, axis, origin);
            }

            if (joint.JointType == JointType.Prismatic)
            {
                // The axis is unit length, so a pose of 5 slides 5 model units along it. The
                // origin plays no part here.
                return Transform.Translation(axis * poseValue);
            }

            // Joint types other than revolute and prismatic are not posed in the preview.
            return Transform.Identity;
        }

        /// <summary>
        /// Reads a 16-element column-major matrix, with elements 12–14 as translation. [1,0,0,0,
        /// 0,1,0,0, 0,0,1,0, 5,0,0,1] shifts 5 along X. The bottom row is forced to 0,0,0 with only
        /// element 15 kept, and any other length gives identity.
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

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override BoundingBox ClippingBox => _previewBox;

        /// <summary>
        /// Draws only while the component is selected, as translucent shaded meshes with wires on
        /// top.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (!Attributes.Selected || _previewMeshes.Count == 0)
            {
                return;
            }

            var material = new DisplayMaterial(Color.FromArgb(120, 60, 140, 255), 0.3);
            foreach (var mesh in _previewMeshes)
            {
                if (mesh == null) continue;
                args.Display.DrawMeshShaded(mesh, material);
                args.Display.DrawMeshWires(mesh, Color.FromArgb(180, 40, 90, 200));
            }
        }

        protected override System.Drawing.Bitmap Icon => Icons.Assembly;
        /// <summary>
        /// Grasshopper identifies saved instances of this component by this GUID, so changing it
        /// would stop existing definitions from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8238267e-020e-4375-b6fa-96de9a67ab87");
    }
}
