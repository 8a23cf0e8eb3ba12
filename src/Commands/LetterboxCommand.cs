/*
 * Toggles the letterbox of the FilmView registered for the viewport that CamLensTracking currently
 * tracks.
 */
using Cephalopod.CamLens;
using Cephalopod.Form;
using Rhino;
using Rhino.Commands;

namespace Cephalopod.Commands
{
    public class LetterboxCommand : Command
    {
        public LetterboxCommand()
        {
            Instance = this;
        }

        public static LetterboxCommand Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephLetterbox";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var formpanel = PanelManager.GetPanel<FormCamLens>();
            // Fails when the camera-lens panel cannot be found.
            if (formpanel is not FormCamLens)
            {
                RhinoApp.WriteLine("No Lens Panel");
                return Result.Failure;
            }

            // When no FilmView matches the tracked id, for example Guid.Empty, nothing is toggled
            // but the command still reports success.
            if (FilmView.AllFilmViews.TryGetValue(CamLensTracking.Instance.ActiveViewportId, out FilmView currview))
                currview.LetterboxEnabled = !currview.LetterboxEnabled;

            return Result.Success;
        }
    }
}
