/*
 * Outputs a named sensor preset from SensorTypeDatabase, unmodified, together with a text summary.
 * The selected name is held in _selectedType. It is changed through the right-click menu via
 * OnSelectType, stored and restored by Write and Read, and looked up in SolveInstance on each
 * solve. The component has no inputs, so the menu selection alone decides what it outputs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    /// <summary>
    /// Grasshopper component for selecting predefined sensor types
    /// </summary>
    public class SensorTypeComponent : GH_Component
    {
        /// <summary>
        /// Preset name looked up in SensorTypeDatabase; this default has to exist there, or a
        /// freshly placed component shows an error until the user picks another type.
        /// </summary>
        private string _selectedType = "camera_rgb";

        public SensorTypeComponent()
            : base(
                "Sensor Type Library",
                "SensorType",
                "Select a sensor type with pre-configured frequency, FOV, range, and resolution.\nRight-click to select sensor type from the list.",
                "Armature",
                "USD Export")
        {
        }

        /// <summary>
        /// With no inputs registered, the outputs depend only on _selectedType.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs needed - all configuration from list
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is the preset object for a downstream Sensor component; output 1 is the
            // readable summary.
            pManager.AddGenericParameter("Sensor Type Config", "Config", "Sensor type configuration (connect to Sensor component)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Sensor type information", GH_ParamAccess.item);
        }

        /// <summary>
        /// Adds eight category submenus, each filled with that category's preset names and
        /// descriptions; a category with no presets yields an empty submenu. The entry matching
        /// _selectedType is checked, and each entry's Tag carries the name for OnSelectType.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Camera RGB
            var rgbMenu = Menu_AppendItem(menu, "RGB Cameras");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.CameraRgb))
            {
                // Fetched only for the label's description, which is read without a null check, so
                // every name the category listing returns must also resolve here.
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                rgbMenu.DropDownItems.Add(item);
            }

            // Camera Depth
            var depthMenu = Menu_AppendItem(menu, "Depth Cameras");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.CameraDepth))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                depthMenu.DropDownItems.Add(item);
            }

            // Camera Semantic
            var semanticMenu = Menu_AppendItem(menu, "Semantic Cameras");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.CameraSemantic))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                semanticMenu.DropDownItems.Add(item);
            }

            // 2D Lidar
            var lidar2dMenu = Menu_AppendItem(menu, "2D Lidars");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.Lidar2D))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                lidar2dMenu.DropDownItems.Add(item);
            }

            // 3D Lidar
            var lidar3dMenu = Menu_AppendItem(menu, "3D Lidars");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.Lidar3D))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                lidar3dMenu.DropDownItems.Add(item);
            }

            // IMU
            var imuMenu = Menu_AppendItem(menu, "IMUs");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.IMU))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                imuMenu.DropDownItems.Add(item);
            }

            // Contact Sensors
            var contactMenu = Menu_AppendItem(menu, "Contact Sensors");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.ContactSensor))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                contactMenu.DropDownItems.Add(item);
            }

            // Force/Torque Sensors
            var ftMenu = Menu_AppendItem(menu, "Force/Torque Sensors");
            foreach (var typeName in SensorTypeDatabase.GetSensorTypeNamesByType(SensorType.ForceTorque))
            {
                var config = SensorTypeDatabase.GetSensorType(typeName);
                var item = new ToolStripMenuItem($"{typeName} - {config.Description}")
                {
                    Checked = _selectedType == typeName,
                    Tag = typeName
                };
                item.Click += OnSelectType;
                ftMenu.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Ignores senders without a string Tag; otherwise stores the chosen name and expires the
        /// solution so SolveInstance rebuilds the outputs for it.
        /// </summary>
        private void OnSelectType(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            var typeName = item?.Tag as string;
            if (typeName != null)
            {
                _selectedType = typeName;
                ExpireSolution(true);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Uses a key distinct from the joint component's, and writes it before the base state
            // so the selection persists with the definition.
            writer.SetString("SelectedSensorType", _selectedType);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A file lacking the key keeps the camera_rgb default.
            if (reader.ItemExists("SelectedSensorType"))
            {
                _selectedType = reader.GetString("SelectedSensorType");
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get configuration from type library
            var config = SensorTypeDatabase.GetSensorType(_selectedType);
            // An unknown name, such as one loaded from a file that the database does not list,
            // ends the solve with an error and sets no outputs.
            if (config == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Sensor type '{_selectedType}' not found. Right-click to select a valid type.");
                return;
            }

            // Build info string
            string info = $"Sensor Type: {config.Name}\n";
            info += $"  Category: {config.SensorType}\n";
            info += $"  {config.Description}\n\n";
            info += "Properties:\n";
            // F0 drops decimals with rounding, so 29.97 Hz prints as 30 Hz.
            info += $"  Frequency: {config.Frequency:F0} Hz\n";

            // Only the three camera and two lidar categories report field of view and range; IMU,
            // contact and force/torque presets show frequency alone.
            if (config.SensorType == SensorType.CameraRgb ||
                config.SensorType == SensorType.CameraDepth ||
                config.SensorType == SensorType.CameraSemantic ||
                config.SensorType == SensorType.Lidar2D ||
                config.SensorType == SensorType.Lidar3D)
            {
                // FOV prints as whole degrees (69.4 becomes 69) and range to one decimal (12.34
                // becomes 12.3).
                info += $"  FOV: {config.Fov:F0} degrees\n";
                info += $"  Max Range: {config.MaxRange:F1} m\n";
                // The resolution line appears only when both dimensions are positive, so a preset
                // with a width of 640 and a height of 0 omits it.
                if (config.ResolutionWidth > 0 && config.ResolutionHeight > 0)
                {
                    info += $"  Resolution: {config.ResolutionWidth} x {config.ResolutionHeight}\n";
                }
            }

            // Message shows the selected name beneath the component on the canvas.
            Message = _selectedType;
            // The preset goes out exactly as the database returned it, since no field is changed
            // in this method.
            DA.SetData(0, config);
            DA.SetData(1, info);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Icons.SensorType;
        /// <summary>
        /// Saved definitions refer to this component type by the GUID, so it must stay constant for
        /// existing files to load it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C7B2558F-2FCD-44A5-981D-795D1C05AD68");
    }
}
