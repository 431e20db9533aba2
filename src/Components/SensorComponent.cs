/*
 * Builds a RobotSensor from a name, a sensor type configuration, a parent link and a plane, and
 * previews the sensor frame in the viewport while the component is selected. SolveInstance resets
 * and then fills the _preview fields, and ClippingBox and DrawViewportWires read them afterwards,
 * so the preview reflects the most recent solve. The preview frame and bounds are recorded before
 * the type and the link are validated, so a solve that fails at those checks still shows the
 * frame. DrawViewportWires then draws a camera frustum, a lidar scan arc or a plain axes triad,
 * chosen by sensor type.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class SensorComponent : GH_Component
    {
        // Preview state (only populated while solving)
        private Plane _previewFrame = Plane.Unset;
        /// <summary>
        /// Wireframe shape from CreateSensorPreviewMesh. It is null when no type configuration was
        /// read or when mesh creation failed.
        /// </summary>
        private Mesh _previewMesh;
        /// <summary>
        /// Set only after a SensorTypeConfig has been unwrapped. While it is false,
        /// DrawViewportWires draws just a single view arrow.
        /// </summary>
        private bool _previewHasConfig;
        private SensorType _previewSensorType;
        /// <summary>
        /// Returned as ClippingBox. It stays empty until a frame has been read.
        /// </summary>
        private BoundingBox _previewBox = BoundingBox.Empty;
        private double _previewAxisLength = 0.25; // meters - length of direction indicators
        /// <summary>
        /// In degrees. The camera preview clamps it to 1–178 and the lidar preview to 1–360.
        /// </summary>
        private double _previewFovDegrees = 60.0;
        private double _previewAspect = 0.75;     // height/width, overridden by resolution if known

        public SensorComponent()
            : base("Sensor",
                   "Sensor",
                   "Create a sensor attached to a robot link.\nUse the Sensor Type Library component to select sensor type.",
                   "Armature",
                   "USD Export")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Sensor name (e.g., 'front_camera', 'base_lidar')", GH_ParamAccess.item);
            pManager.AddGenericParameter("Sensor Type", "Type", "Sensor type configuration from Sensor Type Library component", GH_ParamAccess.item);
            pManager.AddGenericParameter("Parent Link", "Link", "Parent link object (from Link component)", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Sensor Frame", "Frame", "Plane at sensor location (origin = position, Z-axis = sensor/view direction).\nCameras: X-axis = image right; image-up is therefore -Y (right-handed\noptical convention, exported as camera_forward='+z').\nSelect this component to preview the view direction, image-up and FOV\nfrustum (cameras), or the scan arc and spin axis (lidar).", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Sensor", "Sensor", "Sensor object (connect to Assembler)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info", "Sensor information", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reset preview state for this solve
            _previewFrame = Plane.Unset;
            // _previewSensorType and _previewFovDegrees are not reset here. They are read only
            // after _previewHasConfig is set, and that happens in the same step that assigns them.
            _previewBox = BoundingBox.Empty;
            _previewMesh = null;
            _previewHasConfig = false;
            _previewAspect = 0.75;

            string name = null;
            object sensorTypeObj = null;
            object linkObj = null;
            Plane frame = Plane.WorldXY;

            // Get inputs
            if (!DA.GetData(0, ref name) || string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Sensor name required");
                return;
            }

            if (!DA.GetData(1, ref sensorTypeObj))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Sensor type required");
                return;
            }

            if (!DA.GetData(2, ref linkObj))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parent link required");
                return;
            }

            if (!DA.GetData(3, ref frame))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Sensor frame required");
                return;
            }

            // Record the preview frame immediately so the user sees feedback
            // even if sensor-type validation below fails.
            _previewFrame = frame;
            _previewAxisLength = 0.25; // meters - length of direction indicators

            // Viewport bounds: cover the longest direction indicator plus the
            // sensor marker geometry, padded a little so nothing is clipped.
            double boundRadius = _previewAxisLength * 1.5;
            Vector3d boundPad = new Vector3d(boundRadius, boundRadius, boundRadius);
            _previewBox = new BoundingBox(frame.Origin - boundPad, frame.Origin + boundPad);

            // Validate sensor type
            SensorTypeConfig typeConfig = UnwrapSensorTypeConfig(sensorTypeObj);
            if (typeConfig == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Sensor type must be from Sensor Type Library component. Got {DescribeObject(sensorTypeObj)}");
                return;
            }

            _previewHasConfig = true;
            _previewSensorType = typeConfig.SensorType;
            _previewFovDegrees = typeConfig.Fov;
            // Aspect is height over width, so 640 x 480 gives 480/640 = 0.75. A zero or negative
            // dimension keeps the 0.75 set at the start of the solve.
            if (typeConfig.ResolutionWidth > 0 && typeConfig.ResolutionHeight > 0)
            {
                _previewAspect = (double)typeConfig.ResolutionHeight / typeConfig.ResolutionWidth;
            }
            _previewMesh = CreateSensorPreviewMesh(typeConfig.SensorType, frame);
            // Only a valid mesh with valid bounds enlarges the clipping box.
            if (_previewMesh != null && _previewMesh.IsValid)
            {
                BoundingBox meshBounds = _previewMesh.GetBoundingBox(true);
                if (meshBounds.IsValid)
                {
                    _previewBox.Union(meshBounds);
                }
            }

            // Validate parent link
            RobotLink link = UnwrapRobotLink(linkObj);
            // The link is checked after the preview has been built, so an invalid link still
            // leaves the type-specific preview visible.
            if (link == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Invalid parent link object. Expected RobotLink, got {DescribeObject(linkObj)}");
                return;
            }

            RobotSensor sensor = new RobotSensor(name, typeConfig.SensorType);
            // The sensor stores only the parent link's name, not the link object.
            sensor.ParentLink = link.Name;
            sensor.Transform = new SensorTransform(frame);

            // Apply sensor type settings
            sensor.Frequency = typeConfig.Frequency;
            sensor.Fov = typeConfig.Fov;
            sensor.MaxRange = typeConfig.MaxRange;
            // Resolution is copied as given, including zero values. The Info text below omits it
            // in that case.
            sensor.Resolution = new int[] { typeConfig.ResolutionWidth, typeConfig.ResolutionHeight };

            // Build info
            string info = $"Sensor: {name}\n";
            info += $"  Type: {typeConfig.Name} ({typeConfig.SensorType})\n";
            info += $"  Parent Link: {link.Name}\n";
            info += $"  Position: ({frame.Origin.X:F3}, {frame.Origin.Y:F3}, {frame.Origin.Z:F3})\n";
            info += $"  Frequency: {typeConfig.Frequency:F0} Hz\n";

            // For every other sensor type, Info reports only the name, type, parent link, position
            // and frequency.
            if (typeConfig.SensorType == SensorType.CameraRgb ||
                typeConfig.SensorType == SensorType.CameraDepth ||
                typeConfig.SensorType == SensorType.CameraSemantic ||
                typeConfig.SensorType == SensorType.Lidar2D ||
                typeConfig.SensorType == SensorType.Lidar3D)
            {
                info += $"  FOV: {typeConfig.Fov:F1} degrees\n";
                info += $"  Max Range: {typeConfig.MaxRange:F1} m\n";

                if (typeConfig.ResolutionWidth > 0 && typeConfig.ResolutionHeight > 0)
                {
                    info += $"  Resolution: {typeConfig.ResolutionWidth} x {typeConfig.ResolutionHeight}\n";
                }
            }

            DA.SetData(0, sensor);
            DA.SetData(1, info);
        }

        /// <summary>
        /// Simple representative geometry for the sensor preview, drawn in the sensor frame
        /// (origin = position, Z axis = sensor/view direction).
        /// </summary>
        private static Mesh CreateSensorPreviewMesh(SensorType sensorType, Plane frame)
        {
            // Any exception during geometry construction yields null. Callers treat null as "no
            // mesh" and skip drawing it.
            try
            {
                switch (sensorType)
                {
                    case SensorType.CameraRgb:
                    case SensorType.CameraDepth:
                    case SensorType.CameraSemantic:
                    {
                        // Apex at the sensor origin, opening along +Z (view direction).
                        Cone cone = new Cone(frame, 0.0625, 0.025);
                        return Mesh.CreateFromCone(cone, 18, 1);
                    }
                    case SensorType.Lidar2D:
                    case SensorType.Lidar3D:
                    {
                        // Cylinder of radius 0.03 and height 0.04, standing on the frame plane
                        // along its Z axis.
                        Circle baseCircle = new Circle(frame, 0.03);
                        Cylinder cylinder = new Cylinder(baseCircle, 0.04);
                        return Mesh.CreateFromCylinder(cylinder, 18, 1);
                    }
                    default:
                    {
                        // For any other type, a cube with half-size h = 0.02 (0.04 per side),
                        // centred on the sensor origin.
                        double h = 0.02;
                        Box box = new Box(frame,
                            new Interval(-h, h),
                            new Interval(-h, h),
                            new Interval(-h, h));
                        return Mesh.CreateFromBox(box, 1, 1, 1);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts a RobotLink passed directly or wrapped in a GH_ObjectWrapper. Any other input
        /// returns null.
        /// </summary>
        private static RobotLink UnwrapRobotLink(object obj)
        {
            if (obj is RobotLink rl) return rl;
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as RobotLink;
            }
            return null;
        }

        /// <summary>
        /// Same unwrapping rule as UnwrapRobotLink, applied to sensor type configurations.
        /// </summary>
        private static SensorTypeConfig UnwrapSensorTypeConfig(object obj)
        {
            if (obj is SensorTypeConfig cfg) return cfg;
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                return wrapper.Value as SensorTypeConfig;
            }
            return null;
        }

        /// <summary>
        /// Produces the full type name plus its assembly name, so the error shows which assembly
        /// supplied a same-named type. For a wrapper it describes the wrapped value instead, and it
        /// returns "null" when there is no value.
        /// </summary>
        private static string DescribeObject(object obj)
        {
            if (obj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                Type wrappedType = wrapper.Value?.GetType();
                if (wrappedType == null) return "null";
                return wrappedType.FullName + " (" + wrappedType.Assembly.GetName().Name + ")";
            }

            Type objType = obj?.GetType();
            if (objType == null) return "null";
            return objType.FullName + " (" + objType.Assembly.GetName().Name + ")";
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Viewport clipping uses the box computed in the last solve, so preview geometry inside it
        /// is not cut off.
        /// </summary>
        public override BoundingBox ClippingBox => _previewBox;

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Plane.Unset, assigned at the start of every solve, is not a valid plane. So nothing
            // is drawn until a frame input has been read.
            if (!Attributes.Selected || !_previewFrame.IsValid) return;

            Point3d origin = _previewFrame.Origin;

            // Sensor position marker.
            args.Display.DrawPoint(origin, Rhino.Display.PointStyle.ControlPoint, 4, Color.White);

            // Simple representative sensor shape, origin = position, Z = view direction.
            if (_previewMesh != null && _previewMesh.IsValid)
            {
                args.Display.DrawMeshWires(_previewMesh, Color.Gold, 1);
            }

            // This branch covers solves that stopped at the sensor type check, where no
            // type-specific preview exists.
            if (!_previewHasConfig)
            {
                // No sensor type configuration: plain view-direction arrow only.
                args.Display.DrawLine(origin, origin + (_previewFrame.ZAxis * _previewAxisLength), Color.Gold, 2);
                return;
            }

            switch (_previewSensorType)
            {
                case SensorType.CameraRgb:
                case SensorType.CameraDepth:
                case SensorType.CameraSemantic:
                    // Cameras look along +Z; image-up resolves to the plane's -Y axis.
                    DrawCameraPreview(args);
                    break;
                case SensorType.Lidar2D:
                case SensorType.Lidar3D:
                    DrawLidarPreview(args);
                    break;
                default:
                    DrawAxesTriad(args);
                    break;
            }
        }

        /// <summary>
        /// Draws axis arrows and labels, then a frustum whose far rectangle lies at arrowLength
        /// along the view axis. Image-up is taken as the plane's -Y, matching the input
        /// description.
        /// </summary>
        private void DrawCameraPreview(IGH_PreviewArgs args)
        {
            Point3d origin = _previewFrame.Origin;
            double arrowLength = _previewAxisLength;

            Vector3d viewDir = _previewFrame.ZAxis;   // view direction
            Vector3d rightDir = _previewFrame.XAxis;  // image right
            Vector3d upDir = -_previewFrame.YAxis;    // image-space up (right-handed optical convention)

            // View direction, image-right (+X) and image-up (-Y of the plane) arrows.
            args.Display.DrawArrow(new Line(origin, origin + (viewDir * arrowLength)), Color.Gold);
            args.Display.DrawArrow(new Line(origin, origin + (rightDir * arrowLength * 0.5)), Color.Red);
            args.Display.DrawArrow(new Line(origin, origin + (upDir * arrowLength * 0.5)), Color.LimeGreen);

            // Labels.
            args.Display.Draw2dText("view", Color.Gold, origin + (viewDir * arrowLength * 1.12), true, 28);
            args.Display.Draw2dText("img right", Color.Red, origin + (rightDir * arrowLength * 0.62), true, 22);
            args.Display.Draw2dText("img up", Color.LimeGreen, origin + (upDir * arrowLength * 0.62), true, 22);

            // FOV frustum: 4 lines from the origin to rectangle corners placed at
            // distance arrowLength along the view axis, sized from the FOV
            // and aspect ratio.
            double fovHalf = Math.Max(1.0, Math.Min(_previewFovDegrees, 178.0)) * 0.5 * Math.PI / 180.0;
            double halfH = Math.Tan(fovHalf);
            double halfV = halfH * _previewAspect;

            Point3d center = origin + (viewDir * arrowLength);
            Point3d[] corners = new Point3d[4];
            // The corners go round the rectangle in order, so corners i and (i + 1) % 4 always
            // share an edge.
            corners[0] = center + (rightDir * halfH + upDir * halfV) * arrowLength; // +right, +up
            corners[1] = center + (-rightDir * halfH + upDir * halfV) * arrowLength; // -right, +up
            corners[2] = center + (-rightDir * halfH - upDir * halfV) * arrowLength; // -right, -up
            corners[3] = center + (rightDir * halfH - upDir * halfV) * arrowLength; // +right, -up

            Color frustumColor = Color.FromArgb(200, Color.Gold);
            for (int i = 0; i < 4; i++)
            {
                // From origin to far corners.
                args.Display.DrawLine(origin, corners[i], frustumColor, 1);
                // Far rectangle edges.
                args.Display.DrawLine(corners[i], corners[(i + 1) % 4], frustumColor, 1);
            }

            // Image-up indicator: green tick out of the top edge midpoint of the
            // far rectangle, showing which way is up in the image.
            Point3d topMid = (corners[0] + corners[1]) * 0.5;
            args.Display.DrawLine(topMid, topMid + (upDir * arrowLength * 0.15), Color.LimeGreen, 3);
        }

        /// <summary>
        /// Draws the spin axis along Z, the zero heading along X, and the scan coverage in the
        /// frame plane, with its radius equal to the axis length.
        /// </summary>
        private void DrawLidarPreview(IGH_PreviewArgs args)
        {
            Point3d origin = _previewFrame.Origin;
            double arrowLength = _previewAxisLength;

            Vector3d zDir = _previewFrame.ZAxis; // sampling/spin axis

            // Spin axis.
            args.Display.DrawArrow(new Line(origin, origin + (zDir * arrowLength * 0.8)), Color.DodgerBlue);
            args.Display.Draw2dText("spin axis", Color.DodgerBlue, origin + (zDir * arrowLength * 0.95), true, 22);

            // Scan heading 0 (+X in sensor frame).
            args.Display.DrawArrow(new Line(origin, origin + (_previewFrame.XAxis * arrowLength)), Color.Red);
            args.Display.Draw2dText("scan 0", Color.Red, origin + (_previewFrame.XAxis * arrowLength * 1.12), true, 22);

            // Clamped to 1–360 degrees. Any value of 360 or more falls into the full-circle case
            // below.
            double fovDeg = Math.Max(1.0, Math.Min(_previewFovDegrees, 360.0));
            double halfAngle = fovDeg * 0.5 * Math.PI / 180.0;

            if (fovDeg >= 360.0)
            {
                // Full 360 scan: draw a full circle at plane height around the spin axis.
                args.Display.DrawCircle(new Circle(_previewFrame, arrowLength), Color.Gold, 2);
                return;
            }

            // Arc centered on scan heading 0 (+X), sweeping +/- half the scan FOV
            // around the spin axis, with chords back to the sensor origin.
            Arc arc = new Arc(_previewFrame, arrowLength, 2.0 * halfAngle);
            Transform rot = Transform.Rotation(-halfAngle, _previewFrame.ZAxis, origin);
            arc.Transform(rot);
            args.Display.DrawArc(arc, Color.Gold, 2);

            // The two chords join the sensor origin to the arc's ends, marking the edges of the
            // scan wedge.
            args.Display.DrawLine(origin, arc.StartPoint, Color.FromArgb(160, Color.Gold), 1);
            args.Display.DrawLine(origin, arc.EndPoint, Color.FromArgb(160, Color.Gold), 1);
        }

        private void DrawAxesTriad(IGH_PreviewArgs args)
        {
            Point3d origin = _previewFrame.Origin;
            // With the 0.25 axis length the arrows are 0.175 long, and the labels sit at 1.15
            // times that length.
            double length = _previewAxisLength * 0.7;

            Line xAxis = new Line(origin, origin + (_previewFrame.XAxis * length));
            Line yAxis = new Line(origin, origin + (_previewFrame.YAxis * length));
            Line zAxis = new Line(origin, origin + (_previewFrame.ZAxis * length));

            args.Display.DrawArrow(xAxis, Color.Red);
            args.Display.DrawArrow(yAxis, Color.LimeGreen);
            args.Display.DrawArrow(zAxis, Color.DodgerBlue);

            args.Display.Draw2dText("X", Color.Red, origin + (_previewFrame.XAxis * length * 1.15), true, 20);
            args.Display.Draw2dText("Y", Color.LimeGreen, origin + (_previewFrame.YAxis * length * 1.15), true, 20);
            args.Display.Draw2dText("Z", Color.DodgerBlue, origin + (_previewFrame.ZAxis * length * 1.15), true, 20);
        }

        protected override System.Drawing.Bitmap Icon => Icons.Sensor;
        public override Guid ComponentGuid => new Guid("bfc4a943-f5b9-439f-b405-4ef06b94525b");
    }
}
