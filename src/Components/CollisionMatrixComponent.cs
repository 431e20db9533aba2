/*
 * Builds collision filters from one or two lists of links. Inputs are unwrapped, then deduplicated
 * by name. Either every unique pair inside Group A or every Group A × Group B pair is then
 * recorded in a map keyed by the name that sorts first in each pair. Each map entry becomes one
 * CollisionFilter that lists that link's partner names, so there can be fewer filter objects than
 * pairs. All name comparisons ignore case, so "Arm" and "arm" count as the same link.
 * SolveInstance drives the flow and calls CollectUniqueLinks, UnwrapLink and RegisterPair as
 * helpers.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Drawing;
using Grasshopper.Kernel.Types;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class CollisionMatrixComponent : GH_Component
    {
        public CollisionMatrixComponent()
            : base("Collision Matrix",
                   "ColMatrix",
                   "Generate multiple collision filters at once.\nIf Group B is empty, all unique pairs inside Group A are filtered.\nIf Group B is provided, the full Group A x Group B cross-product is filtered.",
                   "Armature",
                   "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Group A", "A", "Primary link group", GH_ParamAccess.list);
            pManager.AddGenericParameter("Group B", "B", "Secondary link group (optional)", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Collision Filters", "Filters", "Generated collision filter objects (connect directly to Assembly)", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info", "Summary of generated filter pairs", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> groupAInputs = new List<object>();
            List<object> groupBInputs = new List<object>();

            // A false return and an empty list both end the solve before any output is set.
            if (!DA.GetDataList(0, groupAInputs) || groupAInputs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Group A requires at least one link");
                return;
            }

            // Group B is optional, so a false return is ignored here. The list then stays empty,
            // which selects the within-Group-A mode below.
            DA.GetDataList(1, groupBInputs);

            List<RobotLink> groupA = CollectUniqueLinks(groupAInputs, "Group A");
            List<RobotLink> groupB = CollectUniqueLinks(groupBInputs, "Group B");

            // Group A can still be empty after collection when every input item was invalid or
            // unnamed.
            if (groupA.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Group A contains no valid links");
                return;
            }

            // Keys and partner sets ignore case, matching the name deduplication in
            // CollectUniqueLinks.
            Dictionary<string, HashSet<string>> partnerMap = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            int generatedPairs = 0;

            if (groupB.Count == 0)
            {
                for (int i = 0; i < groupA.Count; i++)
                {
                    // Starting j at i + 1 visits each unordered pair once and never pairs a link
                    // with itself. With 4 links that gives 4*3/2 = 6 pairs.
                    for (int j = i + 1; j < groupA.Count; j++)
                    {
                        if (RegisterPair(partnerMap, groupA[i].Name, groupA[j].Name))
                        {
                            generatedPairs++;
                        }
                    }
                }
            }
            else
            {
                foreach (RobotLink primary in groupA)
                {
                    foreach (RobotLink secondary in groupB)
                    {
                        // A link that appears in both groups is never paired with itself.
                        if (string.Equals(primary.Name, secondary.Name, StringComparison.OrdinalIgnoreCase))
                            continue;
                        // The same unordered pair can arise twice, for example X in A with Y in B
                        // and also Y in A with X in B. RegisterPair returns false the second time,
                        // so generatedPairs counts distinct pairs only.
                        if (RegisterPair(partnerMap, primary.Name, secondary.Name))
                        {
                            generatedPairs++;
                        }
                    }
                }
            }

            // One filter is built per key. For example, pairs (a,b) and (a,c) become a single
            // filter for a with partners b and c.
            List<CollisionFilter> filters = new List<CollisionFilter>();
            foreach (KeyValuePair<string, HashSet<string>> entry in partnerMap)
            {
                filters.Add(new CollisionFilter(entry.Key, new List<string>(entry.Value)));
            }

            string info = "Collision Matrix\n";
            info += $"  Group A Links: {groupA.Count}\n";
            info += $"  Group B Links: {groupB.Count}\n";
            info += $"  Generated Pairs: {generatedPairs}\n";
            info += $"  Filter Objects: {filters.Count}";

            DA.SetDataList(0, filters);
            DA.SetData(1, info);
        }

        /// <summary>
        /// Returns links in input order and keeps only the first link for each name, ignoring case.
        /// Entries that cannot be unwrapped, or that have a blank name, are skipped with a warning
        /// that names the group.
        /// </summary>
        private List<RobotLink> CollectUniqueLinks(List<object> inputs, string label)
        {
            List<RobotLink> result = new List<RobotLink>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (object obj in inputs)
            {
                RobotLink link = UnwrapLink(obj);
                if (link == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{label}: invalid link skipped");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(link.Name))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{label}: unnamed link skipped");
                    continue;
                }

                // HashSet.Add returns false for a name already seen, so later duplicates are
                // dropped without any warning.
                if (seen.Add(link.Name))
                {
                    result.Add(link);
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts a RobotLink passed directly or wrapped in a GH_ObjectWrapper. Any other input
        /// returns null.
        /// </summary>
        private static RobotLink UnwrapLink(object obj)
        {
            if (obj is RobotLink link) return link;
            if (obj is GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as RobotLink;
            }
            return null;
        }

        /// <summary>
        /// Puts the two names in order so the one that sorts first (ignoring case) becomes the key.
        /// For example, ("wrist","base") and ("base","wrist") are both stored under "base" with
        /// partner "wrist". Returns true only when the pair was not already present.
        /// </summary>
        private static bool RegisterPair(Dictionary<string, HashSet<string>> partnerMap, string a, string b)
        {
            string canonicalA = string.Compare(a, b, StringComparison.OrdinalIgnoreCase) <= 0 ? a : b;
            string canonicalB = string.Compare(a, b, StringComparison.OrdinalIgnoreCase) <= 0 ? b : a;

            if (!partnerMap.TryGetValue(canonicalA, out HashSet<string> partners))
            {
                partners = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                partnerMap[canonicalA] = partners;
            }

            return partners.Add(canonicalB);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Icons.CollisionMatrix;
        public override Guid ComponentGuid => new Guid("1281e829-42a5-46a0-a6d1-837234c7092f");
    }
}
