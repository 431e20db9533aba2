/*
 * Turns a RobotAssembly into a package that a separate converter process reads, then runs that
 * process to produce a USD or URDF file. ValidateResolvableAssembly checks names, meshes and
 * cross-references and returns readable error lines. BuildExportData writes two OBJ files per link
 * into meshesDir and returns a nested dictionary of joints, links, sensors, mimic joints,
 * collision filters and frames; its mesh paths are relative to the folder of jsonPath.
 * RunConversion is given that same jsonPath and an output path, which ResolveExportFilePath can
 * derive from a folder or a bare name. It starts a bundled frozen converter or a Python script and
 * reports through ConversionResult, which BuildFailureMessage formats. BuildExportData throws
 * partway through writing files when a link mesh is missing, and the validator reports that case
 * as an error line instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Grasshopper.Kernel.Types;
using Rhino;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// What the export components share: assembly validation, the JSON package
    /// (with OBJ meshes) and running the converter that turns it into USD or URDF.
    /// </summary>
    internal static class RobotExportShared
    {
        /// <summary>Which converter to run: a frozen build, else the Python script next to the plug-in.</summary>
        public sealed class ConverterSpec
        {
            /// <summary>
            /// File name searched for next to this assembly, then in the application base
            /// directory; when found, no Python interpreter is needed.
            /// </summary>
            public string FrozenExeName { get; set; }
            /// <summary>
            /// Script file name searched for in four places by ResolveConverterScriptPath; used
            /// only when no frozen build is found.
            /// </summary>
            public string ScriptName { get; set; }
            /// <summary>
            /// Companion file that must sit beside the script; null turns that check off.
            /// </summary>
            public string RequiredSiblingLib { get; set; }
            /// <summary>
            /// Command-line flag written unquoted in front of the quoted output path.
            /// </summary>
            public string OutputFlag { get; set; }
            /// <summary>
            /// Prefix for every error and status message, so one spec's text reads the same
            /// everywhere.
            /// </summary>
            public string Label { get; set; }
        }

        /// <summary>
        /// Success is set only after the process exits with code 0 and the output file exists with
        /// a non-zero length.
        /// </summary>
        public sealed class ConversionResult
        {
            public bool Success { get; set; }
            public string StdOut { get; set; }
            public string StdErr { get; set; }
            public string Error { get; set; }
            /// <summary>
            /// Stays null when the process never started, threw, or was killed on timeout; it is
            /// set only after a normal exit.
            /// </summary>
            public int? ExitCode { get; set; }
        }

        // Shown when the USD converter needs an interpreter but none can be found,
        // so users get an actionable fix instead of a raw Win32 error.
        private const string PythonSetupHelp =
            "No Python interpreter found. The exporter needs Python 3.8+ with the 'usd-core' package:\n" +
            "  1. Install Python from https://www.python.org/downloads/ (check 'Add python.exe to PATH').\n" +
            "  2. In a Command Prompt run: pip install usd-core\n" +
            "  3. Restart Rhino and re-run the export.\n" +
            "To force a specific interpreter, set the ROBOT_EXPORTER_PYTHON environment variable " +
            "to the full path of python.exe.";

        /// <summary>
        /// Builds the whole export package and, as a side effect, creates meshesDir and writes a
        /// visual and a collision OBJ for each non-null link. Joint, sensor and link export names
        /// are made unique within this one call, and the original names are kept beside them. A
        /// link with missing mesh data makes WriteMeshObj throw InvalidDataException after earlier
        /// links' files may already be written.
        /// </summary>
        public static Dictionary<string, object> BuildExportData(
            RobotAssembly assembly,
            string robotName,
            string simReadyProfile,
            int physicsFps,
            int solverPositionIterations,
            double restitutionCap,
            string jsonPath,
            string assetsRoot,
            string meshesDir,
            string robotExportFolder)
        {
            // The Motor reset below is made on these Clone results rather than on the objects
            // GetEffectiveJoints returned; null joints are dropped before cloning.
            var exportJoints = assembly.GetEffectiveJoints()
                .Where(j => j != null)
                .Select(j => j.Clone())
                .ToList();

            // One mimic per target joint name, matched case-insensitively; when two mimics target
            // "Finger" and "finger", the first in list order is kept.
            var mimicByTarget = assembly.MimicJoints
                .Where(m => m != null && !string.IsNullOrWhiteSpace(m.TargetJoint))
                .GroupBy(m => m.TargetJoint, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (RobotJoint joint in exportJoints)
            {
                // A mimicked target loses its motor unless the mimic allows it. With Motor null,
                // the entry below gets motor = null, and the max_velocity and joint_friction
                // fallbacks to the motor's values are skipped.
                if (joint != null &&
                    !string.IsNullOrWhiteSpace(joint.Name) &&
                    mimicByTarget.TryGetValue(joint.Name, out MimicJoint mimic) &&
                    !mimic.AllowTargetMotor)
                {
                    joint.Motor = null;
                }
            }

            // Joints and sensors keep separate sets, so a joint and a sensor may share an export
            // name; the sets fill in the order the Select lambdas run during ToList.
            var usedJointExportNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var usedSensorExportNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Optional values are sent as null rather than as zero, so the converter can tell an
            // unset value from a set one.
            var exportData = new Dictionary<string, object>
            {
                ["robot_name"] = robotName,
                ["robot_type"] = string.IsNullOrWhiteSpace(assembly.RobotType) ? null : assembly.RobotType,
                ["simready_profile"] = simReadyProfile,
                ["rhino_units"] = GetRhinoUnitsToken(),

                ["physics_settings"] = new Dictionary<string, object>
                {
                    ["time_steps_per_second"] = physicsFps,
                    ["solver_position_iteration_count"] = solverPositionIterations,
                    ["restitution_cap"] = restitutionCap
                },

                ["joints"] = exportJoints.Select(j =>
                {
                    // Original name goes to "name" and the sanitized token to "export_name".
                    // Example: "Arm Joint 1" becomes "Arm_Joint_1", and a second joint with the
                    // same name becomes "Arm_Joint_1_2".
                    string exportJointName = MakeUniqueName(SanitizePrimToken(j.Name, "joint"), usedJointExportNames);
                    // pose and calibration_offset become null within 1e-9 of zero. max_velocity
                    // prefers the joint's own positive value, then the motor's: joint 0 with motor
                    // 3.0 gives 3.0, and both 0 gives null. drive_safety is emitted only when
                    // HasAnyLimit, and each of its limits is null when non-positive or NaN.
                    var entry = new Dictionary<string, object>
                        {
                            ["type"] = "joint",
                            ["name"] = j.Name,
                            ["export_name"] = exportJointName,
                            ["joint_type"] = j.JointType.ToString().ToLower(),
                            ["parent"] = j.ParentLink,
                            ["child"] = j.ChildLink,
                            ["origin"] = j.Origin,
                            ["axis"] = j.Axis,
                            ["pose"] = Math.Abs(j.PoseValue) > 1e-9 ? j.PoseValue : (double?)null,
                            ["calibration_offset"] = Math.Abs(j.CalibrationOffset) > 1e-9 ? j.CalibrationOffset : (double?)null,
                            ["home_position"] = j.HomePosition,
                            ["motor"] = j.Motor != null ? new
                            {
                                name = j.Motor.Name,
                                motor_type = j.Motor.MotorType.ToString().ToLower(),
                                max_force = j.Motor.MaxForce,
                                stiffness = j.Motor.Stiffness,
                                damping = j.Motor.Damping,
                                max_velocity = j.Motor.MaxVelocity,
                                joint_friction = j.Motor.JointFriction
                            } : null,
                            ["transmission"] = j.Transmission != null ? new
                            {
                                name = j.Transmission.Name,
                                ratio = j.Transmission.Ratio,
                                efficiency = j.Transmission.Efficiency,
                                reflected_inertia = j.Transmission.ReflectedInertia,
                                backlash = j.Transmission.Backlash
                            } : null,
                            ["drive_safety"] = j.Safety != null && j.Safety.HasAnyLimit ? new
                            {
                                max_acceleration = j.Safety.MaxAcceleration > 0 ? (object)j.Safety.MaxAcceleration : null,
                                max_jerk = j.Safety.MaxJerk > 0 ? (object)j.Safety.MaxJerk : null,
                                soft_lower_limit = double.IsNaN(j.Safety.SoftLowerLimit) ? (object)null : j.Safety.SoftLowerLimit,
                                soft_upper_limit = double.IsNaN(j.Safety.SoftUpperLimit) ? (object)null : j.Safety.SoftUpperLimit,
                                emergency_stop_torque = j.Safety.EmergencyStopTorque > 0 ? (object)j.Safety.EmergencyStopTorque : null
                            } : null,
                            ["stiffness"] = j.Stiffness,
                            ["damping"] = j.Damping,
                            ["max_force"] = j.MaxForce,
                            ["max_velocity"] = j.MaxVelocity > 0 ? (object)j.MaxVelocity : (j.Motor != null && j.Motor.MaxVelocity > 0 ? (object)j.Motor.MaxVelocity : null),
                            ["joint_friction"] = j.JointFriction > 0 ? (object)j.JointFriction : (j.Motor != null && j.Motor.JointFriction > 0 ? (object)j.Motor.JointFriction : null)
                        };

                    // Limit keys are left out entirely, not set to null, for joints without
                    // limits.
                    if (j.HasLimits)
                    {
                        entry["lower_limit"] = j.LowerLimit;
                        entry["upper_limit"] = j.UpperLimit;
                    }

                    return entry;
                }).ToList(),

                ["mimic_joints"] = assembly.MimicJoints.Select(m => new Dictionary<string, object>
                {
                    ["name"] = m.Name,
                    ["target_joint"] = m.TargetJoint,
                    ["reference_joint"] = m.ReferenceJoint,
                    ["gearing"] = m.Gearing,
                    ["offset"] = m.Offset,
                    ["allow_target_motor"] = m.AllowTargetMotor
                }).ToList(),

                ["sensors"] = assembly.Sensors.Select(s =>
                {
                    // Same scheme as joints, with "sensor" standing in when the name sanitizes to
                    // nothing.
                    string exportSensorName = MakeUniqueName(SanitizePrimToken(s.Name, "sensor"), usedSensorExportNames);
                    return new Dictionary<string, object>
                    {
                        ["type"] = "sensor",
                        ["name"] = s.Name,
                        ["export_name"] = exportSensorName,
                        ["sensor_type"] = GetCanonicalSensorTypeToken(s.SensorType),
                        ["parent_link"] = s.ParentLink,
                        ["camera_forward"] = s.CameraForward,
                        ["transform"] = new
                        {
                            position = s.Transform?.Position,
                            rotation_matrix = s.Transform?.RotationMatrix
                        },
                        ["frequency"] = s.Frequency,
                        ["fov"] = s.Fov,
                        ["max_range"] = s.MaxRange,
                        ["resolution"] = s.Resolution,
                        ["parameters"] = s.Parameters
                    };
                }).ToList(),

                // Pair form so the filter survives converters that de-dupe by first
                // element (the robot usually has several self-collision pairs).
                ["collision_filter"] = assembly.CollisionFilters.Count > 0 ? new
                {
                    pairs = BuildFilteredPairs(assembly.CollisionFilters)
                } : null,

                ["named_frames"] = assembly.NamedFrames != null && assembly.NamedFrames.Count > 0 ? assembly.NamedFrames.Select(f => new Dictionary<string, object>
                {
                    ["name"] = f.Name,
                    ["parent_link"] = f.ParentLink,
                    ["role"] = f.Role,
                    ["position"] = f.Position,
                    ["rotation_matrix"] = f.RotationMatrix
                }).ToList() : null
            };

            // Must exist before BuildLinksExportData, which writes the OBJ files straight into it.
            Directory.CreateDirectory(meshesDir);

            // Links are added after the initializer because building them writes files. The assets
            // root is relative to the robot folder: folder C:\out\Robot with assets
            // C:\out\Robot\assets gives "assets".
            exportData["links"] = BuildLinksExportData(assembly, jsonPath, assetsRoot, meshesDir);
            exportData["assets"] = new Dictionary<string, object>
            {
                ["root"] = ToRelativePath(robotExportFolder, assetsRoot),
                ["mesh_format"] = "obj"
            };

            return exportData;
        }

        /// <summary>
        /// Finds a Python interpreter, or null if none exists. Resolution order:
        /// 1. ROBOT_EXPORTER_PYTHON / PYTHON environment variable (explicit override)
        /// 2. 'python' / 'python.exe' resolved from PATH
        /// 3. python.org per-user installs (%LOCALAPPDATA%\Programs\Python\Python3*)
        /// 4. The legacy hard-coded Visual Studio path (last resort, may not exist)
        /// </summary>
        private static string ResolvePythonExecutable()
        {
            // A variable is used only when it names an existing file; a blank or stale value falls
            // through to the next source.
            foreach (string name in new[] { "ROBOT_EXPORTER_PYTHON", "PYTHON" })
            {
                string configured = Environment.GetEnvironmentVariable(name);
                if (!string.IsNullOrWhiteSpace(configured) && File.Exists(configured))
                {
                    return configured;
                }
            }

            // Note: Windows ships a WindowsApps app-execution-alias shim at
            // %LOCALAPPDATA%\Microsoft\WindowsApps, which can hold a *zero-byte*
            // python.exe. File.Exists passes, but actually starting it fails with a
            // Win32 STATUS error instead of running Python. PATH resolution below
            // skips any WindowsApps candidate.
            foreach (string name in new[] { "python.exe", "python3.exe", "python", "python3" })
            {
                // Names are tried in this order across the whole PATH, so python.exe in any
                // directory wins over python3.exe.
                string found = FindOnPath(name);
                if (found != null)
                {
                    return found;
                }
            }

            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrWhiteSpace(localAppData))
            {
                string programsDir = Path.Combine(localAppData, "Programs", "Python");
                if (Directory.Exists(programsDir))
                {
                    // Ordering is by string, character by character: Python311 sorts above
                    // Python310, and Python39 sorts above Python312. The first folder that really
                    // contains python.exe is taken.
                    string candidate = Directory.GetDirectories(programsDir, "Python3*")
                        .OrderByDescending(d => d, StringComparer.OrdinalIgnoreCase)
                        .Select(d => Path.Combine(d, "python.exe"))
                        .FirstOrDefault(File.Exists);
                    if (candidate != null)
                    {
                        return candidate;
                    }
                }
            }

            // Final fixed location; a null return makes RunConversion fail with PythonSetupHelp
            // and start no process.
            const string legacyDefault = @"C:\Program Files (x86)\Microsoft Visual Studio\Shared\Python37_64\python.exe";
            return File.Exists(legacyDefault) ? legacyDefault : null;
        }

        /// <summary>
        /// Looks for a bare executable name on the PATH, skipping WindowsApps
        /// app-execution-alias entries (these can be zero-byte Win32 STATUS stubs).
        /// Returns null when no usable instance exists.
        /// </summary>
        private static string FindOnPath(string executableName)
        {
            // With PATH unset this yields one empty entry, which is skipped, so the result is
            // null.
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string dir in path.Split(Path.PathSeparator))
            {
                // Any directory whose path contains "WindowsApps" anywhere is skipped, not only
                // the alias folder itself.
                if (string.IsNullOrWhiteSpace(dir) ||
                    dir.IndexOf("WindowsApps", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }
                try
                {
                    // Entries are trimmed only after the blank check; Path.Combine can throw
                    // ArgumentException on characters invalid in a path, which the catch below
                    // absorbs.
                    string candidate = Path.Combine(dir.Trim(), executableName);
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
                catch (ArgumentException)
                {
                    // Skip malformed PATH entries.
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the frozen converter (spec.FrozenExeName) bundled with the
        /// plugin. It bundles its own Python and libraries, so it doesn't need a separate
        /// Python interpreter to be installed. Returns null if absent.
        /// </summary>
        private static string ResolveFrozenConverterPath(ConverterSpec spec)
        {
            // The assembly's own folder is tried before the host's base directory, so a copy
            // beside the plug-in wins.
            string assemblyDir = Path.GetDirectoryName(typeof(RobotExportShared).Assembly.Location)
                                 ?? string.Empty;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            return new[]
            {
                Path.Combine(assemblyDir, spec.FrozenExeName),
                Path.Combine(baseDir, spec.FrozenExeName)
            }.FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Picks an executable and arguments, runs the converter with redirected output and a time
        /// limit, and then checks the output file. Every failure returns rather than throws: the
        /// Error text is set, and StdOut, StdErr and ExitCode are kept where they were reached.
        /// </summary>
        public static ConversionResult RunConversion(ConverterSpec spec, string jsonPath, string outputPath, string robotName)
        {
            // Success stays false on every early return below; only the final checks set it.
            ConversionResult result = new ConversionResult { Success = false };

            string exePath;
            string arguments;
            string workingDir;

            // Preferred path: the frozen converter, which bundles its own Python and libraries.
            string frozenConverter = ResolveFrozenConverterPath(spec);
            // The frozen build runs with the converter arguments directly and from its own folder.
            if (frozenConverter != null)
            {
                exePath = frozenConverter;
                arguments = BuildConverterArguments(spec, jsonPath, outputPath, robotName);
                workingDir = Path.GetDirectoryName(frozenConverter);
            }
            else
            {
                // Fallback for source/dev runs: locate a Python interpreter and run the
                // Python converter script. The default interpreter path is best-effort
                // and may not exist on the machine; fail gracefully if so.
                string pythonExecutable = ResolvePythonExecutable();
                if (pythonExecutable == null)
                {
                    result.Error = PythonSetupHelp;
                    return result;
                }

                // The script is run from its own directory, which the sibling-library check below
                // also relies on.
                string converterScriptPath = ResolveConverterScriptPath(spec);
                if (string.IsNullOrWhiteSpace(converterScriptPath) || !File.Exists(converterScriptPath))
                {
                    // Names both candidates, since neither the frozen build nor the script was
                    // found.
                    result.Error = $"{spec.Label} converter not found (expected '{spec.FrozenExeName}' or '{spec.ScriptName}').";
                    return result;
                }

                // The converter imports spec.RequiredSiblingLib from the same directory; a
                // missing companion file would otherwise only surface as a Python
                // traceback after a slow interpreter startup, so check it here.
                string siblingLibPath = spec.RequiredSiblingLib == null ? null : Path.Combine(
                    Path.GetDirectoryName(converterScriptPath),
                    spec.RequiredSiblingLib);
                if (siblingLibPath != null && !File.Exists(siblingLibPath))
                {
                    result.Error = spec.Label + " exporter library not found next to converter script: " + siblingLibPath;
                    return result;
                }

                exePath = pythonExecutable;
                arguments = BuildPythonArguments(spec, converterScriptPath, jsonPath, outputPath, robotName);
                workingDir = Path.GetDirectoryName(converterScriptPath);
            }

            // Redirecting output requires UseShellExecute false; CreateNoWindow keeps a console
            // window from opening inside the host.
            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = arguments,
                WorkingDirectory = workingDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            try
            {
                // 180000 ms is 180 seconds, shown as "180 seconds" in the timeout message.
                const int timeoutMilliseconds = 180000;
                using (var process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();

                    // Both streams are drained asynchronously before waiting, so a child filling a
                    // pipe buffer cannot block while this thread waits for it to exit.
                    var stdoutTask = process.StandardOutput.ReadToEndAsync();
                    var stderrTask = process.StandardError.ReadToEndAsync();

                    // On timeout the process is killed and whatever output it produced is still
                    // returned, with ExitCode left null.
                    if (!process.WaitForExit(timeoutMilliseconds))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch
                        {
                            // Ignore kill failures; process may already be exiting.
                        }

                        // Killing closes the pipes, which lets both read tasks finish.
                        Task.WaitAll(stdoutTask, stderrTask);
                        result.StdOut = stdoutTask.Result;
                        result.StdErr = stderrTask.Result;
                        result.Error = $"{spec.Label} conversion timed out after {timeoutMilliseconds / 1000} seconds.";
                        return result;
                    }

                    // Output is collected on every normal exit, so success results carry the
                    // converter's log too.
                    Task.WaitAll(stdoutTask, stderrTask);
                    result.StdOut = stdoutTask.Result;
                    result.StdErr = stderrTask.Result;
                    result.ExitCode = process.ExitCode;

                    if (process.ExitCode != 0)
                    {
                        string message = $"{spec.Label} conversion process exited with code {process.ExitCode}.";
                        // A raw pxr ImportError here means plain `python` resolved to a
                        // Python without the USD SDK (e.g. not first on PATH). Make
                        // the fix explicit instead of leaving a bare traceback.
                        // Only the "interpreter has no USD" misconfiguration is
                        // actionable; the frozen converter has no Python to install.
                        string stderr = result.StdErr ?? string.Empty;
                        // The pip hint is added only when the script path was used and stderr
                        // mentions a missing module or usd-core; otherwise the message gives only
                        // the exit code.
                        if (frozenConverter == null &&
                            (stderr.IndexOf("No module named", StringComparison.OrdinalIgnoreCase) >= 0
                             || stderr.IndexOf("usd-core", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            message += "\nThe Python interpreter (" + exePath +
                                       ") is missing the USD library.\n" +
                                       "Fix: open a Command Prompt and run:\n" +
                                       "  \"" + exePath + "\" -m pip install usd-core";
                        }
                        result.Error = message;
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers a failed Start, such as an executable that cannot be launched, as well as
                // any stream or wait error.
                result.Error = "Failed to run " + spec.Label + " conversion process: " + ex.Message;
                return result;
            }

            // Exit code 0 alone is not trusted; the output file must exist and have a length above
            // zero.
            if (!File.Exists(outputPath))
            {
                result.Error = spec.Label + " file was not created: " + outputPath;
                return result;
            }

            FileInfo outputFileInfo = new FileInfo(outputPath);
            if (outputFileInfo.Length <= 0)
            {
                result.Error = spec.Label + " file is empty: " + outputPath;
                return result;
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Builds a multi-line report: the four paths always, then Error, Exit Code, STDOUT and
        /// STDERR sections only when each has content. Each section is trimmed and preceded by a
        /// blank line, and the final TrimEnd drops the trailing newline.
        /// </summary>
        public static string BuildFailureMessage(
            ConverterSpec spec,
            string jsonPath,
            string assetsRoot,
            string meshesDir,
            string outputPath,
            ConversionResult conversionResult)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine(spec.Label + " conversion failed.");
            message.AppendLine();
            message.AppendLine("JSON: " + jsonPath);
            message.AppendLine("Assets: " + assetsRoot);
            message.AppendLine("Meshes: " + meshesDir);
            message.AppendLine(spec.Label + ": " + outputPath);

            if (!string.IsNullOrWhiteSpace(conversionResult.Error))
            {
                message.AppendLine();
                message.AppendLine("Error:");
                message.AppendLine(conversionResult.Error.Trim());
            }

            if (conversionResult.ExitCode.HasValue)
            {
                message.AppendLine();
                message.AppendLine(string.Format("Exit Code: {0}", conversionResult.ExitCode.Value));
            }

            if (!string.IsNullOrWhiteSpace(conversionResult.StdOut))
            {
                message.AppendLine();
                message.AppendLine("STDOUT:");
                message.AppendLine(conversionResult.StdOut.Trim());
            }

            if (!string.IsNullOrWhiteSpace(conversionResult.StdErr))
            {
                message.AppendLine();
                message.AppendLine("STDERR:");
                message.AppendLine(conversionResult.StdErr.Trim());
            }

            return message.ToString().TrimEnd();
        }

        /// <summary>
        /// Returns the first existing candidate, or null. The last two go up three and four levels
        /// from the base directory: with base C:\a\b\c\d\, the first of them resolves to C:\a\ plus
        /// the script name.
        /// </summary>
        private static string ResolveConverterScriptPath(ConverterSpec spec)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string assemblyDir = Path.GetDirectoryName(typeof(RobotExportShared).Assembly.Location) ?? string.Empty;

            string[] candidates = new[]
            {
                Path.Combine(assemblyDir, spec.ScriptName),
                Path.Combine(baseDirectory, spec.ScriptName),
                Path.GetFullPath(Path.Combine(baseDirectory, @"..\..\..\" + spec.ScriptName)),
                Path.GetFullPath(Path.Combine(baseDirectory, @"..\..\..\..\" + spec.ScriptName))
            };

            return candidates.FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Arguments for `python <script>`: the script path followed by the converter arguments.
        /// </summary>
        private static string BuildPythonArguments(ConverterSpec spec, string converterScript, string jsonPath, string outputPath, string robotName)
        {
            // The script path comes first and is quoted like every other path, so `python script
            // --input-json ...` works with spaces in the path.
            return QuoteArgument(converterScript) + " " + BuildConverterArguments(spec, jsonPath, outputPath, robotName);
        }

        /// <summary>
        /// The converter's argument list (shared by the .exe and python paths).
        /// </summary>
        private static string BuildConverterArguments(ConverterSpec spec, string jsonPath, string outputPath, string robotName)
        {
            // Example result: --input-json "C:\out\robot.json" followed by the OutputFlag and the
            // quoted output path, then --robot-name "Arm" when a name is given.
            var args = new List<string>
            {
                "--input-json", QuoteArgument(jsonPath),
                spec.OutputFlag, QuoteArgument(outputPath)
            };

            // A blank name leaves the flag out entirely; otherwise the name is trimmed before
            // quoting.
            if (!string.IsNullOrWhiteSpace(robotName))
            {
                args.Add("--robot-name");
                args.Add(QuoteArgument(robotName.Trim()));
            }

            return string.Join(" ", args);
        }

        /// <summary>
        /// Wraps a value in quotes using the Windows command-line parsing rules, so the child
        /// process sees the exact original string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // An empty or null value still takes up an argument slot as "".
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }

            // Backslashes are literal except before a quote, so double those runs
            // (including a trailing run before the closing quote) and escape quotes.
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A run of backslashes before a quote is doubled and one more is added to escape
                // the quote. Example: a\"b becomes "a\\\"b"; backslashes before ordinary
                // characters stay as they are.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they do not escape the closing quote. Example:
            // C:\dir\ becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Maps the active document's model units to a short token. Without an active document the
        /// result is "m", and unit systems other than the five listed also fall back to "m".
        /// </summary>
        private static string GetRhinoUnitsToken()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return "m";
            }

            switch (doc.ModelUnitSystem)
            {
                case Rhino.UnitSystem.Meters:
                    return "m";
                case Rhino.UnitSystem.Millimeters:
                    return "mm";
                case Rhino.UnitSystem.Centimeters:
                    return "cm";
                case Rhino.UnitSystem.Inches:
                    return "in";
                case Rhino.UnitSystem.Feet:
                    return "ft";
                default:
                    return "m";
            }
        }

        /// <summary>
        /// Collects every problem rather than stopping at the first; an empty list means the
        /// assembly passed. Each message starts with "- " so the lines can be joined into a
        /// bulleted report.
        /// </summary>
        public static List<string> ValidateResolvableAssembly(RobotAssembly assembly)
        {
            List<string> errors = new List<string>();

            // All name lookups ignore case, so "Base" and "base" count as duplicates and either
            // spelling resolves.
            HashSet<string> linkNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> duplicateLinkNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> jointNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> duplicateJointNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (assembly == null)
            {
                errors.Add("- Assembly is null");
                return errors;
            }

            if (assembly.Links == null || assembly.Links.Count == 0)
            {
                errors.Add("- No links provided");
            }

            for (int i = 0; i < assembly.Links.Count; i++)
            {
                var link = assembly.Links[i];
                if (link == null)
                {
                    errors.Add($"- Link[{i}] is null");
                    continue;
                }

                // Unnamed links never enter linkNames, so any joint, sensor or filter pointing at
                // them also gets a not-found error.
                if (string.IsNullOrWhiteSpace(link.Name))
                {
                    errors.Add($"- Link[{i}] is missing a name");
                    continue;
                }

                // Add returns false on a repeat; each duplicated name is reported once, after the
                // loop, however many copies exist.
                if (!linkNames.Add(link.Name))
                {
                    duplicateLinkNames.Add(link.Name);
                }

                // Both meshes need at least one vertex and one face; index ranges are checked
                // later, only when OBJ files are written.
                if (link.VisualMesh == null || link.VisualMesh.Vertices == null || link.VisualMesh.Vertices.Count == 0
                    || link.VisualMesh.Faces == null || link.VisualMesh.Faces.Count == 0)
                {
                    errors.Add($"- Link '{link.Name}' has invalid visual mesh");
                }

                if (link.CollisionMesh == null || link.CollisionMesh.Vertices == null || link.CollisionMesh.Vertices.Count == 0
                    || link.CollisionMesh.Faces == null || link.CollisionMesh.Faces.Count == 0)
                {
                    errors.Add($"- Link '{link.Name}' has invalid collision mesh");
                }
            }

            foreach (string dup in duplicateLinkNames)
            {
                errors.Add($"- Duplicate link name '{dup}' (joints/collision filters resolve by link name)");
            }

            // Validates the same effective joint list that BuildExportData exports.
            var effectiveJoints = assembly.GetEffectiveJoints();
            for (int i = 0; i < effectiveJoints.Count; i++)
            {
                var joint = effectiveJoints[i];
                if (joint == null)
                {
                    errors.Add($"- Joint[{i}] is null");
                    continue;
                }

                // Link references are checked before the name, so an unnamed joint still reports
                // broken links, shown with an empty name.
                if (string.IsNullOrWhiteSpace(joint.ParentLink) || !linkNames.Contains(joint.ParentLink))
                {
                    errors.Add($"- Joint '{joint.Name}' parent link not found: '{joint.ParentLink}'");
                }

                if (string.IsNullOrWhiteSpace(joint.ChildLink) || !linkNames.Contains(joint.ChildLink))
                {
                    errors.Add($"- Joint '{joint.Name}' child link not found: '{joint.ChildLink}'");
                }

                if (string.IsNullOrWhiteSpace(joint.Name))
                {
                    errors.Add($"- Joint[{i}] is missing a name");
                }
                else
                {
                    if (!jointNames.Add(joint.Name))
                    {
                        duplicateJointNames.Add(joint.Name);
                    }

                    // Example: lower 0.5 and upper 0.5000005 differ by 5e-7, which is within 1e-6,
                    // so a revolute joint without a motor is flagged; adding a motor clears this
                    // check.
                    if (joint.JointType == JointType.Revolute && joint.HasLimits &&
                        Math.Abs(joint.UpperLimit - joint.LowerLimit) <= 1e-6 && joint.Motor == null)
                    {
                        errors.Add($"- Joint '{joint.Name}' is a zero-range revolute without a drive; use FixedJoint instead");
                    }
                }
            }

            // Duplicate joint names are reported only when mimic joints exist.
            if (assembly.MimicJoints.Count > 0)
            {
                foreach (string dup in duplicateJointNames)
                {
                    errors.Add($"- Duplicate joint name '{dup}' (mimic joints resolve by joint name)");
                }
            }

            for (int i = 0; i < assembly.MimicJoints.Count; i++)
            {
                MimicJoint mimic = assembly.MimicJoints[i];
                if (mimic == null)
                {
                    errors.Add($"- MimicJoint[{i}] is null");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(mimic.TargetJoint) || !jointNames.Contains(mimic.TargetJoint))
                {
                    errors.Add($"- Mimic joint[{i}] target joint not found: '{mimic.TargetJoint}'");
                }

                if (string.IsNullOrWhiteSpace(mimic.ReferenceJoint) || !jointNames.Contains(mimic.ReferenceJoint))
                {
                    errors.Add($"- Mimic joint[{i}] reference joint not found: '{mimic.ReferenceJoint}'");
                }

                // When a name is missing, the lookup gives null and only the not-found error above
                // is reported; with duplicate names, the first match is type-checked.
                RobotJoint targetJoint = effectiveJoints.FirstOrDefault(j => j != null &&
                    string.Equals(j.Name, mimic.TargetJoint, StringComparison.OrdinalIgnoreCase));
                RobotJoint referenceJoint = effectiveJoints.FirstOrDefault(j => j != null &&
                    string.Equals(j.Name, mimic.ReferenceJoint, StringComparison.OrdinalIgnoreCase));

                if (targetJoint != null && (targetJoint.JointType != JointType.Revolute || !targetJoint.HasLimits))
                {
                    errors.Add($"- Mimic joint[{i}] target '{mimic.TargetJoint}' must be a revolute joint with limits");
                }

                if (referenceJoint != null && (referenceJoint.JointType != JointType.Revolute || !referenceJoint.HasLimits))
                {
                    errors.Add($"- Mimic joint[{i}] reference '{mimic.ReferenceJoint}' must be a revolute joint with limits");
                }
            }

            for (int i = 0; i < assembly.Sensors.Count; i++)
            {
                RobotSensor sensor = assembly.Sensors[i];
                if (sensor == null)
                {
                    errors.Add($"- Sensor[{i}] is null");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sensor.Name))
                {
                    errors.Add($"- Sensor[{i}] is missing a name");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(sensor.ParentLink) || !linkNames.Contains(sensor.ParentLink))
                {
                    errors.Add($"- Sensor '{sensor.Name}' parent link not found: '{sensor.ParentLink}'");
                }
            }

            // A filter with an unknown link_1 still has its link_2 entries checked; an empty
            // link_2 list skips only those entries.
            for (int i = 0; i < assembly.CollisionFilters.Count; i++)
            {
                CollisionFilter filter = assembly.CollisionFilters[i];
                if (filter == null)
                {
                    errors.Add($"- CollisionFilter[{i}] is null");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(filter.Link1) || !linkNames.Contains(filter.Link1))
                {
                    errors.Add($"- Collision filter[{i}] link_1 not found: '{filter.Link1}'");
                }

                // A filter with no link_2 targets contributes no pairs to the export, so it is
                // reported here.
                if (filter.Link2List == null || filter.Link2List.Count == 0)
                {
                    errors.Add($"- Collision filter[{i}] has no link_2 targets");
                    continue;
                }

                foreach (string link2 in filter.Link2List)
                {
                    if (string.IsNullOrWhiteSpace(link2) || !linkNames.Contains(link2))
                    {
                        errors.Add($"- Collision filter[{i}] link_2 not found: '{link2}'");
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Writes two OBJ files per non-null link and returns one entry per written link, in list
        /// order.
        /// </summary>
        private static List<Dictionary<string, object>> BuildLinksExportData(
            RobotAssembly assembly,
            string exportJsonPath,
            string assetsRoot,
            string meshesDir)
        {
            List<Dictionary<string, object>> linksData = new List<Dictionary<string, object>>();
            string exportDir = Path.GetDirectoryName(exportJsonPath);
            HashSet<string> usedLinkStems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Null links are skipped, but i still counts them, so fallback names follow list
            // position.
            for (int i = 0; i < assembly.Links.Count; i++)
            {
                RobotLink link = assembly.Links[i];
                if (link == null)
                {
                    continue;
                }

                // Example: an unnamed third link becomes "link_3".
                string rawName = string.IsNullOrWhiteSpace(link.Name) ? $"link_{i + 1}" : link.Name;
                // Stems are unique without regard to case: "Arm" then "arm" gives "Arm" and
                // "arm_2", so their OBJ files cannot overwrite each other on a case-insensitive
                // file system.
                string safeBase = MakeUniqueName(SanitizeFileSegment(rawName), usedLinkStems);
                string visualFileName = safeBase + "_visual.obj";
                string collisionFileName = safeBase + "_collision.obj";
                string visualPath = Path.Combine(meshesDir, visualFileName);
                string collisionPath = Path.Combine(meshesDir, collisionFileName);

                WriteMeshObj(link.VisualMesh, visualPath);
                WriteMeshObj(link.CollisionMesh, collisionPath);

                // Vertices and faces are embedded inline as well as written to OBJ. File paths are
                // relative to the JSON's folder with forward slashes: JSON C:\out\r.json and mesh
                // C:\out\meshes\a_visual.obj give "meshes/a_visual.obj".
                Dictionary<string, object> exportLink = new Dictionary<string, object>
                {
                    ["type"] = "link",
                    ["name"] = link.Name,
                    ["export_name"] = safeBase,
                    ["visual_mesh"] = new
                    {
                        vertices = link.VisualMesh?.Vertices,
                        faces = link.VisualMesh?.Faces
                    },
                    ["collision_mesh"] = new
                    {
                        vertices = link.CollisionMesh?.Vertices,
                        faces = link.CollisionMesh?.Faces
                    },
                    ["visual_mesh_file"] = ToRelativePath(exportDir, visualPath),
                    ["collision_mesh_file"] = ToRelativePath(exportDir, collisionPath),
                    ["mass"] = link.Mass,
                    ["mass_is_explicit"] = link.MassIsExplicit,
                    ["volume"] = link.Volume,
                    ["center_of_mass"] = link.CenterOfMass,
                    ["diagonal_inertia"] = link.DiagonalInertia,
                    ["inertia_full"] = link.InertiaFull,
                    ["angular_damping"] = link.AngularDamping > 0 ? (object)link.AngularDamping : null,
                    ["transform"] = link.Transform,
                    ["parent"] = link.Parent,
                    ["static"] = link.IsStatic ? (object)true : null,
                    ["collision_fidelity"] = string.IsNullOrWhiteSpace(link.CollisionFidelity) ? null : link.CollisionFidelity,
                    ["material_properties"] = link.MaterialProperties != null ? new
                    {
                        friction = link.MaterialProperties.Friction,
                        static_friction = link.MaterialProperties.StaticFriction,
                        dynamic_friction = link.MaterialProperties.DynamicFriction,
                        restitution = link.MaterialProperties.Restitution
                    } : null,
                    ["visual_material"] = link.VisualMaterial != null ? new
                    {
                        type = "visual_material",
                        name = link.VisualMaterial.Name,
                        color = link.VisualMaterial.Color,
                        metallic = link.VisualMaterial.Metallic,
                        roughness = link.VisualMaterial.Roughness,
                        opacity = link.VisualMaterial.Opacity
                    } : null
                };

                linksData.Add(exportLink);
            }

            return linksData;
        }
        
        /// <summary>
        /// Validates every face before building any text, so a bad face throws InvalidDataException
        /// and leaves no partial file behind.
        /// </summary>
        private static void WriteMeshObj(MeshData meshData, string outputPath)
        {
            if (meshData == null || meshData.Vertices == null || meshData.Faces == null)
            {
                throw new InvalidDataException($"Mesh data missing for OBJ export: {outputPath}");
            }

            int vertexCount = meshData.Vertices.Count;
            for (int faceIndex = 0; faceIndex < meshData.Faces.Count; faceIndex++)
            {
                int[] face = meshData.Faces[faceIndex];
                if (face == null || face.Length < 3)
                {
                    throw new InvalidDataException($"Mesh face[{faceIndex}] is missing or degenerate: {outputPath}");
                }

                // Example: face {0, 1, 5} on a mesh with 5 vertices has max 5, which is not below
                // 5, so the export stops here.
                int faceMin = face.Min();
                int faceMax = face.Max();
                if (faceMin < 0 || faceMax >= vertexCount)
                {
                    throw new InvalidDataException($"Mesh face[{faceIndex}] has invalid vertex index range [{faceMin}, {faceMax}] for {vertexCount} vertices: {outputPath}");
                }
            }

            StringBuilder sb = new StringBuilder();

            foreach (var vertex in meshData.Vertices)
            {
                if (vertex == null || vertex.Length < 3)
                {
                    continue;
                }

                // Round-trip "R" formatting in the invariant culture keeps full precision and a
                // '.' decimal separator under any system locale.
                sb.Append("v ")
                    .Append(vertex[0].ToString("R", CultureInfo.InvariantCulture)).Append(' ')
                    .Append(vertex[1].ToString("R", CultureInfo.InvariantCulture)).Append(' ')
                    .Append(vertex[2].ToString("R", CultureInfo.InvariantCulture))
                    .AppendLine();
            }

            foreach (var face in meshData.Faces)
            {
                if (face == null || face.Length < 3)
                {
                    continue;
                }

                // Faces with more than three indices are written as one polygon line, not split
                // into triangles.
                sb.Append("f");
                for (int i = 0; i < face.Length; i++)
                {
                    // OBJ is 1-based indexed.
                    sb.Append(' ').Append(face[i] + 1);
                }
                sb.AppendLine();
            }

            File.WriteAllText(outputPath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Computes a relative path by treating fromDirectory as a folder URI; a blank
        /// fromDirectory means the current directory.
        /// </summary>
        private static string ToRelativePath(string fromDirectory, string toPath)
        {
            string fromFull = Path.GetFullPath(string.IsNullOrWhiteSpace(fromDirectory) ? "." : fromDirectory);
            string toFull = Path.GetFullPath(toPath);

            // Without the trailing separator, MakeRelativeUri treats the last folder as a file
            // name and the result gains an extra "../" level.
            if (!fromFull.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !fromFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fromFull += Path.DirectorySeparatorChar;
            }

            Uri fromUri = new Uri(fromFull, UriKind.Absolute);
            Uri toUri = new Uri(toFull, UriKind.Absolute);

            // Unescaping turns %20 and similar back into real characters; slashes are normalized
            // to '/'.
            return Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString())
                .Replace('\\', '/');
        }

        /// <summary>
        /// Spaces and file-name-invalid characters become '_'. Example: "Arm: Left" becomes
        /// "Arm__Left", and blank input becomes "item".
        /// </summary>
        private static string SanitizeFileSegment(string input)
        {
            string candidate = string.IsNullOrWhiteSpace(input) ? "item" : input.Trim();
            candidate = candidate.Replace(' ', '_');
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                candidate = candidate.Replace(c, '_');
            }

            return string.IsNullOrWhiteSpace(candidate) ? "item" : candidate;
        }

        /// <summary>
        /// Reduces a name to letters, digits and single underscores without leading or trailing
        /// underscores. Example: " Left-Arm (2) " becomes "Left_Arm_2".
        /// </summary>
        private static string SanitizePrimToken(string input, string fallback)
        {
            string candidate = string.IsNullOrWhiteSpace(input) ? fallback : input.Trim();
            candidate = Regex.Replace(candidate, "[^A-Za-z0-9_]", "_");
            candidate = Regex.Replace(candidate, "_+", "_").Trim('_');

            // Input made only of symbols, such as "***", sanitizes to an empty string and is
            // replaced by the fallback.
            if (string.IsNullOrWhiteSpace(candidate))
            {
                candidate = fallback;
            }

            // A leading digit gets a '_' prefix: "3dCam" becomes "_3dCam". candidate[0] exists
            // here because the fallback passed in is non-empty.
            if (char.IsDigit(candidate[0]))
            {
                candidate = "_" + candidate;
            }

            return candidate;
        }

        /// <summary>
        /// Listed sensor types map to fixed tokens; any other type is sent as its lowercase enum
        /// name.
        /// </summary>
        private static string GetCanonicalSensorTypeToken(SensorType sensorType)
        {
            switch (sensorType)
            {
                case SensorType.CameraRgb:
                    return "camera_rgb";
                case SensorType.CameraDepth:
                    return "camera_depth";
                case SensorType.CameraSemantic:
                    return "camera_semantic";
                case SensorType.Lidar2D:
                    return "lidar_2d";
                case SensorType.Lidar3D:
                    return "lidar_3d";
                case SensorType.IMU:
                    return "imu";
                case SensorType.ContactSensor:
                    return "contact";
                case SensorType.ForceTorque:
                    return "force_torque";
                default:
                    return sensorType.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Reserves and returns the first free name: with "base" taken it tries "base_2", then
        /// "base_3". A later real name "base_2" would then become "base_2_2".
        /// </summary>
        private static string MakeUniqueName(string baseName, HashSet<string> used)
        {
            string candidate = baseName;
            int suffix = 2;
            while (!used.Add(candidate))
            {
                candidate = baseName + "_" + suffix;
                suffix++;
            }

            return candidate;
        }
        
        /// <summary>
        /// Turns user input into a file path. Blank input gives null. An existing folder, or a path
        /// ending in a separator, gets the cleaned robot name plus defaultExtension. A path without
        /// an extension gets defaultExtension appended. Any other path is returned as typed.
        /// Example: "C:\out\" with robot "My:Bot" and ".usd" gives C:\out\My_Bot.usd.
        /// </summary>
        public static string ResolveExportFilePath(string exportPath, string robotName, string defaultExtension)
        {
            if (string.IsNullOrWhiteSpace(exportPath))
            {
                return null;
            }

            string trimmedPath = exportPath.Trim();
            string cleanedRobotName = string.IsNullOrWhiteSpace(robotName) ? "Robot" : robotName.Trim();

            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                cleanedRobotName = cleanedRobotName.Replace(invalidChar, '_');
            }

            if (string.IsNullOrWhiteSpace(cleanedRobotName))
            {
                cleanedRobotName = "Robot";
            }

            bool endsWithFolderSeparator = trimmedPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                                           trimmedPath.EndsWith(Path.AltDirectorySeparatorChar.ToString());

            if (Directory.Exists(trimmedPath) || endsWithFolderSeparator)
            {
                return Path.Combine(trimmedPath, cleanedRobotName + defaultExtension);
            }

            // Example: "C:\out\arm", when not an existing folder, becomes "C:\out\arm.usd";
            // "C:\out\arm.usda" is kept as is, even with a different extension.
            if (string.IsNullOrWhiteSpace(Path.GetExtension(trimmedPath)))
            {
                return trimmedPath + defaultExtension;
            }

            return trimmedPath;
        }
        
        /// <summary>
        /// Accepts a bare assembly or a Grasshopper object wrapper holding one; any other input,
        /// including a wrapper around another type, gives null.
        /// </summary>
        public static RobotAssembly UnwrapAssembly(object obj)
        {
            if (obj is RobotAssembly direct)
                return direct;
                
            if (obj is GH_ObjectWrapper wrapper)
                return wrapper.Value as RobotAssembly;
                
            return null;
        }
        /// <summary>
        /// Expands each filter into one pair per link_2 entry: link_1 "base" with targets ["a",
        /// "b"] gives ["base","a"] and ["base","b"]. Null filters and null target lists add
        /// nothing.
        /// </summary>
        private static List<string[]> BuildFilteredPairs(List<CollisionFilter> filters)
        {
            var pairs = new List<string[]>();
            foreach (var filter in filters)
            {
                if (filter == null || filter.Link2List == null)
                {
                    continue;
                }
                foreach (string link2 in filter.Link2List)
                {
                    pairs.Add(new[] { filter.Link1, link2 });
                }
            }
            return pairs;
        }
    }
}
