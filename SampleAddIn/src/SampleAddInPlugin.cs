/*
 * Runs as a host add-in that reads model counts plus the first joint and frame through the stored
 * API object, optionally sets frame 1 to section 1 and refreshes the view, then shows a summary.
 * Initialize must run before Execute, which uses the stored API object without a null check.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Classes;

namespace SampleAddIn
{
    [AddIn("Sample Add-In", Description = "Reads joints/frames and demonstrates SetFrameSection + RefreshView",
        Version = "1.0", Author = "AMS", Category = "Samples")]
    public class SampleAddInPlugin : IAddIn
    {
        /// <summary>
        /// Set only by Initialize; Shutdown tolerates null through the null-conditional call, but
        /// Execute does not.
        /// </summary>
        private AMSAPI _api;

        public string Name => "Sample Add-In";
        public string Description => "Reads joints/frames and demonstrates SetFrameSection + RefreshView";
        public string Version => "1.0";
        public string Author => "AMS";
        public Image Icon => null;

        public void Initialize(AMSAPI api)
        {
            _api = api;
            _api.Log("Sample Add-In initialized (API 1.1).", LogLevel.Info);
        }

        public void Execute()
        {
            _api.BeginProgress("Sample Add-In…");
            try
            {
                _api.UpdateProgress(10, "Reading model…");
                int j = _api.JointCount;
                int f = _api.FrameCount;
                int sec = _api.SectionCount;

                string line1 = _api.TryGetJoint(1, out StructuralJoint joint)
                    ? $"J1=({joint.X:F3}, {joint.Y:F3}, {joint.Z:F3})"
                    : "J1=n/a";
                string line2 = _api.TryGetFrame(1, out StructuralFrameElement frm)
                    ? $"F1 joints {frm.StartJointIndex}-{frm.EndJointIndex}, sec={frm.SectionIndex}"
                    : "F1=n/a";

                _api.UpdateProgress(60, "Optional section update…");
                // Requires at least one frame and one section before writing. Because line2 was
                // built earlier, the message shows frame 1's section before this change.
                if (f >= 1 && sec >= 1)
                {
                    _api.SetFrameSection(1, 1);
                    _api.RefreshView();
                }

                _api.UpdateProgress(100, "Done");
                _api.ShowMessage(
                    $"API {AMSAPI.ApiVersion}\nJoints={j}, Frames={f}, Sections={sec}\n{line1}\n{line2}",
                    "Sample Add-In", MessageBoxIcon.Information);
                _api.Log("Sample Add-In Execute completed.", LogLevel.Info);
            }
            finally
            {
                // Runs even when a read or update throws, so the progress display always closes.
                _api.EndProgress();
            }
        }

        public void Shutdown()
        {
            _api?.Log("Sample Add-In shut down.", LogLevel.Debug);
        }
    }
}
