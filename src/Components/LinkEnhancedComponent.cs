/*
 * Builds robot link objects for USD export from parallel input lists of names, meshes, frames,
 * colors and damping values. Shorter lists are broadcast across the longer of the names and meshes
 * lists. For each item that has a mesh, SolveInstance can rebase the visual and collision meshes
 * into the link frame, and it takes mass from material density, a manual value or a default. It
 * then resolves a visual material, computes center of mass and inertia from the collision mesh,
 * and writes a readable info string. BeforeSolveInstance clears the preview list and box,
 * SolveInstance refills them, and ClippingBox and DrawViewportMeshes read them.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using RobotExporterGH.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Enhanced Link component with material support and automatic mass calculation
    /// </summary>
    public class LinkEnhancedComponent : GH_Component
    {
        /// <summary>
        /// World-placed source meshes gathered during solving, kept only for the selection preview.
        /// BeforeSolveInstance clears them so previews do not pile up across solutions.
        /// </summary>
        private readonly List<Mesh> _previewMeshes = new List<Mesh>();
        /// <summary>
        /// Union of all preview mesh boxes, returned as ClippingBox so the viewport does not clip
        /// the preview. It is reset to Empty before every solution.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;

        public LinkEnhancedComponent()
            : base("Link Enhanced", "Link",
                   "Create a robot link with geometry, mass properties, and optional material.\n" +
                   "Supports automatic mass calculation from mesh volume and material density.",
                   "Armature", "USD Export")
        {
        }

        /// <summary>
        /// SolveInstance reads inputs by position (0 name through 11 fidelity), so adding or
        /// reordering parameters means updating every GetData/GetDataList index and every
        /// pManager[n].Optional index below.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Link name (e.g., 'base_link', 'shoulder_link')", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "Mesh", "Rhino mesh geometry for visual representation", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Link Frame", "Frame", "Rhino plane defining link coordinate system (optional, defaults to world origin)", GH_ParamAccess.list);
            pManager[2].Optional = true;

            // Material and Mass Override are item inputs, so one value applies to every link built
            // in a single SolveInstance call.
            pManager.AddGenericParameter("Material", "Mat", "Physics material from Material Library component (optional - auto-calculates mass)", GH_ParamAccess.item);
            pManager[3].Optional = true;

            pManager.AddGenericParameter("Visual Material", "VisMat", "Visual material for rendering appearance (optional)", GH_ParamAccess.item);
            pManager[4].Optional = true;

            pManager.AddNumberParameter("Mass Override", "Mass", "Manual mass override in kg (optional - ignored if material provided)", GH_ParamAccess.item);
            pManager[5].Optional = true;

            // Also an item input: when connected, the same collision mesh is used for every link
            // in the list, replacing each link's own visual mesh.
            pManager.AddMeshParameter("Collision Mesh", "ColMesh", "Simplified collision mesh (optional - uses visual mesh if not provided)", GH_ParamAccess.item);
            pManager[6].Optional = true;

            // Defaults to false, so connecting frames alone does not rebase meshes; rebasing needs
            // this flag and a valid frame for the item.
            pManager.AddBooleanParameter("Use Link Frame", "UseFrame", "If true, rebase the mesh into the link's local frame and export a link transform", GH_ParamAccess.item, false);
            pManager[7].Optional = true;

            pManager.AddColourParameter("Color", "Color", "Optional visual color override. If VisMat is not connected, this color is exported as visual material.", GH_ParamAccess.list);
            pManager[8].Optional = true;

            // Per-link rigid-body angular damping. 0 = no damping.
            pManager.AddNumberParameter("Angular Damping", "AngDamp", "Rigid-body angular damping for this link", GH_ParamAccess.list, 0.0);
            pManager[9].Optional = true;

            // Per-link Static flag. Setting this true is the "collider-only" mode.
            pManager.AddBooleanParameter("Static", "Static", "If true, the link becomes a static collider (no RigidBody / MassAPI).\nUseful for the chassis when skipping wheel sub-articulation.", GH_ParamAccess.item, false);
            pManager[10].Optional = true;

            // Free text is normalised in SolveInstance, and any value outside the accepted set
            // falls back to "auto".
            pManager.AddTextParameter("Collision Fidelity", "Fidelity",
                "USD physics:approximation hint per link:\n  auto (default), bounding_box, bounding_sphere,\n  convex_hull, convex_decomposition, mesh_simplification, none.\nUse convex_decomposition for gripper jaws / contact-critical links.",
                GH_ParamAccess.item, "auto");
            pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Link", "Link", "Robot link object (connect to Joint or Assembler)", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Link information including calculated mass", GH_ParamAccess.list);
        }

        /// <summary>
        /// Returns obj directly when it already has type T; otherwise it unwraps the
        /// GH_ObjectWrapper that generic parameters produce. Null, other types, and wrappers
        /// holding another type all give null, which callers treat as "not connected".
        /// </summary>
        private static T UnwrapValue<T>(object obj) where T : class
        {
            if (obj is T typed)
            {
                return typed;
            }

            if (obj is GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as T;
            }

            return null;
        }

        /// <summary>
        /// Grasshopper calls this once per solution, before possibly several SolveInstance calls
        /// (one per data branch), so previews from all branches accumulate in the shared fields.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _previewMeshes.Clear();
            _previewBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get inputs
            var names = new List<string>();
            var meshes = new List<Mesh>();
            var frames = new List<Plane>();
            var colorItems = new List<object>();
            var inputColors = new List<Color>();
            var angularDampings = new List<double>();
            // An unconnected list input leaves its list empty; the checks and broadcasting below
            // handle empty lists.
            DA.GetDataList(0, names);
            DA.GetDataList(1, meshes);
            DA.GetDataList(2, frames);
            DA.GetDataList(8, colorItems);
            DA.GetDataList(9, angularDampings);
            // Unrecognised color items become Color.Empty rather than being dropped, which keeps
            // color indices aligned with the other lists; Empty later means "no color".
            foreach (var item in colorItems)
            {
                inputColors.Add(ToColorOrEmpty(item));
            }

            if (names.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Link name required");
                return;
            }

            if (meshes.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Mesh required");
                return;
            }

            // Optional inputs
            object inputMaterial = null;
            object inputVisualMaterial = null;
            // NaN marks "no mass supplied", because GetData leaves the variable unchanged when the
            // input is empty.
            double inputMass = double.NaN;
            Mesh collisionMesh = null;
            bool useLinkFrame = false;
            bool isStaticLink = false;
            string collisionFidelity = "auto";

            DA.GetData(3, ref inputMaterial);
            DA.GetData(4, ref inputVisualMaterial);
            DA.GetData(5, ref inputMass);
            DA.GetData(6, ref collisionMesh);
            DA.GetData(7, ref useLinkFrame);
            DA.GetData(10, ref isStaticLink);
            DA.GetData(11, ref collisionFidelity);

            // Accepted fidelity tokens. The comparer ignores case, although the input is
            // lower-cased first anyway.
            var validFidelities = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "auto", "bounding_box", "bounding_sphere", "convex_hull",
                "convex_decomposition", "mesh_simplification", "none"
            };
            if (!string.IsNullOrWhiteSpace(collisionFidelity))
            {
                // Trimming happens before spaces are replaced, so only inner spaces become
                // underscores. Example: " Convex Hull " becomes "convex hull", then "convex_hull".
                collisionFidelity = collisionFidelity.ToLowerInvariant().Trim().Replace(" ", "_");
            }
            // Whitespace-only text and unknown tokens such as "hull" both end up as "auto".
            if (string.IsNullOrWhiteSpace(collisionFidelity) || !validFidelities.Contains(collisionFidelity))
            {
                collisionFidelity = "auto";
            }

            // Unwrap physics material
            var material = UnwrapValue<PhysicsMaterial>(inputMaterial);

            // Unwrap visual material
            var visualMaterial = UnwrapValue<VisualMaterial>(inputVisualMaterial);

            // Support multi-input lacing with simple broadcasting.
            int itemCount = Math.Max(names.Count, meshes.Count);
            var links = new List<RobotLink>();
            var infoList = new List<string>();

            for (int i = 0; i < itemCount; i++)
            {
                string linkName = ResolveName(names, i, itemCount);
                // With two meshes and four items, indices 2 and 3 both reuse meshes[1], because
                // broadcasting clamps to the last element.
                var visualSourceMesh = GetBroadcast(meshes, i);
                // A frame that is not valid disables rebasing for this item, even when Use Link
                // Frame is true.
                var linkFrame = GetBroadcast(frames, i);
                // With no colors connected this returns default(Color), which is Color.Empty, so
                // the color branch below is skipped.
                var itemColor = GetBroadcast(inputColors, i);
                double itemAngularDamping = GetBroadcast(angularDampings, i, 0.0);
                bool shouldUseFrame = linkFrame.IsValid && useLinkFrame;

                // The mesh list is non-empty here, so this catches only null entries. Skipped
                // items make the outputs shorter than itemCount, so output indices no longer line
                // up with input indices.
                if (visualSourceMesh == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Mesh required at index {i}");
                    continue;
                }

                var visualMesh = visualSourceMesh;
                // Without rebasing, both meshes keep referencing the input geometry; it is only
                // read, never transformed in place.
                var collisionSourceMesh = collisionMesh ?? visualSourceMesh;

                if (shouldUseFrame)
                {
                    // toWorld maps world XY onto the link frame, so its inverse carries world
                    // geometry into frame-local coordinates. If there is no inverse, identity
                    // leaves the mesh in world coordinates.
                    var toWorld = Transform.PlaneToPlane(Plane.WorldXY, linkFrame);
                    if (!toWorld.TryGetInverse(out var worldToLocal))
                    {
                        worldToLocal = Transform.Identity;
                    }

                    // Mesh.Transform changes the mesh in place, so the mesh is duplicated first to
                    // keep upstream data and the world-space preview untouched.
                    visualMesh = visualSourceMesh.DuplicateMesh();
                    visualMesh.Transform(worldToLocal);

                    collisionSourceMesh = (collisionMesh ?? visualSourceMesh).DuplicateMesh();
                    collisionSourceMesh.Transform(worldToLocal);
                }

                // Calculate volume
                double volume = RobotLink.CalculateMeshVolume(visualSourceMesh);

                // Mass priority: Material density > Direct Mass input > Default
                double mass = 1.0;
                MaterialProperties physicsProps = null;
                string massSource;
                if (material != null)
                {
                    // Example: 0.001 m^3 of a material at 2700 kg/m^3 gives 2.7 kg. This holds
                    // only if the mesh is in meters, which the small-volume warning below checks.
                    mass = volume * material.Density;
                    massSource = $"calculated from {material.Name} (rho={material.Density:F1} kg/m^3)";
                    // Friction and restitution are carried over only when a material is connected;
                    // with a manual or default mass, physicsProps stays null and the info string
                    // leaves out those lines.
                    physicsProps = new MaterialProperties(
                        material.StaticFriction,
                        material.DynamicFriction,
                        material.Restitution
                    );
                }
                else if (!double.IsNaN(inputMass))
                {
                    mass = inputMass;
                    massSource = "manual input";
                }
                else
                {
                    mass = 1.0;
                    massSource = "default (no material or mass specified)";
                }

                // Visual material resolution priority:
                // 1) Explicit visual material input
                // 2) Link color input
                // 3) Mesh vertex colors
                var resolvedVisualMaterial = visualMaterial;
                // An explicit color beats mesh vertex colors; with neither present, the link has
                // no visual material.
                if (resolvedVisualMaterial == null)
                {
                    if (!itemColor.IsEmpty)
                    {
                        resolvedVisualMaterial = BuildVisualMaterialFromColor(linkName, itemColor, "input color");
                    }
                    else if (TryGetMeshColor(visualSourceMesh, out var vertexColor))
                    {
                        resolvedVisualMaterial = BuildVisualMaterialFromColor(linkName, vertexColor, "mesh vertex color");
                    }
                }

                // Center of mass and inertia from the collision mesh.
                RobotLink.CalculateMeshInertia(collisionSourceMesh, mass,
                    out _, out var meshCOM, out var meshInertiaFull);

                // Create robot link.
                var link = new RobotLink(linkName)
                {
                    // Preserve visual mesh topology/poles. We only transform into link frame.
                    VisualMesh = new MeshData(visualMesh),
                    CollisionMesh = new MeshData(collisionSourceMesh),
                    VisualMeshRhino = visualMesh.DuplicateMesh(),
                    CollisionMeshRhino = collisionSourceMesh.DuplicateMesh(),
                    Mass = mass,
                    Volume = volume,
                    MassIsExplicit = material == null && !double.IsNaN(inputMass),
                    AngularDamping = Math.Max(0.0, itemAngularDamping),
                    // Only emit mesh transform op when useLinkFrame is true and valid.
                    Transform = shouldUseFrame ? RobotLink.PlaneToMatrix(linkFrame) : null,
                    MaterialProperties = physicsProps,
                    VisualMaterial = resolvedVisualMaterial,
                    CenterOfMass = meshCOM,
                    InertiaFull = meshInertiaFull,
                    IsStatic = isStaticLink,
                    CollisionFidelity = collisionFidelity
                };

                // The preview shows the world-space source mesh, so the selection highlight sits
                // where the geometry is in the model even after rebasing.
                _previewMeshes.Add(visualSourceMesh);
                // Union mutates the struct field in place, so each item's box widens the stored
                // preview box.
                _previewBox.Union(visualSourceMesh.GetBoundingBox(true));

                // Build detailed info
                string linkInfo = $"Link: {linkName}\n";
                linkInfo += $"  Visual: {link.VisualMesh.VertexCount} verts, {link.VisualMesh.FaceCount} faces\n";
                linkInfo += $"  Collision: {link.CollisionMesh.FaceCount} faces\n";
                linkInfo += $"  Volume: {volume:F6} m^3 ({volume * 1000000:F2} cm^3)\n";
                linkInfo += $"  Mass: {mass:F3} kg ({massSource})\n";
                if (link.AngularDamping > 0.0)
                {
                    linkInfo += $"  Angular Damping: {link.AngularDamping:F2}\n";
                }
                if (physicsProps != null)
                {
                    // material cannot be null here, because physicsProps is set only in the
                    // material branch.
                    linkInfo += $"  Material: {material.Name.Replace("_", " ")}\n";
                    linkInfo += $"  Friction (static/dyn): {physicsProps.StaticFriction:F2} / {physicsProps.DynamicFriction:F2}\n";
                    linkInfo += $"  Restitution: {physicsProps.Restitution:F2}\n";
                }
                if (link.IsStatic)
                {
                    linkInfo += $"  Sim: STATIC (no rigid body / mass)\n";
                }
                if (string.IsNullOrWhiteSpace(link.CollisionFidelity) == false &&
                    link.CollisionFidelity != "auto")
                {
                    linkInfo += $"  Collision Fidelity: {link.CollisionFidelity}\n";
                }
                // Only the first three entries of InertiaFull are printed, and a null value is
                // reported as the bounding-box fallback.
                if (link.CenterOfMass != null)
                {
                    linkInfo += $"  COM: ({link.CenterOfMass[0]:F4}, {link.CenterOfMass[1]:F4}, {link.CenterOfMass[2]:F4}) m\n";
                }
                if (link.InertiaFull != null)
                {
                    linkInfo += $"  Inertia (Ixx,Iyy,Izz): ({link.InertiaFull[0]:F5}, {link.InertiaFull[1]:F5}, {link.InertiaFull[2]:F5}) kg*m^2\n";
                }
                else
                {
                    linkInfo += $"  Inertia: bbox fallback (mesh open or VMP unavailable)\n";
                }
                if (resolvedVisualMaterial != null)
                {
                    linkInfo += $"  Visual: {resolvedVisualMaterial.Name}\n";
                    linkInfo += $"    Color: RGB({resolvedVisualMaterial.Color[0]:F2}, {resolvedVisualMaterial.Color[1]:F2}, {resolvedVisualMaterial.Color[2]:F2})\n";
                }
                // When Use Link Frame was requested but the item's frame was invalid, Transform
                // stays null and this reports "World origin".
                if (link.Transform != null)
                {
                    linkInfo += $"  Transform: Custom frame";
                }
                else
                {
                    linkInfo += useLinkFrame ? $"  Transform: World origin" : $"  Transform: None (world mesh)";
                }
                // 1e-9 m^3 is one cubic millimetre. The runtime message is added once per item, so
                // several small links repeat it.
                if (volume < 1e-9)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Very small volume - check mesh units (should be meters)");
                    linkInfo += $"\nWARNING: Very small volume, check mesh units";
                }
                // The open-mesh check looks at the visual source mesh, even when a separate
                // collision mesh drove the inertia.
                if (!visualSourceMesh.IsClosed)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Open mesh - volume is approximate");
                    linkInfo += $"\nWARNING: Open mesh, volume is approximate";
                }

                links.Add(link);
                infoList.Add(linkInfo);
            }

            // Outputs hold only the links whose mesh was non-null.
            DA.SetDataList(0, links);
            DA.SetDataList(1, infoList);
        }

        /// <summary>
        /// Broadcasting rule: an empty or null list gives default(T), a single element repeats for
        /// every index, and longer lists clamp to their last element (a two-item list at index 3
        /// gives list[1]).
        /// </summary>
        private static T GetBroadcast<T>(List<T> list, int index)
        {
            if (list == null || list.Count == 0) return default;
            if (list.Count == 1) return list[0];
            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// Same rule, but an empty list gives a caller-supplied fallback; used for angular damping
        /// so that "absent" means 0.
        /// </summary>
        private static T GetBroadcast<T>(List<T> list, int index, T defaultValue)
        {
            if (list == null || list.Count == 0) return defaultValue;
            if (list.Count == 1) return list[0];
            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// No names gives link_0, link_1 and so on. One name with several items gets an index
        /// suffix so names stay distinct. Otherwise the name is clamped like GetBroadcast, so extra
        /// items reuse the last name.
        /// </summary>
        private static string ResolveName(List<string> names, int index, int count)
        {
            if (names == null || names.Count == 0) return $"link_{index}";
            if (names.Count == 1 && count > 1) return $"{names[0]}_{index}";
            return names[Math.Min(index, names.Count - 1)];
        }

        /// <summary>
        /// Handles raw colors, GH_Colour goo, and wrappers holding either by recursing into the
        /// wrapped value; anything else is Empty.
        /// </summary>
        private static Color ToColorOrEmpty(object value)
        {
            if (value == null) return Color.Empty;
            if (value is Color c) return c;
            if (value is GH_Colour gc) return gc.Value;
            if (value is GH_ObjectWrapper wrapper) return ToColorOrEmpty(wrapper.Value);
            return Color.Empty;
        }

        /// <summary>
        /// The name joins the link name and the source text, e.g. "arm_input color". Channels are
        /// scaled to 0..1 (255 becomes 1.0, 128 about 0.502) and alpha is ignored.
        /// </summary>
        private static VisualMaterial BuildVisualMaterialFromColor(string linkName, Color color, string source)
        {
            return new VisualMaterial(
                $"{(string.IsNullOrWhiteSpace(linkName) ? "link" : linkName)}_{source}",
                color.R / 255.0,
                color.G / 255.0,
                color.B / 255.0)
            {
                Metallic = 0.0,
                Roughness = 0.5,
                Opacity = 1.0
            };
        }

        /// <summary>
        /// Averages vertex colors per channel using long accumulators. Integer division truncates,
        /// so two vertices with red 255 and 0 give red 127; alpha is not averaged.
        /// </summary>
        private static bool TryGetMeshColor(Mesh mesh, out Color color)
        {
            color = Color.Empty;
            if (mesh == null || mesh.VertexColors == null || mesh.VertexColors.Count == 0)
            {
                return false;
            }

            long r = 0, g = 0, b = 0;
            int n = mesh.VertexColors.Count;
            for (int ci = 0; ci < n; ci++)
            {
                var c = mesh.VertexColors[ci];
                r += c.R;
                g += c.G;
                b += c.B;
            }

            if (n <= 0)
            {
                return false;
            }

            color = Color.FromArgb((int)(r / n), (int)(g / n), (int)(b / n));
            return true;
        }

        /// <summary>
        /// ClippingBox returns the accumulated preview box so Rhino's view clipping includes the
        /// preview meshes.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override BoundingBox ClippingBox => _previewBox;

        /// <summary>
        /// Draws only while the component is selected, as translucent blue shading (alpha 80) with
        /// darker blue wires; null entries are skipped.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (!Attributes.Selected || _previewMeshes.Count == 0)
            {
                return;
            }

            var material = new DisplayMaterial(Color.FromArgb(80, 0, 140, 255), 0.2);
            foreach (var mesh in _previewMeshes)
            {
                if (mesh == null) continue;
                args.Display.DrawMeshShaded(mesh, material);
                args.Display.DrawMeshWires(mesh, Color.FromArgb(180, 0, 90, 200));
            }
        }

        protected override System.Drawing.Bitmap Icon => Icons.Link;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved files, so changing it breaks
        /// existing definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4969147B-32DD-44C2-97E7-F8CBD9798E7D");
    }
}
