/*
 * Registers the FormSections panel per document when the command object is built, and opens that
 * panel when the command runs.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Eto.Forms;
using Cephalopod.Form;
using Cephalopod.Properties;

namespace Cephalopod.Commands
{
    public class CmdCephalopodClippingPlanesPanel : Rhino.Commands.Command
    {
        public CmdCephalopodClippingPlanesPanel()
        {
            // Registration happens in the constructor, so the panel exists before the command
            // first runs.
            Rhino.UI.Panels.RegisterPanel(PlugIn, typeof(FormSections), "Cephalopod Clipping Planes", Resources.Cephalopod_Sections_Icon, PanelType.PerDoc);
            Instance = this;
        }

        public static CmdCephalopodClippingPlanesPanel Instance
        {
            get;
            private set;
        }

        public override string EnglishName => "CephClippingPlanesPanel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var sMandatoryPanelId = FormSections.PanelId;
            // The second argument asks whether the panel is the selected tab, so a panel hidden
            // behind another tab is opened and brought forward.
            var isShown = Panels.IsPanelVisible(sMandatoryPanelId, true);
            if (!isShown)
                Panels.OpenPanel(sMandatoryPanelId, true);

            return Result.Success;
        }
    }
}
