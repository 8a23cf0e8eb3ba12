/*
 * Prints the film gate and lens length currently held by CamLensTracking.
 */
using Cephalopod.CamLens;
using Rhino;
using Rhino.Commands;
using System.Linq; 

namespace Cephalopod.Commands
{
    public class cmdPrintSavedInfo : Command
    {
        public cmdPrintSavedInfo()
        {
            Instance = this;
        }

        public static cmdPrintSavedInfo Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "cephPrintSavedInfo";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Reading Instance builds the singleton if needed, which also assigns its default film
            // gate.
            var lens = CamLensTracking.Instance.DesiredLensLength.ToString();
            var gate = CamLensTracking.Instance.DesiredFilmGate;
            RhinoApp.WriteLine($"Film Gate: {gate.Name} (W:{gate.Width} H:{gate.Height}); Lens: {lens}");

            return Result.Success;
        }
    }
}
