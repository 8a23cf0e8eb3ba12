/*
 * Prints the number of saved views, then each view's name, film gate name and converted lens
 * length.
 */
using Cephalopod.CamLens;
using Rhino;
using Rhino.Commands;

namespace Cephalopod.Commands
{
    public class cmdPrintSavedViews : Command
    {
        public cmdPrintSavedViews()
        {
            Instance = this;
        }

        public static cmdPrintSavedViews Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephPrintSavedViews";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // SavedView.GetAllSavedViews is expected to return an array; the count comes from its
            // Length.
            var savedViews = SavedView.GetAllSavedViews();
            var num = savedViews.Length;

            RhinoApp.WriteLine($"{num} Saved Views");
            foreach (var view in savedViews)
            {
                RhinoApp.WriteLine($"{view.Name} {view.SavedFilmGate.Name} {view.ConvertedLensLength}");
            }
            return Result.Success;
        }
    }
}
