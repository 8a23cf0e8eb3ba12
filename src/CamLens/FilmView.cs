/*
 * Tracks the film-camera state of each Rhino view. Each FilmView registers itself in the static
 * AllFilmViews map under its main viewport id. It records the viewport's pixel size and rounded
 * aspect ratio, and builds a viewport film gate whose short side is 24. Lens lengths are converted
 * between Rhino's 35mm lens value and a lens on the desired gate held by CamLensTracking.Instance,
 * scaled by the ratio of gate widths (heights for vertical gates). Letterbox bars and the
 * toggle-button rectangle are recomputed from the viewport size and the desired ratio, then the
 * view is redrawn, whenever UpdateFilmViewFromViewport sees a size change or LetterboxEnabled is
 * set.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using static System.Math;

namespace Cephalopod.CamLens
{
    ///<summary>
    ///<para> Per-View Film View class. Holds the relevant information for a view. </para>
    ///<para> Each Cephalopod View has a Wrapped View - this can be a standard active rhino view or a detail.</para>
    ///<para> View information is stored with respect to the active viewport. If this is a detail - it will be the detail viewport. This can be a bit confusing.</para>
    ///</summary>

    public class FilmView
    {

        /// <summary>
        /// Key into AllFilmViews and the id that WrappedRhinoView looks up on every access; set
        /// once in the constructor from the main viewport.
        /// </summary>
        public Guid WrappedMainViewportID { get; set; }//If not a detailview, then same as the ViewportID

        /// <summary>
        /// Looked up again on each access instead of being cached, so once the view is closed it
        /// prints a message and returns null; callers here check for null.
        /// </summary>
        public Rhino.Display.RhinoView WrappedRhinoView
        {
            get
            {
                Rhino.Display.RhinoView view = RhinoDoc.ActiveDoc.Views.Find(WrappedMainViewportID);
                if (view != null)
                {
                    return view;
                }
                else
                {

                    RhinoApp.WriteLine("Couldn't Find View");

                    return null;
                }
            }
        }
        private bool IsLayout { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Registry of every constructed FilmView, keyed by main viewport id and read by the
        /// Letterbox conduit on each draw; Dictionary.Add throws if a second FilmView is built for
        /// the same id.
        /// </summary>
        public static Dictionary<Guid, FilmView> AllFilmViews = new Dictionary<Guid, FilmView>();

        double _currentfilmgatelenslength;

        public double CurrentFilmGateLensLength
        {
           get { return _currentfilmgatelenslength; }
           // Rounded to two decimals on every set, so 34.99873 is stored and shown as 35.
           set { _currentfilmgatelenslength = Math.Round(value, 2); }
        }


        /// <summary>
        /// Width divided by height, rounded to two places; for example 1920x1080 gives 1.78.
        /// SetLetterBoxOrientation compares it exactly against the desired ratio.
        /// </summary>
        public double ViewportAspectRatio { get; set; }

        int ViewportWidth { get; set; }
        int ViewportHeight { get; set; }

        /// <summary>
        /// Short side fixed at 24. It stays null for views that are not standard modeling
        /// viewports, and while it is null MakeConvertedLensFromRhinolens returns 0.
        /// </summary>
        FilmGate ViewportFilmgate { get; set; }

        bool _letterboxenabled;

        public bool LetterboxEnabled
        {
            get
            {
                return _letterboxenabled;
            }
            set
            {

                // The refresh runs before the flag is stored so that the orientation reflects the
                // current desired ratio. An Equal match then forces the flag off, and no bars are
                // drawn for a viewport that already has the desired shape.
                UpdateFilmViewLetterbox();

                if (ViewportLetterboxOrientation == LetterboxOrientation.Equal)
                {
                    _letterboxenabled = false;
                }
                else
                {
                    _letterboxenabled = value;
                }
            }
        }

        /// <summary>
        /// Top/bottom or left/right bars in viewport pixels, filled by SetBarDims; they stay
        /// zero-sized until a letterbox update sets them.
        /// </summary>
        public Rectangle BarA = new Rectangle(0, 0, 0, 0);

        public Rectangle BarB = new Rectangle(0, 0, 0, 0);

        public Rectangle ToggleButton = new Rectangle(0, 0, 0, 0);
        LetterboxOrientation ViewportLetterboxOrientation { get; set; } = LetterboxOrientation.Unset;

        public List<Guid> ViewportClippingPlaneGuids = new List<Guid>();

        public FilmView(Rhino.Display.RhinoView baseView)
        {
            // Registration happens first, so layout views that skip the size setup below are still
            // in AllFilmViews.
            FilmView.AllFilmViews.Add(baseView.MainViewport.Id, this);//Add myself to the list of all views

            Name = baseView.MainViewport.Name;

            WrappedMainViewportID = baseView.MainViewport.Id;

            if (baseView.MainViewport.ViewportType == ViewportType.PageViewMainViewport)
            {
                IsLayout = true;
            }

            // Only modeling viewports get a size, gate, lens and bars; other viewport types keep
            // zero sizes and a null gate.
            if (baseView.MainViewport.ViewportType == ViewportType.StandardModelingViewport)
            {

                ViewportWidth = baseView.ActiveViewport.Size.Width;
                ViewportHeight = baseView.ActiveViewport.Size.Height;
                ViewportAspectRatio = GetViewportAspectRatio(baseView.ActiveViewport);

                ViewportFilmgate = MakeRhinoViewportFilmGate(baseView.ActiveViewport, ViewportAspectRatio);               

                // Converted once the gate exists, so the initial lens length is the real one.
                CurrentFilmGateLensLength = MakeConvertedLensFromRhinolens(baseView.ActiveViewport.Camera35mmLensLength);

                SetLetterBoxOrientation();

                UpdateFilmViewLetterbox();
            }
        }

        public void UpdateName(string NewName)
        {
            if (Name != NewName)
            {

                Name = NewName;
            }
        }

        public void UpdateFilmViewFromViewport()
        {

            Rhino.Display.RhinoView view = RhinoDoc.ActiveDoc.Views.Find(WrappedMainViewportID);

            if (view == null)
            {
                RhinoApp.WriteLine("Couldn't Find View");
                return;
            }

            // The gate and bars are rebuilt only when the pixel size changes. The lens length at
            // the end is refreshed on every call, because the Rhino lens can change without a
            // resize.
            if ((ViewportWidth != view.ActiveViewport.Size.Width) || (ViewportHeight != view.ActiveViewport.Size.Height))
            {

                ViewportWidth = view.ActiveViewport.Size.Width;
                ViewportHeight = view.ActiveViewport.Size.Height;
                ViewportAspectRatio = GetViewportAspectRatio(view.ActiveViewport);

                if (ViewportFilmgate != null)
                {

                    if (ViewportWidth > ViewportHeight)
                    {
                        // Landscape keeps a height of 24 and scales the width; for example a ratio
                        // of 1.78 gives 42.72 x 24.
                        ViewportFilmgate.SetGateDims(24 * ViewportAspectRatio, 24);

                    }
                    else
                    {
                        // For a portrait viewport the ratio is below 1, so the height is the
                        // longer side, e.g. 0.75 gives 24 x 32.
                        ViewportFilmgate.SetGateDims(24, 24 / ViewportAspectRatio);
                    }
                    // A square viewport counts as not vertical, so its lenses are converted by
                    // width.
                    ViewportFilmgate.IsVertical = ViewportWidth < ViewportHeight;

                    // Bars are refreshed only when a gate exists, so views without a gate never
                    // get bar sizes here.
                    UpdateFilmViewLetterbox();
                }
            }
            // Read back from Rhino and converted to the desired gate, so the stored lens follows
            // zoom changes made outside this class.
            CurrentFilmGateLensLength = MakeConvertedLensFromRhinolens(view.ActiveViewport.Camera35mmLensLength);
        }

        double GetViewportAspectRatio(Rhino.Display.RhinoViewport viewport)
        {
            if (viewport != null)
            {
                int x = viewport.Size.Width;
                int y = viewport.Size.Height;

                // Both sizes are cast before dividing so the ratio keeps its fraction. A null
                // viewport yields 0, which SetLetterBoxOrientation treats as narrower than any
                // positive desired ratio.
                return Math.Round((double)x / (double)y, 2);
            }
            else
            {
                return 0;
            }
        }

        FilmGate MakeRhinoViewportFilmGate(Rhino.Display.RhinoViewport viewport, double aspectRatio)
        {


            if (viewport.Size.Width > viewport.Size.Height)
            {
                // Uses the same 24-unit short side as UpdateFilmViewFromViewport, so both paths
                // build identical gates for a given size.
                return new FilmGate(24 * aspectRatio, 24, Name, Name, true);
            }
            else
            {
                return new FilmGate(24, 24 / aspectRatio, Name, Name, true);
            }
        }

        enum GateFitType
        {
            CropHorizontal, CropVertical,
        }

        /// <summary>
        /// Horizontal means bars at the top and bottom (viewport narrower than desired), Vertical
        /// means bars at the sides (viewport wider), and Equal means no bars; Unset is only the
        /// starting value.
        /// </summary>
        enum LetterboxOrientation
        {
            Horizontal,
            Vertical,
            Equal,
            Unset,
        }

        public void UpdateFilmViewLetterbox()
        {
            SetLetterBoxOrientation();

            // Kept picture height is width divided by the desired ratio, and half the leftover
            // height is each bar's thickness. For example, 1000x800 at a desired 2.0 keeps 500
            // rows, so each bar is 150.
            if (ViewportLetterboxOrientation == LetterboxOrientation.Horizontal)
            {
                int minorDim = FindLetterboxMinorDim(ViewportWidth);
                int offset = (ViewportHeight - minorDim) / 2;
                SetBarDims(offset);
            }

            else
            {
                // Vertical and Equal share this branch, where the kept width is height times the
                // desired ratio. For example, 1600x400 at 2.0 keeps 800 columns, so each bar is
                // 400. For Equal the offset is near zero and SetBarDims leaves the bars as they
                // were.
                int minorDim = FindLetterboxMinorDim(ViewportHeight);
                int offset = (ViewportWidth - minorDim) / 2;
                SetBarDims(offset);
            }

            SetButtonDims();

            // The null-conditional skips the redraw when the view can no longer be found.
            WrappedRhinoView?.Redraw();
        }

        void SetLetterBoxOrientation()
        {
            // Exact comparison of the two-decimal viewport ratio with the desired ratio: a
            // narrower viewport needs top and bottom bars, a wider one needs side bars.
            if (ViewportAspectRatio == CamLensTracking.Instance.DesiredAspectRatio)
            {
                ViewportLetterboxOrientation = LetterboxOrientation.Equal;
            }
            else if (ViewportAspectRatio < CamLensTracking.Instance.DesiredAspectRatio)
            {
                ViewportLetterboxOrientation = LetterboxOrientation.Horizontal;
            }
            else
            {
                ViewportLetterboxOrientation = LetterboxOrientation.Vertical;
            }
        }

        /// <summary>
        /// The parameter receives the bar thickness (the offset from UpdateFilmViewLetterbox), not
        /// the kept dimension; BarB mirrors BarA on the opposite edge.
        /// </summary>
        void SetBarDims(int minorDim)
        {

            if (ViewportLetterboxOrientation == LetterboxOrientation.Horizontal)
            {

                BarA.X = 0;
                BarA.Y = 0;
                BarA.Width = ViewportWidth;
                BarA.Height = minorDim;

                BarB.X = 0;
                BarB.Y = ViewportHeight - minorDim;

                BarB.Height = minorDim;
                BarB.Width = ViewportWidth;
            }

            else if (ViewportLetterboxOrientation == LetterboxOrientation.Vertical)
            {
                BarA.X = 0;
                BarA.Y = 0;
                BarA.Width = minorDim;
                BarA.Height = ViewportHeight;


                BarB.Width = minorDim;
                BarB.X = ViewportWidth - minorDim;
                BarB.Height = ViewportHeight;

                BarB.Y = 0;
            }
        }


        /// <summary>
        /// Anchors a fixed 104x44 rectangle 16 px in from the top and right edges, so it follows
        /// the viewport width; for example a width of 1000 gives X = 880.
        /// </summary>
        void SetButtonDims()
        {

            int width = 104;
            int height = 44;
            int margin = 16;

            ToggleButton.X = ViewportWidth - margin - width;
            ToggleButton.Y = margin;
            ToggleButton.Width = width;
            ToggleButton.Height = height;

        }

        int FindLetterboxMinorDim(int dim)
        {
            double desireAspectRatio = CamLensTracking.Instance.DesiredAspectRatio;

            if (ViewportLetterboxOrientation == LetterboxOrientation.Horizontal)
            {
                // The int cast truncates, so the kept size can be one pixel short and the bars
                // slightly thicker.
                return (int)(dim / desireAspectRatio);
            }
            else
            {
                return (int)(dim * desireAspectRatio);
            }
        }


        //Handle Camera and camera conversions

        public void ApplyDesiredLensLength(double desiredLensLength)
        {


            // Non-positive lengths only print a message; no state or camera changes.
            if (desiredLensLength <= 0)
            {
                RhinoApp.WriteLine("Lens Length has to be Greater Than 0");
            }
            else
            {
                Rhino.Display.RhinoView view = WrappedRhinoView;

                if (view != null)
                {

                    // Parallel and other non-perspective views ignore the request, and
                    // CurrentFilmGateLensLength stays unchanged.
                    if (view.ActiveViewport.IsPerspectiveProjection)
                    {                      

                        var rhinolens = MakeRhinoLensFromConvertedLens(desiredLensLength, view);

                        // The requested value is stored (rounded by the setter) rather than read
                        // back from Rhino, so the HUD shows what was asked for.
                        CurrentFilmGateLensLength = desiredLensLength;

                        view.ActiveViewport.Camera35mmLensLength = rhinolens;

                        view.Redraw();
                    }
                }

            }

        }

        /// <summary>
        /// Scales a lens on the desired gate to Rhino's 35mm lens by the gate-size ratio. For
        /// example, a 42.72 x 24 viewport gate against a 36-wide desired gate gives a multiplier of
        /// about 1.187, so 50 becomes about 59.3. Returns 0 when the view or the desired gate is
        /// null.
        /// </summary>
        public double MakeRhinoLensFromConvertedLens(double desiredLens, RhinoView viewtoupdate)
        {


            var targetfilmgate = CamLensTracking.Instance.DesiredFilmGate;

            if (viewtoupdate != null && targetfilmgate != null)
            {

                FilmGate viewportgate = ViewportFilmgate;
                // Views without a stored gate get a temporary one built from their current size;
                // it is not saved to ViewportFilmgate.
                if (viewportgate == null)
                {
                    double vpaspectratio = GetViewportAspectRatio(viewtoupdate.ActiveViewport);

                    viewportgate = MakeRhinoViewportFilmGate(viewtoupdate.ActiveViewport, vpaspectratio);                   
                }


                double multiplier;

                if (!viewportgate.IsVertical)
                {
                    multiplier = viewportgate.Width / targetfilmgate.Width;

                }
                else
                {
                    multiplier = viewportgate.Height / targetfilmgate.Height;

                }
                return (multiplier * desiredLens);
            }
            else
            {
                return 0.0;
            }
          
        }


        public double MakeConvertedLensFromRhinolens(double rhinoLens)
        {
            var targetfilmgate = CamLensTracking.Instance.DesiredFilmGate;

            if (ViewportFilmgate != null && targetfilmgate != null)
            {
                // The inverse of MakeRhinoLensFromConvertedLens: width for landscape gates, height
                // for vertical ones.
                var multiplier = ViewportFilmgate.IsVertical ? ViewportFilmgate.Height / targetfilmgate.Height : ViewportFilmgate.Width / targetfilmgate.Width;
                // Dividing reverses the multiplier, so 59.33 / 1.187 gives back about 50.0; the
                // method returns 0 when either gate is missing.
                return Math.Round(rhinoLens / multiplier, 2);
            }
            else
            {
                return 0;
            }
        }

        //Restore a Saved View

        public void RestoreSavedView(SavedView savedView)
        {
            if (savedView == null)
            {
                return;
            }


            var view = WrappedRhinoView;

            if (view == null)
            {
                return;
            }

            var viewport = view.ActiveViewport;

            // Computed from the current gate before the camera moves, so the projection switches
            // below can use it.
            var rhinolens = MakeRhinoLensFromConvertedLens(savedView.ConvertedLensLength, view);

            viewport.SetCameraLocations(savedView.CameraTarget, savedView.CameraPosition);
            viewport.CameraUp = savedView.CameraUp;

            // At most one projection switch happens, checked in this order, and only when the
            // viewport is not already in that mode.
            if (savedView.IsParallel && !viewport.IsParallelProjection)
            {
                viewport.ChangeToParallelProjection(true);
            }
            else if (savedView.IsTwoPointPerspective && !viewport.IsTwoPointPerspectiveProjection)
            {
                viewport.ChangeToTwoPointPerspectiveProjection(rhinolens);
            }
            else if (savedView.IsPerspective && !viewport.IsPerspectiveProjection)
            {
                viewport.ChangeToPerspectiveProjection(true, rhinolens);
            }


            // Set in every case, including when no projection switch happened.
            viewport.Camera35mmLensLength = rhinolens;

            view.Redraw();

        }


        /// <summary>
        /// Scans every registered FilmView and returns false at the first one with letterboxing on;
        /// an empty registry returns true.
        /// </summary>
        public static bool SafeToDisableLetterboxConduit()
        {
            bool ok = true;

            foreach (FilmView filmView in FilmView.AllFilmViews.Values)
            {
                if (filmView.LetterboxEnabled)
                {
                    ok = false;
                    break;
                }
            }

            return ok;
        }
    }
}
