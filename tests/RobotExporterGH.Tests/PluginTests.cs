/*
 * Loads the plugin assembly by name and checks it from the outside. It creates the assembly's
 * single GH_AssemblyInfo and checks its name, version and description. It then creates every
 * public, non-abstract GH_Component type and splits them into palette and hidden components by
 * their Exposure. The palette count, category, subcategory, GUID uniqueness and 24×24 icons are
 * all checked against fixed expectations.
 */
using System;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Xunit;

namespace RobotExporterGH.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsWithItsInfoPaletteAndIcons()
        {
            Assembly plugin = Assembly.Load("RobotExporterGH");
            // Single fails the test if the assembly has no GH_AssemblyInfo subclass or more than
            // one.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("Armature", info.Name);
            Assert.Equal("1.2.1", info.Version);
            Assert.Contains("USD", info.Description);

            var components = plugin.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToList();
            var palette = components.Where(c => c.Exposure != GH_Exposure.hidden).ToList();
            // Except uses the components' default equality, so hidden holds every instance that is
            // not on the palette.
            var hidden = components.Except(palette).ToList();

            // The exact count of 23 must change whenever a visible component is added or hidden.
            Assert.Equal(23, palette.Count);
            Assert.All(palette, c => Assert.Equal("Armature", c.Category));
            Assert.Contains(palette, c => c.Name == "Assembly Export URDF" && c.SubCategory == "URDF Export");
            Assert.Contains(hidden, c => c.Name == "Assembler");
            Assert.DoesNotContain(palette, c => c.GetType().Name.StartsWith("Legacy"));
            // GUIDs must be unique across hidden components as well as visible ones.
            Assert.Equal(components.Count, components.Select(c => c.ComponentGuid).Distinct().Count());
            Assert.All(palette, c =>
            {
                Assert.NotNull(c.Icon_24x24);
                Assert.Equal(24, c.Icon_24x24.Width);
                Assert.Equal(24, c.Icon_24x24.Height);
            });
        }
    }
}
