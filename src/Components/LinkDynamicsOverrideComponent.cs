/*
 * Copies each incoming link and applies any supplied mass, center of mass, diagonal inertia and
 * angular damping to the copy, so the input links keep their values. SolveInstance walks the
 * longest of its five input lists and pairs items by index through the broadcast helpers, where a
 * shorter list keeps reusing its last item. Each value is applied only when it is present and
 * passes its check. A link that receives no value still passes through, with a warning. BuildInfo
 * then summarizes each copy, so every output link has a matching info line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class LinkDynamicsOverrideComponent : GH_Component
    {
        public LinkDynamicsOverrideComponent()
            : base("Link Dynamics Override", "DynOverride",
                "Override link mass properties for export to Isaac.\n" +
                "This is additive and only affects links passed through this component.",
                "Armature", "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Link", "Link", "Link object from Link component", GH_ParamAccess.list);
            // None of the four override inputs has a default, so an unconnected input stays empty
            // and leaves that property as copied.
            pManager.AddNumberParameter("Mass", "Mass", "Explicit mass override in kg (optional)", GH_ParamAccess.list);
            pManager[1].Optional = true;
            // Coordinates are stored exactly as given, in document units, with no conversion in
            // this component.
            pManager.AddPointParameter("Center Of Mass", "COM", "Explicit center of mass in the link local frame, in Rhino document units (optional)", GH_ParamAccess.list);
            pManager[2].Optional = true;
            pManager.AddVectorParameter("Diagonal Inertia", "Inertia", "Explicit diagonal inertia (Ixx, Iyy, Izz) in kg * unit^2, in the link local frame basis (optional)", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Angular Damping", "AngDamp", "Rigid-body angular damping override for the link (optional)", GH_ParamAccess.list);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Link", "Link", "Updated link object", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Override summary", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> linkObjects = new List<object>();
            List<double> masses = new List<double>();
            List<Point3d> coms = new List<Point3d>();
            List<Vector3d> inertias = new List<Vector3d>();
            List<double> angularDampings = new List<double>();

            if (!DA.GetDataList(0, linkObjects) || linkObjects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one link is required");
                return;
            }

            DA.GetDataList(1, masses);
            DA.GetDataList(2, coms);
            DA.GetDataList(3, inertias);
            DA.GetDataList(4, angularDampings);

            List<RobotLink> outputLinks = new List<RobotLink>();
            List<string> infoLines = new List<string>();

            // The loop runs over the longest list. For example, 1 link with 3 mass values runs 3
            // times and produces three copies of that link, one per mass.
            int count = Math.Max(linkObjects.Count, Math.Max(masses.Count, Math.Max(coms.Count, Math.Max(inertias.Count, angularDampings.Count))));
            count = Math.Max(1, count);

            for (int i = 0; i < count; i++)
            {
                // An item that cannot be resolved to a RobotLink is reported and skipped, so the
                // output can be shorter than count.
                RobotLink link = UnwrapLink(GetBroadcast(linkObjects, i));
                if (link == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid link input at index {i}");
                    continue;
                }

                RobotLink overridden = CloneLink(link);
                // Records whether any override was applied; it is used only to raise the warning
                // below.
                bool changed = false;

                // A NaN mass is ignored. A usable mass is also marked explicit, which BuildInfo
                // shows as "(explicit)".
                if (TryGetBroadcast(masses, i, out double mass) && !double.IsNaN(mass))
                {
                    overridden.Mass = mass;
                    overridden.MassIsExplicit = true;
                    changed = true;
                }

                // Point3d.IsValid rejects unset or non-finite points, which leaves the copied
                // center of mass in place.
                if (TryGetBroadcast(coms, i, out Point3d com) && com.IsValid)
                {
                    overridden.CenterOfMass = new double[] { com.X, com.Y, com.Z };
                    changed = true;
                }

                // InertiaFull is cleared so the new diagonal is the only inertia on the copy,
                // instead of sitting beside a full tensor copied from the input.
                if (TryGetBroadcast(inertias, i, out Vector3d inertia) && inertia.IsValid)
                {
                    overridden.DiagonalInertia = new double[] { inertia.X, inertia.Y, inertia.Z };
                    overridden.InertiaFull = null;
                    changed = true;
                }

                if (TryGetBroadcast(angularDampings, i, out double angularDamping) && !double.IsNaN(angularDamping))
                {
                    // Negative damping is clamped to zero: -0.5 becomes 0.0 and 2 stays 2. A NaN
                    // value was already skipped by the condition above.
                    overridden.AngularDamping = Math.Max(0.0, angularDamping);
                    changed = true;
                }

                if (!changed)
                {
                    // This is only a warning: the unchanged copy is still added to the output
                    // below.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No dynamics override values supplied for '{overridden.Name}'");
                }

                outputLinks.Add(overridden);
                infoLines.Add(BuildInfo(overridden));
            }

            DA.SetDataList(0, outputLinks);
            DA.SetDataList(1, infoLines);
        }

        /// <summary>
        /// Accepts a RobotLink either directly or inside a GH_ObjectWrapper; anything else, null
        /// included, yields null.
        /// </summary>
        private static RobotLink UnwrapLink(object obj)
        {
            if (obj is RobotLink link)
                return link;
            return (obj as Grasshopper.Kernel.Types.GH_ObjectWrapper)?.Value as RobotLink;
        }

        /// <summary>
        /// The center-of-mass, inertia and transform arrays are copied. Meshes, Parent, material
        /// values and the other properties are assigned as-is, so any reference-type value among
        /// them stays shared with the input link.
        /// </summary>
        private static RobotLink CloneLink(RobotLink link)
        {
            return new RobotLink(link.Name)
            {
                VisualMesh = link.VisualMesh,
                CollisionMesh = link.CollisionMesh,
                VisualMeshRhino = link.VisualMeshRhino,
                CollisionMeshRhino = link.CollisionMeshRhino,
                Mass = link.Mass,
                Volume = link.Volume,
                MassIsExplicit = link.MassIsExplicit,
                CenterOfMass = link.CenterOfMass != null ? (double[])link.CenterOfMass.Clone() : null,
                DiagonalInertia = link.DiagonalInertia != null ? (double[])link.DiagonalInertia.Clone() : null,
                InertiaFull = link.InertiaFull != null ? (double[])link.InertiaFull.Clone() : null,
                IsStatic = link.IsStatic,
                CollisionFidelity = link.CollisionFidelity,
                AngularDamping = link.AngularDamping,
                Transform = link.Transform != null ? (double[])link.Transform.Clone() : null,
                Parent = link.Parent,
                MaterialProperties = link.MaterialProperties,
                VisualMaterial = link.VisualMaterial
            };
        }

        /// <summary>
        /// Mass and COM print with three decimals and inertia with six. COM is printed only when it
        /// has at least three values. Inertia shows "unchanged" whenever the copy has no usable
        /// diagonal, including a link that never had one.
        /// </summary>
        private static string BuildInfo(RobotLink link)
        {
            string info = $"Link Dynamics Override: {link.Name}\n";
            info += $"  Mass: {link.Mass:F3} kg";
            if (link.MassIsExplicit)
                info += " (explicit)";
            info += "\n";

            if (link.CenterOfMass != null && link.CenterOfMass.Length >= 3)
            {
                info += $"  COM: ({link.CenterOfMass[0]:F3}, {link.CenterOfMass[1]:F3}, {link.CenterOfMass[2]:F3})\n";
            }

            if (link.DiagonalInertia != null && link.DiagonalInertia.Length >= 3)
            {
                info += $"  Inertia: ({link.DiagonalInertia[0]:F6}, {link.DiagonalInertia[1]:F6}, {link.DiagonalInertia[2]:F6})\n";
            }
            else
            {
                info += "  Inertia: unchanged\n";
            }

            info += $"  Angular Damping: {link.AngularDamping:F2}";
            return info;
        }

        /// <summary>
        /// Returns the item at index, or the last item once index runs past the end. A one-item
        /// list serves every index, and an empty or null list gives null.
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
        /// Uses the same indexing as GetBroadcast, but returns false for an empty or null list, so
        /// the caller can tell a missing input apart from a default value.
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

        protected override Bitmap Icon => Icons.DynamicsOverride;

        /// <summary>
        /// Grasshopper matches saved definitions to the component through this value, so it has to
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E989BB72-EA73-4C27-B01E-B5F8593F7448");
    }
}
