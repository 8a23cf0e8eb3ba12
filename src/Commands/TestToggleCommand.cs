/*
 * Shows or hides a LetterboxToggleButton conduit, flipping the state on each run.
 */
using Cephalopod.Form;
using Cephalopod.Presets;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Cephalopod.Commands
{
    public class TestToggleCommand : Command
    {

        bool ButtonEnabled;
        LetterboxToggleButton ButtonConduit;
        MouseTracker MouseTrax;

        public TestToggleCommand()
        {
            Instance = this;
        }

        public static TestToggleCommand Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephTestToggleButton";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if(!ButtonEnabled)
            {
                // Created lazily on the first run and then reused, so later runs only change its
                // Enabled flag.
                if(ButtonConduit == null)
                    ButtonConduit = new LetterboxToggleButton();

                ButtonConduit.Enabled = true;
                ButtonEnabled = true;
            }
            else
            {
                // ButtonEnabled is true only after the conduit was created, so it is never null
                // here.
                ButtonConduit.Enabled = false;
                ButtonEnabled = false;
            }
            return Result.Success;
        }
    }
}
