/*
 * Pins down the rules the plug-in's features depend on: matching a film gate against the listed
 * gates, the clipping-plane table's bookkeeping, query-string decoding, and where the Set View
 * action places the camera. Most tests open a fresh session and run their probes inside it through
 * Eval. Probes within one test share that session's state, so later probes see what earlier ones
 * added. The query test needs no session because QueryObject only parses text.
 */
using System;
using System.Linq;
using Cephalopod.CamLens;
using Cephalopod.Form;
using Cephalopod.Sections;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The rules the jobs rest on: gate matching, the sections table, query decoding, the plane centre.</summary>
    public class RulesTests
    {
        [Fact]
        public void GateMatchingFindsTheListedGateOfTheSameSize()
        {
            // Each Start builds a new application domain, so gates added here cannot leak into
            // other tests.
            var rhino = Session.Start();
            // Expects a copy the size of a listed gate to resolve to the listed "Super 35" entry
            // rather than to itself. The list stays at 7 entries, so matching adds nothing.
            Assert.Equal("Super 35 7 True", rhino.Eval(() =>
            {
                var copy = new FilmGate(24.89, 18.66, "Copy", "Copy", true);
                var match = FilmGate.GetMatchingFilmGate(copy, false, false);
                return $"{match.Name} {FilmGate.GetAllFilmGates().Length} {FilmGate.GateExists(match)}";
            }));
            // With no gate of that size, the gate is kept and listed, or dropped.
            Assert.Equal("Odd True", rhino.Eval(() =>
            {
                var odd = new FilmGate(10, 5, "Odd", "Odd");
                // With the third flag true, an unmatched gate comes back as itself and is added to
                // the list, which is why GateExists then reports true.
                var kept = FilmGate.GetMatchingFilmGate(odd, false, true);
                return $"{kept.Name} {FilmGate.GateExists(odd)}";
            }));
            Assert.Equal("True False", rhino.Eval(() =>
            {
                // Finds "Odd" only because the previous probe listed it in this same session. With
                // the third flag false the unmatched gate yields null and is taken off the list.
                var odd = FilmGate.GetFilmGateByShortName("Odd");
                return $"{FilmGate.GetMatchingFilmGate(odd, false, false) == null} {FilmGate.GateExists(odd)}";
            }));
        }

        [Fact]
        public void DesiredGateTakesAListedMatchAndKeepsTheCurrentOneOtherwise()
        {
            var rhino = Session.Start();
            Assert.Equal("Super 16 Super 16", rhino.Eval(() =>
            {
                // The setter replaces an unlisted gate with the listed gate of the same size, so
                // Name reads "Super 16" and not "Unlisted".
                CamLensTracking.Instance.DesiredFilmGate = new FilmGate(12.52, 7.58, "Unlisted", "Unlisted", true);
                string matched = CamLensTracking.Instance.DesiredFilmGate.Name;
                // No listed gate is 1 by 1, so the setter leaves the previous "Super 16" in place
                // instead of taking the new gate.
                CamLensTracking.Instance.DesiredFilmGate = new FilmGate(1, 1, "None", "None", true);
                return matched + " " + CamLensTracking.Instance.DesiredFilmGate.Name;
            }));
        }

        [Fact]
        public void SectionsTableKeepsOneRowPerPlaneWithItsDepth()
        {
            var rhino = Session.Start();
            rhino.Run("ClippingPlane Cut");
            Assert.Equal("1 0 4.5 True False", rhino.Eval(() =>
            {
                var table = SectionsTable.Instance;
                // First() assumes the plane just created is the only object in the fresh document.
                var plane = (ClippingPlaneObject)RhinoDoc.ActiveDoc.Objects.First();
                plane.ClippingPlaneGeometry.PlaneDepth = 4.5;
                table.AddClippingPlaneToTable(plane);
                double depth = table.GetDepth(plane.Id);
                table.SetDepth(plane.Id, 4.5);
                // Interpolation runs left to right. The row count is 1 and the depth read before
                // SetDepth is 0, even though the geometry's PlaneDepth is already 4.5, so the
                // table does not take its depth from the geometry. The first removal returns True
                // and a repeat returns False.
                return $"{table.GetAllClippingGuids().Length} {depth} {table.GetDepth(plane.Id)} {table.RemoveClippingPlaneFromTable(plane)} {table.RemoveClippingPlaneFromTable(plane)}";
            }));
        }

        [Fact]
        public void QueriesSplitAtTheEqualsSignAndDecodePercentEncoding()
        {
            var query = new QueryObject("createdetail=1%2F4%22%3D1'-0%22%2CFull%20Shaded", null);
            Assert.Equal("createdetail", query.Parameter);
            // Percent decoding turns %2F, %22, %3D, %2C and %20 into / " = , and space. The value
            // is then split at the comma into the scale name and the display mode.
            Assert.Equal(new[] { "1/4\"=1'-0\"", "Full Shaded" }, query.DecodeString(query.Value));
            // Text that is not a number converts to -1 instead of throwing.
            Assert.Equal(-1.0, query.ConvertStringToDouble("deep"));
        }

        [Fact]
        public void SetViewCentresOnATurnedPlane()
        {
            var rhino = Session.Start();
            // On the Front view's construction plane (x along X, y along Z) the plane's normal is -Y.
            rhino.Run("SetActiveViewport Front", "ClippingPlane Cut", "CephSectionsPanel", "SetActiveViewport Perspective");
            string id = rhino.Eval(() => RhinoDoc.ActiveDoc.Objects.First().Id.ToString());
            rhino.Run($"ceph:sections?guid={id}&setview=1");
            // The 10 by 10 plane spans X 0..10 and Z 0..10, so its centre is 5,0,5. The camera
            // sits there and looks 10 units along the normal -Y to 5,-10,5.
            Assert.StartsWith("Perspective: Parallel, lens 50, size 800x600, camera 5,0,5, target 5,-10,5, up 0,0,-1", rhino.Run("ViewportProperties").Trim());
        }
    }
}
