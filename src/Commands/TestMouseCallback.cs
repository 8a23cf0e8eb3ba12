/*
 * Switches a MouseTracker on or off on each run, with TraxEnabled remembering the state between
 * runs.
 */
using Cephalopod.Form;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Cephalopod.Commands
{
    public class TestMouseCallback : Command
    {
        MouseTracker MouseTrax;
        private bool TraxEnabled { get; set; }

        public TestMouseCallback()
        {
            Instance = this;
            // This tracker belongs to the command and is separate from the one owned by
            // CamLensTracking.
            MouseTrax = new MouseTracker();
        }

        public static TestMouseCallback Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephTestMouseCallback";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Each run flips the state: odd-numbered runs enable tracking, even-numbered runs
            // disable it.
            if(!TraxEnabled)
            {
                MouseTrax.Enabled = true;
                TraxEnabled = true;
            }
            else
            {
                MouseTrax.Enabled = false;
                TraxEnabled = false;
            }
            return Result.Success;
        }

        private void OnMouseCallback(MouseCallbackEventArgs e)
        {
        }
    }
}
