/*
 * Checks start-up in a Session: the plug-in's load messages, command registration by name, panel
 * creation and how panels hook RhinoApp.Idle.
 */
using System;
using System.Linq;
using System.Reflection;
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
            // The command still answers, through the class registered first.
            Assert.Equal("0 Clipping Planes", rhino.Run("CephPrintClippingPlanes").Trim());

            rhino.Run("CephLensPanel", "CephSectionsPanel");
            Assert.True(rhino.Eval(() => Panels.GetPanel(FormCamLens.PanelId, RhinoDoc.ActiveDoc) is FormCamLens));
            Assert.True(rhino.Eval(() => Panels.GetPanel(FormSections.PanelId, RhinoDoc.ActiveDoc) is FormSections));
            // The open panels are exactly the two just opened.
            Assert.Equal(2, rhino.Eval(() => Panels.GetOpenPanelIds().Length));
        }

        [Fact]
        public void EachOpenPanelListensToIdleOnceAndAClosedOneNotAtAll()
        {
            var rhino = Session.Start();
            // New closes the document's Sections panel and opens another; the Film Lens panel is one for all.
            rhino.Run("CephLensPanel", "CephSectionsPanel", "New");
            // Reads the private static Idle field by reflection and keeps the handlers whose
            // target is a panel. One entry per panel type shows that the replaced Sections panel
            // unhooked and that no panel hooked twice.
            Assert.Equal(new[] { "FormCamLens", "FormSections" }, rhino.Eval(() =>
                ((Delegate)typeof(RhinoApp).GetField("Idle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).GetInvocationList()
                    .Select(d => d.Target).OfType<Eto.Forms.Panel>().Select(p => p.GetType().Name).OrderBy(n => n).ToArray()));
        }

        [Fact]
        public void HostReadsCommandLinesUntilExit()
        {
            var rhino = Session.Start();
            // Only the unknown command is reported: Exit stops the reading, so the command after
            // it never runs.
            Assert.Equal("Unknown command: Frobnicate", rhino.Run("Frobnicate", "Exit", "CephPrintClippingPlanes").Trim());
        }
    }
}
