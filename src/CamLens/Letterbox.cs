/*
 * Draws the letterbox overlay on standard modeling viewports that have a registered FilmView. When
 * letterboxing is on it paints that view's two black bars. Once a desired aspect ratio has been
 * recorded it draws a rounded toggle button in the top-right corner, and perspective views also
 * show the converted lens length. The public ClickAreaRectangle holds the button bounds from the
 * last draw that showed it.
 */
using Cephalopod.CamLens;
using Cephalopod.Presets;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using static System.Math;


namespace Cephalopod.CamLens
{
    //Display letterboxes always draw on top of everything else

    public class Letterbox : DisplayConduit
    {

        /// <summary>
        /// Pixel sizes measured from the viewport's top-right corner; lensLengthOffset places the
        /// lens label to the left of that corner.
        /// </summary>
        int buttonWidth = 144;
        int buttonHeight = 22;
        int buttonMargin = 8;
        int lensLengthOffset = 44;

        /// <summary>
        /// One field shared by all viewports and overwritten on each draw that shows the button, so
        /// it holds the bounds for the last such viewport.
        /// </summary>
        public Rectangle ClickAreaRectangle;

        public Color buttonFillColor = ColorPresets.semantic_colors_interactive_background_default;
        public Color ButtonTextColor = ColorPresets.semantic_colors_text_light;
        public Color HUDText = ColorPresets.semantic_colors_text_light;

        /// <summary>
        /// Rewritten on each draw to match the current view's letterbox state before the text is
        /// drawn.
        /// </summary>
        string label = "Enable Letterbox";

        protected override void DrawForeground(DrawEventArgs e)

        {


            if (e.Display.Viewport != null && e.Display.Viewport.ViewportType == ViewportType.StandardModelingViewport)
            {
                base.DrawForeground(e);

                int w = e.Display.Viewport.Size.Width;

                bool hasAspectRatio = false;

                // Views with no FilmView entry draw nothing.
                if (e.Display.Viewport != null && e.Viewport.ViewportType == ViewportType.StandardModelingViewport && FilmView.AllFilmViews.TryGetValue(e.Display.Viewport.Id, out FilmView match))
                {



                    if (match.LetterboxEnabled)
                    {

                        // Label and fill are set for each view before drawing, because one conduit
                        // instance serves every viewport.
                        label = "Disable Letterbox";
                        buttonFillColor = ColorPresets.semantic_colors_interactive_general_selected;

                        // Zero-thickness transparent border with a black fill, so only solid bars
                        // appear.
                        e.Display.Draw2dRectangle(match.BarA, Color.Transparent, 0, Color.Black);
                        e.Display.Draw2dRectangle(match.BarB, Color.Transparent, 0, Color.Black);
                    }
                    else
                    {
                        label = "Enable Letterbox";
                        buttonFillColor = ColorPresets.semantic_colors_interactive_background_default;
                    }

                    if (CamLensTracking.Instance.AspectRatioRecorded)
                    {
                        hasAspectRatio = true;


                        ClickAreaRectangle = new Rectangle(w - buttonMargin - buttonWidth, buttonMargin, buttonWidth, buttonHeight);

                      

                        // Button centre; for example a width of 1000 gives (920, 19).
                        PointF center = new PointF(w - buttonMargin - buttonWidth / 2, buttonMargin + buttonHeight / 2);

                        e.Display.DrawRoundedRectangle(center, buttonWidth, buttonHeight, buttonHeight/2, Color.Transparent, 0f, buttonFillColor);
                        e.Display.Draw2dText(label, ButtonTextColor,new Point2d(center.X, center.Y), true,12, "Arial" );
                    }

                    if (e.Viewport.IsPerspectiveProjection)
                    {
                        string lensLengthLabel = match.CurrentFilmGateLensLength.ToString() + "mm";
                        int lensLengthLabelX = w - buttonMargin - lensLengthOffset;
                        if (hasAspectRatio)
                        {
                            // Shifts the lens label left past the button so they don't overlap;
                            // without a button it sits 44 px in from the right margin.
                            lensLengthLabelX -= buttonWidth;
                        }
                        Point2d location = new Point2d(lensLengthLabelX, buttonMargin + buttonHeight / 2);

                        e.Display.Draw2dText(lensLengthLabel, ButtonTextColor, location, true, 16, "Arial");

                    }
                }
            }
        }

    }



}
