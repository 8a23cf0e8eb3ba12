/*
 * Drives the letterbox through commands and clicks in a Session. Results are checked two ways:
 * pixels of the captured view, and the active film view's state read with Eval. The default view
 * is 800 x 600, so a 2.39 ratio leaves a picture 334 high between two bars of 133, and the pixel
 * checks land on either side of each edge.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Cephalopod.CamLens;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The letterbox overlays, as the renderer stand-in draws them, and the test toggles.</summary>
    public class LetterboxTests
    {
        /// <summary>
        /// FromArgb is used because Color.Equals also compares names: the named Color.Black would
        /// never equal the unnamed colour that GetPixel returns.
        /// </summary>
        static readonly Color Black = Color.FromArgb(0, 0, 0);

        static Session WithAspectRatio(string ratio)
        {
            var rhino = Session.Start();
            rhino.Run("CephLensPanel", "ceph:lensing?aspectratio=" + ratio);
            return rhino;
        }

        static Bitmap Capture(Session rhino)
        {
            string file = Path.Combine(Path.GetTempPath(), "ceph-" + Guid.NewGuid() + ".png");
            // The capture is written to a temporary PNG and read back as a Bitmap, which the
            // caller disposes.
            rhino.Run("ViewCaptureToFile " + file);
            return new Bitmap(file);
        }

        static bool LetterboxOn(Session rhino) => rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.LetterboxEnabled);

        [Fact]
        public void LetterboxCommandTogglesTheActiveViewsBars()
        {
            var rhino = WithAspectRatio("2.39");
            rhino.Run("CephLetterbox");

            using (var image = Capture(rhino))
            {
                // Bars of 133 at top and bottom, the picture between them.
                Assert.Equal(Black, image.GetPixel(400, 132));
                Assert.Equal(Black, image.GetPixel(400, 467));
                Assert.NotEqual(Black, image.GetPixel(400, 133));
                Assert.NotEqual(Black, image.GetPixel(400, 466));
                // The button is filled as selected (Disable Letterbox), and the lens label is drawn.
                Assert.Equal(Color.FromArgb(0x07, 0x7A, 0xAB), image.GetPixel(655, 19));
                // The label is found as any pixel on row 19, between x 580 and 629, whose red is
                // above 200.
                Assert.Contains(Enumerable.Range(580, 50), x => image.GetPixel(x, 19).R > 200);
            }

            rhino.Run("CephLetterbox");
            using (var image = Capture(rhino))
            {
                // With the bars off, a point that lay inside the top bar shows picture again, and
                // the button returns to its unselected grey.
                Assert.NotEqual(Black, image.GetPixel(400, 50));
                Assert.Equal(Color.FromArgb(0x3D, 0x3D, 0x3D), image.GetPixel(655, 19));
            }
        }

        [Fact]
        public void LetterboxCommandFailsWithoutTheLensPanel()
        {
            var rhino = Session.Start();
            // The command needs the lens panel open; without it, the output says so.
            Assert.Contains("No Lens Panel", rhino.Run("CephLetterbox"));
        }

        [Fact]
        public void ClickOnTheButtonTogglesTheClickedView()
        {
            var rhino = WithAspectRatio("2.39");
            // A click in the picture, away from the button, changes nothing. Each click on the
            // button at 700, 19 toggles the bars.
            rhino.Run("Click 400 300");
            Assert.False(LetterboxOn(rhino));
            rhino.Run("Click 700 19");
            Assert.True(LetterboxOn(rhino));
            rhino.Run("Click 700 19");
            Assert.False(LetterboxOn(rhino));
        }

        [Fact]
        public void TestToggleButtonShowsAndHidesItsButton()
        {
            var rhino = Session.Start();
            rhino.Run("CephTestToggleButton");
            using (var image = Capture(rhino))
                Assert.Equal(Color.FromArgb(255, 0, 0), image.GetPixel(690, 27));
            rhino.Run("CephTestToggleButton");
            using (var image = Capture(rhino))
                Assert.NotEqual(Color.FromArgb(255, 0, 0), image.GetPixel(690, 27));
        }

        [Fact]
        public void TestMouseCallbackSwitchesItsTrackerOnAndOff()
        {
            var rhino = WithAspectRatio("2.39");
            // With its tracker on, a click on the button is toggled by both trackers.
            rhino.Run("CephTestMouseCallback", "Click 700 19");
            // The two toggles cancel, so the bars stay off.
            Assert.False(LetterboxOn(rhino));
            // Running the command again switches that tracker off, so the next click toggles only
            // once and the bars come on.
            rhino.Run("CephTestMouseCallback", "Click 700 19");
            Assert.True(LetterboxOn(rhino));
        }

        [Fact]
        public void PrintAllFilmViewsListsTheViewsWorkedIn()
        {
            var rhino = Session.Start();
            // At start only Perspective has a film view. Activating Top adds it, listed after
            // Perspective.
            Assert.Equal("1 Film Views Recorded\nPerspective", rhino.Run("cephPrintAllFilmViews").Trim().Replace("\r", ""));
            rhino.Run("SetActiveViewport Top");
            Assert.Equal("2 Film Views Recorded\nPerspective\nTop", rhino.Run("cephPrintAllFilmViews").Trim().Replace("\r", ""));
        }

        [Fact]
        public void BarsFollowTheTwoRatiosAndEqualRatiosRefuseTheLetterbox()
        {
            // A wider desired ratio puts the bars top and bottom.
            var rhino = WithAspectRatio("2");
            // 800 / 2 gives a picture 400 high, which leaves bars 100 high.
            Assert.Equal(new Rectangle(0, 0, 800, 100), rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.BarA));

            // A narrower one puts them left and right: 600 * 1.2 is 720 wide, so 40 each side.
            rhino.Run("ceph:lensing?aspectratio=1.2");
            Assert.Equal(new Rectangle(0, 0, 40, 600), rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.BarA));
            Assert.Equal(new Rectangle(760, 0, 40, 600), rhino.Eval(() => CamLensTracking.Instance.ActiveFilmView.BarB));

            // The view's own ratio (1.33) needs no letterbox: enabling it is refused.
            rhino.Run("ceph:lensing?aspectratio=1.33", "CephLetterbox");
            Assert.False(LetterboxOn(rhino));
        }
    }
}
