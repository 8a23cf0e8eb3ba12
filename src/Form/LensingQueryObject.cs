using Cephalopod.CamLens;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;

namespace Cephalopod.Form
{
    /// <summary>
    /// Interprets one web-page query (parameter=value) against the object found from the GUID, and
    /// fills ReturnToWebview with follow-up actions the panel must run afterwards.
    /// </summary>
    public class LensingQueryObject : QueryObject
    {
        public LensingQueryObject(string query, string guidstring) : base(query, guidstring)
        {
            // Parse queries to figure out what to do next

            if (Parameter != null)
            {
                // Parameter is lowercased but Value is passed through unchanged, so gate and group
                // short names keep their case. An unknown parameter does nothing.
                switch (Parameter.ToLower())
                {
                    case "setinitialstates":
                        SetInitialStates();
                        break;
                    case "lenslength":
                        SetLensLength(Value);
                        break;
                    case "lensgroup":
                        SetLensGroup(Value);
                        // The page has to be refreshed after a group change, so "UpdateLensGroup"
                        // is queued even if the group was not found.
                        ReturnToWebview = new string[] { "UpdateLensGroup" };
                        break;
                    case "aspectratio":
                        SetAspectRatio(Value);
                        break;
                    case "filmgate":
                        SetFilmGate(Value);
                        ReturnToWebview = new string[] { "UpdateFilmGate" };
                        break;
                    case "fgwidth":
                        SetCustomGateDims("width", Value);
                        break;
                    case "fgheight":
                        SetCustomGateDims("height", Value);
                        break;
                    case "savecurrentview":
                        // Nothing is saved here; the panel performs the save when it handles
                        // "SaveCurrentView".
                        ReturnToWebview = new string[] { "SaveCurrentView" };
                        break;
                    case "restoresavedview":
                        if (RestoreSavedView())
                        {
                            // Only queued on success, so the page is not refreshed with gate and
                            // lens values that were never applied.
                            ReturnToWebview = new string[] { "UpdateFilmGate", "UpdateLensLength" };
                        }
                        break;
                    case "update":
                        UpdateSavedView();
                        break;
                    case "newsvname":
                        UpdateSavedViewName(Value);
                        break;
                    case "svchangegate":
                        UpdateSavedViewGate(Value);
                        break;
                    case "svchangelens":
                        UpdateSavedViewLens(Value);
                        break;
                    case "svcopy":
                        // CopySavedView returns null when no SavedView was resolved, yet
                        // "SendSavedViewToWebview" is queued either way.
                        ReturnObject = CopySavedView();
                        ReturnToWebview = new string[] { "SendSavedViewToWebview" };
                        break;
                    case "svdelete":
                        DeleteSavedView();
                        break;
                    case "exportsavedviews":
                        ExportAllSavedViews();
                        break;
                }
            }
        }

        /// <summary>
        /// Redirect to FormCamLens and set the initial states.
        /// </summary>
        private void SetInitialStates()
        {
            (PanelManager.GetPanel<FormCamLens>() as FormCamLens).SetLensingInitialStates();
        }

        /// <summary>
        /// Restore the Saved View's Film Gate and Lens Length. 
        /// </summary>
        /// <returns></returns>
        private bool RestoreSavedView()
        {
            if (ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                // Get the Saved View and current Film Gate
                SavedView sv = ObjectToActOn as SavedView;
                FilmGate currentgate = CamLensTracking.Instance.DesiredFilmGate;

                // Check if the Film Gates are difference and set the current one if needed
                if (sv.SavedFilmGate != currentgate)
                {
                    CamLensTracking.Instance.DesiredFilmGate = sv.SavedFilmGate;
                }
                CamLensTracking.Instance.DesiredLensLength = sv.ConvertedLensLength;

                // Restore the Saved View
                FilmView currentfv = CamLensTracking.Instance.ActiveFilmView;
                if (currentfv != null)
                {
                    // The desired gate and lens must be set before the restore, because the film
                    // view reads them from CamLensTracking.
                    currentfv.RestoreSavedView(sv);
                    return true;
                }
                else
                {
                    RhinoApp.WriteLine("Couldn't Find FilmView for Active View");
                    return false;
                }

            }

            RhinoApp.WriteLine("Saved View Not Found");
            return false;
        }

        /// <summary>
        /// Update the Current Saved View or do whatever necessary stuff
        /// </summary>
        private void UpdateSavedView()
        {
            if (ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                SavedView sv = ObjectToActOn as SavedView;

                // Get the current view.
                RhinoView rv = RhinoDoc.ActiveDoc.Views.ActiveView;

                // Update the View
                if (rv != null &&
                    FilmView.AllFilmViews.TryGetValue(rv.ActiveViewportID,
                    out FilmView? fv))
                {
                    // The new lens length comes from the film view of the active viewport, not
                    // from the saved view's own ConvertedLensLength.
                    sv.UpdateSavedView(rv, fv.CurrentFilmGateLensLength);
                }
            }
        }

        /// <summary>
        /// Update the Name of the Saved View from the object
        /// </summary>
        /// <param name="newName"></param>
        private void UpdateSavedViewName(string newName)
        {
            if (!string.IsNullOrEmpty(newName) && ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                SavedView sv = ObjectToActOn as SavedView;
                sv.Name = newName;
            }
        }

        /// <summary>
        /// Update the Gate for the Saved View
        /// </summary>
        /// <param name="gateShortName"></param>
        private void UpdateSavedViewGate(string gateShortName)
        {
            if (ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                FilmGate? gate = FilmGate.GetFilmGateByShortName(gateShortName);

                if (gate == null)
                {
                    RhinoApp.WriteLine("Can't Find FilmGate");
                    return;
                }

                SavedView sv = ObjectToActOn as SavedView;
                sv.SavedFilmGate = gate;
            }
        }

        /// <summary>
        /// Update the desired Lens Length for the saved view
        /// </summary>
        /// <param name="lensvalue"></param>
        private void UpdateSavedViewLens(string lensvalue)
        {
            if(ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                // ConvertStringToDouble returns -1 when parsing fails, so the > 0 check also drops
                // unparsable input.
                double lensLength = ConvertStringToDouble(lensvalue);

                if (lensLength > 0)
                {
                    (ObjectToActOn as SavedView).ConvertedLensLength = lensLength;
                }
            }
        }

        private SavedView? CopySavedView()
        {
            if(ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                // The true flag is passed to the SavedView copy constructor; the resulting copy is
                // handed back through ReturnObject.
                SavedView newsv = new SavedView(ObjectToActOn as SavedView, true);
                return newsv;
            }

            return null;
        }

        private void DeleteSavedView() { 
            if(ObjectToActOn != null && ObjectToActOn is SavedView)
            {
                SavedView.DeleteSavedView(ObjectToActOn as SavedView);
            }
        }

        /// <summary>
        /// Iterate through all SavedViews looking at each one with ExportSavedView()
        /// </summary>
        private void ExportAllSavedViews()
        {
            // Every image uses the size of the active view's bounds, truncated to int (for example
            // 1024.7 becomes 1024).
            RhinoView view = CamLensTracking.Instance.ActiveRhinoView;
            if (view == null)
            {
                return;
            }
            double width = view.Bounds.Width;
            double height = view.Bounds.Height;

            // Get Folder
            SelectFolderDialog dialog = new SelectFolderDialog();
            dialog.Title = "Folder to Export Saved Views To";
            dialog.Directory = null;
            // Any result other than Ok, including cancel, aborts before any view is restored.
            var result = dialog.ShowDialog(null);
            if (result != DialogResult.Ok)
            {
                return;
            }
            var folder = dialog.Directory;


            var savedViews = SavedView.GetAllSavedViews();

            foreach (SavedView sv in savedViews)
            {
                // Each export restores the saved view into the active viewport, so after the loop
                // the viewport shows the last saved view.
                ExportSavedView(sv, (int)width, (int)height, folder);
            }
        }

        /// <summary>
        /// Restore the View to the SavedView and capture an image to export
        /// </summary>
        /// <param name="sv"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="folder"></param>
        private void ExportSavedView(SavedView sv, int width, int height, string folder)
        {
            FilmView fv = CamLensTracking.Instance.ActiveFilmView;
            if (fv == null)
            {
                RhinoApp.WriteLine("Couldn't Find FilmView for Active View");
                return;
            }

            // Restore the Saved View
            fv.RestoreSavedView(sv);

            // Capture the Viewport
            ViewCapture vc = new ViewCapture
            {
                Width = width,
                Height = height,

                ScaleScreenItems = false,
                DrawAxes = false,
                DrawGrid = false,
                DrawGridAxes = false,
                TransparentBackground = false
            };

            using Bitmap bitmap = vc.CaptureToBitmap(fv.WrappedRhinoView);

            if (bitmap != null)
            {
                // Get the current view name, file name, and file path
                string name = sv.Name;
                
                // Check if any required variable are missing.
                if (String.IsNullOrEmpty(folder) || String.IsNullOrEmpty(name))
                {
                    Console.WriteLine("Unable to get name or path.");
                    return;
                }

                // The saved view name becomes the file name. Duplicate names overwrite each other
                // in the folder.
                string filepath = Path.Combine(folder, name + ".jpg");

                // Save the Image
                bitmap.Save(filepath, ImageFormat.Jpeg);              

                RhinoApp.WriteLine(name + ".jpg" + " Exported in " + folder);
            }
        }



        /// <summary>
        /// Try to Set the Current Film Gate using the Film Gate short name
        /// </summary>
        /// <param name="GateShortName"></param>
        private void SetFilmGate(string GateShortName)
        {
            // Any short name containing "custom" selects the shared "Custom" gate. Its width and
            // height arrive later through fgwidth/fgheight.
            if (GateShortName.Contains("custom"))
            {
                // Assign current Film Gate as Custom Film Gate. The Width and Height will be assigned separately.
                FilmGate? cgate = FilmGate.GetFilmGateByShortName("Custom");
                if (cgate == null)
                {
                    RhinoApp.WriteLine("Custom Film Gate Not Found");
                    return;
                }

                CamLensTracking.Instance.DesiredFilmGate = cgate;
                return;
            }

            // Find and set the current Film Gate by the Short Name
            FilmGate? gate = FilmGate.GetFilmGateByShortName(GateShortName);
            if (gate != null)
            {
                CamLensTracking.Instance.DesiredFilmGate = gate;
                return;
            }

            RhinoApp.WriteLine("Can't Find Chosen Film Gate");
            return;
        }

        /// <summary>
        /// Set the Width or Height of the Current Film Gate. Only for Custom Gates. This shouldn't be able to be hit if it isn't a custom gate.
        /// </summary>
        /// <param name="dimtype"></param>
        /// <param name="gateDim"></param>
        private void SetCustomGateDims(string dimtype, string gateDim)
        {
            FilmGate? gate = CamLensTracking.Instance.DesiredFilmGate;
            // The name is compared case-insensitively, so only a Custom gate can be resized.
            if (gate != null && gate.Name.ToLower() == "custom")
            {
                if(dimtype == "width")
                {
                    // A failed parse yields -1, and that value is still handed to SetGateWidth.
                    double width = ConvertStringToDouble(gateDim);

                    if(width != gate.Width)
                    {

                        gate.SetGateWidth(width);
                    }
                }else if( dimtype == "height")
                {
                    double height = ConvertStringToDouble(gateDim);

                    if (height != gate.Height)
                    {
                        gate.SetGateHeight(height);
                    }
                }
                // Runs after any change to a custom gate, even when neither dimension actually
                // changed.
                CamLensTracking.Instance.UpdateAllViewports();
            }
        }

        private void SetLensGroup(string LensGroupName)
        {
            LensGroup? group = LensGroup.GetLensGroupByShortName(LensGroupName);

            if (group != null)
            {
                CamLensTracking.Instance.CurrentLensGroup = group;
                return;
            }

            RhinoApp.WriteLine("Lens Group Object Not Found");
        }

        /// <summary>
        /// Set the Lens Length, this will be the desired lens length which will be applied once manual movement ends.
        /// </summary>
        /// <param name="lengthstring"></param>
        private void SetLensLength(string lengthstring)
        {
            double lensLength = ConvertStringToDouble(lengthstring);

            // Zero, negative and unparsable values are ignored without any message.
            if (lensLength > 0) {
                // Assign it to the CamLensTracking desired lens length, this will be pulled later in FilmView. It won't be applied until Manual Movement ends
                CamLensTracking.Instance.DesiredLensLength = lensLength;

                //// Figure out which view is active to get the updated desired lens length
                RhinoView currentview = RhinoDoc.ActiveDoc.Views.ActiveView;
                Guid activeguid = Guid.Empty;

                // Make sure we get the right Viewport ID based on the current Viewport Type
                if (currentview.ActiveViewport.ViewportType == ViewportType.StandardModelingViewport)
                {
                    // A standard viewport is keyed by its own id. A perspective detail is keyed by
                    // the main viewport of its layout page.
                    activeguid = currentview.ActiveViewportID;
                }else if (currentview.ActiveViewport.ViewportType == ViewportType.DetailViewport &&
                    currentview.ActiveViewport.IsPerspectiveProjection)
                {
                    activeguid = currentview.ActiveViewport.ParentView.MainViewport.Id;
                }
                
                // Call the ApplyLens Length on the Active ViewGuid
                if (FilmView.AllFilmViews.TryGetValue(activeguid, out FilmView fv))
                {
                    fv.ApplyDesiredLensLength(CamLensTracking.Instance.DesiredLensLength);
                    return;
                }

                RhinoApp.WriteLine("Couldn't Find Film View for Apply Lens Length");
            }

        }

        /// <summary>
        /// Set the Aspect Ratio to the desired amount.
        /// </summary>
        /// <param name="aspectRatiostring"></param>
        private void SetAspectRatio(string aspectRatiostring)
        {
            // Aspect ratio changes are applied only while a standard modelling viewport is active.
            if (CamLensTracking.Instance.ActiveRhinoView.ActiveViewport.ViewportType != ViewportType.StandardModelingViewport)
            {
                return;
            }

            double desiredRatio = ConvertStringToDouble(aspectRatiostring);

            // A value that equals the current ratio also reaches the "greater than zero" message
            // below.
            if (desiredRatio > 0 && desiredRatio != CamLensTracking.Instance.DesiredAspectRatio)
            {
                // Cannot set global aspect ratio to zero since it's used as a division factor...
                CamLensTracking.Instance.DesiredAspectRatio = desiredRatio;
                return;
            }

            RhinoApp.WriteLine("Aspect Ratio must be greater than zero");
        }
    }
}
