using Cephalopod.CamLens;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using System.Drawing;

namespace Cephalopod.Form
{
    /// <summary>
    /// Monitor the Mouse State and Change the LetterboxDrawing if the ClickArea was clicked
    /// </summary>
    public class MouseTracker : MouseCallback
    {

        private Cephalopod.CamLens.Letterbox Conduit;
        // Set the Conduit on instantiation
        public MouseTracker(Cephalopod.CamLens.Letterbox conduit)
        {
            Conduit = conduit;
        }

        /// <summary>
        /// The conduit field stays unset here. OnMouseUp reads the conduit from CamLensTracking,
        /// not from this field.
        /// </summary>
        public MouseTracker() { }

        // Check if the MouseUp event Happened on the CameraIcon Rectangle
        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {
            base.OnMouseUp(e);

            //// Get the Mouse Location
            Point p = e.ViewportPoint;


            //// Check if the Rectangle contains the MouseUp Location
            if (CamLensTracking.Instance.LetterboxConduit.ClickAreaRectangle.Contains(p))
            {
                // Toggle the Letterboxing on or Off
                if (FilmView.AllFilmViews.TryGetValue(e.View.ActiveViewportID, out FilmView? view))
                {
                    view.LetterboxEnabled = !view.LetterboxEnabled;
                    return;
                }
                RhinoApp.WriteLine("Could Not Find Film View Wrapper for Viewport");
            }
        }
    }
}
