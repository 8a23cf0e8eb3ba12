using Rhino;
using Rhino.Commands;
using Rhino.DocObjects; // for references to document table types (layer table, group table...)
using Cephalopod.CamLens;
using Cephalopod.Presets;
using Cephalopod.Sections;
using Rhino.Geometry;

namespace Cephalopod
{
    public class cmdPrintClippingPlanes : Rhino.Commands.Command
    {
        public cmdPrintClippingPlanes()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static cmdPrintClippingPlanes Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "CephPrintClippingPlanes"; }
        }

        /// <summary>
        /// Lists the planes held by SectionsTable rather than scanning doc, so the output shows
        /// what the plugin has registered. Planes without a name print with an empty name before
        /// the id.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ClippingPlaneObject[] obj = SectionsTable.Instance.GetAllClippingPlaneObjects();
            int l = obj.Length;
            RhinoApp.WriteLine($"{l} Clipping Planes");
            foreach (ClippingPlaneObject o in obj)
            {
                RhinoApp.WriteLine($"{o.Name} {o.Id}");
            }
            return Result.Success;
        }
    }
}
