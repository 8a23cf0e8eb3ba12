/*
 * Prints how many clipping planes SectionsTable reports, then one line per plane with its name and
 * object id.
 */
using Cephalopod.Sections;
using Rhino;
using Rhino.Commands;

namespace Cephalopod.Commands
{
    public class cmdPrintClippingPlanes : Command
    {
        public cmdPrintClippingPlanes()
        {
            Instance = this;
        }

        public static cmdPrintClippingPlanes Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephPrintClippingPlanes";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var sectionables = SectionsTable.Instance.GetAllClippingPlaneObjects();
            var num = sectionables.Length;

            RhinoApp.WriteLine($"{num} Clipping Planes");
            foreach(var clip in sectionables)
            {
                // Unnamed planes print only their id after a blank name.
                RhinoApp.WriteLine($"{clip.Name} {clip.Id}");
            }
            return Result.Success;
        }
    }
}
