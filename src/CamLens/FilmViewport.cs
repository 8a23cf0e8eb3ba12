/*
 * Keeps one shared record of the Rhino view the plug-in works on, and converts lens lengths
 * between Rhino's 35mm camera and a chosen film gate. Assigning SelectedRhinoView stores the
 * view's id and whether a detail is active. It also stores the view's aspect ratio, a viewport
 * film gate built from that ratio, and the ids of the clipping planes acting on it. Reading
 * SelectedRhinoView looks the id up again in the active document. The lens conversions compare the
 * desired gate held by CamLensTracking.Instance with the viewport gate, so SelectedRhinoView
 * should be set before converting. ApplyDesiredLensLength and RestoreSavedView write the result to
 * the camera and redraw.
 */
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using Cephalopod.Dialogs;
using Cephalopod.Presets;
using Cephalopod.Sections;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;
using Size = System.Drawing.Size;

namespace Cephalopod.CamLens
{
   
  public class FilmViewport
        // Viewport will have to be singleton
    {
        private static readonly object lockObject = new object();
        private static FilmViewport _instance = null;
        private double _aspectratio;
        public static FilmViewport Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // one.
                if ( _instance == null){
                    lock (lockObject)
                    {
                    if ( _instance == null){
                        _instance = new FilmViewport();
                    }
                    }
                }
                return _instance;
            }
        }

        public RhinoView SelectedRhinoView{
            get {
                // Guid.Empty means no view has been chosen yet. Otherwise the id is looked up in
                // the active document on every read, so a view that can no longer be found gives
                // null.
                if (SelectedViewGuid == Guid.Empty) {
                   
                        return null;
                 }   
                 else {
                    RhinoView rhinoView = RhinoDoc.ActiveDoc.Views.Find(SelectedViewGuid);
                    if ( rhinoView != null ){
                        return rhinoView;
                    }
                 }
                return null;
           }

           set {
            RhinoApp.WriteLine("Setting FilmViewport.SelectedRhinoViewport");
            // On a layout the stored id is the page's main viewport id, both when a detail is
            // active and when the page itself is active; the two cases differ only in
            // InDetailView. Other views store their active viewport id.
            ViewportType newType = value.ActiveViewport.ViewportType;
                RhinoApp.WriteLine( $"{newType}" );
            if (newType ==ViewportType.DetailViewport ){
                SelectedViewGuid = value.MainViewport.Id;
                InDetailView = true;
            } else if ( newType ==ViewportType.PageViewMainViewport ){
                SelectedViewGuid = value.MainViewport.Id;
                InDetailView = false;

            } else {

                
                SelectedViewGuid = value.ActiveViewportID;
                InDetailView = false;
            }
            
             _aspectratio = GetViewportAspectRatio(value.ActiveViewport);
            // Built from the same viewport, so the gate and the ratio above agree.
            SelectedViewportFilmgate = GetRhinoViewportFilmGate(value.ActiveViewport);
            
            // The clipping list is keyed by the active viewport id. In a detail that is the
            // detail's viewport, not the page id kept in SelectedViewGuid.
            ViewClippingPlaneGuids =GetViewClippingPlanes(value.ActiveViewportID);
           }
        }

        public double AspectRatio
        {
            get {return _aspectratio;}
        }

        public FilmGate SelectedViewportFilmgate {get; set;}

        public Guid[] ViewClippingPlaneGuids {get; set;}

        public bool InDetailView {get; set;}

       public Guid SelectedViewGuid { get; set; } = Guid.Empty;
       
        public FilmViewport()
        {
            // SelectedViewGuid starts empty, so the getter returns null here and the setter runs
            // once with the active view, filling the ratio, the gate and the clipping list.
            if ( SelectedRhinoView == null ){SelectedRhinoView=RhinoDoc.ActiveDoc.Views.ActiveView; }
        }

        public void ApplyDesiredViewportAspectRatio(double newAspectRatio)
        {
            RhinoView currView = SelectedRhinoView;
            if ( currView == null ) return;
            int currViewWidth = currView.Size.Width;
            int currViewHeight = currView.Size.Height;
            
            // Keeps the width and derives the height from the new ratio, truncated to whole
            // pixels: a view 1600 wide with ratio 2.0 becomes 1600 by 800. Square or taller views
            // are not resized.
            if ( currViewWidth > currViewHeight ){
                int newViewPortHeight = (int)(currViewWidth / newAspectRatio);
               currView.Size = new Size(currViewWidth, newViewPortHeight );
                 // Assigning the view again recomputes AspectRatio and the viewport gate from the
                 // new size.
                 SelectedRhinoView = currView;
            } else {
                RhinoApp.WriteLine("Vertical Viewports Not Yet Implmented");
            }
        }


        /// <summary>
        /// The length is in the chosen camera's terms and is scaled to a Rhino 35mm length before
        /// it is set. Zero or negative input is rejected, and a null or non-perspective view is
        /// left unchanged.
        /// </summary>
        public void ApplyDesiredLensLength( double desiredLensLength, RhinoView viewtoupdate){
            if ( desiredLensLength <=0 ){
                RhinoApp.WriteLine("Lens Length has to be Greater Than 0");
                return;
            }
           if (viewtoupdate != null )
            if ( viewtoupdate.ActiveViewport.IsPerspectiveProjection ){
                double newLensLength = MakeRhinoLensFromConvertedLens(desiredLensLength, viewtoupdate);

                viewtoupdate.ActiveViewport.Camera35mmLensLength = newLensLength;
                viewtoupdate.Redraw();
            }

            
        }
        /// <summary>
        /// Acts on the currently selected view, not on any view tied to the saved one. The stored
        /// camera-terms lens is turned back into a Rhino length using the gates chosen now, not
        /// SavedFilmGate.
        /// </summary>
        public void RestoreSavedView( SavedView savedView)
        {
            if ( savedView == null ) return;
            RhinoView view = SelectedRhinoView;
            if ( view == null ) return;
            RhinoViewport viewport = view.ActiveViewport;
            viewport.SetCameraLocations(savedView.CameraTarget, savedView.CameraPosition);
            viewport.CameraUp = savedView.CameraUp;
            double rhinolensLength = MakeRhinoLensFromConvertedLens( savedView.ConvertedLensLength, view);


            viewport.Camera35mmLensLength = rhinolensLength; 
          
           

            view.Redraw();
        }

        public double MakeConvertedLensFromRhinolens(double rhinolens, RhinoView viewtoupdate)
        {
          
            FilmGate currentFilmGate = CamLensTracking.Instance.DesiredFilmGate;
            if (SelectedViewportFilmgate!= null  && currentFilmGate !=null){
                // Converts a Rhino 35mm lens to the chosen camera: a 36 mm viewport gate and a 24
                // mm camera gate give a factor of 1.5, so 75 becomes 50. Upright gates are matched
                // on height, as in MakeRhinoLensFromConvertedLens. Returns 0 if either gate is
                // missing.
                double convertedlensFactor = SelectedViewportFilmgate.IsVertical ? (SelectedViewportFilmgate.Height / currentFilmGate.Height) : (SelectedViewportFilmgate.Width / currentFilmGate.Width);
                double newlenslength= Math.Round((rhinolens / convertedlensFactor), 2); 
                return newlenslength;
            }
            return 0;
        }

        /// <summary>
        /// The inverse of MakeConvertedLensFromRhinolens: it multiplies instead of dividing and
        /// does not round. A viewport gate 36 wide and a camera gate 24 wide give a factor of 1.5,
        /// so 50 becomes 75. The selected view uses its cached gate, while any other view gets a
        /// gate built from its own viewport. Returns 0 when no desired gate is set.
        /// </summary>
        public double MakeRhinoLensFromConvertedLens(double desiredLens, RhinoView viewtoupdate)    {
              // This is the the unadjusted lens length
              FilmGate currentFilmGate = CamLensTracking.Instance.DesiredFilmGate;
              
              FilmGate viewportfilmgate;
              double filmgateFactor;
              
              if ( viewtoupdate == SelectedRhinoView) {
            viewportfilmgate = SelectedViewportFilmgate;
          } else {
            viewportfilmgate = GetRhinoViewportFilmGate(viewtoupdate.ActiveViewport);
          }

           if (viewtoupdate != null  && currentFilmGate !=null)
         
          
            {
                // IsVertical is set only when the viewport gate is narrower than it is tall, so
                // square views are matched on width.
                if ( !viewportfilmgate.IsVertical) {
                // Create a Convert Factor from Rhino Lens to Camera Lens
                    filmgateFactor =  (viewportfilmgate.Width / currentFilmGate.Width) ;
               } else {
                 filmgateFactor =  (viewportfilmgate.Height / currentFilmGate.Height) ;
               }
                double lenslengthFactor = (filmgateFactor * desiredLens);  

               
               
                return lenslengthFactor;
            }
            return 0;
        }

        /// <summary>
        /// Gathers the clipping plane objects from SectionsTable whose geometry lists this viewport
        /// among those it clips. The result is an empty array, not null, when none match.
        /// </summary>
        private Guid[] GetViewClippingPlanes(Guid viewportId)
        {
                List<Guid> viewIds = new List<Guid>();
                ClippingPlaneObject[] clpObjArray = SectionsTable.Instance.GetAllClippingPlaneObjects();
                foreach ( ClippingPlaneObject clippingPlaneObject in clpObjArray )
                {
                   Guid[] activeViews =clippingPlaneObject.ClippingPlaneGeometry.ViewportIds();
                   
                   if ( activeViews.Contains(viewportId)){
                    viewIds.Add(clippingPlaneObject.Id);
                   }
                }
            return viewIds.ToArray();
        }

        /// <summary>
        /// May be called for a viewport other than the selected one; the stored list is replaced
        /// with that viewport's planes.
        /// </summary>
        public void UpdateClippingPlanes(RhinoViewport viewport)
        {
                Guid[] clipguids = GetViewClippingPlanes(viewport.Id);
                if ( clipguids != null){
                    ViewClippingPlaneGuids = clipguids;
                }
            
        }
        
     

        
        private double GetViewportAspectRatio( RhinoViewport viewport){
           if ( viewport != null ) {
            int viewportWidth = viewport.Size.Width;
            int viewportHeight = viewport.Size.Height;
            // Rounded to two places, so 1920 by 1080 gives 1.78. A null viewport gives 0.
            return Math.Round(((double)viewportWidth / (double)viewportHeight), 2);
           }
           return 0;
        }

        /// <summary>
        /// This function grabs the viewport filmgate dims from the
        /// rhino current viewport Window
        /// </summary>
        private FilmGate GetRhinoViewportFilmGate(RhinoViewport viewport)
        {
            
            
            // Uses this viewport's own ratio, so a view other than the selected one gets its own
            // gate.
            double aspectRatio = GetViewportAspectRatio(viewport);
            // The gate is 24 on the short side and scaled on the long side: a ratio of 1.78 gives
            // 42.72 by 24, and 0.5 gives 24 by 48. These gates pass true for viewportFilmGate, so
            // FilmGate keeps them out of its shared list.
            if (viewport.Size.Width > viewport.Size.Height){
               return new FilmGate(( 24 * aspectRatio), 24, "ViewportFilmGate", "ViewportFilmGate", true);
            } else {
                return new FilmGate(24, ( 24 / aspectRatio), "ViewportFilmGate", "ViewprtFilmGate", true);
            }
        }


        private bool IsVertical(RhinoViewport viewport )
        {
             // Uses the rounded ratio, so a view whose ratio rounds to 1.00 does not count as
             // vertical.
             double viewportAspectRatio = GetViewportAspectRatio(viewport);
             if ( viewportAspectRatio  < 1 ) return true;
             else return false;
        }


    }
}
