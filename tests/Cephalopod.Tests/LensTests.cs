/*
 * Exercises the Film Lens panel through a Session. Each ceph:lensing line plays a message from the
 * page, ordinary command lines act as the host, and the text returned holds the script calls sent
 * back to the page. Eval reaches into the running session to read Rhino's own lens, the saved
 * views and the tracker's state, so a test checks both what the page was told and what Rhino did.
 * Most tests start from OpenPanel, with the DSLR gate and the 800 x 600 Perspective view at 50 mm.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Cephalopod.CamLens;
using Cephalopod.Form;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The Film Lens panel's jobs, each sent as the page's message from the host.</summary>
    public class LensTests
    {
        static Session OpenPanel()
        {
            var rhino = Session.Start();
            rhino.Run("CephLensPanel");
            return rhino;
        }

        /// <summary>
        /// This is Rhino's own 35 mm lens, before any film-gate conversion. On the DSLR gate at 800
        /// x 600, Rhino's 50 is the page's 56.39.
        /// </summary>
        static double RhinoLens(Session rhino) => rhino.Eval(() => RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Camera35mmLensLength);

        static string[] SavedViewIds(Session rhino) => rhino.Eval(() => SavedView.GetAllSavedViews().Select(v => v.Id.ToString()).ToArray());

        [Fact]
        public void OpeningThePanelSendsTheActiveViewsStateToThePage()
        {
            var rhino = Session.Start();
            string page = rhino.Run("CephLensPanel");

            // 50 mm in an 800 x 600 view (a 31.92 mm wide gate) is 56.39 mm on the 36 mm DSLR gate.
            Assert.Contains("SetCurrentLensLength(56.39);", page);
            // 800 / 600 rounds to 1.33.
            Assert.Contains("SetAspectRatioDisplay({\"ar\":1.33});", page);
            Assert.Contains("\"ShortName\":\"Pan Prime\",\"Name\":\"Panavision Spherical\"", page);
            Assert.Contains("SetFilmGateDisplay({\"ShortName\":\"DSLR\",\"Name\":\"DSLR\",\"GateShortNames\":[\"DSLR\",\"Spr 16\",\"Spr 35\",\"35 Acad\",\"Alexa 65\",\"IMAX 70\",\"Custom\"]", page);
            Assert.Contains("ClearAllSavedViews();", page);
            // The active film view keeps the same converted lens that was sent to the page.
            Assert.Equal(56.39, rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.CurrentFilmGateLensLength));
        }

        [Fact]
        public void AnUprightViewMatchesTheGatesOnItsHeight()
        {
            var rhino = Session.Start();
            // The block returns true only so that Eval has a value to hand back.
            rhino.Eval(() =>
            {
                var front = RhinoDoc.ActiveDoc.Views.First(v => v.MainViewport.Name == "Front");
                front.Size = new Size(600, 800);
                front.ActiveViewport.ChangeToPerspectiveProjection(true, 50);
                return true;
            });
            // A 600 x 800 view has a 24 x 32 mm gate: 50 mm is 37.5 mm on the DSLR gate's 24 mm height.
            Assert.Contains("SetCurrentLensLength(37.5);", rhino.Run("SetActiveViewport Front", "CephLensPanel"));

            // Perspective resized to 600 x 800 is the same upright case, so it gives the same
            // 37.5.
            Assert.Contains("SetCurrentLensLength(37.5);", rhino.Run("SetActiveViewport Perspective", "ViewportSize 600 800"));
            rhino.Run("ceph:lensing?lenslength=35");
            // Going the other way, 35 mm on the gate's 24 mm height in a view 32 mm high gives
            // Rhino 35 * 32 / 24, about 46.67.
            Assert.Equal(35 * 32 / 24.0, RhinoLens(rhino), 6);
        }

        [Fact]
        public void LensLengthSetsTheRhinoLensThroughTheFilmGate()
        {
            var rhino = OpenPanel();
            rhino.Run("ceph:lensing?lenslength=40");
            // 40 mm on the 36 mm gate becomes 40 * 31.92 / 36, about 35.47, in Rhino's terms.
            Assert.Equal(40 * 31.92 / 36, RhinoLens(rhino), 6);

            // Zero, a negative value and text that is no number all leave the lens at 40; only the
            // text gets a message.
            rhino.Run("ceph:lensing?lenslength=0", "ceph:lensing?lenslength=-5");
            Assert.Contains("Conversion of Value to Double Failed.", rhino.Run("ceph:lensing?lenslength=abc"));
            Assert.Equal(40 * 31.92 / 36, RhinoLens(rhino), 6);
        }

        [Fact]
        public void LensGroupSendsItsLensLengths()
        {
            var rhino = OpenPanel();
            Assert.Contains("\"ShortName\":\"Arri Ana\",\"Name\":\"Arri Anamorphic\",\"LensLengths\":[28.00,35.00,40.00,50.00,60.00,75.00,100.00,135.00,180.00]",
                rhino.Run("ceph:lensing?lensgroup=Arri%20Ana"));
        }

        [Fact]
        public void FilmGateRelensesThePerspectiveViewsAndIsSentBack()
        {
            var rhino = OpenPanel();
            string page = rhino.Run("ceph:lensing?filmgate=Spr%2035");

            Assert.Contains("SetCurrentFilmGate({\"ShortName\":\"Spr 35\",\"Name\":\"Super 35\",\"Width\":24.89,\"Height\":18.66});", page);
            // The gate lens of 56.39 is kept, and Rhino's lens is derived again for the narrower
            // gate: 56.39 * 31.92 / 24.89, about 72.32.
            Assert.Equal(56.39 * 31.92 / 24.89, RhinoLens(rhino), 6);
            // Parallel views keep their lens.
            Assert.Equal(50, rhino.Eval(() => RhinoDoc.ActiveDoc.Views.First(v => v.MainViewport.Name == "Top").MainViewport.Camera35mmLensLength));

            // A custom gate takes its size from two further messages. With a width of 30 mm the
            // Rhino lens is 56.39 * 31.92 / 30, about 60.
            rhino.Run("ceph:lensing?filmgate=Custom", "ceph:lensing?fgwidth=30", "ceph:lensing?fgheight=20");
            Assert.Contains("Film Gate: Custom (W:30 H:20); Lens: 56.39", rhino.Run("cephPrintSavedInfo"));
            Assert.Equal(56.39 * 31.92 / 30, RhinoLens(rhino), 6);
        }

        [Fact]
        public void AspectRatioIsRecordedAndRecomputesTheLetterboxes()
        {
            var rhino = OpenPanel();
            Assert.Contains("Aspect Ratio must be greater than zero", rhino.Run("ceph:lensing?aspectratio=0"));
            // A zero ratio is refused before anything is recorded.
            Assert.False(rhino.Eval(() => CamLensTracking.Instance.AspectRatioRecorded));

            rhino.Run("ceph:lensing?aspectratio=2.39");
            Assert.Equal(2.39, rhino.Eval(() => CamLensTracking.Instance.DesiredAspectRatio));
            // 800 / 2.39 leaves a picture 334 high: bars of 133 at top and bottom.
            Assert.Equal(new Rectangle(0, 467, 800, 133), rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.BarB));
            // Sending the ratio that is already current gets the same message back.
            Assert.Contains("Aspect Ratio must be greater than zero", rhino.Run("ceph:lensing?aspectratio=2.39"));
        }

        [Fact]
        public void SaveCurrentViewMakesASavedViewAndSendsIt()
        {
            var rhino = OpenPanel();
            string page = rhino.Run("ceph:lensing?savecurrentview=1");

            var id = Assert.Single(SavedViewIds(rhino));
            // In the interpolated string, doubled braces give the JSON's literal braces. A new
            // view takes the default name, the current gate and its converted lens.
            Assert.Contains($"CreateSavedView({{\"Id\":\"{id}\",\"Name\":\"Saved View\",\"Gate\":\"DSLR\",\"FocalLength\":56.39,\"NewView\":\"True\"}});", page);
        }

        [Fact]
        public void APageReloadDoesNotRepeatTheLastMessage()
        {
            var rhino = OpenPanel();
            // Switching to a layout and back can reload the page. The save message must not run
            // again, so exactly one view remains.
            rhino.Run("ceph:lensing?savecurrentview=1", "Layout Sheet C", "SetActiveViewport Perspective");
            Assert.Single(SavedViewIds(rhino));
        }

        [Fact]
        public void RestoreSavedViewBringsBackCameraProjectionGateAndLens()
        {
            var rhino = OpenPanel();
            rhino.Run("ceph:lensing?filmgate=Spr%2035", "ceph:lensing?lenslength=35", "ceph:lensing?savecurrentview=1");
            string id = SavedViewIds(rhino)[0];
            // Moves the view away from what was saved: parallel projection and a new camera, and
            // then DSLR at 80 mm.
            rhino.Eval(() =>
            {
                var viewport = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
                viewport.ChangeToParallelProjection(true);
                viewport.SetCameraLocations(new Point3d(1, 2, 3), new Point3d(4, 5, 6));
                return true;
            });
            rhino.Run("ceph:lensing?filmgate=DSLR", "ceph:lensing?lenslength=80");

            string page = rhino.Run($"ceph:lensing?guid={id}&restoresavedview=1");

            Assert.Contains("SetCurrentFilmGate({\"ShortName\":\"Spr 35\"", page);
            Assert.Contains("SetCurrentLensLength(35);", page);
            // The view comes back in perspective with its saved camera. Rhino's lens is 35 * 31.92
            // / 24.89, about 44.89.
            Assert.Equal("Perspective: Perspective, lens 44.89, size 800x600, camera 60,-80,50, target 0,0,0, up 0,0,1, display Shaded", rhino.Run("ViewportProperties").Trim());

            // With the saved gate already current, the saved lens still comes back.
            rhino.Run("ceph:lensing?lenslength=80");
            page = rhino.Run($"ceph:lensing?guid={id}&restoresavedview=1");
            Assert.Contains("SetCurrentLensLength(35);", page);
            Assert.DoesNotContain("SetCurrentLensLength(80);", page);
        }

        [Fact]
        public void SavedViewMessagesChangeCopyAndDeleteIt()
        {
            var rhino = OpenPanel();
            rhino.Run("ceph:lensing?savecurrentview=1");
            string id = SavedViewIds(rhino)[0];

            // Renames the view, then changes its gate, then its lens; the listing prints name,
            // gate name and lens.
            rhino.Run($"ceph:lensing?guid={id}&newsvname=Wide%20Shot", $"ceph:lensing?guid={id}&svchangegate=Spr%2016", $"ceph:lensing?guid={id}&svchangelens=24");
            Assert.Contains("Wide Shot Super 16 24", rhino.Run("CephPrintSavedViews"));
            // A lens that is no number leaves the saved view as it was.
            rhino.Run($"ceph:lensing?guid={id}&svchangelens=abc");
            Assert.Contains("Wide Shot Super 16 24", rhino.Run("CephPrintSavedViews"));

            // Update copies the view's present state into the saved view. After a gate lens of 70
            // and then Rhino's Lens command, the saved converted lens must equal the film view's
            // current gate lens.
            rhino.Run("ceph:lensing?lenslength=70", "Lens 20");
            rhino.Run($"ceph:lensing?guid={id}&update=1");
            Assert.Equal(rhino.Eval(() => FilmView.AllFilmViews.Values.Single().CurrentFilmGateLensLength),
                rhino.Eval(i => SavedView.GetSavedViewFromID(new Guid(i)).ConvertedLensLength, id));

            string page = rhino.Run($"ceph:lensing?guid={id}&svcopy=1");
            string copy = SavedViewIds(rhino).Single(v => v != id);
            // The copy gets a new id and the source's name with Copy appended.
            Assert.Contains($"CreateSavedView({{\"Id\":\"{copy}\",\"Name\":\"Wide Shot Copy\"", page);

            rhino.Run($"ceph:lensing?guid={id}&svdelete=1");
            // Deleting the source leaves only the copy.
            Assert.Equal(new[] { copy }, SavedViewIds(rhino));
        }

        [Fact]
        public void ExportWritesAJpegPerSavedViewToTheChosenFolder()
        {
            var rhino = OpenPanel();
            string folder = Path.Combine(Path.GetTempPath(), "ceph-export-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // The second view is saved after a resize, so its image size differs from the first
            // view's.
            rhino.Run("ceph:lensing?savecurrentview=1", "ViewportSize 640 360", "ceph:lensing?savecurrentview=1");
            string[] ids = SavedViewIds(rhino);
            rhino.Run($"ceph:lensing?guid={ids[0]}&newsvname=A", $"ceph:lensing?guid={ids[1]}&newsvname=B");

            // An empty answer to the folder prompt cancels the export: the prompt shows, but no
            // file is written.
            Assert.Contains("Folder to Export Saved Views To:", rhino.Run("ceph:lensing?exportsavedviews=1", ""));
            Assert.Empty(Directory.GetFiles(folder));

            rhino.Run("ceph:lensing?exportsavedviews=1", folder);
            // Each JPEG is named after its saved view, A and B.
            Assert.Equal(new[] { "A.jpg", "B.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            using (var image = Image.FromFile(Path.Combine(folder, "A.jpg")))
                Assert.Equal(new Size(640, 360), image.Size);

            // A detail has no film view of its own: the panel shows, and nothing is exported from it.
            rhino.Run("Layout");
            rhino.Eval(() => ((Rhino.Display.RhinoPageView)RhinoDoc.ActiveDoc.Views.ActiveView).AddDetailView("Plan", new Point2d(0, 0), new Point2d(100, 50), Rhino.Display.DefinedViewportProjection.Perspective) != null);
            string detail = rhino.Run("SetActiveViewport Plan", "CephLensPanel", "ceph:lensing?exportsavedviews=1");
            Assert.DoesNotContain("Exception", detail);
            // The folder still holds only the two files from before.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void ThePageFollowsTheActiveView()
        {
            var rhino = OpenPanel();
            // Top is a parallel view, so the lens controls are switched off; Perspective switches
            // them back on.
            Assert.Contains("SetLensInterfaceState({\"LensingInterfaceEnabled\":\"False\"});", rhino.Run("SetActiveViewport Top"));
            Assert.Contains("SetLensInterfaceState({\"LensingInterfaceEnabled\":\"True\"});", rhino.Run("SetActiveViewport Perspective"));
            // Rhino's 80 mm on the view's 31.92 mm width is 80 * 36 / 31.92, about 90.23, on the
            // DSLR gate.
            Assert.Contains("SetCurrentLensLength(90.23);", rhino.Run("Lens 80"));
            // 1000 / 500 gives 2.00.
            Assert.Contains("SetAspectRatioDisplay({\"ar\":2.00});", rhino.Run("ViewportSize 1000 500"));

            rhino.Run("Layout");
            // In a layout the panel's state becomes Layout. The panel is fetched by its id for the
            // active document.
            Assert.Equal(FormCamLens.LensingInterfaceStates.Layout,
                rhino.Eval(() => ((FormCamLens)Panels.GetPanel(FormCamLens.PanelId, RhinoDoc.ActiveDoc)).CurrentLensingInterfaceState));
        }
    }
}
