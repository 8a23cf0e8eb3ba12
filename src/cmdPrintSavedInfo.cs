using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects; // for references to document table types (layer table, group table...)
using Cephalopod.CamLens;
using Cephalopod.Presets;

namespace Cephalopod
{
    public class cmdPrintSavedInfo : Rhino.Commands.Command
    {
        public cmdPrintSavedInfo()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static cmdPrintSavedInfo Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "cephPrintSavedInfo"; }
        }

        /// <summary>
        /// Prints the process-wide film gate and lens held by CamLensTracking. The lens is the
        /// converted value stored in DesiredLensLength, not the viewport's raw 35mm length.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            String lens = CamLensTracking.Instance.DesiredLensLength.ToString();
            FilmGate fg = CamLensTracking.Instance.DesiredFilmGate;
            RhinoApp.WriteLine($"Film Gate: {fg.Name} (W:{fg.Width} H:{fg.Height}); Lens: {lens}");
            return Result.Success;
        }
    }
}
