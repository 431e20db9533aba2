using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Builds one CollisionFilter that excludes Link 1 from collision with every valid, distinct
    /// Link 2. Bad entries in the Link 2 list cause warnings and are skipped rather than failing
    /// the whole solve.
    /// </summary>
    public class CollisionFilterComponent : GH_Component
    {
        public CollisionFilterComponent()
            : base("Collision Filter",
                   "ColFilter",
                   "Define collision filters to exclude link pairs from collision detection.\nUse this to prevent adjacent links from colliding with each other.",
                   "Armature",
                   "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Link 1", "Link1", "First link object (from Link component)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Link 2", "Link2", "Second link(s) to exclude from collision with Link1.\nCan be a single link or a list of links.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Collision Filter", "Filter", "Collision filter object (connect to Assembler)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Collision filter information", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get inputs
            object link1Obj = null;
            List<object> link2ObjList = new List<object>();

            if (!DA.GetData(0, ref link1Obj))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Link 1 required");
                return;
            }

            // An empty list is rejected here. The list can still end up empty after validation,
            // which is checked again further down.
            if (!DA.GetDataList(1, link2ObjList) || link2ObjList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Link 2 (one or more links) required");
                return;
            }

            // Validate Link 1
            RobotLink link1 = UnwrapRobotLink(link1Obj);
            if (link1 == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Invalid Link 1 object. Expected RobotLink, got {DescribeObject(link1Obj)}");
                return;
            }

            // Validate Link 2 objects
            List<string> filteredLinks = new List<string>();
            foreach (object link2Obj in link2ObjList)
            {
                // Name comparisons in this loop, both the self check and the duplicate check, are
                // ordinal and case-sensitive. So "Base" and "base" count as different links here.
                RobotLink link2 = UnwrapRobotLink(link2Obj);
                if (link2 == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Invalid Link 2 object skipped. Expected RobotLink, got {DescribeObject(link2Obj)}");
                    continue;
                }

                // Ignore self-collision (link collision with itself)
                if (link2.Name == link1.Name)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Skipping self-collision filter for '{link1.Name}'");
                    continue;
                }

                // Keeps the first occurrence and the input order, so repeated Link 2 entries yield
                // one pair each.
                if (!filteredLinks.Contains(link2.Name))
                {
                    filteredLinks.Add(link2.Name);
                }
            }

            // This triggers when every Link 2 entry was invalid or was Link 1 itself.
            if (filteredLinks.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid Link 2 objects provided");
                return;
            }

            // Create CollisionFilter object
            CollisionFilter filter = new CollisionFilter(link1.Name, filteredLinks);

            // Build info string
            string info = "Collision Filter:\n";
            info += $"  Link 1: {link1.Name}\n";
            info += $"  Excluded from collision with:\n";
            foreach (string link2Name in filteredLinks)
            {
                info += $"    • {link2Name}\n";
            }
            info += $"\n  Total pairs: {filteredLinks.Count}";

            // Output
            DA.SetData(0, filter);
            DA.SetData(1, info);
        }

        /// <summary>
        /// Accepts either a bare RobotLink or a GH_ObjectWrapper holding one. A wrapper around
        /// anything else, or any other type, yields null.
        /// </summary>
        private static RobotLink UnwrapRobotLink(object obj)
        {
            if (obj is RobotLink rl) return rl;
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as RobotLink;
            }
            return null;
        }

        /// <summary>
        /// Reports the wrapped payload's type instead of the wrapper's, so the error names what was
        /// actually connected.
        /// </summary>
        private static string DescribeObject(object obj)
        {
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                return wrapper.Value?.GetType().Name ?? "null";
            }
            return obj?.GetType().Name ?? "null";
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Icons.CollisionFilter;
        /// <summary>
        /// Grasshopper identifies this component in saved definitions by this GUID, so changing it
        /// breaks existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("c253bdc0-9f8b-405e-9884-7267eb9fe0b1");
    }
}
