/*
 * Validates a robot assembly and, once the Export toggle is true, writes a JSON description of it
 * into a folder named after the target file, then runs the external converter described by
 * UrdfSpec to turn that JSON into a .urdf. SolveInstance checks its inputs in a fixed order: it
 * unwraps the assembly, collects validation errors, and with Export false it only reports a
 * preview through BuildPreviewInfo. With Export true it needs a path, at least one link and no
 * validation errors before it writes anything to disk. Both outputs are set on every return path,
 * and exceptions from the file and conversion steps are turned into Info text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Export a RobotAssembly to URDF (ROS / RViz / Gazebo / MoveIt / PyBullet).
    /// Emits a .urdf plus URDF-standard STL mesh references.
    /// </summary>
    public class AssemblyExportUrdfComponent : GH_Component
    {
        /// <summary>
        /// RunConversion receives this converter description, and on failure BuildFailureMessage
        /// receives it too, so the error text refers to the same converter.
        /// </summary>
        private static readonly RobotExportShared.ConverterSpec UrdfSpec = new RobotExportShared.ConverterSpec
        {
            FrozenExeName = "robot_urdf_converter.exe",
            ScriptName    = "robot_json_package_to_urdf.py",
            RequiredSiblingLib = null,
            OutputFlag    = "--output-urdf",
            Label         = "URDF"
        };

        public AssemblyExportUrdfComponent()
            : base("Assembly Export URDF", "ExportURDF",
                  "Validate and export a robot assembly to URDF (ROS / RViz / Gazebo / MoveIt / PyBullet). Emits a .urdf plus binary STL meshes in a <name>_assets/meshes folder.",
                  "Armature", "URDF Export")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Assembly", "Assembly", "Robot assembly object", GH_ParamAccess.item);
            pManager.AddTextParameter("Export Path", "Path", "Output URDF file or folder path (e.g. 'C:\\Output\\robot.urdf' or 'C:\\Output\\')", GH_ParamAccess.item);
            // The "Robot" default applies when the Name input is left unset, and it matches the
            // local default in SolveInstance.
            pManager.AddTextParameter("Robot Name", "Name", "Robot name for the URDF <robot> element (default: 'Robot')", GH_ParamAccess.item, "Robot");
            // Export defaults to false, so a freshly placed component only previews and writes
            // nothing.
            pManager.AddBooleanParameter("Export", "Export", "Set to True to export the robot assembly", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "Success", "True if export succeeded", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Export information and status", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object assemblyObj = null;
            string exportPath = null;
            string robotName = "Robot";
            bool export = false;

            // The return values of GetData are ignored; an input without data leaves its local
            // default in place (null path, "Robot", false).
            DA.GetData(0, ref assemblyObj);
            DA.GetData(1, ref exportPath);
            DA.GetData(2, ref robotName);
            DA.GetData(3, ref export);

            // The Assembly input is generic, so UnwrapAssembly turns it into a RobotAssembly; a
            // null result is treated as no usable assembly.
            RobotAssembly assembly = RobotExportShared.UnwrapAssembly(assemblyObj);
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly required");
                DA.SetData(0, false);
                DA.SetData(1, "ERROR: Assembly required");
                return;
            }

            // Validation runs before the Export check so that the preview can also list the
            // issues.
            List<string> assemblyValidationErrors = RobotExportShared.ValidateResolvableAssembly(assembly);

            // The preview branch reports Success as false even for a valid assembly, because no
            // files were produced.
            if (!export)
            {
                if (assemblyValidationErrors.Count > 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Assembly is invalid for export ({assemblyValidationErrors.Count} issue(s)).");

                DA.SetData(0, false);
                DA.SetData(1, BuildPreviewInfo(assembly, exportPath, assemblyValidationErrors));
                return;
            }

            if (string.IsNullOrEmpty(exportPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export path required");
                DA.SetData(0, false);
                DA.SetData(1, "ERROR: export_path required");
                return;
            }

            if (assembly.Links.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one link required");
                DA.SetData(0, false);
                DA.SetData(1, "ERROR: No links provided");
                return;
            }

            if (assemblyValidationErrors.Count > 0)
            {
                // The issues are joined one per line, and the same text goes to both the runtime
                // message and the Info output.
                string errorMsg = "ERROR: Export blocked due to unresolved references:\n" + string.Join("\n", assemblyValidationErrors);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errorMsg);
                DA.SetData(0, false);
                DA.SetData(1, errorMsg);
                return;
            }

            try
            {
                // The user path is resolved against the robot name and the ".urdf" extension, and
                // a blank result counts as an unusable path.
                exportPath = RobotExportShared.ResolveExportFilePath(exportPath, robotName, ".urdf");
                if (string.IsNullOrWhiteSpace(exportPath))
                    throw new ArgumentException("Export path must include a valid file name or point to a writable directory.");

                // GetDirectoryName returns an empty string for a bare file name such as
                // "arm.urdf", and in that case the process's current directory is used.
                string outputDir = Path.GetDirectoryName(exportPath);
                if (string.IsNullOrWhiteSpace(outputDir))
                    outputDir = Environment.CurrentDirectory;
                if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
                    Directory.CreateDirectory(outputDir);
                string baseName = Path.GetFileNameWithoutExtension(exportPath);

                // Everything is bundled in a folder named after the robot file.
                string exportFolder = Path.Combine(outputDir, baseName);
                Directory.CreateDirectory(exportFolder);

                // Example: for C:\Output\arm.urdf the files go to C:\Output\arm\arm.urdf,
                // C:\Output\arm\arm.json and C:\Output\arm\arm_assets\meshes, so the .urdf ends up
                // inside the bundle folder and not at the exact path given.
                string urdfPath = Path.Combine(exportFolder, baseName + ".urdf");
                string jsonPath = Path.Combine(exportFolder, baseName + ".json");
                string assetsDir = Path.Combine(exportFolder, baseName + "_assets");
                string meshesDir = Path.Combine(assetsDir, "meshes");
                // CreateDirectory also creates the intermediate assets folder, so creating the
                // meshes folder prepares both.
                Directory.CreateDirectory(meshesDir);

                // BuildExportData is given every output location, so the paths it records agree
                // with the folders created above.
                var exportData = RobotExportShared.BuildExportData(assembly, robotName, null, 120, 16, 0.1, jsonPath, assetsDir, meshesDir, exportFolder);
                // Null-valued properties are left out of the JSON, and UTF8Encoding(false) writes
                // the file without a byte order mark.
                string json = JsonConvert.SerializeObject(exportData, Formatting.Indented,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                File.WriteAllText(jsonPath, json, new UTF8Encoding(false));

                // The JSON file must be written before this call, because the converter receives
                // jsonPath as its input and urdfPath as its output.
                RobotExportShared.ConversionResult urdfConversion = RobotExportShared.RunConversion(UrdfSpec, jsonPath, urdfPath, robotName);
                if (!urdfConversion.Success)
                {
                    // A failed conversion is raised as an exception so that the catch block
                    // handles reporting; the JSON and asset folders already written are left in
                    // place.
                    throw new InvalidOperationException(RobotExportShared.BuildFailureMessage(UrdfSpec, jsonPath, assetsDir, meshesDir, urdfPath, urdfConversion));
                }

                string info = "JSON + URDF Export Successful\n\n";
                info += $"Export Folder: {exportFolder}\n";
                info += $"JSON: {jsonPath}\n";
                info += $"Assets: {assetsDir}\n";
                info += $"Meshes (STL): {meshesDir}\n\n";
                info += $"Output: {urdfPath}\n\n";

                info += "Contents:\n";
                info += $"  Links: {assembly.Links.Count}\n";
                info += $"  Joints: {assembly.GetEffectiveJoints().Count}\n";
                info += $"  Mimic Joints: {assembly.MimicJoints.Count}\n";
                info += $"  Sensors: {assembly.Sensors.Count} (not represented in core URDF)\n";

                // Converter console output is appended only when it contains non-whitespace text.
                if (!string.IsNullOrWhiteSpace(urdfConversion.StdOut))
                {
                    info += "\nURDF Converter Output:\n";
                    info += urdfConversion.StdOut.Trim();
                }

                DA.SetData(0, true);
                DA.SetData(1, info);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Export failed: {ex.Message}");
                DA.SetData(0, false);
                // The runtime message shows only the exception message, while Info also carries
                // the stack trace.
                DA.SetData(1, $"Export Error: {ex.Message}\n\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Builds the text shown while Export is false; a null error list counts as valid, and the
        /// closing hint depends on whether a path has been supplied.
        /// </summary>
        private static string BuildPreviewInfo(RobotAssembly assembly, string exportPath, List<string> validationErrors)
        {
            bool isInvalid = validationErrors != null && validationErrors.Count > 0;
            string info = isInvalid ? "INVALID - export is blocked:\n" : "VALID - ready to export:\n";
            info += $"  Links: {assembly.Links.Count}\n";
            info += $"  Joints: {assembly.GetEffectiveJoints().Count}\n";
            info += $"  Mimic Joints: {assembly.MimicJoints.Count}\n";
            info += $"  Sensors: {assembly.Sensors.Count} (not represented in core URDF)\n";

            if (isInvalid)
            {
                info += "\nIssues:\n";
                foreach (string issue in validationErrors)
                    info += $"{issue}\n";
            }
            else if (string.IsNullOrEmpty(exportPath))
            {
                info += "\nProvide export_path and set export=True to generate URDF";
            }
            else
            {
                info += "\nSet export=True to generate URDF";
            }

            return info;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Icons.Export;

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this GUID, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("b7f4c2a1-3e8d-4c6a-9f21-7d5e0a9b1c34");
    }
}
