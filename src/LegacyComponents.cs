using System;
using Grasshopper.Kernel;

namespace RobotExporterGH.Components
{
    public sealed class LegacyMaterialComponent : MaterialComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("11111111-1111-1111-1111-111111111001");
    }

    public sealed class LegacyLinkEnhancedComponent : LinkEnhancedComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid => new Guid("11111111-1111-1111-1111-111111111002");
    }
}
