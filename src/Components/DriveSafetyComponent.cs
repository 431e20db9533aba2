/*
 * Collects optional per-joint safety limits from five numeric inputs, normalizes them into a
 * DriveSafetyProfile and emits that object with a readable summary. Acceleration, jerk and e-stop
 * torque use 0 to mean unset, while the two soft stops use NaN so that 0 stays a legal position.
 * Negative entries are floored to zero before the profile is built. An inverted soft-stop pair
 * stops the solve with an error and no outputs.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using RobotExporterGH.Models;

namespace RobotExporterGH.Components
{
    public class DriveSafetyComponent : GH_Component
    {
        public DriveSafetyComponent()
            : base("Drive Safety Profile", "Safety",
                "Per-joint safety envelope: max acceleration, max jerk,\n" +
                "soft position stops, e-stop torque ceiling.\n" +
                "Authored as USD metadata for Isaac Lab safety filters.",
                "Armature", "USD Export") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The 0.0 default makes a disconnected input read as unset rather than failing the
            // solve.
            pManager.AddNumberParameter("Max Acceleration", "MaxA",
                "Maximum joint acceleration (rad/s^2 for revolute, m/s^2 for prismatic).\n" +
                "0 = unset (use PhysX default).",
                GH_ParamAccess.item, 0.0);
            pManager[0].Optional = true;

            pManager.AddNumberParameter("Max Jerk", "MaxJ",
                "Maximum joint jerk (rad/s^3 or m/s^3). 0 = unset.",
                GH_ParamAccess.item, 0.0);
            pManager[1].Optional = true;

            // No default is given here, so when this input is disconnected GetData leaves the NaN
            // sentinel from SolveInstance in place.
            pManager.AddNumberParameter("Soft Lower Limit", "SoftLo",
                "Soft position stop below hard limit, in joint units (degrees / meters).\n" +
                "Safety filter slows the joint as it approaches this.\n" +
                "Leave disconnected for no soft stop.",
                GH_ParamAccess.item);
            pManager[2].Optional = true;

            pManager.AddNumberParameter("Soft Upper Limit", "SoftHi",
                "Soft position stop above hard limit, in joint units.",
                GH_ParamAccess.item);
            pManager[3].Optional = true;

            pManager.AddNumberParameter("E-Stop Torque", "EStop",
                "Emergency-stop torque ceiling (N*m). When tripped, clamps drive\n" +
                "force to this value. 0 = use the joint's normal MaxForce.",
                GH_ParamAccess.item, 0.0);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Safety Profile", "Safety",
                "Safety profile object - connect to the Joint component's Safety input.",
                GH_ParamAccess.item);
            pManager.AddTextParameter("Info", "Info",
                "Safety summary.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double maxA = 0.0;
            double maxJ = 0.0;
            // NaN marks an absent soft stop, and the later IsNaN checks rely on it; using 0 here
            // instead would turn "no stop" into a stop at zero.
            double softLo = double.NaN;
            double softHi = double.NaN;
            double eStop = 0.0;

            DA.GetData(0, ref maxA);
            DA.GetData(1, ref maxJ);
            DA.GetData(2, ref softLo);
            DA.GetData(3, ref softHi);
            DA.GetData(4, ref eStop);

            // Math.Max floors negative input at zero, so a MaxA of -5 is stored as 0 and treated
            // as unset.
            var profile = new DriveSafetyProfile
            {
                MaxAcceleration = Math.Max(0.0, maxA),
                MaxJerk = Math.Max(0.0, maxJ),
                SoftLowerLimit = softLo,
                SoftUpperLimit = softHi,
                EmergencyStopTorque = Math.Max(0.0, eStop)
            };

            // This is checked only when both stops are set, and equal values also fail (for
            // example 10 and 10). The early return leaves both outputs empty.
            if (!double.IsNaN(softLo) && !double.IsNaN(softHi) && softLo >= softHi)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Soft lower ({softLo}) must be strictly less than soft upper ({softHi}).");
                return;
            }

            // A line is appended only for each value that is set. G3 keeps three significant
            // digits, so 12.345 prints as 12.3.
            string info = "Drive Safety Profile\n";
            if (profile.MaxAcceleration > 0) info += $"  Max acceleration: {profile.MaxAcceleration:G3}\n";
            if (profile.MaxJerk > 0) info += $"  Max jerk:         {profile.MaxJerk:G3}\n";
            if (!double.IsNaN(profile.SoftLowerLimit)) info += $"  Soft lower stop:  {profile.SoftLowerLimit:G3}\n";
            if (!double.IsNaN(profile.SoftUpperLimit)) info += $"  Soft upper stop:  {profile.SoftUpperLimit:G3}\n";
            if (profile.EmergencyStopTorque > 0) info += $"  E-stop torque:    {profile.EmergencyStopTorque:G3}\n";
            if (!profile.HasAnyLimit) info += "  (no limits set - sim will use PhysX defaults)";

            // Outputs are set only after validation, so a downstream Joint never receives a
            // profile with an inverted soft range.
            DA.SetData(0, profile);
            DA.SetData(1, info);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Icons.Validator;

        public override Guid ComponentGuid => new Guid("6d4a74b2-fcb5-4e26-a63e-cfb9ebd90bf2");
    }
}
