/*
 * Offers a fixed list of SimReady conformance profiles through the right-click menu and outputs
 * the chosen profile token plus a label-and-description summary. Each ProfileOption keeps the
 * stored token (Value) apart from the menu text (Label) and the tooltip (Description). The
 * selected token is kept in _selectedProfile, persisted under "SelectedSimReadyProfile", and
 * resolved back to an option on every solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace RobotExporterGH.Components
{
    public class SimReadyProfileComponent : GH_Component
    {
        /// <summary>
        /// Immutable triple describing one menu entry.
        /// </summary>
        private sealed class ProfileOption
        {
            public ProfileOption(string value, string label, string description)
            {
                Value = value;
                Label = label;
                Description = description;
            }

            public string Value { get; }
            public string Label { get; }
            public string Description { get; }
        }

        /// <summary>
        /// The first entry, "None", has an empty token and doubles as the fallback when the stored
        /// selection matches no option.
        /// </summary>
        private static readonly IReadOnlyList<ProfileOption> Profiles = new[]
        {
            new ProfileOption("", "None", "Do not declare a SimReady conformance profile."),
            new ProfileOption("Robot-Body-Neutral", "Robot-Body-Neutral", "SimReady robot-body structure without runnable physics requirements."),
            new ProfileOption("Robot-Body-Runnable", "Robot-Body-Runnable", "SimReady robot-body structure with runnable physics requirements.")
        };

        /// <summary>
        /// Stores the token, not the label; the menu, Read and SolveInstance all compare tokens
        /// ordinally.
        /// </summary>
        private string _selectedProfile = "Robot-Body-Runnable";

        public SimReadyProfileComponent()
            : base("SimReady Profile Library", "SimReady",
                "Select a canonical SimReady conformance profile.\n" +
                "Right-click to select the profile from the list.",
                "Armature", "USD Export") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs needed; selection happens via context menu.
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("SimReady Profile", "Profile",
                "Canonical profile token (connect to Assembly Export SimReady Profile)", GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info",
                "Selected SimReady profile and purpose", GH_ParamAccess.item);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            foreach (var profile in Profiles)
            {
                var item = GH_DocumentObject.Menu_AppendItem(
                    menu,
                    profile.Label,
                    OnSelectProfile,
                    true,
                    string.Equals(_selectedProfile, profile.Value, StringComparison.Ordinal));
                // Tag carries the token, so the handler stores Value, which for "None" is the
                // empty string rather than the label.
                item.Tag = profile.Value;
                item.ToolTipText = profile.Description;
            }
        }

        /// <summary>
        /// Updates the token and reruns the solve; events that do not come from a tagged menu item
        /// are ignored.
        /// </summary>
        private void OnSelectProfile(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem item && item.Tag is string profile))
                return;
            _selectedProfile = profile;
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedSimReadyProfile", _selectedProfile);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The saved value is accepted only when it equals a known token, so an unknown string
            // keeps whatever selection was already set.
            if (reader.ItemExists("SelectedSimReadyProfile"))
            {
                var restored = reader.GetString("SelectedSimReadyProfile");
                foreach (var profile in Profiles)
                {
                    if (string.Equals(restored, profile.Value, StringComparison.Ordinal))
                    {
                        _selectedProfile = profile.Value;
                        break;
                    }
                }
            }
            return base.Read(reader);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starting from Profiles[0] means an unmatched _selectedProfile resolves to "None" and
            // outputs an empty token rather than failing.
            ProfileOption selected = Profiles[0];
            foreach (var profile in Profiles)
            {
                if (string.Equals(_selectedProfile, profile.Value, StringComparison.Ordinal))
                {
                    selected = profile;
                    break;
                }
            }

            // The label, not the token, goes to Message, so "None" shows a readable name instead
            // of a blank.
            Message = selected.Label;
            // For example, choosing Robot-Body-Neutral outputs that token, and Info holds the
            // label followed by its description on the next line.
            DA.SetData(0, selected.Value);
            DA.SetData(1, $"{selected.Label}\n{selected.Description}");
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Icons.Export;

        public override Guid ComponentGuid => new Guid("0c246521-8f50-44ad-b86c-2dd22ce83fa1");
    }
}
