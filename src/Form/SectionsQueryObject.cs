/*
 * Handles requests from the clipping-plane panel's web view. The base QueryObject supplies
 * Parameter, Value and ObjectToActOn, and the constructor dispatches on the lower-cased Parameter.
 * Helpers rename a plane, set its depth, enable it in a viewport, delete it, aim views at it and
 * build layout details. State changes are reported back through FormSections when that panel is
 * open. Most requests do nothing without a ClippingPlaneObject, and unknown parameters are
 * ignored.
 */
using Cephalopod.CamLens;
using Cephalopod.Presets;
using Cephalopod.Sections;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input; 
using Rhino.Input.Custom;
using System;
using System.Linq;

// Meant to keep organized in relation to the handlers that I set up
namespace Cephalopod.Form
{
    public class SectionsQueryObject : QueryObject
    {
        //Constructor
        public SectionsQueryObject(string query, string guidstring) : base(query, guidstring)
        {
            // Without a parameter there is nothing to dispatch.
            if (Parameter == null)
                return;

            ClippingPlaneObject clippingPlane;
            // Any target that is not a clipping plane leaves clippingPlane null, and each branch
            // that needs one returns early.
            if(ObjectToActOn != null && ObjectToActOn is ClippingPlaneObject)
            {
                clippingPlane = ObjectToActOn as ClippingPlaneObject;
            }
            else
            {
                clippingPlane = null;
            }

            // Matching is case-insensitive: "SetView" and "setview" take the same branch.
            switch (Parameter.ToLower())
            {
                case "newdepth":
                    if (clippingPlane == null)
                        return;
                    if (clippingPlane != null)
                    {
                        var newDepth = ConvertStringToDouble(Value);
                        SetClippingDepth(clippingPlane, newDepth);
                        RhinoDoc.ActiveDoc.Views.Redraw();
                    }
                    return;
                case "newname":
                    if (clippingPlane == null)
                        return;
                    NewClippingName(clippingPlane, Value);
                    return;
                case "setview":
                    if (clippingPlane == null)
                        return;
                    SetViewToClipping(clippingPlane);
                    return;
                // The null plane check for this request happens inside EnableClippingPlane.
                case "enableclipping":
                    var currView = RhinoDoc.ActiveDoc.Views.ActiveView;
                    if (currView == null)
                        return;

                    EnableClippingPlane(clippingPlane, Value, currView.ActiveViewport);
                    return;
                case "deleteclipping":
                    if (clippingPlane == null)
                        return;
                    DeleteClippingPlane(clippingPlane);
                    return;
                case "createdetail":
                    // The decoded parts are read as a display scale and a display mode name; the
                    // branch stops unless exactly two parts exist and the looked-up scale is
                    // positive.
                    var detailInfo = DecodeString(Value);
                    var detailScale = DetailPresets.Instance.GetScaleFromDisplayScale(detailInfo[0]);
                    if (detailInfo.Length != 2 || detailScale <= 0)
                        return;
                    CreateDetailFrom(detailScale, detailInfo[1], clippingPlane);
                    return;
                // These two requests take no action here; they leave the request name in
                // ReturnToWebview.
                case "setinitialstates":
                    ReturnToWebview = new string[1] { "setinitialstates" };
                    return;
                case "loaddocclippings":
                    ReturnToWebview = new string[1] { "loaddocclippings" };
                    return;
                case "getscales":
                    UpdateDetailScales();
                    return;
                case "getdispmodes":
                    UpdateDisplayModes();
                    return;
            }
        }

        //Rename Clipping Plane
        private void NewClippingName(ClippingPlaneObject clippingPlane, string value)
        {
            clippingPlane.Attributes.Name = value;
            // The label style shows the new name as a text dot on the plane.
            clippingPlane.Attributes.ClippingPlaneLabelStyle = SectionLabelStyle.TextDotFromName;
            clippingPlane.CommitChanges();
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        //Set Clipping Plane Depth
        private void SetClippingDepth(ClippingPlaneObject clippingPlane, double newDepth)
        {
            // A positive depth turns depth clipping on and sets it; zero, negative or NaN input
            // turns depth clipping off and leaves the stored depth unchanged.
            if (newDepth > 0)
            {
                if(!clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled)
                    clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled = true;

                clippingPlane.ClippingPlaneGeometry.PlaneDepth = newDepth;
                clippingPlane.CommitChanges();
            }
            else
            {
                clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled = false;
                clippingPlane.CommitChanges();
            }
        }

        /// <summary>
        /// Any action other than "enable" removes the viewport, so an empty or misspelled action
        /// also disables clipping.
        /// </summary>
        private void EnableClippingPlane(ClippingPlaneObject clippingplane, string action, RhinoViewport currViewport)
        {
            if (clippingplane == null)
                return;

            // Only modeling and detail viewports can be clipped; a layout's main viewport gets a
            // message, and any other viewport type is ignored silently.
            if (currViewport.ViewportType == ViewportType.StandardModelingViewport || 
                currViewport.ViewportType == ViewportType.DetailViewport)
            {
                bool enable;
                if (action == "enable")
                {
                    clippingplane.AddClipViewport(currViewport, true);
                    enable = true;
                }
                else
                {
                    clippingplane.RemoveClipViewport(currViewport, true);
                    enable = false;
                }

                // The web view learns the new state only when the FormSections panel is open.
                Eto.Forms.Panel formpanel = PanelManager.GetPanel<FormSections>();
                if (formpanel is FormSections)
                {
                    (formpanel as FormSections).SendClippingPlaneStateToWebview(clippingplane, enable);
                }
            }
            else if(currViewport.ViewportType == ViewportType.PageViewMainViewport)
            {
                RhinoApp.WriteLine("Can Only Apply Clipping Planes to Modeling Views or Detail Views");
            }
            return;
        }

        //Set View to Clipping Plane
        private void SetViewToClipping(ClippingPlaneObject clippingPlane)
        {
            var currView = RhinoDoc.ActiveDoc.Views.ActiveView;
            var currViewport = currView.ActiveViewport;
            var viewPortType = currView.ActiveViewport.ViewportType;

            // Modeling and detail viewports are aimed directly; a layout instead prompts for
            // detail objects and aims each chosen detail.
            if (viewPortType == ViewportType.StandardModelingViewport)
            {
                SetModelViewToClipping(clippingPlane, currViewport);
            }
            if (viewPortType == ViewportType.DetailViewport)
            {
                SetModelViewToClipping(clippingPlane, currViewport);
            }
            if (viewPortType == ViewportType.PageViewMainViewport)
            {
                var lotsOfDetails = GetLotsOfDetails();
                // Cancelling or picking nothing returns before the redraw.
                if (lotsOfDetails == null || lotsOfDetails.Length < 1)
                    return;

                foreach (var det in lotsOfDetails)
                {
                    SetModelViewToClipping(clippingPlane, det.Viewport);
                }
            }
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        private void SetModelViewToClipping(ClippingPlaneObject clippingPlane, RhinoViewport curViewport)
        {
            // Viewing setup: the camera sits 10 units along the plane normal from the plane's
            // center and looks back at it. The view is parallel, the construction plane matches
            // the clipping plane, and the camera's up direction is the plane's negated Y axis.
            var center = GetCenter(clippingPlane, clippingPlane.ClippingPlaneGeometry.Plane);
            var surfaceNormal = clippingPlane.ClippingPlaneGeometry.Plane.Normal;
            var cameraPosition = center + (surfaceNormal * 10);
            
            curViewport.SetConstructionPlane(clippingPlane.ClippingPlaneGeometry.Plane);
            curViewport.ChangeToParallelProjection(true);
            curViewport.SetCameraLocations(cameraPosition, center);
            curViewport.CameraUp = -1 * clippingPlane.ClippingPlaneGeometry.Plane.YAxis;
        }

        private void SetDetailViewToClipping(ClippingPlaneObject clippingPlane, RhinoViewport curViewprot)
        {
            RhinoApp.WriteLine("In Detail View - Still Implementing This");
        }

        /// <summary>
        /// Returns xVector only when it points the same way as world Z and yVector does not.
        /// IsParallelTo gives a positive result only for same-direction vectors, so an
        /// anti-parallel axis is not counted. In every other case, including both or neither
        /// matching, yVector is returned.
        /// </summary>
        public Vector3d FindUpVector(Vector3d yVector, Vector3d xVector)
        {
            int yZIsParallel = 0;
            int xZIsParallel = 0;
            var zVector = Vector3d.ZAxis;

            if (yVector.IsParallelTo(zVector) > 0)
                yZIsParallel++;
            if (xVector.IsParallelTo(zVector) > 0)
                xZIsParallel++;

            if (xZIsParallel > yZIsParallel)
                return xVector;

            return yVector;
        }

        //Pick Details
        private DetailViewObject[] GetLotsOfDetails()
        {
            ObjRef[] objRefsArray;
           
            // Accepting nothing is allowed; any result other than Success yields null.
            var result = RhinoGet.GetMultipleObjects("Choose Details", true, ObjectType.Detail, out objRefsArray);
            if (result != Rhino.Commands.Result.Success)
                return null;

            // Each picked reference is cast with as, so a non-detail object would become a null
            // entry.
            return objRefsArray.Select(objRef => objRef.Object() as DetailViewObject).ToArray();
        }

        //Create a Detail
        public void CreateDetailFrom(double detScale, string displayModeName, ClippingPlaneObject clippingPlane)
        {
            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            if (RhinoDoc.ActiveDoc == null || clippingPlane == null || view == null)
                return;

            // Details can only be added on a layout page.
            if (view.ActiveViewport.ViewportType != ViewportType.PageViewMainViewport)
            {
                RhinoApp.WriteLine("Active view is not a layout.");
                return;
            }

            // The conduit collects two corner points on the page's construction plane; an unset
            // point means no rectangle was drawn and nothing is created.
            var conduit = new DrawRectangle(view.MainViewport.GetConstructionPlane().Plane, clippingPlane.Name);

            if (conduit.pt1 != Point3d.Unset && conduit.pt2 != Point3d.Unset)
            {
                RhinoPageView pageView = view as RhinoPageView;

                string name = clippingPlane.Attributes.Name;
                if (name == null)
                {
                    name = "Clipping Plane";
                }

                // Only X and Y are kept, as page coordinates for the detail's corners.
                Point2d pt0 = new Point2d(conduit.pt1.X, conduit.pt1.Y);
                Point2d pt1 = new Point2d(conduit.pt2.X, conduit.pt2.Y);

                DetailViewObject detail = pageView.AddDetailView(name, pt0, pt1, DefinedViewportProjection.Perspective);
                if (detail == null)
                {
                    RhinoApp.WriteLine("No Detail Created");
                    return;
                }

                // The detail is added as perspective, but aiming it at the plane switches it to
                // parallel projection.
                SetModelViewToClipping(clippingPlane, detail.Viewport);
                detail.CommitViewportChanges();

                if (detScale > 0)
                    detail.DetailGeometry.SetScale(detScale, RhinoDoc.ActiveDoc.ModelUnitSystem, 1, RhinoDoc.ActiveDoc.PageUnitSystem);

                if (!detail.DetailGeometry.IsProjectionLocked)
                    detail.DetailGeometry.IsProjectionLocked = true;

                detail.CommitChanges();

                var displayMode = DisplayModeDescription.FindByName(displayModeName);
                // The display mode changes only when one with that name exists and differs from
                // the current mode.
                if (displayMode != null && detail.Viewport.DisplayMode.Id != displayMode.Id)
                {
                    detail.Viewport.DisplayMode = displayMode;
                    detail.CommitViewportChanges();
                }

                // Clipping is turned on inside the new detail, which also reports the state to the
                // panel.
                EnableClippingPlane(clippingPlane, "enable", detail.Viewport);
            }
        }

        //Delete Clipping Plane
        private void DeleteClippingPlane(ClippingPlaneObject clippingPlane)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return;
            }

            // Deletion is quiet; the plane is removed from SectionsTable only after the document
            // delete succeeds and only if the table lists it.
            if (doc.Objects.Delete(clippingPlane.Id, true))
            {
                if (SectionsTable.Instance.CheckGuidExistsInTable(clippingPlane.Id))
                {
                    SectionsTable.Instance.RemoveClippingPlaneFromTable(clippingPlane);
                }

                doc.Views.Redraw();
            }
            else
            {
                RhinoApp.WriteLine("Failed to delete clipping plane object.");
                return;
            }
        }

        //Get Center of Clipping Plane
        private Point3d GetCenter(RhinoObject obj, Plane plane)
        {
            // The box is aligned to the plane and expressed in its local coordinates.
            var local_box = obj.Geometry.GetBoundingBox(plane);

            var xf = Transform.PlaneToPlane(Plane.WorldXY, plane);

            var corners = local_box.GetCorners();

            //Source: https://discourse.mcneel.com/t/make-planesurface-clipping-plane/184277/6
            corners[0].Transform(xf);
            // Corners 0 and 6 are opposite corners of the box; mapping them from plane-local to
            // world coordinates and averaging gives the world center. A local box from (-2,-1,0)
            // to (2,1,0) yields the plane's origin.
            corners[6].Transform(xf);

            return (corners[0] + corners[6]) / 2;
        }

        private void UpdateDisplayModes()
        {
            // Display modes are sent only when the FormSections panel exists.
            Eto.Forms.Panel formpanel = PanelManager.GetPanel<FormSections>();
            if (formpanel is FormSections)
            {
                (formpanel as FormSections).SendDisplayModesToWebview();
            }
        }

        private void UpdateDetailScales()
        {
            // Detail scales are sent only when the FormSections panel exists.
            Eto.Forms.Panel formpanel = PanelManager.GetPanel<FormSections>();
            if (formpanel is FormSections)
            {
                (formpanel as FormSections).SendDetailScalesToWebview();
            }
        }


    }
}
