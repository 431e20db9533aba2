/*
 * Gives Grasshopper the plugin's identity: its name, description, fixed assembly id and version
 * string, all as constant getters. Icon returns null.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace RobotExporterGH
{
    public class RobotExporterInfo : GH_AssemblyInfo
    {
        public override string Name => "Armature";

        public override Bitmap Icon => null;

        public override string Description => "Grasshopper components for creating robot assemblies and exporting to USD format for use in NVIDIA Isaac Sim and other USD-compatible simulators.";

        /// <summary>
        /// Grasshopper uses this id to identify the assembly, so it must stay the same.
        /// </summary>
        public override Guid Id => new Guid("e865fe24-53f5-4144-940f-8205134dbaea");

        public override string AuthorName => "Alex Example";

        public override string AuthorContact => "";

        public override string Version => "1.2.1";
    }
}
