using Rhino;
using Rhino.Commands;
using Rhino.DocObjects; // for references to document table types (layer table, group table...)
using Cephalopod.CamLens;

namespace Cephalopod
{
    public class cmdPrintSavedViews : Rhino.Commands.Command
    {
        public cmdPrintSavedViews()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static cmdPrintSavedViews Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "CephPrintSavedViews"; }
        }

        /// <summary>
        /// Prints the count, then one line per saved view with its name, film gate name and
        /// converted lens length. An empty set prints only "0 Saved Views".
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            SavedView[] savedViews = SavedView.GetAllSavedViews();
            int l = savedViews.Length;
            RhinoApp.WriteLine($"{l} Saved Views");
            foreach (SavedView obj in savedViews)
            {
                RhinoApp.WriteLine($"{obj.Name} {obj.SavedFilmGate.Name} {obj.ConvertedLensLength}"); 
            }
            return Result.Success;
        }
    }
}
