/*
 * Validates a robot assembly and, once Export is true, writes it as JSON and converts that JSON
 * into a USD or USDA file inside a per-robot folder. SolveInstance reads the eight inputs by index
 * and clamps the physics settings. It then either returns a preview summary or runs path checks, a
 * JSON write and an external conversion, in that order. The converter reads the JSON file written
 * just before it, so that write must come first. Unwrapping, validation, path resolution, building
 * the export data and running the conversion are all delegated to RobotExportShared.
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
    /// Component that exports a robot assembly to JSON format and converts
    /// that JSON to USD/USDA using the bundled or Python converter.
    /// </summary>
    public class AssemblyExportComponent : GH_Component
    {
        /// <summary>
        /// Static converter description that names a frozen executable, a Python script with a
        /// sibling library it needs, the output flag and a label. It is handed to both
        /// RunConversion and BuildFailureMessage, so both see the same converter details.
        /// </summary>
        private static readonly RobotExportShared.ConverterSpec UsdSpec = new RobotExportShared.ConverterSpec
        {
            FrozenExeName = "robot_usd_converter.exe",
            ScriptName    = "robot_json_package_to_usd.py",
            RequiredSiblingLib = "robot_usd_exporter.py",
            OutputFlag    = "--output-usd",
            Label         = "USD"
        };

        /// <summary>
        /// Registers the display name, nickname and description, placing the component under the
        /// "Armature" tab in the "USD Export" panel.
        /// </summary>
        public AssemblyExportComponent() 
            : base("Assembly Export", "Export", 
                   "Validate and export a robot assembly to JSON for USD conversion.", 
                   "Armature", "USD Export")
        {
        }
        
        /// <summary>
        /// Inputs are registered in the index order that SolveInstance reads them (0 to 7), so
        /// reordering these calls changes which value each GetData index receives.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Assembly", "Assembly", "Robot assembly object", GH_ParamAccess.item);
            pManager.AddTextParameter("Export Path", "Path", "Output USDA/USD file or folder path (e.g., 'C:\\Output\\robot.usda' or 'C:\\Output\\')", GH_ParamAccess.item);
            pManager.AddTextParameter("Robot Name", "Name", "Robot name for USD stage (default: 'Robot')", GH_ParamAccess.item, "Robot");
            pManager.AddBooleanParameter("Export", "Export", "Set to True to export the robot assembly", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Physics FPS", "FPS", "Advanced export setting: PhysX scene time steps per second", GH_ParamAccess.item, 120);
            // Index 4 is the FPS parameter added just above, so each Optional line must stay
            // paired with the Add call before it.
            pManager[4].Optional = true;
            pManager.AddIntegerParameter("Solver Position Iterations", "PosIter", "Advanced export setting: articulation solver position iteration count", GH_ParamAccess.item, 16);
            pManager[5].Optional = true;
            pManager.AddNumberParameter("Restitution Cap", "RestCap", "Advanced export setting: maximum restitution allowed on exported robot materials", GH_ParamAccess.item, 0.10);
            pManager[6].Optional = true;
            // Empty text means no profile, and the matching in SolveInstance ignores case and
            // surrounding whitespace.
            pManager.AddTextParameter("SimReady Profile", "SimReady",
                "Optional SimReady conformance profile to declare in the exported USD. " +
                "Accepted: '' (none), 'neutral'/'Robot-Body-Neutral', 'runnable'/'Robot-Body-Runnable'.",
                GH_ParamAccess.item, "");
            pManager[7].Optional = true;
        }
        
        /// <summary>
        /// Output 0 is the success flag and output 1 the multi-line info text, and every exit path
        /// of SolveInstance sets both.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "Success", "True if export succeeded", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Export information and status", GH_ParamAccess.item);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals start with the same defaults as the registered inputs, and the GetData
            // return values are not checked.
            object assemblyGoo = null;
            string exportPath = null;
            string robotName = "Robot";
            bool execute = false;
            int physicsFps = 120;
            int solverPositionIterations = 16;
            double restitutionCap = 0.10;
            string simReadyProfileText = "";

            DA.GetData(0, ref assemblyGoo);
            DA.GetData(1, ref exportPath);
            DA.GetData(2, ref robotName);
            DA.GetData(3, ref execute);
            DA.GetData(4, ref physicsFps);
            DA.GetData(5, ref solverPositionIterations);
            DA.GetData(6, ref restitutionCap);
            // Optional param: keep its default when the input is left blank.
            DA.GetData(7, ref simReadyProfileText);

            // Clamps the advanced settings: FPS 10 becomes 30, iterations 0 becomes 1, and a
            // restitution cap of 1.5 becomes 1.0 while -0.2 becomes 0.0.
            physicsFps = Math.Max(30, physicsFps);
            solverPositionIterations = Math.Max(1, solverPositionIterations);
            restitutionCap = Math.Max(0.0, Math.Min(1.0, restitutionCap));

            // Resolve the SimReady profile token ('' = none). Unknown values surface a
            // warning and fall through to no profile rather than failing the export.
            string simReadyProfile = null;
            if (!string.IsNullOrWhiteSpace(simReadyProfileText))
            {
                // Normalizes the profile text, so " Neutral " becomes "neutral" and maps to
                // "Robot-Body-Neutral"; "none" yields no profile and no warning.
                string token = simReadyProfileText.Trim().ToLowerInvariant();
                if (token == "neutral" || token == "robot-body-neutral")
                {
                    simReadyProfile = "Robot-Body-Neutral";
                }
                else if (token == "runnable" || token == "robot-body-runnable")
                {
                    simReadyProfile = "Robot-Body-Runnable";
                }
                else if (token != "none" && token != "")
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Unknown SimReady Profile '{simReadyProfileText}'. Accepted: " +
                        $"Robot-Body-Neutral, Robot-Body-Runnable, neutral, runnable, none. " +
                        $"Treating as 'none'.");
                }
            }

            // A null result means the generic input held nothing usable as an assembly, and this
            // stops the solve before any validation.
            RobotAssembly assembly = RobotExportShared.UnwrapAssembly(assemblyGoo);
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Assembly required");
                DA.SetData(0, false);
                DA.SetData(1, "ERROR: Assembly required");
                return;
            }

            // Validation runs before the Export check so that the preview can already report
            // issues while nothing is being written.
            List<string> validationErrors = RobotExportShared.ValidateResolvableAssembly(assembly);
            // Preview mode always reports Success as false, even for a valid assembly; only the
            // info text shows whether it is ready.
            if (!execute)
            {
                if (validationErrors.Count > 0)
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Error,
                        $"Assembly is invalid for export ({validationErrors.Count} issue(s)).");
                }

                string info = BuildPreviewInfo(
                    assembly,
                    exportPath,
                    validationErrors,
                    physicsFps,
                    solverPositionIterations,
                    restitutionCap);

                DA.SetData(0, false);
                DA.SetData(1, info);
                return;
            }

            // The checks run in this order: export path, then at least one link, then validation
            // errors. The first one that fails sets the outputs and returns.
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

            // Each validation error goes on its own line, both in the runtime message and in the
            // Info output.
            if (validationErrors.Count > 0)
            {
                string message = "ERROR: Export blocked due to unresolved references:\n" + string.Join("\n", validationErrors);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                DA.SetData(0, false);
                DA.SetData(1, message);
                return;
            }


            // Any exception from path resolution, directory creation, serialization, file writing
            // or conversion ends up in the catch below.
            try
            {
                // Passes the robot name and ".usda" as a fallback for building a file name, and a
                // blank result is turned into an exception.
                exportPath = RobotExportShared.ResolveExportFilePath(exportPath, robotName, ".usda");
                if (string.IsNullOrWhiteSpace(exportPath))
                {
                    throw new ArgumentException("Export path must include a valid file name or point to a writable directory.");
                }

                // For a bare file name such as "robot.usda", GetDirectoryName gives an empty
                // string, so the process working directory is used instead.
                string directory = Path.GetDirectoryName(exportPath);
                if (string.IsNullOrWhiteSpace(directory))
                {
                    directory = Environment.CurrentDirectory;
                }

                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Only .usd and .usda are kept; any other extension, such as ".txt", becomes
                // ".usda". For example, "C:\Output\robot.usd" gives the folder C:\Output\robot,
                // the USD file C:\Output\robot\robot.usd and the JSON file
                // C:\Output\robot\robot.json.
                string rawBaseName = Path.GetFileNameWithoutExtension(exportPath);
                string extension = Path.GetExtension(exportPath)?.ToLowerInvariant();
                string usdExtension = extension == ".usd" || extension == ".usda" ? extension : ".usda";

                // Keep export tidy:
                // <robot>/
                //   <robot>.usda
                //   <robot>.json
                //   <robot>_assets/meshes/*.obj
                string robotExportFolder = Path.Combine(directory, rawBaseName);
                // CreateDirectory does nothing if the folder already exists, so exporting again
                // reuses the same folder.
                Directory.CreateDirectory(robotExportFolder);

                string usdPath = Path.Combine(robotExportFolder, $"{rawBaseName}{usdExtension}");
                string jsonPath = Path.Combine(robotExportFolder, $"{rawBaseName}.json");

                string assetsRoot = Path.Combine(robotExportFolder, $"{rawBaseName}_assets");
                string meshesDir = Path.Combine(assetsRoot, "meshes");
                // The export data receives the JSON, assets, meshes and folder paths along with
                // the clamped settings and the resolved profile, which is null when none was
                // chosen.
                var exportData = RobotExportShared.BuildExportData(assembly, robotName, simReadyProfile, physicsFps, solverPositionIterations, restitutionCap, jsonPath, assetsRoot, meshesDir, robotExportFolder);

                // Null members are left out of the JSON rather than written as null.
                var jsonSettings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                };

                string jsonOutput = JsonConvert.SerializeObject(exportData, jsonSettings);
                // UTF8Encoding(false) writes the file without a byte-order mark, and the file must
                // be complete on disk before RunConversion reads it.
                File.WriteAllText(jsonPath, jsonOutput, new UTF8Encoding(false));

                RobotExportShared.ConversionResult conversionResult = RobotExportShared.RunConversion(UsdSpec, jsonPath, usdPath, robotName);

                // A failed conversion becomes an exception, so it is reported through the same
                // catch path as IO errors, with the message built from the converter's details.
                if (!conversionResult.Success)
                {
                    throw new InvalidOperationException(
                        RobotExportShared.BuildFailureMessage(UsdSpec, jsonPath, assetsRoot, meshesDir, usdPath, conversionResult)
                    );
                }

                // The success summary lists the output paths, then element counts and the settings
                // as they were after clamping.
                string info = "JSON + USD Export Successful\n\n";
                info += "Export Folder: " + robotExportFolder + "\n";
                info += "JSON: " + jsonPath + "\n";
                info += "Assets: " + assetsRoot + "\n";
                info += "Meshes: " + meshesDir + "\n\n";

                info += "Output: " + usdPath + "\n\n";
                info += "Contents:\n";
                info += $"  Links: {assembly.Links.Count}\n";
                // The joint count comes from GetEffectiveJoints rather than from a stored list,
                // matching the preview count.
                info += $"  Joints: {assembly.GetEffectiveJoints().Count}\n";
                info += $"  Mimic Joints: {assembly.MimicJoints.Count}\n";
                info += $"  Sensors: {assembly.Sensors.Count}\n";
                info += $"  Collision Filter Pairs: {assembly.CollisionFilters.Count}\n";
                info += "\nPhysics Settings:\n";
                info += $"  Physics FPS: {physicsFps}\n";
                info += $"  Solver Position Iterations: {solverPositionIterations}\n";
                info += $"  Restitution Cap: {restitutionCap:F2}\n";
                // Converter standard output is added only when it has non-whitespace content.
                if (!string.IsNullOrWhiteSpace(conversionResult.StdOut))
                {
                    info += "\nUSD Converter Output:\n";
                    info += conversionResult.StdOut.Trim();
                }

                DA.SetData(0, true);
                DA.SetData(1, info);
            }
            catch (Exception ex)
            {
                // Reports a short error message on the canvas, while the Info output also carries
                // the stack trace.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export failed: " + ex.Message);
                DA.SetData(0, false);
                DA.SetData(1, "Export Error: " + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the preview text: a VALID or INVALID header, counts and physics settings, then
        /// either the issue list or a next-step hint. A null error list counts as having no errors.
        /// </summary>
        private static string BuildPreviewInfo(
            RobotAssembly assembly,
            string exportPath,
            List<string> validationErrors,
            int physicsFps,
            int solverPositionIterations,
            double restitutionCap)
        {
            bool hasErrors = validationErrors != null && validationErrors.Count > 0;
            string info = hasErrors
                ? "INVALID - export is blocked:\n"
                : "VALID - ready to export:\n";

            info += $"  Links: {assembly.Links.Count}\n";
            info += $"  Joints: {assembly.GetEffectiveJoints().Count}\n";
            info += $"  Mimic Joints: {assembly.MimicJoints.Count}\n";
            info += $"  Sensors: {assembly.Sensors.Count}\n";
            info += $"  Collision Filters: {assembly.CollisionFilters.Count}\n";
            info += "\nPhysics Settings:\n";
            info += $"  Physics FPS: {physicsFps}\n";
            info += $"  Solver Position Iterations: {solverPositionIterations}\n";
            info += $"  Restitution Cap: {restitutionCap:F2}\n";

            if (hasErrors)
            {
                info += "\nIssues:\n";
                foreach (string err in validationErrors)
                {
                    info += err + "\n";
                }
            }
            else if (string.IsNullOrEmpty(exportPath))
            {
                // Reached only for a valid assembly with no export path, so the hint asks for both
                // the path and Export.
                info += "\nProvide export_path and set export=True to generate USDA/USD";
            }
            else
            {
                info += "\nSet export=True to generate USDA/USD";
            }

            return info;
        }
        
        protected override System.Drawing.Bitmap Icon => Icons.Export;
        public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.primary;
        /// <summary>
        /// Grasshopper uses this fixed GUID to identify the component in saved definitions, so it
        /// must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ec1ba689-dbe7-43ed-9b63-0f6da8444e74");
    }
}
