/*
 * Keeps a shared, case-insensitive registry of twenty-one named material presets, grouped as
 * metals, plastics, rubbers and compliants, and woods and composites. Callers look up a preset by
 * name and get back a fresh PhysicsMaterial copy, or they list every registered name.
 */
using System.Collections.Generic;

namespace RobotExporterGH.Models
{
    /// <summary>
    /// Database of common materials used in robotics with industry-standard properties
    /// </summary>
    public static class MaterialDatabase
    {
        /// <summary>
        /// Public, static and mutable: entries added or replaced here are seen by every later
        /// GetMaterial call. Each key matches the name passed to its PhysicsMaterial, and keys
        /// compare without regard to case.
        /// </summary>
        public static Dictionary<string, PhysicsMaterial> Materials = new Dictionary<string, PhysicsMaterial>(System.StringComparer.OrdinalIgnoreCase)
        {
            // Metals
            { "aluminum", new PhysicsMaterial("aluminum", 2700, 0.45, 0.35, 0.1, "Lightweight metal, good for structural components") },
            { "steel", new PhysicsMaterial("steel", 7850, 0.55, 0.42, 0.2, "Heavy-duty structural metal") },
            { "stainless_steel", new PhysicsMaterial("stainless_steel", 8000, 0.45, 0.35, 0.2, "Corrosion-resistant steel") },
            { "titanium", new PhysicsMaterial("titanium", 4500, 0.4, 0.32, 0.15, "High strength-to-weight ratio") },
            { "brass", new PhysicsMaterial("brass", 8500, 0.4, 0.32, 0.15, "Decorative metal alloy") },
            { "copper", new PhysicsMaterial("copper", 8960, 0.4, 0.32, 0.15, "Electrical conductor") },

            // Plastics
            { "abs_plastic", new PhysicsMaterial("abs_plastic", 1040, 0.35, 0.28, 0.08, "Common 3D printing plastic") },
            { "pla_plastic", new PhysicsMaterial("pla_plastic", 1250, 0.4, 0.30, 0.08, "Biodegradable 3D printing plastic") },
            { "nylon", new PhysicsMaterial("nylon", 1150, 0.3, 0.22, 0.1, "Durable engineering polymer") },
            { "polycarbonate", new PhysicsMaterial("polycarbonate", 1200, 0.4, 0.30, 0.1, "Impact-resistant engineering plastic") },
            { "acrylic", new PhysicsMaterial("acrylic", 1180, 0.45, 0.35, 0.1, "Clear plastic (plexiglass)") },

            // Rubbers & Compliants
            { "rubber", new PhysicsMaterial("rubber", 1100, 1.1, 0.9, 0.05, "Vulcanized rubber - tire / roller material") },
            { "tpu_rubber", new PhysicsMaterial("tpu_rubber", 1210, 1.2, 0.95, 0.04, "Printable TPU (Shore 95A) - gripper-pad rated") },
            { "silicone_rubber", new PhysicsMaterial("silicone_rubber", 1100, 1.4, 1.05, 0.05, "Cast silicone gripper pad - max grip") },
            { "foam", new PhysicsMaterial("foam", 50, 0.55, 0.45, 0.1, "Lightweight padding material") },
            { "carbon_fiber", new PhysicsMaterial("carbon_fiber", 1600, 0.35, 0.28, 0.08, "High-performance lightweight composite") },
            { "fiberglass", new PhysicsMaterial("fiberglass", 1900, 0.4, 0.30, 0.1, "Glass fiber reinforced plastic") },

            // Wood & Composites
            { "wood_pine", new PhysicsMaterial("wood_pine", 550, 0.55, 0.42, 0.1, "Softwood lumber") },
            { "wood_oak", new PhysicsMaterial("wood_oak", 750, 0.6, 0.48, 0.12, "Hardwood lumber") },
            { "plywood", new PhysicsMaterial("plywood", 600, 0.55, 0.42, 0.1, "Layered engineered wood") },
            { "mdf", new PhysicsMaterial("mdf", 700, 0.5, 0.38, 0.08, "Medium density fiberboard") }
        };

        /// <summary>
        /// The name must be non-null. Spaces become underscores before the case-insensitive lookup,
        /// so "Stainless Steel" resolves to the stainless_steel entry; a name with no match returns
        /// null.
        /// </summary>
        public static PhysicsMaterial GetMaterial(string name)
        {
            // Builds a new object from Name, Density, StaticFriction, DynamicFriction, Restitution
            // and Description, so editing the result leaves the registry entry untouched.
            if (Materials.TryGetValue(name.Replace(" ", "_"), out PhysicsMaterial m))
                return new PhysicsMaterial(m.Name, m.Density, m.StaticFriction, m.DynamicFriction, m.Restitution, m.Description);
            return null;
        }

        public static IEnumerable<string> GetMaterialNames()
        {
            // This is a live view of the dictionary keys, not a snapshot, so changing the
            // dictionary while enumerating it throws.
            return Materials.Keys;
        }
    }
}
