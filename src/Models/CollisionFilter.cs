/*
 * Holds one collision-filter entry: a single link name paired with the list of link names it is
 * grouped against, which ToString formats for display.
 */
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Represents a collision filter between links
    /// </summary>
    public class CollisionFilter
    {
        public string Link1 { get; set; }
        public List<string> Link2List { get; set; } = new List<string>();

        public CollisionFilter() { }

        public CollisionFilter(string link1, List<string> link2List)
        {
            Link1 = link1;
            // Keeps the caller's list itself rather than a copy.
            Link2List = link2List;
        }

        public override string ToString()
        {
            return $"CollisionFilter: {Link1} <-> [{string.Join(", ", Link2List)}]";
        }
    }
}
