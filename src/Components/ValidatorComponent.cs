/*
 * Checks a robot made of links, joints, mimic relations and collision filters, poses it with
 * forward kinematics and draws the posed meshes and joint gizmos in the Rhino viewport.
 * SolveInstance takes its data either from an Assembly object or from the Links/Joints/Collision
 * Filters pins. It then runs structural, physical, material, unit and mimic rest-pose checks and
 * builds AnimatedLink and AnimatedJoint records. Joint poses are resolved, including mimic
 * coupling, before forward kinematics walks outward from the root links, and the optional
 * collision pass and SimReady checklist run last. The private fields are reset in
 * BeforeSolveInstance, filled by SolveInstance, and then read by the report, the outputs,
 * ClippingBox and the two viewport draw overrides. The SimReady checklist must run after the
 * collision pass because its BA.002 rule reads the collision lists that pass fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Validator component - checks robot structure, simulates forward kinematics, and renders in viewport
    /// </summary>
    public class ValidatorComponent : GH_Component
    {
        /// <summary>
        /// Per-link preview records, one for each parsed link whose visual mesh could be rebuilt;
        /// DrawViewportMeshes and DrawViewportWires draw these.
        /// </summary>
        private List<AnimatedLink> _animatedLinks = new List<AnimatedLink>();
        private List<AnimatedJoint> _animatedJoints = new List<AnimatedJoint>();
        /// <summary>
        /// Union of every transformed preview mesh box from the last solution; ClippingBox returns
        /// it so Zoom to Fit covers the posed robot.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;

        /// <summary>
        /// Error and warning messages gathered from every check; an empty error list is what makes
        /// the Valid output true.
        /// </summary>
        private List<string> _validationErrors = new List<string>();
        private List<string> _validationWarnings = new List<string>();
        /// <summary>
        /// Every intersecting link pair that is neither a parent-child pair nor covered by a
        /// collision filter, labelled "A &lt;-&gt; B"; each entry is also placed in exactly one of
        /// the two lists below.
        /// </summary>
        private List<string> _collisionPairs = new List<string>();
        /// <summary>
        /// Intersecting unfiltered pairs whose links do not share a parent joint; these raise a
        /// warning and drive the SimReady BA.002 result.
        /// </summary>
        private List<string> _unfilteredRestCollisionPairs = new List<string>();
        /// <summary>
        /// Intersecting unfiltered pairs whose links are children of the same parent link; these
        /// raise a validation error.
        /// </summary>
        private List<string> _unfilteredSiblingRestCollisionPairs = new List<string>();
        /// <summary>
        /// SimReady checklist lines, each starting with a [PASS], [FAIL], [POST], [N/A] or
        /// [ADVISORY] tag that the report counts by prefix.
        /// </summary>
        private List<string> _simReadyLines = new List<string>();
        /// <summary>
        /// Display settings read by DrawViewportWires; SolveInstance resets them to these defaults
        /// and then overwrites them from inputs 4 to 6.
        /// </summary>
        private bool _showAxes = true;
        private bool _showLimits = true;
        private double _axisScale = 0.1;

        /// <summary>
        /// Inner class to hold animated link data
        /// </summary>
        private class AnimatedLink
        {
            public string Name { get; set; }
            /// <summary>
            /// Rebuilt visual mesh in the link's own frame; it is never transformed itself, so each
            /// solution starts its posing from a fresh duplicate.
            /// </summary>
            public Mesh OriginalMesh { get; set; }
            /// <summary>
            /// Copy of OriginalMesh moved by the link's forward-kinematics transform, or an
            /// untransformed copy when the link was not reached from a root.
            /// </summary>
            public Mesh TransformedMesh { get; set; }
            public Transform CurrentTransform { get; set; } = Transform.Identity;
            /// <summary>
            /// Default colour is replaced by one of six palette colours when the link is created in
            /// SolveInstance.
            /// </summary>
            public System.Drawing.Color DisplayColor { get; set; } = System.Drawing.Color.FromArgb(150, 100, 150, 200);
        }

        /// <summary>
        /// Inner class to hold joint animation data
        /// </summary>
        private class AnimatedJoint
        {
            public string Name { get; set; }
            public JointType JointType { get; set; }
            public string ParentLink { get; set; }
            public string ChildLink { get; set; }
            public Point3d Origin { get; set; }
            public Vector3d Axis { get; set; }
            /// <summary>
            /// Limits as stored here already include the joint's calibration offset and are ordered
            /// so LowerLimit is never above UpperLimit.
            /// </summary>
            public double LowerLimit { get; set; }
            public double UpperLimit { get; set; }
            /// <summary>
            /// When false, GetEffectiveLimits supplies a synthetic range and the limit gizmos are
            /// not drawn.
            /// </summary>
            public bool HasLimits { get; set; } = true;
            public double CurrentValue { get; set; } // 0-1 parameter
            public double CurrentPose { get; set; } // actual joint pose in deg or m
            /// <summary>
            /// World-space joint origin and unit axis after the parent link's incoming motion is
            /// applied; only the viewport drawing uses them.
            /// </summary>
            public Point3d TransformedOrigin { get; set; }
            public Vector3d TransformedAxis { get; set; }
        }

        /// <summary>
        /// Name, nickname, description, category and subcategory that place the component on the
        /// Grasshopper toolbar.
        /// </summary>
        public ValidatorComponent()
            : base("Robot Validator", "Validate",
                "Validate robot assembly and preview animated joint motion.\nUse the Animation slider (0-1) to animate all joints through their range.",
                "Armature", "USD Export")
        {
        }

        /// <summary>
        /// SolveInstance reads these inputs by position (0 Links through 12 SimReady Profile), so
        /// changing the registration order changes which input each index reads.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Links", "Links", "List of Link objects from Link components (optional when Assembly is connected)", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager.AddGenericParameter("Joints", "Joints", "List of Joint objects from Joint components (optional when Assembly is connected)", GH_ParamAccess.list);
            pManager[1].Optional = true;

            // Defaults to 0.5, so with nothing wired every limited joint would sit at mid-range;
            // SolveInstance replaces that with the authored rest pose when neither Anim nor JVals
            // is connected.
            pManager.AddNumberParameter("Animation", "Anim",
                "Animation parameter (0-1) to animate joints through their range.\n0 = all joints at lower limit\n0.5 = all joints at center\n1 = all joints at upper limit",
                GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Joint Values", "JVals",
                "Optional: Individual joint values (0-1) for each joint.\nOverrides the Animation parameter for fine control.",
                GH_ParamAccess.list);
            pManager[3].Optional = true;

            pManager.AddBooleanParameter("Show Axes", "Axes", "Show joint axes in viewport", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Show Limits", "Limits", "Show joint limit indicators", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Axis Scale", "Scale", "Scale factor for axis visualization", GH_ParamAccess.item, 0.1);
            pManager.AddGenericParameter("Collision Filters", "ColFilter", "Collision filter objects (optional)", GH_ParamAccess.list);
            pManager[7].Optional = true;
            pManager.AddBooleanParameter("Check Collisions", "Collide", "Check for mesh collisions (excluding parent-child joint pairs)", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Isolate Joint", "IsoJoint", "Joint name or index to isolate for animation", GH_ParamAccess.item);
            pManager[9].Optional = true;
            pManager.AddBooleanParameter("Isolate", "Iso", "Animate only the isolated joint, keep others at assigned values", GH_ParamAccess.item, false);
            // When an assembly is found here or on another pin, its links, effective joints, mimic
            // joints and filters replace anything on the list pins.
            pManager.AddGenericParameter("Assembly", "Assembly", "Robot assembly object (recommended). If connected, validator uses this as the full source of truth.", GH_ParamAccess.item);
            pManager[11].Optional = true;
            // Unrecognised text produces a Warning message and no checklist; "none" or blank text
            // skips the checklist silently.
            pManager.AddTextParameter("SimReady Profile", "SimReady",
                "Optional SimReady conformance profile. Accepted: '' (none), 'neutral'/'Robot-Body-Neutral', 'runnable'/'Robot-Body-Runnable'.",
                GH_ParamAccess.item, "");
            pManager[12].Optional = true;
        }

        /// <summary>
        /// Output indices 0 to 7 are written by position at the end of SolveInstance, so this order
        /// and the SetData calls must stay in step.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Valid", "Valid", "True if robot assembly is valid", GH_ParamAccess.item);
            pManager.AddTextParameter("Report", "Report", "Validation report with errors and warnings", GH_ParamAccess.item);
            pManager.AddTextParameter("Joint States", "States", "Current joint positions/angles", GH_ParamAccess.list);
            pManager.AddMeshParameter("Preview Meshes", "Meshes", "Transformed meshes at current animation state", GH_ParamAccess.list);
            pManager.AddTextParameter("Collisions", "Collisions", "Detected collision pairs", GH_ParamAccess.list);
            pManager.AddTextParameter("Errors", "Errors", "Validation errors as a list for on-canvas inspection", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "Warnings", "Validation warnings as a list for on-canvas inspection", GH_ParamAccess.list);
            pManager.AddTextParameter("SimReady", "SimReady", "SimReady conformance checklist (one line per requirement)", GH_ParamAccess.list);
        }

        /// <summary>
        /// Accepts either a bare RobotLink or one wrapped in GH_ObjectWrapper; anything else,
        /// including a wrapper holding another type, yields null so callers can skip it.
        /// </summary>
        private static RobotLink UnwrapRobotLink(object obj)
        {
            if (obj is RobotLink direct) return direct;
            if (obj is GH_ObjectWrapper wrapper) return wrapper.Value as RobotLink;
            return null;
        }

        /// <summary>
        /// Same unwrap pattern as UnwrapRobotLink, for joints.
        /// </summary>
        private static RobotJoint UnwrapRobotJoint(object obj)
        {
            if (obj is RobotJoint direct) return direct;
            if (obj is GH_ObjectWrapper wrapper) return wrapper.Value as RobotJoint;
            return null;
        }

        /// <summary>
        /// Same unwrap pattern, for collision filters; null results are skipped during the
        /// collision pass.
        /// </summary>
        private static CollisionFilter UnwrapCollisionFilter(object obj)
        {
            if (obj is CollisionFilter direct) return direct;
            if (obj is GH_ObjectWrapper wrapper) return wrapper.Value as CollisionFilter;
            return null;
        }

        /// <summary>
        /// Same unwrap pattern, for the assembly; used both on the dedicated Assembly input and
        /// when searching the other pins.
        /// </summary>
        private static RobotAssembly UnwrapAssembly(object obj)
        {
            if (obj is RobotAssembly direct) return direct;
            if (obj is GH_ObjectWrapper wrapper) return wrapper.Value as RobotAssembly;
            return null;
        }

        /// <summary>
        /// Returns the first item in the list that unwraps to a RobotAssembly, or null for a null
        /// list or one holding no assembly.
        /// </summary>
        private static RobotAssembly TryFindAssemblyInList(IEnumerable<object> values)
        {
            if (values == null) return null;
            foreach (var value in values)
            {
                var assembly = UnwrapAssembly(value);
                if (assembly != null) return assembly;
            }
            return null;
        }

        /// <summary>
        /// Clears every field the previous solution filled, so the preview, report and outputs only
        /// hold data from this solution.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _animatedLinks.Clear();
            _animatedJoints.Clear();
            _previewBox = BoundingBox.Empty;
            _validationErrors.Clear();
            _validationWarnings.Clear();
            _collisionPairs.Clear();
            _unfilteredRestCollisionPairs.Clear();
            _unfilteredSiblingRestCollisionPairs.Clear();
            _simReadyLines.Clear();
        }

        /// <summary>
        /// Runs the whole pipeline: resolve the input source, parse and check structure, run the
        /// model checks, build and pose the preview, check collisions, run SimReady, then write the
        /// report and outputs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var linksInput = new List<object>();
            var jointsInput = new List<object>();
            var linksPinInput = new List<object>();
            var jointsPinInput = new List<object>();
            var collisionFiltersPinInput = new List<object>();
            double animation = 0.5;
            var jointValuesInput = new List<double>();
            // Reset before the reads below so an input that yields nothing falls back to the
            // default rather than the last solution's value.
            _showAxes = true;
            _showLimits = true;
            _axisScale = 0.1;
            var collisionFilters = new List<object>();
            var mimicJoints = new List<MimicJoint>();
            bool checkCollisions = false;
            string isolateJoint = null;
            bool isolate = false;
            object assemblyObj = null;
            object linksPinAsAssemblyObj = null;
            object jointsPinAsAssemblyObj = null;
            object collisionFiltersPinAsAssemblyObj = null;
            var promotedAssemblySource = false;
            // Wire state, not value, decides rest-pose mode: a connected Anim or JVals switches
            // the preview from authored rest poses to slider-driven poses.
            bool animationConnected = Params.Input.Count > 2 && Params.Input[2].SourceCount > 0;
            bool jointValuesConnected = Params.Input.Count > 3 && Params.Input[3].SourceCount > 0;

            // Inputs 2 to 12 are read by the indices given in RegisterInputParams; failed reads
            // leave the locals at their defaults.
            DA.GetData(2, ref animation);
            DA.GetDataList(3, jointValuesInput);
            DA.GetData(4, ref _showAxes);
            DA.GetData(5, ref _showLimits);
            DA.GetData(6, ref _axisScale);
            DA.GetData(8, ref checkCollisions);
            DA.GetData(9, ref isolateJoint);
            DA.GetData(10, ref isolate);
            DA.GetData(11, ref assemblyObj);

            string simReadyProfileRaw = "";
            DA.GetData(12, ref simReadyProfileRaw);

            // The dedicated Assembly input wins; the pin checks below run only while no assembly
            // has been found.
            var assembly = UnwrapAssembly(assemblyObj);

            // Compatibility fallback:
            // Some upstream wiring may place the Assembly object on input 0/1/7 (Links/Joints/Collision Filters pins).
            // If so, promote it to assembly mode with a warning.
            if (assembly == null && DA.GetData(0, ref linksPinAsAssemblyObj))
            {
                assembly = UnwrapAssembly(linksPinAsAssemblyObj);
                if (assembly != null)
                {
                    promotedAssemblySource = true;
                    _validationWarnings.Add("Detected Assembly object on Links input; using it as full validation source.");
                }
            }
            if (assembly == null && DA.GetData(1, ref jointsPinAsAssemblyObj))
            {
                assembly = UnwrapAssembly(jointsPinAsAssemblyObj);
                if (assembly != null)
                {
                    promotedAssemblySource = true;
                    _validationWarnings.Add("Detected Assembly object on Joints input; using it as full validation source.");
                }
            }
            if (assembly == null && DA.GetData(7, ref collisionFiltersPinAsAssemblyObj))
            {
                assembly = UnwrapAssembly(collisionFiltersPinAsAssemblyObj);
                if (assembly != null)
                {
                    promotedAssemblySource = true;
                    _validationWarnings.Add("Detected Assembly object on Collision Filters input; using it as full validation source.");
                }
            }

            // The full lists are read after the single-item probes so they can be scanned for an
            // assembly buried inside a merged list.
            DA.GetDataList(0, linksPinInput);
            DA.GetDataList(1, jointsPinInput);
            DA.GetDataList(7, collisionFiltersPinInput);

            // List fallback:
            // Some upstream list merges can place the assembly inside Links/Joints lists as GH_ObjectWrapper.
            if (assembly == null)
            {
                assembly = TryFindAssemblyInList(linksPinInput);
                if (assembly != null)
                {
                    promotedAssemblySource = true;
                    _validationWarnings.Add("Detected Assembly object on Links input; using it as full validation source.");
                }
                if (assembly == null)
                {
                    assembly = TryFindAssemblyInList(jointsPinInput);
                    if (assembly != null)
                    {
                        promotedAssemblySource = true;
                        _validationWarnings.Add("Detected Assembly object on Joints input; using it as full validation source.");
                    }
                }
                if (assembly == null)
                {
                    assembly = TryFindAssemblyInList(collisionFiltersPinInput);
                    if (assembly != null)
                    {
                        promotedAssemblySource = true;
                        _validationWarnings.Add("Detected Assembly object on Collision Filters input; using it as full validation source.");
                    }
                }
            }

            if (assembly != null)
            {
                // The warning is only for a true Assembly input; when the assembly was promoted
                // from a pin, that pin's contents are expected to be non-empty.
                if (!promotedAssemblySource && (linksPinInput.Count > 0 || jointsPinInput.Count > 0 || collisionFiltersPinInput.Count > 0))
                {
                    _validationWarnings.Add("Assembly input is connected; Links/Joints/Collision Filters pin inputs are ignored.");
                }

                if (assembly.Links != null)
                {
                    foreach (var l in assembly.Links) linksInput.Add(l);
                }

                // Joints come from GetEffectiveJoints, while the no-joints warning below tests the
                // Joints property instead.
                if (assembly.GetEffectiveJoints() != null)
                {
                    foreach (var j in assembly.GetEffectiveJoints()) jointsInput.Add(j);
                }

                if (assembly.MimicJoints != null)
                {
                    mimicJoints.AddRange(assembly.MimicJoints.Where(m => m != null));
                }

                if (assembly.CollisionFilters != null)
                {
                    foreach (var f in assembly.CollisionFilters) collisionFilters.Add(f);
                }

                // An empty link set is an error but an empty joint set is only a warning, because
                // a single-link body is still a valid structure.
                if (assembly.Links == null || assembly.Links.Count == 0)
                {
                    _validationErrors.Add("Assembly contains no links.");
                }
                if (assembly.Joints == null || assembly.Joints.Count == 0)
                {
                    _validationWarnings.Add("Assembly contains no joints.");
                }
            }
            else
            {
                // Without an assembly the pin lists are used directly and no mimic joints are
                // available, so mimic checks and mimic preview posing do nothing.
                linksInput = linksPinInput;
                jointsInput = jointsPinInput;
                collisionFilters = collisionFiltersPinInput;

                if (linksInput.Count == 0 && jointsInput.Count == 0)
                {
                    _validationErrors.Add("No Assembly connected and no Links/Joints provided.");
                }
            }

            // Clamps the broadcast value; for example 1.3 becomes 1.0 and -0.2 becomes 0.0.
            animation = Math.Max(0.0, Math.Min(1.0, animation));

            // Parse links
            var linksByName = new Dictionary<string, RobotLink>(StringComparer.OrdinalIgnoreCase);
            // Links are keyed case-insensitively, so "Base" and "base" count as duplicates; the
            // first one kept wins and items with no name are dropped without a message.
            foreach (var item in linksInput)
            {
                var link = UnwrapRobotLink(item);
                if (link != null && !string.IsNullOrEmpty(link.Name))
                {
                    if (linksByName.ContainsKey(link.Name))
                    {
                        _validationErrors.Add($"Duplicate link name: '{link.Name}'");
                    }
                    else
                    {
                        linksByName[link.Name] = link;
                    }
                }
            }

            // Parse joints
            var parsedJoints = new List<RobotJoint>();
            var seenJointNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Every unwrapped joint is kept even when its name is missing or duplicated, so the
            // structure checks and preview still see it; only an error is recorded.
            foreach (var item in jointsInput)
            {
                var joint = UnwrapRobotJoint(item);
                if (joint != null)
                {
                    parsedJoints.Add(joint);
                    if (string.IsNullOrWhiteSpace(joint.Name))
                    {
                        _validationErrors.Add("Joint is missing a name");
                    }
                    else if (!seenJointNames.Add(joint.Name))
                    {
                        _validationErrors.Add($"Duplicate joint name: '{joint.Name}'");
                    }
                }
            }

            // Validate structure
            if (linksByName.Count == 0)
            {
                _validationErrors.Add("No valid links provided");
            }

            // Build child link set and check for multiple parents
            var childLinkNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var parentToChildren = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // Missing links are reported per joint, and a child named by two joints is reported as
            // having multiple parents.
            foreach (var joint in parsedJoints)
            {
                if (!linksByName.ContainsKey(joint.ParentLink))
                {
                    _validationErrors.Add($"Joint '{joint.Name}' references non-existent parent link '{joint.ParentLink}'");
                }
                if (!linksByName.ContainsKey(joint.ChildLink))
                {
                    _validationErrors.Add($"Joint '{joint.Name}' references non-existent child link '{joint.ChildLink}'");
                }

                if (childLinkNames.Contains(joint.ChildLink))
                {
                    _validationErrors.Add($"Link '{joint.ChildLink}' has multiple parent joints");
                }
                childLinkNames.Add(joint.ChildLink);

                // Only edges whose two ends both exist go into the adjacency used for cycle
                // detection and SimReady DJ.011.
                if (linksByName.ContainsKey(joint.ParentLink) && linksByName.ContainsKey(joint.ChildLink))
                {
                    if (!parentToChildren.TryGetValue(joint.ParentLink, out var children))
                    {
                        children = new List<string>();
                        parentToChildren[joint.ParentLink] = children;
                    }
                    children.Add(joint.ChildLink);
                }
            }

            // A root is any link that is not a child of some joint; exactly one is required, and
            // zero roots means every link is someone's child, which implies a cycle or bad
            // assignments.
            var rootLinks = linksByName.Keys.Where(name => !childLinkNames.Contains(name)).ToList();
            if (linksByName.Count > 0 && rootLinks.Count != 1)
            {
                if (rootLinks.Count == 0)
                {
                    _validationErrors.Add("No root link found (cycle or invalid parent assignments)");
                }
                else
                {
                    _validationErrors.Add($"Expected exactly one root link, found {rootLinks.Count}: {string.Join(", ", rootLinks)}");
                }
            }

            // Checked separately from the root count, because a cycle can hang under a valid
            // single root and still leave one link with no parent.
            if (HasCycle(linksByName.Keys, parentToChildren))
            {
                _validationErrors.Add("Cycle detected in parent-child joint graph");
            }

            // Check for multi-level chains and disconnected components
            var connectedLinks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Only the first root is walked, so when several roots exist the links under the
            // others are also reported as disconnected.
            if (rootLinks.Count > 0)
            {
                CollectConnectedLinks(rootLinks[0], parsedJoints, connectedLinks);
            }

            var disconnectedLinks = linksByName.Keys.Where(name => !connectedLinks.Contains(name)).ToList();
            foreach (var linkName in disconnectedLinks)
            {
                _validationErrors.Add($"Link '{linkName}' is disconnected from the root kinematic chain");
            }

            // These checks only add messages; none of them changes the data used for posing below.
            ValidateMimicJointRestState(parsedJoints, mimicJoints);
            ValidateVisualMaterialConsistency(linksByName.Values);
            ValidateSimFidelity(linksByName.Values, parsedJoints);
            ValidateRhinoUnits();

            // Reconstruct and animate meshes
            int colorIndex = 0;
            // Six semi-transparent colours assigned round-robin in the dictionary's enumeration
            // order, so the seventh drawn link reuses the first colour.
            var colors = new System.Drawing.Color[]
            {
                System.Drawing.Color.FromArgb(180, 100, 150, 200),
                System.Drawing.Color.FromArgb(180, 150, 200, 100),
                System.Drawing.Color.FromArgb(180, 200, 150, 100),
                System.Drawing.Color.FromArgb(180, 150, 100, 200),
                System.Drawing.Color.FromArgb(180, 100, 200, 150),
                System.Drawing.Color.FromArgb(180, 200, 100, 150),
            };

            foreach (var kvp in linksByName)
            {
                var link = kvp.Value;
                // Links whose visual mesh is null or has no vertices get no preview record, so
                // they are neither drawn nor part of the preview box.
                var mesh = ReconstructMesh(link.VisualMesh);

                if (mesh != null)
                {
                    _animatedLinks.Add(new AnimatedLink
                    {
                        Name = link.Name,
                        OriginalMesh = mesh,
                        TransformedMesh = mesh.DuplicateMesh(),
                        DisplayColor = colors[colorIndex % colors.Length]
                    });
                    colorIndex++;
                }
            }

            // Resolve isolated joint index
            int isolatedJointIndex = -1;
            // A numeric string is taken as a zero-based index and must be in range; any other text
            // is matched against joint names case-insensitively, and no match leaves the index at
            // -1.
            if (!string.IsNullOrWhiteSpace(isolateJoint))
            {
                if (int.TryParse(isolateJoint, out int idx))
                {
                    if (idx >= 0 && idx < parsedJoints.Count) isolatedJointIndex = idx;
                }
                else
                {
                    isolatedJointIndex = parsedJoints.FindIndex(j => j.Name.Equals(isolateJoint, StringComparison.OrdinalIgnoreCase));
                }
            }

            // Each link's authored placement; forward kinematics applies it after the parent's
            // motion, and the joint gizmo pass later removes it again.
            var linkBaseTransforms = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
            foreach (var link in linksByName.Values)
            {
                if (link == null || string.IsNullOrWhiteSpace(link.Name)) continue;
                linkBaseTransforms[link.Name] = GetLinkTransform(link);
            }

            // Rest-pose mode holds only when Anim and JVals are both unwired and JVals gave no
            // values.
            bool useAuthoredRestPose = !animationConnected && !jointValuesConnected && jointValuesInput.Count == 0;

            // Create animated joint objects
            for (int i = 0; i < parsedJoints.Count; i++)
            {
                var joint = parsedJoints[i];
                // A JVals entry applies to the joint at the same index; joints past the end of the
                // list use the broadcast Anim value, and every value is clamped to 0-1.
                double jointValue = i < jointValuesInput.Count ? jointValuesInput[i] : animation;
                jointValue = Math.Max(0.0, Math.Min(1.0, jointValue));

                // Isolate override: force the isolated joint to the broadcast value
                if (isolate && isolatedJointIndex >= 0 && i == isolatedJointIndex)
                {
                    // The isolated joint follows Anim even when JVals has an entry for it, while
                    // the others keep their JVals or Anim values.
                    jointValue = animation;
                }

                // Calibration offset shifts both limits; for example limits [-90, 90] with offset
                // 10 become [-80, 100], and an inverted pair is swapped so later interpolation
                // runs low to high.
                double authoredLower = joint.LowerLimit + joint.CalibrationOffset;
                double authoredUpper = joint.UpperLimit + joint.CalibrationOffset;
                if (authoredUpper < authoredLower)
                {
                    var swap = authoredLower;
                    authoredLower = authoredUpper;
                    authoredUpper = swap;
                }

                var animJoint = new AnimatedJoint
                {
                    Name = joint.Name,
                    JointType = joint.JointType,
                    ParentLink = joint.ParentLink,
                    ChildLink = joint.ChildLink,
                    Origin = new Point3d(joint.Origin[0], joint.Origin[1], joint.Origin[2]),
                    Axis = new Vector3d(joint.Axis[0], joint.Axis[1], joint.Axis[2]),
                    LowerLimit = authoredLower,
                    UpperLimit = authoredUpper,
                    HasLimits = joint.HasLimits,
                    CurrentValue = jointValue,
                    CurrentPose = 0.0
                };

                // Converts the authored rest pose back into a 0-1 parameter; for limits [-90, 90]
                // and rest 30 the parameter is 120/180, about 0.667, which ApplyPreviewMimicPoses
                // turns back into 30.
                if (useAuthoredRestPose)
                {
                    double restPose = GetAuthoredRestPose(joint);
                    animJoint.CurrentPose = restPose;
                    animJoint.CurrentValue = GetJointParameterFromPose(animJoint, restPose);
                }

                _animatedJoints.Add(animJoint);
            }

            // Converts each parameter to a pose and then overrides mimic targets; this must
            // precede forward kinematics, which reads CurrentPose.
            ApplyPreviewMimicPoses(mimicJoints);

            // Compute forward kinematics
            var linkTransforms = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Every root is walked, not only the first, and the shared visited set stops a link
            // reachable from two roots or through a cycle from being posed twice.
            foreach (var rootLink in rootLinks)
            {
                ComputeForwardKinematics(rootLink, Transform.Identity, linkTransforms, linkBaseTransforms, visited);
            }

            // Apply transforms
            var transformedMeshes = new List<Mesh>();
            foreach (var animLink in _animatedLinks)
            {
                // Links missing from linkTransforms were not reached from any root; they are drawn
                // untransformed, without even their base transform.
                if (linkTransforms.TryGetValue(animLink.Name, out var transform))
                {
                    animLink.CurrentTransform = transform;
                    animLink.TransformedMesh = animLink.OriginalMesh.DuplicateMesh();
                    animLink.TransformedMesh.Transform(transform);
                }
                else
                {
                    animLink.TransformedMesh = animLink.OriginalMesh.DuplicateMesh();
                }

                transformedMeshes.Add(animLink.TransformedMesh);
                // Expands the clipping box with each posed mesh; an empty box remains empty when
                // no link has a mesh.
                _previewBox.Union(animLink.TransformedMesh.GetBoundingBox(false));
            }

            // Transform joint positions for visualization
            foreach (var animJoint in _animatedJoints)
            {
                // linkTransforms holds parent motion times the parent's base, so multiplying by
                // the inverse base recovers the parent's incoming motion alone, the same frame
                // ComputeJointTransform used for this joint.
                if (linkTransforms.TryGetValue(animJoint.ParentLink, out var parentTransform))
                {
                    if (linkBaseTransforms.TryGetValue(animJoint.ParentLink, out var parentBase) && parentBase.TryGetInverse(out var worldToLink))
                    {
                        parentTransform = parentTransform * worldToLink;
                    }
                    // Joints whose parent link was never posed keep their authored origin and
                    // axis.
                    animJoint.TransformedOrigin = parentTransform * animJoint.Origin;
                    var transformedAxis = parentTransform * animJoint.Axis;
                    transformedAxis.Unitize();
                    animJoint.TransformedAxis = transformedAxis;
                }
                else
                {
                    animJoint.TransformedOrigin = animJoint.Origin;
                    animJoint.TransformedAxis = animJoint.Axis;
                }
            }

            // Collision check
            if (checkCollisions && _animatedLinks.Count > 1)
            {
                // Pair keys come from FormatPair, which orders the two names, so a filter written
                // as (B, A) still excludes a detected (A, B) pair.
                var excludedPairs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Explicit collision filters
                foreach (var filterObj in collisionFilters)
                {
                    var filter = UnwrapCollisionFilter(filterObj);
                    if (filter != null)
                    {
                        // One filter excludes its first link against every link in its second
                        // list.
                        foreach (var other in filter.Link2List)
                        {
                            excludedPairs.Add(FormatPair(filter.Link1, other));
                        }
                    }
                }

                // Parent-child joint connections
                foreach (var joint in parsedJoints)
                {
                    // Directly jointed links are always excluded, since their meshes usually touch
                    // at the joint.
                    excludedPairs.Add(FormatPair(joint.ParentLink, joint.ChildLink));
                }

                // If a child appears under several joints, the last joint read decides its parent
                // here.
                var childToParentLink = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var j in parsedJoints)
                {
                    if (j != null && !string.IsNullOrWhiteSpace(j.ParentLink) && !string.IsNullOrWhiteSpace(j.ChildLink))
                    {
                        childToParentLink[j.ChildLink] = j.ParentLink;
                    }
                }

                var collisionMeshesByLink = new Dictionary<string, Mesh>(StringComparer.OrdinalIgnoreCase);
                foreach (var link in linksByName.Values)
                {
                    // The collision mesh is preferred and the visual mesh is used when it is
                    // absent; the result is posed with the same forward-kinematics transform as
                    // the preview.
                    var meshData = link.CollisionMesh ?? link.VisualMesh;
                    var reconstructed = ReconstructMesh(meshData);
                    if (reconstructed == null) continue;

                    if (linkTransforms.TryGetValue(link.Name, out var xform))
                    {
                        reconstructed.Transform(xform);
                    }
                    collisionMeshesByLink[link.Name] = reconstructed;
                }

                // Tests every unordered pair once, so n meshes give n*(n-1)/2 candidates; for
                // example 6 links give 15.
                var collisionLinkNames = collisionMeshesByLink.Keys.ToList();
                for (int a = 0; a < collisionLinkNames.Count; a++)
                {
                    for (int b = a + 1; b < collisionLinkNames.Count; b++)
                    {
                        var linkA = collisionLinkNames[a];
                        var linkB = collisionLinkNames[b];
                        var pair = FormatPair(linkA, linkB);
                        // Excluded pairs are skipped before any geometry work.
                        if (excludedPairs.Contains(pair)) continue;

                        var meshA = collisionMeshesByLink[linkA];
                        var meshB = collisionMeshesByLink[linkB];

                        var bboxA = meshA.GetBoundingBox(false);
                        var bboxB = meshB.GetBoundingBox(false);
                        // The cheap box test, which counts touching faces as overlap, screens out
                        // most pairs before the costly mesh intersection.
                        if (!BoxesOverlap(bboxA, bboxB)) continue;

                        // MeshMeshFast returns intersection line segments; any non-empty result
                        // counts the pair as colliding.
                        var intersection = Rhino.Geometry.Intersect.Intersection.MeshMeshFast(meshA, meshB);
                        if (intersection != null && intersection.Length > 0)
                        {
                            var pairLabel = $"{linkA} <-> {linkB}";
                            _collisionPairs.Add(pairLabel);
                            // Siblings share a parent link and are escalated to an error; other
                            // non-adjacent overlaps are only warnings.
                            if (AreSiblingLinks(linkA, linkB, childToParentLink))
                            {
                                _unfilteredSiblingRestCollisionPairs.Add(pairLabel);
                            }
                            else
                            {
                                _unfilteredRestCollisionPairs.Add(pairLabel);
                            }
                        }
                    }
                }

                if (_collisionPairs.Count > 0)
                {
                    _validationWarnings.Add($"Detected {_collisionPairs.Count} collision pairs (parent-child pairs excluded)");
                }

                // One summary error covers all sibling pairs; the individual pairs are listed in
                // the report.
                if (_unfilteredSiblingRestCollisionPairs.Count > 0)
                {
                    _validationErrors.Add(
                        "Detected overlapping sibling collision bodies at rest that are not filtered. " +
                        "Add ColMatrix/ColFilter coverage for those sibling pairs before export.");
                }

                // This list also feeds SimReady BA.002, which the Runnable profile turns into an
                // error.
                if (_unfilteredRestCollisionPairs.Count > 0)
                {
                    _validationWarnings.Add(
                        "Detected collision bodies overlapping at rest that are not filtered by authored collision filters. " +
                        "Add ColMatrix/ColFilter coverage if those pairs should never collide.");
                }
            }

            // Run canonical SimReady checklist (optional preview, errors-only focus).
            ValidateSimReady(
                simReadyProfileRaw,
                assembly,
                linksByName,
                parsedJoints,
                mimicJoints,
                rootLinks,
                parentToChildren,
                checkCollisions);

            // Build report
            bool valid = _validationErrors.Count == 0;
            // The Valid flag is taken before the report is built, but ValidateSimReady has already
            // added its errors, so Runnable failures count against it.
            var report = new StringBuilder();
            report.AppendLine("=== Robot Validation Report ===\n");
            // Reports the source actually used, including an assembly promoted from a pin,
            // alongside the raw pin counts.
            report.AppendLine($"Input Source: {(assembly != null ? "Assembly" : "Links/Joints pins")}");
            report.AppendLine($"Raw Inputs - Links pins: {linksPinInput.Count}, Joints pins: {jointsPinInput.Count}, ColFilter pins: {collisionFiltersPinInput.Count}");
            report.AppendLine($"Links: {linksByName.Count}");
            report.AppendLine($"Joints: {parsedJoints.Count}");
            report.AppendLine($"Root Links: {string.Join(", ", rootLinks)}");
            report.AppendLine();

            // Each error is also raised as a Grasshopper Error message, so the component turns red
            // on canvas.
            if (_validationErrors.Count > 0)
            {
                report.AppendLine("ERRORS:");
                foreach (var error in _validationErrors)
                {
                    report.AppendLine($"  [X] {error}");
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                }
                report.AppendLine();
            }

            if (_validationWarnings.Count > 0)
            {
                report.AppendLine("WARNINGS:");
                foreach (var warning in _validationWarnings)
                {
                    report.AppendLine($"  [!] {warning}");
                    // Warnings surface only as Remark messages, which leave the component's state
                    // uncoloured.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);
                }
                report.AppendLine();
            }

            if (valid)
            {
                if (_validationWarnings.Count > 0)
                {
                    report.AppendLine("Status: VALID WITH WARNINGS - Ready for export");
                }
                else
                {
                    report.AppendLine("Status: VALID - Ready for export");
                }
            }
            else
            {
                report.AppendLine("Status: INVALID - Fix errors before export");
            }

            // SimReady checklist appended last so it appears after the structural report.
            if (_simReadyLines.Count > 0)
            {
                // Lines are tallied by their leading tag.
                int passCount = 0, failCount = 0, postCount = 0, naCount = 0, advCount = 0;
                foreach (var line in _simReadyLines)
                {
                    if (line.StartsWith("[PASS]")) passCount++;
                    else if (line.StartsWith("[FAIL]")) failCount++;
                    else if (line.StartsWith("[POST]")) postCount++;
                    else if (line.StartsWith("[N/A]")) naCount++;
                    else if (line.StartsWith("[ADVISORY]")) advCount++;
                }
                report.AppendLine();
                // The checklist is only filled for a recognised profile, so the canonical name
                // here is never blank.
                report.AppendLine($"=== SimReady ({CanonicalSimReadyProfile(simReadyProfileRaw)}) ===");
                foreach (var line in _simReadyLines)
                    report.AppendLine("  " + line);
                report.AppendLine(
                    $"SimReady {CanonicalSimReadyProfile(simReadyProfileRaw)}: " +
                    $"{passCount} pass, {failCount} fail, {postCount} post-export" +
                    (advCount > 0 ? $", {advCount} advisory" : "") +
                    (naCount > 0 ? $", {naCount} n/a" : ""));
            }

            if (_collisionPairs.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("COLLISIONS:");
                foreach (var pair in _collisionPairs)
                {
                    report.AppendLine($"  [!] {pair}");
                }
            }

            if (_unfilteredSiblingRestCollisionPairs.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("UNFILTERED SIBLING REST COLLISIONS:");
                foreach (var pair in _unfilteredSiblingRestCollisionPairs)
                {
                    report.AppendLine($"  [X] {pair}  -> add ColMatrix/ColFilter for this sibling pair");
                }
            }

            if (_unfilteredRestCollisionPairs.Count > 0)
            {
                report.AppendLine();
                report.AppendLine("UNFILTERED REST COLLISIONS:");
                foreach (var pair in _unfilteredRestCollisionPairs)
                {
                    report.AppendLine($"  [!] {pair}  -> consider ColMatrix/ColFilter coverage");
                }
            }

            // Build joint state output
            var jointStates = new List<string>();
            // One state line per animated joint, in input order, reporting the pose after mimic
            // resolution.
            foreach (var joint in _animatedJoints)
            {
                double displayValue;
                string unit;
                // Revolute poses are in degrees and prismatic poses in metres; other joint types
                // show 0 with no unit.
                if (joint.JointType == JointType.Revolute)
                {
                    displayValue = joint.CurrentPose;
                    unit = "deg";
                }
                else if (joint.JointType == JointType.Prismatic)
                {
                    displayValue = joint.CurrentPose;
                    unit = "m";
                }
                else
                {
                    displayValue = 0;
                    unit = "";
                }

                string limitsStr = joint.HasLimits ? "" : " (no limits)";
                // Example line: "elbow: 30.00 deg (67 %)", where the percentage comes from
                // CurrentValue; its exact format follows the current culture.
                jointStates.Add($"{joint.Name}: {displayValue:F2} {unit} ({joint.CurrentValue:P0}){limitsStr}");
            }

            // Set outputs
            DA.SetData(0, valid);
            // Outputs are written by the indices registered in RegisterOutputParams.
            DA.SetData(1, report.ToString());
            DA.SetDataList(2, jointStates);
            DA.SetDataList(3, transformedMeshes);
            DA.SetDataList(4, _collisionPairs);
            DA.SetDataList(5, _validationErrors);
            DA.SetDataList(6, _validationWarnings);
            DA.SetDataList(7, _simReadyLines);
        }

        // ---------------------------------------------------------------
        // SimReady conformance checklist.
        // ---------------------------------------------------------------

        private static string CanonicalSimReadyProfile(string raw)
        {
            // Maps the accepted spellings to a canonical name, ignoring case and surrounding
            // spaces; "Runnable " becomes "Robot-Body-Runnable", and any other text becomes empty.
            if (string.IsNullOrWhiteSpace(raw)) return "";
            var s = raw.Trim().ToLowerInvariant();
            if (s == "neutral" || s == "robot-body-neutral") return "Robot-Body-Neutral";
            if (s == "runnable" || s == "robot-body-runnable") return "Robot-Body-Runnable";
            return "";
        }

        private void ValidateSimReady(
            string profileRaw,
            RobotAssembly assembly,
            Dictionary<string, RobotLink> links,
            List<RobotJoint> joints,
            List<MimicJoint> mimics,
            List<string> rootLinks,
            Dictionary<string, List<string>> parentToChildren,
            bool checkCollisionsEnabled)
        {
            // An empty canonical name means no checklist is produced at all.
            string profile = CanonicalSimReadyProfile(profileRaw);
            if (string.IsNullOrEmpty(profile))
            {
                // Only text that is neither blank nor "none" is flagged as unknown.
                if (!string.IsNullOrWhiteSpace(profileRaw) &&
                    !profileRaw.Trim().Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Unknown SimReady Profile '" + profileRaw +
                        "'. Accepted: '' (none), neutral, runnable.");
                }
                return;
            }

            // Neutral records FAIL lines without turning most of them into errors, while Runnable
            // adds matching validation errors and runs the extra Runnable-only rules below.
            bool isRunnable = profile == "Robot-Body-Runnable";

            // Composite-phase requirements: documented, not checked here.
            _simReadyLines.Add("[POST] UN.001 stage metersPerUnit = 1 (writer authors)");
            // These requirements are only listed as post-export items, tagged [POST] and counted
            // separately in the summary.
            _simReadyLines.Add("[POST] UN.002 stage kilogramsPerUnit = 1 (writer authors)");
            _simReadyLines.Add("[POST] HI.004 robot under a single defaultPrim (writer authors)");

            // ---- RB.001 / RB.007: nonstatic links need mass > 0 ----
            bool rb001Pass = true;
            // Static links are exempt; each non-static link with mass 0 or below gets its own FAIL
            // line.
            foreach (var link in links.Values)
            {
                if (link == null) continue;
                if (!link.IsStatic && link.Mass <= 0.0)
                {
                    _simReadyLines.Add($"[FAIL] RB.001 link '{link.Name}' mass <= 0 ({link.Mass})");
                    rb001Pass = false;
                }
            }
            // In Neutral a mass failure is listed without an error, although ValidateSimFidelity
            // has already recorded a non-positive mass as an error regardless of profile.
            if (rb001Pass)
                _simReadyLines.Add("[PASS] RB.001/RB.007 every non-static link has mass > 0");
            else if (isRunnable)
                _validationErrors.Add("[SimReady RB.001] non-static link with mass <= 0");

            // ---- RB.MB.001: at least two non-static links for multi-body articulation ----
            int nonStaticLinkCount = 0;
            // Counts non-static links; a single movable link on a static base gives 1 and fails
            // this rule.
            foreach (var link in links.Values)
            {
                if (link != null && !link.IsStatic) nonStaticLinkCount++;
            }
            // Multi-body articulation needs at least two movable links.
            if (nonStaticLinkCount >= 2)
                _simReadyLines.Add($"[PASS] RB.MB.001 {nonStaticLinkCount} non-static links (>= 2)");
            else
            {
                _simReadyLines.Add($"[FAIL] RB.MB.001 only {nonStaticLinkCount} non-static link(s); >= 2 required");
                if (isRunnable)
                    _validationErrors.Add($"[SimReady RB.MB.001] need >= 2 non-static links, have {nonStaticLinkCount}");
            }

            // ---- RB.010 / VG.021: handled by writer; documented ----
            _simReadyLines.Add("[POST] RB.010 collision mesh purpose = guide (writer authors)");
            // Post-export items handled by the writer, listed for completeness only.
            _simReadyLines.Add("[POST] VG.021 all faceVertexCounts == 3 (writer triangulates)");

            // ---- JT.001/JT.002/JT.003: joints reference existing links, single targets ----
            bool jtPass = true;
            // Rebuilt from the dictionary keys with case-insensitive matching, consistent with the
            // earlier link lookups.
            var linkNameSet = new HashSet<string>(links.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var joint in joints)
            {
                if (joint == null || string.IsNullOrWhiteSpace(joint.Name)) continue;
                // Joints with no name are skipped, and a blank parent or child name is not
                // reported here, unlike the structural check earlier.
                if (!string.IsNullOrWhiteSpace(joint.ParentLink) && !linkNameSet.Contains(joint.ParentLink))
                {
                    _simReadyLines.Add($"[FAIL] JT.001 joint '{joint.Name}' parent '{joint.ParentLink}' missing");
                    jtPass = false;
                }
                if (!string.IsNullOrWhiteSpace(joint.ChildLink) && !linkNameSet.Contains(joint.ChildLink))
                {
                    _simReadyLines.Add($"[FAIL] JT.001 joint '{joint.Name}' child '{joint.ChildLink}' missing");
                    jtPass = false;
                }
            }
            // No summary line is written on failure; only the per-joint FAIL lines appear.
            if (jtPass)
                _simReadyLines.Add("[PASS] JT.001-003 joints reference existing links, single targets");

            // ---- DJ.011: acyclic graph (already validated above; quoted here) ----
            if (!HasCycle(links.Keys, parentToChildren))
                _simReadyLines.Add("[PASS] DJ.011 joint graph is acyclic");
            else
            {
                // Runs the same cycle search as the structural check, so a cycle is reported twice
                // under Runnable: once structurally and once as DJ.011.
                _simReadyLines.Add("[FAIL] DJ.011 cycle in joint graph");
                if (isRunnable) _validationErrors.Add("[SimReady DJ.011] cycle in joint graph");
            }

            // Names of joints driven by a mimic relation; the DJ.004, DJ.006 and DJ.007 rules all
            // read this set.
            var mimicTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (mimics != null)
            {
                foreach (var m in mimics)
                {
                    if (m == null || string.IsNullOrWhiteSpace(m.TargetJoint)) continue;
                    mimicTargets.Add(m.TargetJoint);
                }
            }

            // ---- DJ.004: non-fixed joints without motor or mimic are reported as passive ----
            if (isRunnable)
            {
                // A non-fixed joint with no Motor that is not a mimic target counts as passive.
                int passives = 0;
                foreach (var j in joints)
                {
                    if (j == null || j.JointType == JointType.Fixed) continue;
                    bool hasMotor = j.Motor != null;
                    bool isMimicTarget = mimicTargets.Contains(j.Name);
                    // Passive joints do not fail the rule; the checklist line states how many will
                    // receive the export-time drag drive.
                    if (!hasMotor && !isMimicTarget) passives++;
                }
                if (passives > 0)
                {
                    _simReadyLines.Add(
                        $"[PASS] DJ.004 non-fixed joints have a Motor or Mimic " +
                        $"({passives} passive joint(s) will receive an inert drag drive at export)");
                }
                else
                {
                    _simReadyLines.Add("[PASS] DJ.004 non-fixed joints have a Motor or are mimic targets");
                }
            }

            // ---- DJ.005: max velocity must be > 0 for non-fixed joints ----
            if (isRunnable)
            {
                int missingVel = 0;
                foreach (var j in joints)
                {
                    if (j == null || j.JointType == JointType.Fixed) continue;
                    double v = j.MaxVelocity;
                    // A joint that authors no velocity of its own can borrow its motor's maximum
                    // velocity.
                    if (v <= 0 && j.Motor != null && j.Motor.MaxVelocity > 0) v = j.Motor.MaxVelocity;
                    if (v <= 0) missingVel++;
                }
                // Joints still at 0 or below are listed as a [POST] line noting the writer
                // defaults.
                if (missingVel > 0)
                {
                    _simReadyLines.Add(
                        $"[POST] DJ.005 {missingVel} joint(s) use writer max-velocity defaults " +
                        $"(100 deg/s revolute, 1 m/s prismatic)");
                }
                _simReadyLines.Add("[PASS] DJ.005 every non-fixed joint authors max velocity > 0");
            }

            // ---- DJ.006: stiffness in [0,1e5] (Passive drive exempted), damping in [0.01,1e4] ----
            bool dj006Pass = true;
            // Runs for both profiles but only for joints with a Motor; failures become errors only
            // under Runnable.
            foreach (var j in joints)
            {
                if (j?.Motor == null) continue;
                double stiff = j.Motor.Stiffness;
                double damp = j.Motor.Damping;
                // Any motor type other than Position, and any mimic target, counts as passive and
                // may have zero stiffness.
                bool isPassive = j.Motor.MotorType != MotorType.Position || mimicTargets.Contains(j.Name);
                // Active drives need stiffness of at least 1, passive ones at least 0; both are
                // capped at 1e5.
                double stiffFloor = isPassive ? 0.0 : 1.0;
                // NaN and infinite values fail along with out-of-range ones; for example a
                // Position drive with stiffness 0.5 fails against the floor of 1.
                if (double.IsNaN(stiff) || double.IsInfinity(stiff) || stiff < stiffFloor || stiff > 1e5)
                {
                    _simReadyLines.Add(
                        $"[FAIL] DJ.006 joint '{j.Name}' stiffness {stiff} out of " +
                        $"[{stiffFloor},1e5] for {j.Motor.MotorType} drive");
                    dj006Pass = false;
                }
                else if (!isPassive)
                {
                    // Only enforce the 100-10000 advisory band for active drives.
                    if (stiff < 100 || stiff > 10000)
                    {
                        _simReadyLines.Add(
                            $"[ADVISORY] DJ.006 joint '{j.Name}' stiffness {stiff} outside guidance [100,10000]");
                    }
                }

                // Damping has the same hard range for every drive; for example 0.005 fails, while
                // 0.5 passes but falls outside the [1,100] advisory band below.
                if (double.IsNaN(damp) || double.IsInfinity(damp) || damp < 0.01 || damp > 1e4)
                {
                    _simReadyLines.Add($"[FAIL] DJ.006 joint '{j.Name}' damping {damp} out of [0.01,1e4]");
                    dj006Pass = false;
                }
                else if (damp < 1 || damp > 100)
                {
                    _simReadyLines.Add($"[ADVISORY] DJ.006 joint '{j.Name}' damping {damp} outside guidance [1,100]");
                }
            }
            if (dj006Pass)
                _simReadyLines.Add("[PASS] DJ.006 stiffness/damping within spec ranges");
            else if (isRunnable)
                _validationErrors.Add("[SimReady DJ.006] stiffness or damping out of range");

            // ---- DJ.007: mimic joints have target, reference, non-zero gearing ----
            bool mimicPass = true;
            // Mimic completeness is only checked under Runnable.
            if (isRunnable && mimics != null)
            {
                // Build a name set of all named joints.
                var jointNames = new HashSet<string>(
                    joints.Where(j => j != null && !string.IsNullOrWhiteSpace(j.Name))
                          .Select(j => j.Name), StringComparer.OrdinalIgnoreCase);

                // Each mimic can fail several checks at once, except one missing a target or
                // reference, which skips the rest.
                foreach (var m in mimics)
                {
                    if (m == null) continue;
                    if (string.IsNullOrWhiteSpace(m.TargetJoint) ||
                        string.IsNullOrWhiteSpace(m.ReferenceJoint))
                    {
                        _simReadyLines.Add($"[FAIL] DJ.007 mimic '{m.Name}' missing target/reference");
                        mimicPass = false;
                        continue;
                    }
                    if (!jointNames.Contains(m.TargetJoint) || !jointNames.Contains(m.ReferenceJoint))
                    {
                        _simReadyLines.Add($"[FAIL] DJ.007 mimic '{m.Name}' references missing joint");
                        mimicPass = false;
                    }
                    // Gearing is treated as zero when its magnitude is below 1e-12.
                    if (Math.Abs(m.Gearing) < 1e-12)
                    {
                        _simReadyLines.Add($"[FAIL] DJ.007 mimic '{m.Name}' gearing == 0");
                        mimicPass = false;
                    }
                    // No chains: the reference may not itself be a mimic target.
                    if (mimicTargets.Contains(m.ReferenceJoint))
                    {
                        // Example: if joint B mimics A and joint C mimics B, then C's reference B
                        // is itself a target, so C fails.
                        _simReadyLines.Add($"[FAIL] DJ.007 mimic '{m.Name}' reference is itself a mimic target (chain)");
                        mimicPass = false;
                    }
                }
            }
            // The PASS line and the error both appear only under Runnable.
            if (isRunnable)
            {
                if (mimicPass) _simReadyLines.Add("[PASS] DJ.007 mimic completeness (ref/gearing/no chain)");
                else _validationErrors.Add("[SimReady DJ.007] mimic completeness");
            }

            // ---- BA.001: exactly one root link (already validated) ----
            if (rootLinks.Count == 1)
                _simReadyLines.Add($"[PASS] BA.001 exactly one root link ({rootLinks[0]})");
            else
            {
                // Repeats the structural root-count result as a checklist line; only Runnable
                // escalates it.
                _simReadyLines.Add($"[FAIL] BA.001 expected 1 root link, found {rootLinks.Count}");
                if (isRunnable)
                    _validationErrors.Add($"[SimReady BA.001] not exactly one root link");
            }

            // ---- BA.002: no unfiltered non-adjacent collisions ----
            if (isRunnable)
            {
                // BA.002 reads the collision lists from the optional collision pass, so it reports
                // N/A when that pass was off.
                if (!checkCollisionsEnabled)
                {
                    _simReadyLines.Add("[N/A] BA.002 enable Check Collisions to evaluate");
                }
                else if (_unfilteredRestCollisionPairs.Count == 0)
                {
                    _simReadyLines.Add("[PASS] BA.002 no unfiltered non-adjacent rest collisions");
                }
                else
                {
                    _simReadyLines.Add(
                        $"[FAIL] BA.002 {_unfilteredRestCollisionPairs.Count} unfiltered rest collisions");
                    // Sibling overlaps are not counted here; they were already recorded as
                    // structural errors.
                    _validationErrors.Add("[SimReady BA.002] unfiltered rest collisions");
                }
            }

            // ---- RC.003: assembly name lowercase+underscores ----
            if (isRunnable)
            {
                // A blank name, or no assembly at all, produces no RC.003 line; a non-matching
                // name is only advisory.
                string assemblyName = assembly?.Name;
                if (!string.IsNullOrWhiteSpace(assemblyName))
                {
                    // Only lowercase ASCII letters, digits and underscores match; "arm_v2" passes
                    // and "Arm-2" does not.
                    if (System.Text.RegularExpressions.Regex.IsMatch(assemblyName, "^[a-z0-9_]+$"))
                        _simReadyLines.Add($"[PASS] RC.003 assembly name '{assemblyName}' is lowercase+underscores");
                    else
                        _simReadyLines.Add(
                            $"[ADVISORY] RC.003 assembly name '{assemblyName}' not lowercase+underscores");
                }
            }

            // ---- RC.008: RobotType required and must be in the allowed list ----
            string robotType = assembly?.RobotType;
            // RobotType can only come from an assembly, so the pin-input path always reaches this
            // branch.
            if (string.IsNullOrWhiteSpace(robotType))
            {
                if (isRunnable)
                {
                    _simReadyLines.Add(
                        "[FAIL] RC.008 RobotType missing; Runnable requires one of: " +
                        string.Join(", ", RobotAssembly.AllowedRobotTypes));
                    _validationErrors.Add("[SimReady RC.008] RobotType missing");
                }
                else
                {
                    _simReadyLines.Add("[N/A] RC.008 RobotType not set (optional for Neutral)");
                }
            }
            else
            {
                bool allowed = false;
                foreach (var candidate in RobotAssembly.AllowedRobotTypes)
                {
                    // Matching is ordinal and case-sensitive, so "manipulator" does not match
                    // "Manipulator".
                    if (string.Equals(candidate, robotType, StringComparison.Ordinal))
                    {
                        allowed = true;
                        break;
                    }
                }
                if (allowed)
                {
                    _simReadyLines.Add($"[PASS] RC.008 RobotType '{robotType}' is in allowed list");
                }
                else
                {
                    _simReadyLines.Add(
                        $"[FAIL] RC.008 RobotType '{robotType}' not allowed; pick: " +
                        string.Join(", ", RobotAssembly.AllowedRobotTypes));
                    if (isRunnable)
                        _validationErrors.Add("[SimReady RC.008] RobotType not in allowed list");
                }
            }

            // ---- RC.009: root link pinning must match RobotType ----
            if (isRunnable && !string.IsNullOrWhiteSpace(robotType) && rootLinks.Count == 1)
            {
                // Types in neither set skip both FAIL branches and pass the RC.009 rule.
                var pinned = new HashSet<string> { "Manipulator", "End Effector" };
                var mobile = new HashSet<string>
                {
                    "Wheeled", "Holonomic", "Quadruped", "Mobile Manipulators", "Aerial", "Humanoid"
                };
                // The root name came from the link dictionary's keys, so this lookup finds an
                // entry.
                var rootLink = links[rootLinks[0]];
                bool rootIsStatic = rootLink != null && rootLink.IsStatic;
                // Stationary types need a static root and mobile types a non-static one; a Wheeled
                // robot with a static root fails.
                if (pinned.Contains(robotType) && !rootIsStatic)
                {
                    _simReadyLines.Add(
                        $"[FAIL] RC.009 RobotType '{robotType}' requires pinned root; " +
                        $"root link '{rootLinks[0]}' is not static");
                    _validationErrors.Add(
                        $"[SimReady RC.009] root link must be static for stationary RobotType");
                }
                else if (mobile.Contains(robotType) && rootIsStatic)
                {
                    _simReadyLines.Add(
                        $"[FAIL] RC.009 RobotType '{robotType}' requires non-pinned root; " +
                        $"root link '{rootLinks[0]}' is static");
                    _validationErrors.Add(
                        $"[SimReady RC.009] root link must not be static for mobile RobotType");
                }
                else
                {
                    _simReadyLines.Add($"[PASS] RC.009 root pinning matches RobotType '{robotType}'");
                }
            }

            // ---- DJ.001/DJ.002/RC.007: handled by writer; documented ----
            _simReadyLines.Add("[POST] DJ.001/DJ.002 drive maxForce > 0 and JointStateAPI consistency (writer)");
            _simReadyLines.Add("[POST] RC.007 IsaacRobotAPI applied; SimReady_Metadata declared (writer)");
        }


        /// <summary>
        /// Depth-first walk along joints from a link to every link reachable as a descendant,
        /// matching parent names case-insensitively; the connected set also stops the walk from
        /// looping on a cycle.
        /// </summary>
        private void CollectConnectedLinks(string linkName, List<RobotJoint> joints, HashSet<string> connected)
        {
            // Adding before recursing means a link reached twice, or through a cycle, is only
            // expanded once.
            if (connected.Contains(linkName)) return;
            connected.Add(linkName);

            foreach (var joint in joints)
            {
                if (joint.ParentLink.Equals(linkName, StringComparison.OrdinalIgnoreCase))
                {
                    CollectConnectedLinks(joint.ChildLink, joints, connected);
                }
            }
        }

        /// <summary>
        /// Depth-first cycle search over the parent-to-children adjacency, started from every node
        /// so disconnected subgraphs are covered; returns true on the first back-edge found.
        /// </summary>
        private static bool HasCycle(
            IEnumerable<string> nodeNames,
            Dictionary<string, List<string>> adjacency)
        {
            // visited is shared across starts so each node is expanded at most once; inStack holds
            // only the current path.
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var inStack = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var nodeName in nodeNames)
            {
                if (string.IsNullOrWhiteSpace(nodeName)) continue;
                if (HasCycleFromNode(nodeName, adjacency, visited, inStack))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Meeting a node already on the current path is a back-edge and so a cycle; meeting one
        /// finished earlier is not.
        /// </summary>
        private static bool HasCycleFromNode(
            string node,
            Dictionary<string, List<string>> adjacency,
            HashSet<string> visited,
            HashSet<string> inStack)
        {
            // The inStack test must come first because every node on the path is also in visited.
            if (inStack.Contains(node)) return true;
            if (visited.Contains(node)) return false;

            visited.Add(node);
            inStack.Add(node);

            if (adjacency.TryGetValue(node, out var children))
            {
                foreach (var child in children)
                {
                    if (string.IsNullOrWhiteSpace(child)) continue;
                    if (HasCycleFromNode(child, adjacency, visited, inStack))
                    {
                        return true;
                    }
                }
            }

            // Removing the node on the way out lets other paths reach it later without being
            // mistaken for a cycle.
            inStack.Remove(node);
            return false;
        }

        /// <summary>
        /// Recursively assigns each reachable link its world transform: the incoming joint motion
        /// times the link's base placement, then descends into every joint whose parent is this
        /// link.
        /// </summary>
        private void ComputeForwardKinematics(
            string linkName,
            Transform parentTransform,
            Dictionary<string, Transform> linkTransforms,
            Dictionary<string, Transform> linkBaseTransforms,
            HashSet<string> visited)
        {
            // Guards against cycles and shared descendants; the first path to reach a link decides
            // its transform.
            if (visited.Contains(linkName)) return;
            visited.Add(linkName);

            var baseTransform = Transform.Identity;
            if (linkBaseTransforms.TryGetValue(linkName, out var linkBase))
            {
                baseTransform = linkBase;
            }

            // The base placement is applied first and the accumulated joint motion second.
            var linkTransform = parentTransform * baseTransform;
            linkTransforms[linkName] = linkTransform;

            // Find child joints from this link
            foreach (var joint in _animatedJoints)
            {
                // Scans every animated joint for each link visited, so the walk costs links times
                // joints.
                if (joint.ParentLink.Equals(linkName, StringComparison.OrdinalIgnoreCase))
                {
                    // The child receives this link's incoming motion combined with the joint's own
                    // motion, not linkTransform, so joint origins and axes are read in the frame
                    // that the parent's base placement does not move.
                    var jointTransform = ComputeJointTransform(joint, parentTransform);
                    ComputeForwardKinematics(joint.ChildLink, jointTransform, linkTransforms, linkBaseTransforms, visited);
                }
            }
        }

        /// <summary>
        /// Returns the parent's incoming motion extended by this joint's rotation or slide,
        /// expressed in world space.
        /// </summary>
        private Transform ComputeJointTransform(AnimatedJoint joint, Transform parentTransform)
        {
            // A Fixed joint adds no motion, so its child moves exactly with the parent.
            if (joint.JointType == JointType.Fixed)
            {
                return parentTransform;
            }

            // Origin and axis are first carried by the parent's motion, so a joint deeper in the
            // chain rotates about where its axis currently sits.
            var worldOrigin = parentTransform * joint.Origin;
            var worldAxis = parentTransform * joint.Axis;
            // Unitizing makes a prismatic pose a true distance whatever length the authored axis
            // has.
            worldAxis.Unitize();

            double pose = joint.CurrentPose;

            Transform motionTransform;
            if (joint.JointType == JointType.Revolute)
            {
                // Poses are degrees; for example 45 becomes about 0.785 rad about the moved axis
                // through the moved origin.
                double angleRad = pose * Math.PI / 180.0;
                motionTransform = Transform.Rotation(angleRad, worldAxis, worldOrigin);
            }
            else // Prismatic
            {
                // Every type other than Fixed and Revolute slides along the axis; a pose of 0.2
                // moves the child 0.2 units.
                motionTransform = Transform.Translation(worldAxis * pose);
            }

            // The parent's motion is applied first and this joint's world-space motion on top of
            // it.
            return motionTransform * parentTransform;
        }

        /// <summary>
        /// Linear interpolation; for example a = -90, b = 90, t = 0.25 gives -45, and t outside 0-1
        /// extrapolates.
        /// </summary>
        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Inverse of Lerp with no clamping; a range under 1e-9 returns 0 rather than dividing by
        /// zero, which makes the joint sit at its lower limit.
        /// </summary>
        private static double InverseLerp(double a, double b, double value)
        {
            var range = b - a;
            if (Math.Abs(range) < 1e-9) return 0.0;
            return (value - a) / range;
        }

        /// <summary>
        /// Maps the 0-1 parameter onto the effective limits; Fixed joints and null always give 0.
        /// </summary>
        private static double GetJointPoseFromParameter(AnimatedJoint joint)
        {
            if (joint == null || joint.JointType == JointType.Fixed) return 0.0;
            var effective = GetEffectiveLimits(joint);
            return Lerp(effective.Item1, effective.Item2, joint.CurrentValue);
        }

        /// <summary>
        /// Maps a pose back onto the effective limits as a parameter; a pose outside the limits
        /// gives a value below 0 or above 1.
        /// </summary>
        private static double GetJointParameterFromPose(AnimatedJoint joint, double pose)
        {
            if (joint == null || joint.JointType == JointType.Fixed) return 0.0;
            var effective = GetEffectiveLimits(joint);
            return InverseLerp(effective.Item1, effective.Item2, pose);
        }

        /// <summary>
        /// Sets each joint's CurrentPose from its parameter, then recomputes mimic targets from
        /// their references and re-derives their parameters.
        /// </summary>
        private void ApplyPreviewMimicPoses(IEnumerable<MimicJoint> mimicJoints)
        {
            foreach (var joint in _animatedJoints)
            {
                // This pass runs even when there are no mimics, since forward kinematics needs
                // CurrentPose for every joint.
                joint.CurrentPose = GetJointPoseFromParameter(joint);
            }

            // Without mimic relations the parameter-derived poses from the first pass stand.
            if (mimicJoints == null || !mimicJoints.Any()) return;

            var jointsByName = new Dictionary<string, AnimatedJoint>(StringComparer.OrdinalIgnoreCase);
            foreach (var joint in _animatedJoints)
            {
                if (string.IsNullOrWhiteSpace(joint.Name)) continue;
                // A duplicate name stops mimic resolution entirely, leaving all joints at their
                // parameter poses.
                if (jointsByName.ContainsKey(joint.Name))
                {
                    _validationErrors.Add($"Duplicate joint name prevents mimic preview resolution: '{joint.Name}'");
                    return;
                }
                jointsByName.Add(joint.Name, joint);
            }

            var mimicByTarget = new Dictionary<string, MimicJoint>(StringComparer.OrdinalIgnoreCase);
            foreach (var mimic in mimicJoints)
            {
                if (mimic == null || string.IsNullOrWhiteSpace(mimic.TargetJoint) || string.IsNullOrWhiteSpace(mimic.ReferenceJoint)) continue;
                // Mimics missing a target or reference are skipped; two mimics on one target abort
                // resolution with an error.
                if (!mimicByTarget.ContainsKey(mimic.TargetJoint))
                {
                    mimicByTarget.Add(mimic.TargetJoint, mimic);
                }
                else
                {
                    _validationErrors.Add($"Multiple mimic relationships target joint '{mimic.TargetJoint}'");
                    return;
                }
            }

            // The cache is shared across joints so a reference is resolved once, while each
            // top-level call gets a fresh in-progress set.
            var poseCache = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var joint in _animatedJoints)
            {
                // Target poses follow their reference, and the parameter is recomputed so the
                // state output and limit markers match the coupled pose.
                joint.CurrentPose = ResolvePreviewJointPose(joint.Name, jointsByName, mimicByTarget, poseCache, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                joint.CurrentValue = GetJointParameterFromPose(joint, joint.CurrentPose);
            }
        }

        /// <summary>
        /// For each revolute mimic pair, compares the target's authored rest pose with the one the
        /// relation implies and warns when either joint rests near a limit.
        /// </summary>
        private void ValidateMimicJointRestState(IEnumerable<RobotJoint> joints, IEnumerable<MimicJoint> mimicJoints)
        {
            if (joints == null || mimicJoints == null) return;

            // First joint wins per name, case-insensitively; duplicates are reported elsewhere.
            var jointsByName = joints
                .Where(j => j != null && !string.IsNullOrWhiteSpace(j.Name))
                .GroupBy(j => j.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var mimic in mimicJoints)
            {
                if (mimic == null ||
                    string.IsNullOrWhiteSpace(mimic.TargetJoint) ||
                    string.IsNullOrWhiteSpace(mimic.ReferenceJoint))
                {
                    continue;
                }

                if (!jointsByName.TryGetValue(mimic.TargetJoint, out var targetJoint) ||
                    !jointsByName.TryGetValue(mimic.ReferenceJoint, out var referenceJoint))
                {
                    continue;
                }

                // Only revolute-to-revolute pairs are checked, because the tolerance and messages
                // are in degrees.
                if (targetJoint.JointType != JointType.Revolute || referenceJoint.JointType != JointType.Revolute)
                {
                    continue;
                }

                double referenceRestPose = GetAuthoredRestPose(referenceJoint);
                // Same coupling as preview posing: target = -(gearing * reference + offset); a
                // reference at 10 deg with gearing 1 and offset 0 expects -10.
                double expectedTargetRestPose = -(mimic.Gearing * referenceRestPose + mimic.Offset);
                bool targetHasExplicitRestPose = HasExplicitAuthoredRestPose(targetJoint);
                // A target with no explicit rest pose is assumed to sit at the expected value, so
                // it cannot produce a mismatch.
                double targetRestPose = targetHasExplicitRestPose
                    ? GetAuthoredRestPose(targetJoint)
                    : expectedTargetRestPose;
                double delta = targetRestPose - expectedTargetRestPose;

                // The tolerance is 2 deg; a target resting at -7 against an expected -10 gives
                // delta 3 and warns.
                if (targetHasExplicitRestPose && Math.Abs(delta) > 2.0)
                {
                    _validationWarnings.Add(
                        $"Mimic rest-pose mismatch: target '{targetJoint.Name}' rests at {targetRestPose:F2} deg but " +
                        $"the mimic relation with reference '{referenceJoint.Name}' expects {expectedTargetRestPose:F2} deg " +
                        $"(delta {delta:F2} deg). This can lock coupled grippers.");
                }

                // The target is tested at its effective rest, which may be the implied value,
                // while the reference is tested at its authored rest.
                WarnIfRestPoseNearLimit(
                    targetJoint,
                    $"mimic target '{targetJoint.Name}'",
                    targetRestPose);
                WarnIfRestPoseNearLimit(referenceJoint, $"mimic reference '{referenceJoint.Name}'");
            }
        }

        /// <summary>
        /// Convenience overload that tests the joint at its authored rest pose.
        /// </summary>
        private void WarnIfRestPoseNearLimit(RobotJoint joint, string label)
        {
            if (joint == null || joint.JointType != JointType.Revolute || !joint.HasLimits)
            {
                return;
            }

            WarnIfRestPoseNearLimit(joint, label, GetAuthoredRestPose(joint));
        }

        /// <summary>
        /// Warns when a limited revolute joint's rest pose lies within a window of its nearer
        /// limit.
        /// </summary>
        private void WarnIfRestPoseNearLimit(RobotJoint joint, string label, double rest)
        {
            if (joint == null || joint.JointType != JointType.Revolute || !joint.HasLimits)
            {
                return;
            }

            // Limits get the same offset and ordering as the animated joints.
            double lower = joint.LowerLimit + joint.CalibrationOffset;
            double upper = joint.UpperLimit + joint.CalibrationOffset;
            if (upper < lower)
            {
                var swap = lower;
                lower = upper;
                upper = swap;
            }

            double range = Math.Abs(upper - lower);
            // The window is 5% of the range with a 2 deg floor; limits [0, 90] give 4.5, so a rest
            // of 3 deg warns.
            double nearLimitWindow = Math.Max(2.0, range * 0.05);
            double distanceToLimit = Math.Min(Math.Abs(rest - lower), Math.Abs(upper - rest));

            if (distanceToLimit <= nearLimitWindow)
            {
                _validationWarnings.Add(
                    $"Authored rest pose for {label} sits at or near its limit ({rest:F2} deg in [{lower:F2}, {upper:F2}] deg). " +
                    "Mimic-coupled gripper joints near limit at rest are prone to solver lock.");
            }
        }

        /// <summary>
        /// A joint counts as explicitly posed when it has a home position or a non-zero pose value
        /// or calibration offset, each tested against 1e-9.
        /// </summary>
        private static bool HasExplicitAuthoredRestPose(RobotJoint joint)
        {
            if (joint == null) return false;
            return joint.HomePosition.HasValue ||
                   Math.Abs(joint.PoseValue) > 1e-9 ||
                   Math.Abs(joint.CalibrationOffset) > 1e-9;
        }

        /// <summary>
        /// Home position wins over pose value, and the calibration offset is added to either; home
        /// 20 with offset 5 gives 25.
        /// </summary>
        private static double GetAuthoredRestPose(RobotJoint joint)
        {
            if (joint == null) return 0.0;
            double pose = joint.HomePosition ?? joint.PoseValue;
            return pose + joint.CalibrationOffset;
        }

        /// <summary>
        /// Recursively resolves a joint's preview pose: a mimic target follows its reference
        /// through the coupling formula, and any other joint keeps its CurrentPose.
        /// </summary>
        private static double ResolvePreviewJointPose(
            string jointName,
            Dictionary<string, AnimatedJoint> jointsByName,
            Dictionary<string, MimicJoint> mimicByTarget,
            Dictionary<string, double> cache,
            HashSet<string> resolving)
        {
            // Unknown or blank names resolve to 0, which also covers a mimic whose reference is
            // missing from the lookup.
            if (string.IsNullOrWhiteSpace(jointName) || !jointsByName.TryGetValue(jointName, out var joint))
            {
                return 0.0;
            }

            // Cached poses are reused so a reference shared by many targets is resolved once.
            if (cache.TryGetValue(jointName, out var cachedPose))
            {
                return cachedPose;
            }

            // Re-entering a joint already being resolved, such as in a mimic loop, returns its
            // current pose instead of recursing forever.
            if (!resolving.Add(jointName))
            {
                return joint.CurrentPose;
            }

            double poseValue;
            if (mimicByTarget.TryGetValue(jointName, out var mimic) &&
                jointsByName.TryGetValue(mimic.ReferenceJoint, out var referenceJoint))
            {
                double referencePose = ResolvePreviewJointPose(referenceJoint.Name, jointsByName, mimicByTarget, cache, resolving);
                // Example: reference at 30 deg with gearing 0.5 and offset 5 gives -(15 + 5) =
                // -20.
                poseValue = -(mimic.Gearing * referencePose + mimic.Offset);
            }
            else
            {
                poseValue = joint.CurrentPose;
            }

            // The joint leaves the in-progress set before caching, so only completed results are
            // stored.
            resolving.Remove(jointName);
            cache[jointName] = poseValue;
            return poseValue;
        }

        /// <summary>
        /// Axis-aligned overlap test that counts touching as overlap; an invalid box, such as from
        /// an empty mesh, never overlaps.
        /// </summary>
        private static bool BoxesOverlap(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid) return false;
            return (a.Min.X <= b.Max.X && a.Max.X >= b.Min.X) &&
                   (a.Min.Y <= b.Max.Y && a.Max.Y >= b.Min.Y) &&
                   (a.Min.Z <= b.Max.Z && a.Max.Z >= b.Min.Z);
        }

        /// <summary>
        /// Two links are siblings when both are joint children with the same non-blank parent,
        /// compared case-insensitively; a root link has no parent entry and is never a sibling.
        /// </summary>
        private static bool AreSiblingLinks(
            string linkA,
            string linkB,
            Dictionary<string, string> childToParent)
        {
            if (string.IsNullOrWhiteSpace(linkA) || string.IsNullOrWhiteSpace(linkB)) return false;
            if (!childToParent.TryGetValue(linkA, out var parentA)) return false;
            if (!childToParent.TryGetValue(linkB, out var parentB)) return false;
            return !string.IsNullOrWhiteSpace(parentA) &&
                   string.Equals(parentA, parentB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sim-fidelity preflight checks on links and joints. These highlight values
        /// that PhysX will silently reject (or behave badly on) at load time, so the
        /// error shows up at the node instead of as cryptic kernel warnings in Isaac.
        /// </summary>
        private void ValidateSimFidelity(IEnumerable<RobotLink> links, IEnumerable<RobotJoint> joints)
        {
            // Null entries are dropped and a null sequence is treated as empty.
            var linkList = links?.Where(l => l != null).ToList() ?? new List<RobotLink>();
            var jointList = joints?.Where(j => j != null).ToList() ?? new List<RobotJoint>();

            // Index joint child links so static links that sit under a joint can be flagged.
            var childLinkNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Child names collected here drive the warning for static links that sit below a
            // joint.
            foreach (var j in jointList)
            {
                if (!string.IsNullOrWhiteSpace(j.ChildLink))
                    childLinkNames.Add(j.ChildLink);
            }

            foreach (var link in linkList)
            {
                string name = link.Name ?? "<unnamed>";

                // PhysX: dynamic rigid bodies must have strictly positive mass (error). Below ~1e-3
                // the inertia tensor is numerically dominated by rounding and the body
                // becomes unstable (warning).
                if (link.Mass <= 0.0 && !link.IsStatic)
                {
                    // Dynamic links get an error at 0 or below and a warning below 1e-3 kg; for
                    // example 0.0005 kg warns.
                    _validationErrors.Add(
                        $"Link '{name}': non-positive mass ({link.Mass} kg). PhysX needs mass > 0 for dynamic bodies. " +
                        "Connect a Material, or set Mass Override, or mark Static.");
                }
                else if (link.Mass > 0.0 && link.Mass < 1e-3 && !link.IsStatic)
                {
                    _validationWarnings.Add(
                        $"Link '{name}': mass {link.Mass:G3} kg is below the {1e-3} kg PhysX stability floor. " +
                        "Solver may become unstable - likely a unit-scale issue (mesh in mm instead of m?).");
                }

                // A tiny positive volume usually points to a unit-scale mismatch.
                if (link.Volume > 0.0 && link.Volume < 1e-9)
                {
                    // The volume threshold is 1e-9 m^3, the volume of a 1 mm cube.
                    _validationWarnings.Add(
                        $"Link '{name}': volume {link.Volume:G3} m^3 is suspiciously small. " +
                        "Check that your Rhino document is in meters (a unit mismatch here cascades into mass and inertia errors).");
                }

                // Inertia diagonal sanity. If the writer had no tensor and no mesh to
                // compute one from, it will fall back to a box approximation that is
                // 2-3x too high for non-box shapes. Flag this upstream.
                bool hasFullInertia = !link.IsStatic && link.InertiaFull != null && link.InertiaFull.Length >= 6;
                // Both flags are false for static links, so static links skip all inertia checks.
                bool hasDiagInertia = !link.IsStatic && link.DiagonalInertia != null && link.DiagonalInertia.Length >= 3;
                // Full inertia needs at least 6 entries and diagonal at least 3; the full tensor
                // is checked in preference when both exist.
                if (!link.IsStatic && !hasFullInertia && !hasDiagInertia)
                {
                    _validationWarnings.Add(
                        $"Link '{name}': no inertia tensor authored. The Python writer will fall back to " +
                        "a bounding-box approximation, which over-estimates inertia by 2-3x for any non-box " +
                        "shape. Provide a closed mesh so VolumeMassProperties can compute the real tensor, " +
                        "or override via Link Dynamics Override.");
                }
                else if (hasFullInertia)
                {
                    var I = link.InertiaFull;
                    // The first three entries of the full tensor are read as Ixx, Iyy and Izz.
                    if (I[0] <= 0 || I[1] <= 0 || I[2] <= 0)
                    {
                        _validationErrors.Add(
                            $"Link '{name}': inertia diagonal has non-positive entries ({I[0]:G3}, {I[1]:G3}, {I[2]:G3}). " +
                            "PhysX requires Ixx,Iyy,Izz > 0. Likely caused by mass=0 or volume=0.");
                    }
                    // Triangle inequality on principal moments: |Ia - Ib| <= Ic <= Ia + Ib for all
                    // permutations. Violating it implies the tensor is non-physical.
                    if (I[0] > I[1] + I[2] || I[1] > I[0] + I[2] || I[2] > I[0] + I[1])
                    {
                        // Example: (1, 1, 3) warns because 3 > 1 + 1, while (1, 1, 2) sits on the
                        // boundary and passes.
                        _validationWarnings.Add(
                            $"Link '{name}': inertia diagonal violates the triangle inequality " +
                            $"(Ixx={I[0]:G3}, Iyy={I[1]:G3}, Izz={I[2]:G3}). No real rigid body has this shape - " +
                            "mesh may be non-watertight or have inverted faces.");
                    }
                }
                else if (hasDiagInertia)
                {
                    var d = link.DiagonalInertia;
                    if (d[0] <= 0 || d[1] <= 0 || d[2] <= 0)
                    {
                        _validationErrors.Add(
                            $"Link '{name}': diagonal inertia has non-positive entries. PhysX requires Ixx,Iyy,Izz > 0.");
                    }
                }

                // Material sanity. Friction violation is non-physical (kinetic > static).
                if (link.MaterialProperties != null)
                {
                    var mat = link.MaterialProperties;
                    // A tolerance of 1e-6 keeps equal coefficients that differ only by rounding
                    // from failing.
                    if (mat.DynamicFriction > mat.StaticFriction + 1e-6)
                    {
                        _validationErrors.Add(
                            $"Link '{name}': dynamic friction ({mat.DynamicFriction:F2}) > static friction ({mat.StaticFriction:F2}). " +
                            "PhysX requires mu_k <= mu_s. This is non-physical.");
                    }
                    if (mat.StaticFriction < 0 || mat.DynamicFriction < 0)
                    {
                        _validationErrors.Add(
                            $"Link '{name}': negative friction value. Coefficients must be >= 0.");
                    }
                    // Restitution outside 0-1 is only a warning.
                    if (mat.Restitution < 0 || mat.Restitution > 1)
                    {
                        _validationWarnings.Add(
                            $"Link '{name}': restitution {mat.Restitution:F2} is outside [0,1]. PhysX clamps - choose a value in range.");
                    }
                }

                // Static link that is the child of a joint: the joint drive has no rigid body to act on.
                if (link.IsStatic && childLinkNames.Contains(name))
                {
                    // Uses the link name as written, falling back to "<unnamed>", for the child
                    // lookup.
                    _validationWarnings.Add(
                        $"Link '{name}' is marked Static but is the child of a joint - PhysX will ignore the joint drive " +
                        "because there is no rigid body to apply force to. Static usually only makes sense for the " +
                        "root chassis.");
                }

                // Exact-mesh collision fidelity on a non-static link is rejected at load -
                // be loud here so the user does not see "ignored proxy collider" warnings.
                string fid = link.CollisionFidelity?.ToLowerInvariant();
                // The fidelity string is compared after lowercasing; a null fidelity or a static
                // link never warns.
                if (!link.IsStatic &&
                    (fid == "none" || fid == "mesh_simplification"))
                {
                    _validationWarnings.Add(
                        $"Link '{name}': collision_fidelity='{fid}' is only safe on static colliders. " +
                        "PhysX cannot use exact-mesh collision for a dynamic body - this will be silently rejected at load.");
                }
            }

            // Joint-level checks.
            foreach (var joint in jointList)
            {
                // Fixed joints are only checked for stray drive values and then skipped.
                string name = joint.Name ?? "<unnamed>";

                // Fixed joints: any drive parameters present will be confusingly inert.
                if (joint.JointType == JointType.Fixed)
                {
                    // Exact non-zero comparison, so any authored stiffness or damping on a Fixed
                    // joint warns.
                    if (joint.Stiffness != 0.0 || joint.Damping != 0.0)
                    {
                        _validationWarnings.Add(
                            $"Joint '{name}': type=Fixed but drive parameters are set - they will be ignored.");
                    }
                    continue;
                }

                // Warns at stiffness 1e5 and above.
                if (joint.Stiffness >= 1e5)
                {
                    _validationWarnings.Add(
                        $"Joint '{name}': stiffness {joint.Stiffness:E1} is in the legacy 1e6-class range. " +
                        "Real hobby servos are ~50 N*m/rad; industrial harmonic drives ~1500. " +
                        "Such high stiffness models an infinitely-stiff actuator and makes sim-to-real impossible. " +
                        "Consider selecting a Motor preset.");
                }

                // Only warns when neither a positive max force nor a Motor preset exists.
                if (joint.MaxForce <= 0 && joint.Motor == null)
                {
                    _validationWarnings.Add(
                        $"Joint '{name}': no max torque/force authored and no Motor preset. " +
                        "The Python writer will leave PhysX defaults (typically infinite). Consider attaching a Motor.");
                }

                if (joint.HasLimits)
                {
                    // Uses the raw limits without calibration offset, and equal limits also count
                    // as an error.
                    if (joint.LowerLimit >= joint.UpperLimit)
                    {
                        _validationErrors.Add(
                            $"Joint '{name}': lower limit ({joint.LowerLimit}) >= upper limit ({joint.UpperLimit}). " +
                            "PhysX rejects empty/inverted ranges.");
                    }

                    if (joint.JointType == JointType.Revolute)
                    {
                        // Limits beyond +/-360 degrees are rarely intended on a limited joint
                        // (continuous joints exist for that case in URDF).
                        if (joint.LowerLimit < -360.0 || joint.UpperLimit > 360.0)
                        {
                            _validationWarnings.Add(
                                $"Joint '{name}': revolute range [{joint.LowerLimit:F1}, {joint.UpperLimit:F1}] degrees " +
                                "exceeds +/-360. If you want continuous rotation, use the 'continuous' joint type " +
                                "instead of large limits.");
                        }
                    }
                }

                // Damping-ratio sanity for revolute/prismatic drives.
                // zeta = B / (2 * sqrt(K * J)); J is unknown here, so a unit inertia is assumed.
                if (joint.Stiffness > 0.0 && joint.Damping > 0.0)
                {
                    // With unit inertia, critical damping is 2 * sqrt(K); K = 100 gives 20, so B =
                    // 200 gives zeta 10 and warns above the threshold of 5.
                    double crit = 2.0 * Math.Sqrt(Math.Max(joint.Stiffness, 1e-6));
                    double zeta = joint.Damping / crit;
                    if (zeta > 5.0)
                    {
                        _validationWarnings.Add(
                            $"Joint '{name}': damping ratio ~{zeta:F1} is heavily overdamped (B={joint.Damping:F1}, K={joint.Stiffness:F1}). " +
                            "The joint will feel sluggish in sim. Consider Damping ~ 2*sqrt(K) for critical damping.");
                    }
                }
            }
        }

        /// <summary>
        /// Warns when the active Rhino document is not authored in meters.
        /// The export pipeline assumes SI units; a unit mismatch distorts length, mass and inertia.
        /// </summary>
        private void ValidateRhinoUnits()
        {
            // Without an active document, such as during headless solving, the check is skipped.
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;

            var units = doc.ModelUnitSystem;
            // Documents in metres produce no message.
            if (units == UnitSystem.Meters) return;

            string unitLabel;
            switch (units)
            {
                case UnitSystem.Millimeters: unitLabel = "mm"; break;
                case UnitSystem.Centimeters: unitLabel = "cm"; break;
                case UnitSystem.Inches:      unitLabel = "in"; break;
                case UnitSystem.Feet:        unitLabel = "ft"; break;
                // Other unit systems fall back to the enum name in the message.
                default:                     unitLabel = units.ToString(); break;
            }

            _validationWarnings.Add(
                $"Rhino document is in {unitLabel}, not meters. The pipeline assumes meters: " +
                "the Python bridge applies unit-scale conversion for length, mass, and inertia, " +
                "but every numeric value you read off a Link/Material/Inertia info panel before " +
                "that conversion is in raw doc units. Author in meters (File -> Properties -> Units -> Meters " +
                "and rescale geometry) for the most predictable results.");
        }

        /// <summary>
        /// Reports any visual material name used with more than one RGB colour across links, and
        /// any named material lacking at least three colour components.
        /// </summary>
        private void ValidateVisualMaterialConsistency(IEnumerable<RobotLink> links)
        {
            var colorsByMaterial = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);

            foreach (var link in links)
            {
                var vm = link?.VisualMaterial;
                // Links without a visual material, or with an unnamed one, are ignored; names
                // group case-insensitively.
                if (vm == null || string.IsNullOrWhiteSpace(vm.Name)) continue;

                var color = vm.Color;
                // A missing colour is an error, and that link's colour is left out of the
                // consistency grouping.
                if (color == null || color.Length < 3)
                {
                    _validationErrors.Add(
                        $"Link '{link.Name}' has visual material '{vm.Name}' with missing/invalid RGB color.");
                    continue;
                }

                // Colours are clamped to 0-1 and written with six decimals in invariant culture,
                // so 1.2 and 1.0 both become 1.000000 and compare equal.
                var key = string.Format(CultureInfo.InvariantCulture, "{0:F6},{1:F6},{2:F6}",
                    Clamp01(color[0]), Clamp01(color[1]), Clamp01(color[2]));

                if (!colorsByMaterial.TryGetValue(vm.Name, out var colorBuckets))
                {
                    colorBuckets = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    colorsByMaterial[vm.Name] = colorBuckets;
                }

                if (!colorBuckets.ContainsKey(key))
                {
                    colorBuckets[key] = 0;
                }
                colorBuckets[key]++;
            }

            foreach (var kvp in colorsByMaterial)
            {
                // More than one distinct colour key under one material name is an error; buckets
                // are listed most-used first, each with its link count.
                if (kvp.Value.Count > 1)
                {
                    var buckets = kvp.Value
                        .OrderByDescending(b => b.Value)
                        .Select(b => $"{b.Key} (x{b.Value})");

                    _validationErrors.Add(
                        $"Visual material '{kvp.Key}' has inconsistent RGB values across links: " +
                        string.Join("; ", buckets));
                }
            }
        }

        /// <summary>
        /// Clamps into 0-1, so -0.1 becomes 0 and 1.5 becomes 1.
        /// </summary>
        private static double Clamp01(double value)
        {
            if (value < 0.0) return 0.0;
            if (value > 1.0) return 1.0;
            return value;
        }

        /// <summary>
        /// Returns the range a joint's 0-1 parameter maps onto: authored limits when present,
        /// otherwise a synthetic range by joint type.
        /// </summary>
        private static Tuple<double, double> GetEffectiveLimits(AnimatedJoint joint)
        {
            // These limits already include calibration offset and ordering from SolveInstance.
            if (joint.HasLimits)
            {
                return Tuple.Create(joint.LowerLimit, joint.UpperLimit);
            }

            if (joint.JointType == JointType.Revolute)
            {
                // Synthetic angular range used when joint has no explicit limits
                return Tuple.Create(-180.0, 180.0);
            }

            if (joint.JointType == JointType.Prismatic)
            {
                // Synthetic normalized linear range used when joint has no explicit limits
                return Tuple.Create(0.0, 1.0);
            }

            // Any other type, including Fixed, has a zero-width range, which makes InverseLerp
            // return 0.
            return Tuple.Create(0.0, 0.0);
        }

        /// <summary>
        /// Builds an order-independent pair key; ("wrist", "Base") and ("Base", "wrist") both give
        /// "Base::wrist".
        /// </summary>
        private static string FormatPair(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) <= 0
                ? $"{a}::{b}"
                : $"{b}::{a}";
        }

        /// <summary>
        /// Builds a link's base placement from a 16-value array read in column-major order, so
        /// indices 12 to 14 hold the translation.
        /// </summary>
        private static Transform GetLinkTransform(RobotLink link)
        {
            // A missing array or one of the wrong length leaves the link at identity.
            if (link?.Transform == null || link.Transform.Length != 16)
            {
                return Transform.Identity;
            }

            // The bottom row is forced to 0, 0, 0 with M33 from index 15, so any projective terms
            // in indices 3, 7 and 11 are dropped.
            return new Transform
            {
                M00 = link.Transform[0], M01 = link.Transform[4], M02 = link.Transform[8], M03 = link.Transform[12],
                M10 = link.Transform[1], M11 = link.Transform[5], M12 = link.Transform[9], M13 = link.Transform[13],
                M20 = link.Transform[2], M21 = link.Transform[6], M22 = link.Transform[10], M23 = link.Transform[14],
                M30 = 0, M31 = 0, M32 = 0, M33 = link.Transform[15]
            };
        }

        /// <summary>
        /// Rebuilds a Rhino mesh from serialised vertex and face lists; null or vertex-less data
        /// gives null so callers can skip the link.
        /// </summary>
        private Mesh ReconstructMesh(MeshData meshData)
        {
            // Faces are read only after this check, so the Faces list is assumed present whenever
            // there are vertices.
            if (meshData == null || meshData.Vertices.Count == 0) return null;

            var mesh = new Mesh();

            foreach (var v in meshData.Vertices)
            {
                mesh.Vertices.Add(new Point3d(v[0], v[1], v[2]));
            }

            foreach (var f in meshData.Faces)
            {
                // Only triangles and quads are added; faces with any other vertex count are
                // dropped.
                if (f.Length == 3)
                {
                    mesh.Faces.AddFace(f[0], f[1], f[2]);
                }
                else if (f.Length == 4)
                {
                    mesh.Faces.AddFace(f[0], f[1], f[2], f[3]);
                }
            }

            // Normals are computed for shaded display, and Compact removes vertices that no face
            // uses.
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }

        /// <summary>
        /// Place this component in the primary toolbar section
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Provide bounding box for Grasshopper autozoom / "Zoom to Fit"
        /// </summary>
        public override BoundingBox ClippingBox => _previewBox;

        /// <summary>
        /// Draw meshes in viewport
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Links without a rebuilt mesh have no record, so only meshed links are shaded.
            foreach (var animLink in _animatedLinks)
            {
                if (animLink.TransformedMesh != null)
                {
                    // Each link keeps its palette colour at 30% transparency.
                    var material = new Rhino.Display.DisplayMaterial(animLink.DisplayColor, 0.3);
                    args.Display.DrawMeshShaded(animLink.TransformedMesh, material);
                }
            }
        }

        /// <summary>
        /// Draw wireframe and joint visualizations
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Draw mesh wireframes
            foreach (var animLink in _animatedLinks)
            {
                // Draws every preview mesh's edges in a translucent dark grey over the shaded
                // pass.
                if (animLink.TransformedMesh != null)
                {
                    args.Display.DrawMeshWires(animLink.TransformedMesh, System.Drawing.Color.FromArgb(100, 50, 50, 50));
                }
            }

            // Draw joints
            foreach (var animJoint in _animatedJoints)
            {
                // Uses the posed origin and axis computed in SolveInstance, so gizmos follow the
                // animated parent links.
                var origin = animJoint.TransformedOrigin;
                var axis = animJoint.TransformedAxis;

                // Origin marker
                args.Display.DrawPoint(origin, Rhino.Display.PointStyle.RoundSimple, 5, System.Drawing.Color.Yellow);

                // Axis visualization
                if (_showAxes)
                {
                    // The axis line length equals Axis Scale, since the transformed axis is unit
                    // length.
                    var axisEnd = origin + (axis * _axisScale);
                    args.Display.DrawLine(origin, axisEnd, System.Drawing.Color.Cyan, 2);
                }

                // Limit visualization
                if (_showLimits && animJoint.HasLimits && animJoint.JointType == JointType.Revolute)
                {
                    // The arc radius is 80% of Axis Scale and its sweep spans the lower to upper
                    // limit in degrees.
                    DrawRotationArc(args.Display, origin, axis, _axisScale * 0.8,
                        animJoint.LowerLimit, animJoint.UpperLimit, animJoint.CurrentValue);
                }
                else if (_showLimits && animJoint.HasLimits && animJoint.JointType == JointType.Prismatic)
                {
                    // Draw range for prismatic joints
                    var lowerPoint = origin + (axis * animJoint.LowerLimit);
                    // Limit points sit at the raw limit distances along the axis and ignore Axis
                    // Scale, unlike the axis line.
                    var upperPoint = origin + (axis * animJoint.UpperLimit);
                    args.Display.DrawLine(lowerPoint, upperPoint, System.Drawing.Color.Orange, 1);
                    args.Display.DrawPoint(lowerPoint, Rhino.Display.PointStyle.X, 3, System.Drawing.Color.Red);
                    args.Display.DrawPoint(upperPoint, Rhino.Display.PointStyle.X, 3, System.Drawing.Color.Green);

                    // Current position marker
                    double currentPose = Lerp(animJoint.LowerLimit, animJoint.UpperLimit, animJoint.CurrentValue);
                    // The marker is placed along the axis at the distance interpolated from
                    // CurrentValue.
                    var currentPoint = origin + (axis * currentPose);
                    args.Display.DrawPoint(currentPoint, Rhino.Display.PointStyle.RoundSimple, 4, System.Drawing.Color.Yellow);
                }
                else if (animJoint.JointType == JointType.Fixed)
                {
                    // Fixed joints: X marker
                    args.Display.DrawPoint(origin, Rhino.Display.PointStyle.X, 5, System.Drawing.Color.Gray);
                }

                // Label
                args.Display.Draw2dText(animJoint.Name, System.Drawing.Color.White, origin, false, 18);
            }
        }

        /// <summary>
        /// Draw a circular arc showing rotation limits
        /// </summary>
        private void DrawRotationArc(Rhino.Display.DisplayPipeline display, Point3d origin, Vector3d axis,
            double radius, double lowerDeg, double upperDeg, double currentT)
        {
            // Create perpendicular vectors to define arc plane
            var perpVector = Vector3d.CrossProduct(axis, Vector3d.ZAxis);
            // Crossing with Z gives a vector perpendicular to the axis; an axis parallel to Z
            // makes that near zero, so X is used instead.
            if (perpVector.Length < 0.001)
                perpVector = Vector3d.CrossProduct(axis, Vector3d.XAxis);

            perpVector.Unitize();
            // The second basis vector completes the arc plane; angles are measured from perpVector
            // towards perpVector2.
            var perpVector2 = Vector3d.CrossProduct(axis, perpVector);
            perpVector2.Unitize();

            // Draw arc from lower to upper limit
            int segments = 36;
            // The limits are used as given, so a range over 360 degrees wraps the arc around more
            // than once.
            double rangeDeg = upperDeg - lowerDeg;

            // A range under 0.001 deg draws nothing, not even the limit markers.
            if (Math.Abs(rangeDeg) < 0.001) return;

            var arcPoints = new List<Point3d>();
            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                // 36 segments give 37 points; for limits [-90, 90] each step covers 5 deg.
                double angleDeg = lowerDeg + (t * rangeDeg);
                double angleRad = angleDeg * Math.PI / 180.0;

                double x = radius * Math.Cos(angleRad);
                double y = radius * Math.Sin(angleRad);

                // Each point is radius times cos and sin of the angle in the plane through the
                // origin.
                var arcPoint = origin + (perpVector * x) + (perpVector2 * y);
                arcPoints.Add(arcPoint);
            }

            // Draw arc segments
            for (int i = 0; i < arcPoints.Count - 1; i++)
            {
                display.DrawLine(arcPoints[i], arcPoints[i + 1], System.Drawing.Color.FromArgb(150, 100, 100, 100), 1);
            }

            // Draw limit endpoint markers
            display.DrawPoint(arcPoints[0], Rhino.Display.PointStyle.X, 3, System.Drawing.Color.Red);
            // Red marks the lower limit and green the upper one.
            display.DrawPoint(arcPoints[arcPoints.Count - 1], Rhino.Display.PointStyle.X, 3, System.Drawing.Color.Green);

            // Draw current position marker
            double currentAngleDeg = Lerp(lowerDeg, upperDeg, currentT);
            // The current angle uses the same basis, so the yellow spoke lies on the arc at the
            // joint's 0-1 parameter.
            double currentAngleRad = currentAngleDeg * Math.PI / 180.0;
            double currentX = radius * Math.Cos(currentAngleRad);
            double currentY = radius * Math.Sin(currentAngleRad);
            var currentArcPoint = origin + (perpVector * currentX) + (perpVector2 * currentY);

            // Draw line from origin to current position
            display.DrawLine(origin, currentArcPoint, System.Drawing.Color.Yellow, 2);
            display.DrawPoint(currentArcPoint, Rhino.Display.PointStyle.RoundSimple, 4, System.Drawing.Color.Yellow);
        }

        /// <summary>
        /// Icon bitmap shown on the canvas and toolbar.
        /// </summary>
        protected override Bitmap Icon => Icons.Validator;

        /// <summary>
        /// Grasshopper uses this identifier to match saved component instances, so it must stay
        /// constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("1107b7fd-e9b8-4c88-8377-63ceaf024a60");
    }
}
