/*
 * Defines a display conduit and a command. The conduit draws a red rounded button labelled
 * Letterbox in the top-right corner of the viewport and keeps the button's screen rectangle in a
 * public field. The command, cephPrintAllFilmViews, prints how many film views are recorded and
 * the name of each.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Cephalopod.Form;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Input;
using System.Drawing;
using System.Linq;
namespace Cephalopod
{
    class LetterboxToggleButton : Rhino.Display.DisplayConduit
    {
        int buttonWidth = 104;
        int buttonHeight = 22;
        int buttonMargin = 16;
        public Rectangle rect;
        Color fillColor = Color.Yellow;
        protected override void DrawForeground(Rhino.Display.DrawEventArgs e)
        {
            base.DrawForeground(e);

            var viewportSize = e.Display.Viewport;

            // Recomputed on every draw, so it follows the viewport size: for a width of 800, the
            // button spans x 680 to 784 and y 16 to 38.
            rect = new Rectangle(viewportSize.Size.Width - buttonMargin - buttonWidth, 
                buttonMargin, buttonWidth, buttonHeight);

            // The rounded rectangle and the text are placed by their center: x = 800 - 16 - 52 =
            // 732 and y = 16 + 11 = 27. A corner radius of half the height rounds the ends fully.
            PointF drawingPoint = new PointF(viewportSize.Size.Width - buttonMargin - buttonWidth/2, 
                buttonMargin + buttonHeight/2);

            var name = "Letterbox";
            e.Display.DrawRoundedRectangle(drawingPoint,buttonWidth, buttonHeight, buttonHeight /2,Color.Transparent, 0,Color.Red);
            e.Display.Draw2dText(name, Color.Black, new Point2d(drawingPoint.X,drawingPoint.Y), true, 12, "Arial");
        }
    }
    public class PrintAllFilmViewsCommand : Rhino.Commands.Command
    {   

        public PrintAllFilmViewsCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static PrintAllFilmViewsCommand Instance { get; private set; }

        public override string EnglishName => "cephPrintAllFilmViews";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Copies the values of the shared film view collection; when it is empty, only the
            // count line is printed.
            CamLens.FilmView [] filmViews = CamLens.FilmView.AllFilmViews.Values.ToArray();

            RhinoApp.WriteLine($"{filmViews.Length} Film Views Recorded");
            if(filmViews.Length != 0)
            {
                foreach(var filmView in filmViews)
                {
                    RhinoApp.WriteLine(filmView.Name);
                }
            }


            return Result.Success;

        }

    }
}
