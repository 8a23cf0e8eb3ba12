/*
 * Asks the user for two corner points in turn with Rhino's point getter. While the second point is
 * picked, it draws a red preview rectangle on the given plane from the first point to the cursor.
 * The constructor runs both picks, and a cancelled or failed first pick leaves both points Unset.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Drawing;

namespace Cephalopod
{
    internal class DrawRectangle
    {
        string ClippingName;
        Plane RectPlane;
        public Point3d pt1 = Point3d.Unset;
        public Point3d pt2 = Point3d.Unset;

        Color RectColor = Color.Red;
        public DrawRectangle(Plane rectplane, string clippingName)
        {
            RectPlane = rectplane;
            ClippingName = clippingName;
            pt1 = GetPoint(false);
            // The second pick starts only when the first gave a point, because its preview draws
            // from pt1.
            if (pt1 != Point3d.Unset)
            {
                pt2 = GetPoint(true);
            }

        }

        private Point3d GetPoint(bool Dynamic)
        {
            using (var gp = new GetPoint())
            {

                gp.SetCommandPrompt("Draw Rectangle For " + ClippingName);

                // Only the second pick gets the live preview.
                if (Dynamic)
                    gp.DynamicDraw += DrawDetRect;

                var res = gp.Get();

                // A failed or cancelled command gives Unset, and so does any result other than a
                // point.
                if (gp.CommandResult() != Rhino.Commands.Result.Success)
                    return Point3d.Unset;
                if (res == Rhino.Input.GetResult.Point)
                {
                    return gp.Point();
                }
                else
                {
                    return Point3d.Unset;

                }
            }
        }
        private void DrawDetRect(object sender, GetPointDrawEventArgs e)
        {
            Point3d pt2 = e.CurrentPoint;
            // The rectangle lies on RectPlane with pt1 and the cursor as opposite corners, drawn 2
            // pixels thick.
            Rectangle3d rect = new Rectangle3d(RectPlane, pt1, pt2);
            var CrvRect = rect.ToNurbsCurve();
            e.Display.DrawCurve(CrvRect, RectColor, 2);
        }
    }
}
