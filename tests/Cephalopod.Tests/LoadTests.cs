using System.Linq;
using Cephalopod.Form;
using Rhino;
using Rhino.UI;
using Xunit;

namespace Cephalopod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PlugInLoadsRegistersItsPanelsAndRunsCommandsByName()
        {
            var rhino = Session.Start();

            Assert.Contains("Starting Cephalopod", rhino.Output);
            // Two classes share the name: the second is refused, the first runs.
            Assert.Contains("Command \"CephPrintClippingPlanes\" of Cephalopod.Commands.cmdPrintClippingPlanes not registered", rhino.Output);
            Assert.Equal("0 Clipping Planes", rhino.Run("CephPrintClippingPlanes").Trim());

            rhino.Run("CephLensPanel", "CephSectionsPanel");
            Assert.True(rhino.Eval(() => Panels.GetPanel(FormCamLens.PanelId, RhinoDoc.ActiveDoc) is FormCamLens));
            Assert.True(rhino.Eval(() => Panels.GetPanel(FormSections.PanelId, RhinoDoc.ActiveDoc) is FormSections));
            Assert.Equal(2, rhino.Eval(() => Panels.GetOpenPanelIds().Length));
        }

        [Fact]
        public void HostReadsCommandLinesUntilExit()
        {
            var rhino = Session.Start();
            Assert.Equal("Unknown command: Frobnicate", rhino.Run("Frobnicate", "Exit", "CephPrintClippingPlanes").Trim());
        }
    }
}
