/*
 * Builds one or more NamedFrame objects, each tying a name and a world-space plane to a parent
 * RobotLink under a semantic role. Inputs are matched longest-list style: the frame count is the
 * largest of the name, parent and plane list sizes, and shorter lists repeat their last item. The
 * role comes from a per-item text override when present and otherwise from the context-menu choice
 * in _selectedRole, which Write and Read save and restore with the document. Items with no usable
 * parent or an invalid plane are reported and skipped, while the remaining frames are still
 * emitted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class NamedFrameComponent : GH_Component
    {
        // Preset role strings. Common ones are surfaced as the dropdown options;
        // users can also type a custom role via the text override input.
        private static readonly string[] PresetRoles = new[]
        {
            "tcp",           // Tool Center Point - the active manipulator's working point
            "end_effector",  // semantically identical to TCP, used by gripper rigs
            "tool_flange",   // mechanical face where a tool bolts on
            "camera_mount",  // bracket for an RGB/RGB-D camera
            "imu_mount",     // rigid mount for an inertial sensor
            "lidar_mount",   // rotation/mount frame for a lidar
            "calibration_target", // arbitrary user-defined reference frame
            "attachment",    // generic mount point for a non-canonical sensor
            "custom"         // free-form; the custom Role text input wins over the menu
        };

        /// <summary>
        /// This is the fallback role for every frame without an override. It is changed by the menu
        /// handler and by Read, and it is shown as the component Message.
        /// </summary>
        private string _selectedRole = "tcp";

        public NamedFrameComponent()
            : base("Named Frame", "Frame",
                "Author a named coordinate frame on a link (TCP, end-effector,\n" +
                "camera mount, calibration target, etc.). Right-click to pick a role.",
                "Armature", "USD Export") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name",
                "Frame name (e.g., 'tcp', 'tool_flange', 'wrist_camera_mount').",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("Parent Link", "Parent",
                "Link this frame is attached to. The frame is authored as an Xform child of the link.",
                GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Plane",
                "Rhino plane defining the frame's origin and orientation in world space.\n" +
                "(Will be converted to link-local space at export.)",
                GH_ParamAccess.list);
            pManager.AddTextParameter("Role Override", "Role",
                "Semantic role override. If unset, uses the menu selection.\n" +
                "Common roles: tcp, end_effector, tool_flange, camera_mount,\n" +
                "imu_mount, calibration_target, attachment.",
                GH_ParamAccess.list);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Named Frame", "Frame",
                "Frame object - connect to Assembler's Named Frames input.",
                GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "Info",
                "Frame summary.",
                GH_ParamAccess.list);
        }

        /// <summary>
        /// The Role submenu is built when the context menu opens, so its check mark follows the
        /// current _selectedRole.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            var sub = GH_DocumentObject.Menu_AppendItem(menu, "Role");
            foreach (var role in PresetRoles)
            {
                var item = new ToolStripMenuItem(role)
                {
                    Checked = _selectedRole == role,
                    Tag = role
                };
                item.Click += OnSelectRole;
                sub.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// The role string travels in the item's Tag, and ExpireSolution(true) reruns SolveInstance
        /// so the outputs pick up the new fallback role.
        /// </summary>
        private void OnSelectRole(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item && item.Tag is string role)
            {
                _selectedRole = role;
                ExpireSolution(true);
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedRole", _selectedRole);
            return base.Write(writer);
        }

        /// <summary>
        /// The stored string is taken as-is, without checking it against PresetRoles. A file
        /// without the key keeps the default "tcp".
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("SelectedRole"))
            {
                _selectedRole = reader.GetString("SelectedRole");
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var names = new List<string>();
            var parents = new List<object>();
            var planes = new List<Plane>();
            var roleOverrides = new List<string>();

            DA.GetDataList(0, names);
            DA.GetDataList(1, parents);
            DA.GetDataList(2, planes);
            DA.GetDataList(3, roleOverrides);

            // Names are the only list whose emptiness is fatal, because every frame takes its name
            // by clamped index into this list.
            if (names.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Frame name required (e.g., 'tcp', 'camera_mount').");
                return;
            }

            // Role overrides do not raise the count. For example, 1 name, 3 parents and 2 planes
            // give 3 frames, and frame index 2 reuses the single name and the second plane.
            int count = Math.Max(names.Count, Math.Max(parents.Count, planes.Count));
            var outList = new List<NamedFrame>();
            var info = new List<string>();

            for (int i = 0; i < count; i++)
            {
                string name = names[Math.Min(i, names.Count - 1)];
                // An empty parent list yields null, which the check below reports for each frame.
                // An empty plane list falls back to the world XY plane.
                var parent = UnwrapLink(parents.Count > 0 ? parents[Math.Min(i, parents.Count - 1)] : null);
                Plane plane = planes.Count > 0 ? planes[Math.Min(i, planes.Count - 1)] : Plane.WorldXY;
                // Overrides are indexed directly, not clamped, so past the end of the list or on a
                // blank entry the menu role applies instead.
                string role = (i < roleOverrides.Count && !string.IsNullOrWhiteSpace(roleOverrides[i]))
                    ? roleOverrides[i]
                    : _selectedRole;

                if (parent == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Frame '{name}': parent link required (and must be a Link from the Link Enhanced component).");
                    // continue is used rather than return, so one bad item does not discard the
                    // valid frames around it.
                    continue;
                }
                if (!plane.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Frame '{name}': invalid plane.");
                    continue;
                }

                // Only the parent's name is stored in the frame, not the link object itself.
                var frame = new NamedFrame(name, parent.Name, plane, role);
                outList.Add(frame);

                string entry = $"Frame: {name}\n";
                entry += $"  Parent: {parent.Name}\n";
                entry += $"  Role: {role}\n";
                entry += $"  Origin: ({plane.Origin.X:F4}, {plane.Origin.Y:F4}, {plane.Origin.Z:F4}) m\n";
                entry += $"  X-axis: ({plane.XAxis.X:F3}, {plane.XAxis.Y:F3}, {plane.XAxis.Z:F3})\n";
                entry += $"  Z-axis: ({plane.ZAxis.X:F3}, {plane.ZAxis.Y:F3}, {plane.ZAxis.Z:F3})";
                info.Add(entry);
            }

            DA.SetDataList(0, outList);
            DA.SetDataList(1, info);
            // Message shows the menu role even when every frame used an override.
            Message = _selectedRole;
        }

        /// <summary>
        /// Generic parameters may deliver the link raw or inside a GH_ObjectWrapper; anything else,
        /// including null, yields null.
        /// </summary>
        private static RobotLink UnwrapLink(object obj)
        {
            if (obj is RobotLink link) return link;
            if (obj is GH_ObjectWrapper wrap) return wrap.Value as RobotLink;
            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Icons.Sensor;

        public override Guid ComponentGuid => new Guid("3a206939-d2ae-4de9-ab41-9796615595c8");
    }
}
