/*
 * Carries out a clipping-plane action named by a query that the QueryObject base class has parsed.
 * The constructor takes Parameter, Value and ObjectToActOn from the base and dispatches on the
 * lower-cased parameter. Actions rename the plane, set or turn off its depth, switch clipping on
 * or off and report the change to the sections panel, aim a view or picked details straight at the
 * plane, or draw a new layout detail that looks at it. The target view always comes from
 * FilmViewport.Instance.SelectedRhinoView, so it has to point at the intended view first.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;
using Cephalopod.Dialogs;
using Cephalopod.CamLens;
using Cephalopod.Form;
using System.Linq;

namespace Cephalopod.Dialogs
{
    public class SectionsQueryObject:QueryObject
    {
        public SectionsQueryObject( string query, string guidstring ): base (query, guidstring)
        {
           
            if ( Parameter != null ){
            ClippingPlaneObject clippingPlane = null;
            if ( ObjectToActOn != null ){
                // Objects that are not clipping planes leave this null, so most cases below do
                // nothing for them.
                clippingPlane = ObjectToActOn as ClippingPlaneObject;     
            }
           
            // Only the parameter is lower-cased. Value is passed on as received, so enableclipping
            // compares it exactly against "enable", and anything else disables.
            switch (Parameter.ToLower()){
                case "newname":
                   if ( clippingPlane != null ) NewClippingName (clippingPlane, Value);
                   break;

                 case "newdepth":
                    
                   if ( ObjectToActOn != null && clippingPlane != null ){
                        RhinoApp.WriteLine("New Depth");
                        // A depth of zero or less turns depth clipping off instead of setting a
                        // depth.
                        double newDepth = ConvertStringToDouble(Value);
                        SetClippingDepth(clippingPlane, newDepth);
                        FilmViewport.Instance.SelectedRhinoView.Redraw();
                   }    
                   break;

                case "enableclipping":
                    RhinoView currView= FilmViewport.Instance.SelectedRhinoView;
                    if ( currView != null && clippingPlane != null ){
                        RhinoApp.WriteLine("Enabling Clipping Plane");
                        EnableClippingPlane(clippingPlane, Value, currView.ActiveViewport);
                    }
                  break;

                case "createdetail":
                    // Uses a fixed scale of 48 and a fixed display mode name. A null plane makes
                    // CreateDetailFrom log and return.
                    CreateDetailFrom(48, "Arctic Drafting Default", clippingPlane);
                    break;

                case "deleteclipping":
                    RhinoApp.WriteLine("Not Yet Implemented");
                    break;

                case "setview":
                    if ( clippingPlane != null ) SetViewToClipping(clippingPlane);
                     break;
                
                case "loaddocclippings":
                    RhinoApp.WriteLine("Load All Document Clipping Planes");
                    // Changes nothing in the document; it only sets ReturnToWebview to a
                    // one-element array naming the request.
                    ReturnToWebview= new string[]{"loaddocclippings"};
                    break;
                default:
                    RhinoApp.WriteLine("Invalid option.");
                    break;
                }
            }
        }

        private void NewClippingName(ClippingPlaneObject clippingPlane, string value){
            clippingPlane.Attributes.Name = value;
            // The label style shows the object name as a text dot. CommitChanges writes the
            // attribute change to the document before the redraw.
            clippingPlane.Attributes.ClippingPlaneLabelStyle = SectionLabelStyle.TextDotFromName;
                clippingPlane.CommitChanges();
                RhinoDoc.ActiveDoc.Views.Redraw();
        }
        private void SetClippingDepth(ClippingPlaneObject clippingPlane, double newDepth){
            // A positive depth turns depth clipping on if needed and sets it. Zero or less only
            // turns it off, leaving the stored depth as it was.
            if ( newDepth > 0 ){
                if (!clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled ){
                clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled = true;
             
                }
            clippingPlane.ClippingPlaneGeometry.PlaneDepth = newDepth;
            clippingPlane.CommitChanges();
            } else {
                clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled = false;
                clippingPlane.CommitChanges();
            }
        }

        private void EnableClippingPlane(ClippingPlaneObject clippingplane, string action, RhinoViewport currViewport){
         
            // Only modeling and detail viewports can be clipped; other views get a message. The
            // true argument commits the change at once.
            if ( currViewport.ViewportType == ViewportType.StandardModelingViewport
                 || currViewport.ViewportType == ViewportType.DetailViewport ){
              bool instateInGui;
                if ( action == "enable" ){
                clippingplane.AddClipViewport(currViewport, true);//Enable in Current Viewport
                instateInGui = true;
                } else {
                clippingplane.RemoveClipViewport(currViewport, true);
                instateInGui = false;
                }
                // The panel is found by type for the active document. If it is not open, or is not
                // a FormSections, the web view is not told.
                Panel panel = PanelManager.GetPanel<FormSections>();
                if ( panel is FormSections ){
                    FormSections formSections =panel as FormSections;
                    formSections.SendClippingPlaneStateToWebview( clippingplane,  instateInGui );
                }
            } else {
                RhinoApp.WriteLine("Can Only Apply Clipping Planes to Modeling Views or Detail Views");
            }
        }

        
        private void SetViewToClipping(ClippingPlaneObject clippingPlane ){
            RhinoView currView= FilmViewport.Instance.SelectedRhinoView;
            if ( currView == null ) return;
            RhinoViewport currViewport = currView.ActiveViewport;
            ViewportType viewportType = currView.ActiveViewport.ViewportType;
            // Modeling and detail viewports are aimed directly. On a layout page the user picks
            // details and each is aimed, and cancelling or picking none leaves every view as it
            // was.
            if ( viewportType == ViewportType.StandardModelingViewport ){
                SetModelViewToClipping (clippingPlane, currViewport);
            }
            if ( viewportType == ViewportType.DetailViewport ){
                SetModelViewToClipping (clippingPlane, currViewport);
            }
           
            if ( viewportType == ViewportType.PageViewMainViewport ){
                DetailViewObject[] detailViewObject = GetLotsOfDetails();
                if ( detailViewObject == null ) return;
                if ( detailViewObject.Length < 1 ) return;
                foreach ( DetailViewObject detail in detailViewObject ){
                    
                    SetModelViewToClipping (clippingPlane, detail.Viewport);
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
             
        private void SetModelViewToClipping(ClippingPlaneObject clippingPlane, RhinoViewport curViewport){
            // The camera sits 10 units along the plane normal from the object's box centre and
            // looks back at that centre in parallel projection. The construction plane becomes the
            // clipping plane, and up is the negated plane Y axis.
            Point3d center = GetCenter( clippingPlane, clippingPlane.ClippingPlaneGeometry.Plane);
                Vector3d normal = clippingPlane.ClippingPlaneGeometry.Plane.Normal;
                Point3d cameraLocation = center + normal*10;
                curViewport.SetConstructionPlane( clippingPlane.ClippingPlaneGeometry.Plane );
                curViewport.ChangeToParallelProjection(true);
            
                curViewport.SetCameraLocations( cameraLocation, center ); 
              curViewport.CameraUp  = -1 * clippingPlane.ClippingPlaneGeometry.Plane.YAxis;
        }

        private void SetDetailViewToClipping(ClippingPlaneObject clippingPlane, RhinoViewport curViewprot){
            RhinoApp.WriteLine("In Detail View - Still Implementing This");
        }

        /// <summary>
        /// IsParallelTo gives 1 for the same direction, -1 for opposite and 0 otherwise, so only
        /// axes pointing up along world Z count. xVector is returned only when it points up and
        /// yVector does not; every other case returns yVector.
        /// </summary>
        public Vector3d FindUpVector(Vector3d yVector, Vector3d xVector){

            int zParallelYCount = 0;
            int zParallelXcount = 0;
            Vector3d zVector = Vector3d.ZAxis;

            if ( yVector.IsParallelTo(zVector) > 0 ){
                zParallelYCount++;
            }
            if ( xVector.IsParallelTo(zVector) > 0 ){
                zParallelXcount++;
            }
            if ( zParallelXcount > zParallelYCount ){
                return xVector;
            } else {
                return yVector;
            }
        }

        private DetailViewObject[] GetLotsOfDetails()
        {
            // Select multiple details
            Result result = RhinoGet.GetMultipleObjects("Choose Details", true, ObjectType.Detail, out ObjRef[] objRefs);
            // Returns null when the pick does not succeed.
            if (result != Rhino.Commands.Result.Success) return null;
            DetailViewObject[] detailViewObjects=objRefs.Select(objRef => objRef.Object() as DetailViewObject).ToArray();
            return detailViewObjects;
        }

        /// <summary>
        /// Works only when the selected view is a layout page. The user draws a rectangle on the
        /// page's construction plane, and DrawRectangle leaves its points Unset when nothing is
        /// drawn. The new detail is aimed at the plane, scaled when detScale is positive,
        /// projection-locked, switched to the named display mode if that mode exists, and finally
        /// clipped by the plane.
        /// </summary>
        public void CreateDetailFrom(double detScale, string displayModeName,ClippingPlaneObject clippingPlane)
        {
            RhinoApp.WriteLine("Creating Detail from " + clippingPlane?.Attributes.Name );
            RhinoView currView= FilmViewport.Instance.SelectedRhinoView;
            RhinoDoc doc = RhinoDoc.ActiveDoc;
          
            if ( doc == null || 
                 clippingPlane == null|| currView == null ) return;
            ViewportType viewportType = currView.ActiveViewport.ViewportType;
            if ( viewportType != ViewportType.PageViewMainViewport )
            {
                RhinoApp.WriteLine("Active view is not a layout.");
                return;
            }

            Plane currPlane = currView.MainViewport.GetConstructionPlane().Plane; //cplane
           
            DrawRectangle draw = new DrawRectangle( currPlane, clippingPlane.Name);
            
            if ( draw.pt1 != Point3d.Unset && draw.pt2 != Point3d.Unset ){
                RhinoPageView rhinoPageView = currView as RhinoPageView;
                string detailTitle = clippingPlane.Attributes.Name;
                if ( detailTitle ==null ) detailTitle = "Clipping Plane";
                // Only X and Y of the drawn corners are kept, as page coordinates for
                // AddDetailView.
                Point2d pt1 = new Point2d( draw.pt1.X, draw.pt1.Y );
                Point2d pt2 = new Point2d( draw.pt2.X, draw.pt2.Y );

                var detail = rhinoPageView.AddDetailView(detailTitle, pt1, pt2, DefinedViewportProjection.Perspective);
                if ( detail == null ){
                    RhinoApp.WriteLine("No Detail Created");
                    return;
                }
                SetModelViewToClipping(clippingPlane, detail.Viewport);

                // Viewport changes are committed right after aiming, and again after the display
                // mode switch, so each one is stored with the detail.
                detail.CommitViewportChanges();
                // Sets detScale model units to 1 page unit, for example 48 to 1.
                if ( detScale > 0 ) detail.DetailGeometry.SetScale(detScale, doc.ModelUnitSystem, 1.0, doc.PageUnitSystem);
               
                if (!detail.DetailGeometry.IsProjectionLocked )
                {
                detail.DetailGeometry.IsProjectionLocked = true;
                
                }
                detail.CommitChanges();

                DisplayModeDescription displayMode = DisplayModeDescription.FindByName(displayModeName);
                if ( displayMode != null && detail.Viewport.DisplayMode.Id != displayMode.Id ){
                    detail.Viewport.DisplayMode = displayMode;
                    detail.CommitViewportChanges();
                }

                EnableClippingPlane(clippingPlane, "enable", detail.Viewport);
            }

        }
        
        Point3d GetCenter(RhinoObject obj,                // input BRep or Mesh (accepted by Geometry.GetBoundingBox)
                             Plane plane         )
        {
        // The box is aligned to plane and given in plane coordinates, so the transform below
        // carries its corners out to world space.
        BoundingBox bbox = obj.Geometry.GetBoundingBox(plane);
        // A Transform in the XY plane given one in another plane.
        Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);

        var cube = bbox.GetCorners(); // 8 points: corners of the
        // bounding box

        // Transform the points before computing the box parameters in the
        // XY plane.
        // In the example below corner points 0 and 6 are on opposite corners
        // of the box so element-wise addition and a multiply by 0.5
        // will get us to the center of the bounding box.
        cube[0].Transform(xform);
        cube[6].Transform(xform);
        Point3d center = (cube[0] + cube[6])*0.5;
        return center ;
        }
    }
}
