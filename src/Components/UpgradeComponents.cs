/*
 * Replaces outdated Grasshopper components in a loaded document with their current versions. Each
 * sealed subclass pairs one outdated component GUID (UpgradeFrom) with a current one (UpgradeTo).
 * The shared base class implements IGH_UpgradeObject: Upgrade casts the target to a component and
 * passes it with UpgradeTo to GH_UpgradeUtil.SwapComponents, with parameter migration turned on.
 * The first section has twenty mappings and the second seventeen. All seventeen targets in the
 * second section also appear in the first, so each of them is reached from two outdated ids.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;

namespace RobotExporterGH.Upgrades
{
    /// <summary>
    /// Shared implementation for "plain swap" upgrades where the old and new
    /// components have compatible parameter sets. Callers supply the old and
    /// new GUIDs; SwapComponents copies user inputs onto matching slots.
    /// </summary>
    public abstract class ComponentGuidUpgradeBase : IGH_UpgradeObject
    {
        /// <summary>
        /// Id of the outdated component that one subclass handles. Upgrade never reads it, but it
        /// is part of the IGH_UpgradeObject contract. Every subclass in this file returns its own
        /// distinct value, and no value is repeated across the two sections.
        /// </summary>
        public abstract Guid UpgradeFrom { get; }
        /// <summary>
        /// Id of the replacement component, and the only GUID passed to SwapComponents. Several
        /// subclasses return the same value, so one current component can take the place of more
        /// than one outdated id.
        /// </summary>
        public abstract Guid UpgradeTo { get; }
        /// <summary>
        /// Not virtual, so every subclass reports the same fixed value and none can change it
        /// individually.
        /// </summary>
        public DateTime Version => new DateTime(2026, 6, 10);

        /// <summary>
        /// Returns the component produced by SwapComponents. It returns null when the target is not
        /// a component, and in that case nothing is swapped. The document argument is not used
        /// here.
        /// </summary>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The as-cast turns a non-component document object, such as a standalone parameter,
            // into null instead of throwing an exception.
            IGH_Component oldComp = target as IGH_Component;
            if (oldComp == null) return null;

            // Parameter values and wiring are carried over only because migrateParameters is true.
            // Changing the inputs or outputs of a target component can therefore affect how older
            // documents that still hold the outdated ids come through this swap.
            return GH_UpgradeUtil.SwapComponents(
                oldComp,
                UpgradeTo,
                migrateParameters: true);
        }
    }

    // =========================================================================
    // Dev GUID -> Final GUID upgrades
    // =========================================================================

    public sealed class UpgradeAssemblyDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111010");
        /// <summary>
        /// The same target as UpgradeAssemblyTempGuid in the second section, so documents holding
        /// either outdated id end up with the same component.
        /// </summary>
        public override Guid UpgradeTo => new Guid("8238267e-020e-4375-b6fa-96de9a67ab87");
    }

    public sealed class UpgradeAssemblyAttachDevGuid : ComponentGuidUpgradeBase
    {
        /// <summary>
        /// The outdated ids in this section differ from one another only in their final digits, and
        /// each subclass maps one of them to one target.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111012");
        public override Guid UpgradeTo => new Guid("7b8091a1-d705-47c0-8981-28bc95a23a51");
    }

    public sealed class UpgradeAssemblyExportDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111011");
        public override Guid UpgradeTo => new Guid("ec1ba689-dbe7-43ed-9b63-0f6da8444e74");
    }

    public sealed class UpgradeCollisionFilterDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111006");
        public override Guid UpgradeTo => new Guid("c253bdc0-9f8b-405e-9884-7267eb9fe0b1");
    }

    public sealed class UpgradeCollisionMatrixDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111015");
        public override Guid UpgradeTo => new Guid("1281e829-42a5-46a0-a6d1-837234c7092f");
    }

    /// <summary>
    /// UpgradeDriveSafetyDevGuid has no counterpart in the second section, so this mapping is the
    /// only path into its target.
    /// </summary>
    public sealed class UpgradeDriveSafetyDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111021");
        public override Guid UpgradeTo => new Guid("6d4a74b2-fcb5-4e26-a63e-cfb9ebd90bf2");
    }

    public sealed class UpgradeJointDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111003");
        public override Guid UpgradeTo => new Guid("0e8a44bb-e5d1-4a74-b285-3eee72c286c3");
    }

    public sealed class UpgradeJointCalibrationDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111016");
        public override Guid UpgradeTo => new Guid("18fb650f-4e08-43b5-bcde-950589b7f6f4");
    }

    public sealed class UpgradeJointTypeDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111007");
        public override Guid UpgradeTo => new Guid("aadaaf6d-fce6-4d22-986d-dc53580568cf");
    }

    public sealed class UpgradeLinkDynamicsOverrideDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111018");
        public override Guid UpgradeTo => new Guid("e989bb72-ea73-4c27-b01e-b5f8593f7448");
    }

    public sealed class UpgradeLinkEnhancedDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111002");
        public override Guid UpgradeTo => new Guid("4969147b-32dd-44c2-97e7-f8cbd9798e7d");
    }

    public sealed class UpgradeMaterialDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111001");
        public override Guid UpgradeTo => new Guid("7b7f22da-1408-40d6-a89f-7784249fdaac");
    }

    public sealed class UpgradeMimicJointDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111017");
        public override Guid UpgradeTo => new Guid("fa553c73-199c-4743-9b04-389154b2f016");
    }

    public sealed class UpgradeMotorTypeDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111013");
        public override Guid UpgradeTo => new Guid("e1b01671-45fc-4ff4-9f2f-bafb3b1740cf");
    }

    public sealed class UpgradeNamedFrameDevGuid : ComponentGuidUpgradeBase
    {
        /// <summary>
        /// Like the drive-safety mapping, UpgradeNamedFrameDevGuid has no second-section
        /// counterpart.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111022");
        public override Guid UpgradeTo => new Guid("3a206939-d2ae-4de9-ab41-9796615595c8");
    }

    public sealed class UpgradeSensorDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111005");
        public override Guid UpgradeTo => new Guid("bfc4a943-f5b9-439f-b405-4ef06b94525b");
    }

    public sealed class UpgradeSensorTypeDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111008");
        public override Guid UpgradeTo => new Guid("c7b2558f-2fcd-44a5-981d-795d1c05ad68");
    }

    public sealed class UpgradeTransmissionDevGuid : ComponentGuidUpgradeBase
    {
        /// <summary>
        /// UpgradeTransmissionDevGuid is the third and last first-section mapping without a
        /// counterpart in the second section.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111020");
        public override Guid UpgradeTo => new Guid("22a8f021-031d-4efd-a5f5-8e38db363f89");
    }

    public sealed class UpgradeValidatorDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111009");
        public override Guid UpgradeTo => new Guid("1107b7fd-e9b8-4c88-8377-63ceaf024a60");
    }

    public sealed class UpgradeVisualMaterialDevGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("11111111-1111-1111-1111-111111111014");
        public override Guid UpgradeTo => new Guid("75e5e157-6fb5-4994-94ec-d862c11a5b97");
    }

    // =========================================================================
    // Legacy first-beta GUID -> Final GUID upgrades
    // =========================================================================

    public sealed class UpgradeAssemblyTempGuid : ComponentGuidUpgradeBase
    {
        /// <summary>
        /// The second source for the target also returned by UpgradeAssemblyDevGuid. The two
        /// classes differ only in UpgradeFrom.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("9d017f02-8b92-494a-98a1-1cda8559e3ad");
        public override Guid UpgradeTo => new Guid("8238267e-020e-4375-b6fa-96de9a67ab87");
    }

    public sealed class UpgradeAssemblyAttachTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("23182587-68e1-4818-8851-2ad3e4867c23");
        public override Guid UpgradeTo => new Guid("7b8091a1-d705-47c0-8981-28bc95a23a51");
    }

    public sealed class UpgradeAssemblyExportTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("c21e442d-3468-49bb-b5df-fb224e6f6a02");
        public override Guid UpgradeTo => new Guid("ec1ba689-dbe7-43ed-9b63-0f6da8444e74");
    }

    public sealed class UpgradeCollisionFilterTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("a2cde187-2069-4cf6-ac8d-6dfcddaf911c");
        public override Guid UpgradeTo => new Guid("c253bdc0-9f8b-405e-9884-7267eb9fe0b1");
    }

    public sealed class UpgradeCollisionMatrixTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("b2e8b6e0-6860-4175-b93d-850b3c972ca1");
        public override Guid UpgradeTo => new Guid("1281e829-42a5-46a0-a6d1-837234c7092f");
    }

    public sealed class UpgradeJointTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("47aa492e-7ea1-40bb-90ec-cca9b8c60a2b");
        /// <summary>
        /// Shares its target with UpgradeJointDevGuid. Changing the target id means editing both
        /// classes, or one of the two outdated ids would still lead to the old target.
        /// </summary>
        public override Guid UpgradeTo => new Guid("0e8a44bb-e5d1-4a74-b285-3eee72c286c3");
    }

    public sealed class UpgradeJointCalibrationTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("dce86223-810a-4f21-a4a9-26d333e9325f");
        public override Guid UpgradeTo => new Guid("18fb650f-4e08-43b5-bcde-950589b7f6f4");
    }

    public sealed class UpgradeJointTypeTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("dfc647e1-d4e9-4b54-b09c-4d0dad8b66cc");
        public override Guid UpgradeTo => new Guid("aadaaf6d-fce6-4d22-986d-dc53580568cf");
    }

    public sealed class UpgradeLinkDynamicsOverrideTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("6034641a-d31a-4fa3-8f38-a380cafc4e12");
        public override Guid UpgradeTo => new Guid("e989bb72-ea73-4c27-b01e-b5f8593f7448");
    }

    public sealed class UpgradeLinkEnhancedTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("9d9e306c-d6fc-4ce5-966f-c023b0318a87");
        public override Guid UpgradeTo => new Guid("4969147b-32dd-44c2-97e7-f8cbd9798e7d");
    }

    public sealed class UpgradeMaterialTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("2579d721-6001-40d3-af6f-1512d8923f3d");
        public override Guid UpgradeTo => new Guid("7b7f22da-1408-40d6-a89f-7784249fdaac");
    }

    public sealed class UpgradeMimicJointTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("666b7e1e-26e9-4dcb-9878-2e56ab56f366");
        public override Guid UpgradeTo => new Guid("fa553c73-199c-4743-9b04-389154b2f016");
    }

    public sealed class UpgradeMotorTypeTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("2df99773-dcbf-4081-b811-69f65b71fc19");
        public override Guid UpgradeTo => new Guid("e1b01671-45fc-4ff4-9f2f-bafb3b1740cf");
    }

    public sealed class UpgradeSensorTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("3ac113ef-0cb9-4fbe-acd4-91d527d52375");
        public override Guid UpgradeTo => new Guid("bfc4a943-f5b9-439f-b405-4ef06b94525b");
    }

    public sealed class UpgradeSensorTypeTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("839b8f9d-ac23-43ba-91ac-b3e82aedcf3f");
        public override Guid UpgradeTo => new Guid("c7b2558f-2fcd-44a5-981d-795d1c05ad68");
    }

    public sealed class UpgradeValidatorTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("81f23df0-6aa4-4e07-9c4c-0baef4e6a1f6");
        public override Guid UpgradeTo => new Guid("1107b7fd-e9b8-4c88-8377-63ceaf024a60");
    }

    public sealed class UpgradeVisualMaterialTempGuid : ComponentGuidUpgradeBase
    {
        public override Guid UpgradeFrom => new Guid("8560b8e2-6175-4a80-952e-b664612b84c6");
        /// <summary>
        /// To add another mapping, declare one more sealed subclass with both getters, as here; the
        /// base Upgrade method needs no changes.
        /// </summary>
        public override Guid UpgradeTo => new Guid("75e5e157-6fb5-4994-94ec-d862c11a5b97");
    }
}
