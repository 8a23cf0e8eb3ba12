/*
 * Asks the user for two corner points of a rectangle on a given plane, with the clipping name
 * shown in the prompt. The constructor runs both picks: the first has no preview, and the second
 * draws a red outline from the first point to the cursor. The public points stay Point3d.Unset
 * when a pick is cancelled or fails.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Cephalopod.Dialogs
{
    class DrawRectangle
    {
        private string ClippingName;
        private Plane RectPlane;
        private System.Drawing.Color RectColor = System.Drawing.Color.Red;

        public Point3d pt1 = Point3d.Unset;
        public Point3d pt2 = Point3d.Unset;

        public DrawRectangle(Plane rectplane, string clippingName)
        {
            RectPlane = rectplane;
            ClippingName = clippingName;


            // pt1 must be assigned before the second pick starts, because the preview handler
            // reads it.
            pt1 = GetPoint(false);

            if (pt1 != Point3d.Unset)
            {
                pt2 = GetPoint(true);
            }
        }

        private Point3d GetPoint(bool Dynamic)
        {
            var result = Point3d.Unset;

            using (var gp = new GetPoint())
            {
                gp.SetCommandPrompt("Draw Rectangle For " + ClippingName);
                if (Dynamic)
                {
                    gp.DynamicDraw += DrawDetRect;
                }

                while (true)
                {
                    
                    // Every branch below breaks, so a single Get decides the result: a point, or
                    // Unset on cancel or on any other input.
                    var gr = gp.Get();
                    if (gp.CommandResult() != Result.Success)
                    {
                        result = Point3d.Unset;
                        break;
                    }

                    if (gr == GetResult.Point)
                    {
                        result = gp.Point();
                        break;
                    }

                    result = Point3d.Unset;
                    break;

                }
            }

            return result;
        }

        private void DrawDetRect(object sender, GetPointDrawEventArgs e)
        {
            var detpt = e.CurrentPoint;
            var plane = RectPlane;
            var curve = new Rectangle3d(plane, pt1, detpt).ToNurbsCurve();
            e.Display.DrawCurve(curve, RectColor, 2);
        }
    }
}
