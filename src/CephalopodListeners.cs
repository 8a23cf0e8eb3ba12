using Rhino;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.Runtime;
using Rhino.Commands;
using Rhino.DocObjects;
using Eto.Forms;
using Rhino.Input;
using Rhino.Geometry;
using Rhino.Display;
using System;
using System.Collections.Generic;
using Cephalopod.CamLens;
using Cephalopod.Form;
using Cephalopod.Presets;
using Cephalopod.Sections;
using System.Runtime.InteropServices;
using System.Linq;

namespace Cephalopod
{
    /// <summary>
    /// Process-wide singleton. Its constructor subscribes the Rhino event handlers, so creating a
    /// second instance would handle every event twice.
    /// </summary>
    public class CephalopodListeners
    {
        private static readonly object lockObject = new object();
        private static CephalopodListeners _instance = null;

        public static CephalopodListeners Instance
        {
            get
            {
                // Double-checked lock. The outer test skips the lock once the instance exists, and
                // the inner test stops two threads that both passed the outer test from each
                // building one.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CephalopodListeners();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Holds clipping plane objects before orig state is stored
        /// </summary>
        private List<RhinoObject> ClippingPlanesToAdd = new List<RhinoObject>();

        /// <summary>
        /// Holds clipping plane objects before orig state is stored
        /// </summary>
        private List<RhinoObject> ClippingPlanesToDelete = new List<RhinoObject>();

        /// <summary>
        /// Set by a clipping plane replace and cleared only at the end of
        /// ProcessDeletedClippingPlane. While it is set, queued adds of planes missing from the
        /// table are skipped, and queued deletes leave the table alone.
        /// </summary>
        private bool ObjectModified { get; set; } = false;
        private bool ObjectAttributesModified { get; set; } = false;

        /// <summary>
        /// Each entry is an object[] of { object Id, new name, old name }, in that order.
        /// ProcessSectionAttributeChange reads them back by position.
        /// </summary>
        private List<Array> ObjectsWithAttributeModified = new List<Array>();

        /// <summary>
        /// Non-null means a view change is waiting. OnRhinoIdle tests it and UpdateActiveViewport
        /// resets it to null, so the panels update once per change rather than on every idle tick.
        /// </summary>
        private RhinoView ViewToUpdateWith = null;

        /// <summary>
        /// Holds the English name of the last command that ended. It is never cleared, so it can be
        /// stale by the time the add queue is processed.
        /// </summary>
        private string CommandName = String.Empty;

        private String[] ClippingCommands = new String[] { "EnableClippingPlane", "DisableClippingPlane" };

        private CephalopodListeners()
        {
            RhinoApp.WriteLine("Starting Cephalopod Listeners");

            AssignHandlers();
        }

        /// <summary>
        /// All handlers only queue work or set flags. The panel and table work happens later in
        /// OnRhinoIdle, where a burst of events is handled as one batch.
        /// </summary>
        private void AssignHandlers()
        {
            RhinoDoc.ReplaceRhinoObject += OnReplaceRhinoObject;
            RhinoDoc.AddRhinoObject += OnAddRhinoObject;
            RhinoDoc.DeleteRhinoObject += OnDeleteRhinoObject;
            RhinoDoc.UndeleteRhinoObject += OnUndeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes += OnModifyObjectAttributes;
            RhinoDoc.SelectObjects += OnSelectObjects;
            RhinoDoc.DeselectObjects += OnDeselectObjects;
            RhinoDoc.DeselectAllObjects += OnDeselectAllObjects;
            RhinoView.SetActive += OnChangeActiveViewport;
            // Both activating and modifying a view route here, and either one schedules the same
            // deferred viewport update.
            RhinoView.Modified += OnChangeActiveViewport;
            Rhino.Commands.Command.EndCommand += OnCommandCalled;
            RhinoApp.Idle += OnRhinoIdle;
        }

        private void OnAddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            // Only clipping planes are queued. Every other added object is ignored.
            if (e.TheObject is ClippingPlaneObject)
            {
                ClippingPlanesToAdd.Add(e.TheObject);
            }
        }

        private void OnDeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (e.TheObject is ClippingPlaneObject)
            {
                ClippingPlanesToDelete.Add(e.TheObject);
            }
        }

        private void OnUndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (e.TheObject is ClippingPlaneObject)
            {
                // An undeleted plane goes through the same path as a new one, so it is added back
                // to the table and the panel.
                ClippingPlanesToAdd.Add(e.TheObject);
            }
        }

        private void OnReplaceRhinoObject(object sender,RhinoReplaceObjectEventArgs e)
        {
            //only a clipping plane's replace sets the flag, as only its delete clears it again
            if (e.NewRhinoObject is ClippingPlaneObject)
            {
                ObjectModified = true;
            }
        }

        private void OnModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            if (e.RhinoObject.ObjectType == Rhino.DocObjects.ObjectType.ClipPlane)
            {
                ObjectAttributesModified = true;
                // Only the names are kept, so later changes to other attributes are still recorded
                // but carry no extra data.
                ObjectsWithAttributeModified.Add(new object[] { e.RhinoObject.Id, e.NewAttributes.Name, e.OldAttributes.Name });
            }
        }

        private void OnSelectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            SendClippingSelectionStates(e.RhinoObjects, true);
        }

        private void OnDeselectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            SendClippingSelectionStates(e.RhinoObjects, false);
        }

        private void OnDeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            //if we have a panel, clear the selected state of every clipping plane on it
            FormSections sectionPanel = PanelManager.GetPanel<FormSections>() as FormSections;
            if (sectionPanel != null)
            {
                sectionPanel.SendClearAllClippingPlaneSelections();
            }
        }

        private void SendClippingSelectionStates(RhinoObject[] objects, bool selected)
        {
            //if we have a panel, send each clipping plane's selected state to it
            FormSections sectionPanel = PanelManager.GetPanel<FormSections>() as FormSections;
            if (sectionPanel == null)
                return;

            // OfType drops every selected object that is not a clipping plane. A selection without
            // planes sends nothing.
            foreach (ClippingPlaneObject clipObj in objects.OfType<ClippingPlaneObject>())
            {
                sectionPanel.SendClippingSelectionStateToWebview(clipObj, selected);
            }
        }

        private void OnDocumentChanged(object sender, DocumentEventArgs e)
        {
            SectionsTable.Instance.GetAllClippingPlanesFromCurrentDoc();
        }

        private void OnChangeActiveViewport(object sender,ViewEventArgs e)
        {
            // The view is taken from the document's active view, not from e.View. Because of that,
            // a Modified event on an inactive view still refreshes the active one.
            ViewToUpdateWith = RhinoDoc.ActiveDoc.Views.ActiveView;
        }

        private void OnModifyActiveViewport(object sender, ViewEventArgs e) 
        {
        }

        private void OnCommandCalled(object sender, CommandEventArgs e)
        {
            CommandName = e.CommandEnglishName;
        }

        private void OnRhinoIdle(object sender,EventArgs e)
        {
            //some operations require only one call when idle (e.g. modify active viewport), set a flag
            if (ViewToUpdateWith != null) //doing dirty check on start because this will be called all the time when idle
            {
                UpdateActiveViewport();              
            }
    
            // Adds run before deletes on purpose. ProcessDeletedClippingPlane clears
            // ObjectModified, so if deletes ran first, the adds that belong to a replace would see
            // the flag already cleared and be added as new planes.
            if(ClippingPlanesToAdd.Count > 0)
            {
                ProcessObjectAdded();
            }

            if(ClippingPlanesToDelete.Count > 0 )
            {
                ProcessDeletedClippingPlane();                
            }

            if(ObjectAttributesModified) 
            {
                ProcessSectionAttributeChange();
            }
        }

        /// <summary>
        /// Drains the add queue. Planes missing from the table are registered, unless a replace is
        /// pending. Planes already in the table get their enabled state and depth re-synced.
        /// </summary>
        private void ProcessObjectAdded()
        {
            RhinoApp.WriteLine("Processing Object Added");
            foreach (RhinoObject r in ClippingPlanesToAdd)
            {
                // An object can be disposed between being queued and this idle pass. Reading it
                // would fail, so it is skipped.
                if (r.Disposed) continue;

                if(r.ObjectType == Rhino.DocObjects.ObjectType.ClipPlane)
                {
                    //check if already exists in table
                    bool inTable = SectionsTable.Instance.CheckGuidExistsInTable(r.Id);

                    //this is a clipping plane
                    ClippingPlaneObject clipObj = r as ClippingPlaneObject;

                    //if it doesn't exist in table, add it
                    if (!inTable)
                    {
                        if (!ObjectModified) //this will be set to true if the clip was moved, because it will basically be a new guid, we don't want it added
                        {
                            SectionsTable.Instance.AddClippingPlaneToTable(clipObj);

                            //if we have a panel, send the clipping plane frame to it to add to the list
                            FormSections sectionPanel = PanelManager.GetPanel<FormSections>() as FormSections;
                            if (sectionPanel != null)
                            {
                                sectionPanel.SendClippingPlaneToWebview(clipObj);
                            }

                            // Refreshes the film viewport's clipping-plane list first, because
                            // CheckSelectedViewportForClip below reads ViewClippingPlaneGuids.
                            FilmViewport.Instance.UpdateClippingPlanes(FilmViewport.Instance.SelectedRhinoView.ActiveViewport);

                            //Check to see if this clip is set for active viewport, change state accordingly
                            bool shouldBeEnabled = CheckSelectedViewportForClip(clipObj);
                            //if we have a panel, send the clipping plane frame to set its state
                            FormSections sectionPanel2 = PanelManager.GetPanel<FormSections>() as FormSections;
                            if (sectionPanel2 != null)
                            {
                                sectionPanel2.SendClippingPlaneStateToWebview(clipObj, shouldBeEnabled);
                            }
                        }
                    }
                    else if (inTable) //if it does exist, check to see if it needs to switch to or from selected viewports
                    {
                        // When the last command enabled or disabled a clip, the state of every
                        // plane in the table is re-sent, not just this one, since the command may
                        // have affected several views.
                        if (ClippingCommands.Contains(CommandName))
                        {
                            FilmViewport.Instance.UpdateClippingPlanes(FilmViewport.Instance.SelectedRhinoView.ActiveViewport);
                            ClippingPlaneObject[] clipObjs = SectionsTable.Instance.GetAllClippingPlaneObjects();

                            foreach (ClippingPlaneObject c in clipObjs)
                            {
                                //Check to see if this clip is set for active viewport, change state accordingly
                                bool shouldBeEnabled = CheckSelectedViewportForClip(c);
                                //if we have a panel, send the clipping plane frame to set its state
                                FormSections sectionPanel2 = PanelManager.GetPanel<FormSections>() as FormSections;
                                if (sectionPanel2 != null)
                                {
                                    sectionPanel2.SendClippingPlaneStateToWebview(c, shouldBeEnabled);
                                }
                            }
                        }
                        //also check to see if depth was manually changed, if it was, update value
                        double oldDepth = SectionsTable.Instance.GetDepth(clipObj.Id);
                        // Exact comparison. Any change in PlaneDepth, however small, updates both
                        // the table and the panel.
                        if (clipObj.ClippingPlaneGeometry.PlaneDepth != oldDepth)
                        {
                            SectionsTable.Instance.SetDepth(clipObj.Id, clipObj.ClippingPlaneGeometry.PlaneDepth);
                            FormSections sectionPanel3 = PanelManager.GetPanel<FormSections>() as FormSections;
                            if (sectionPanel3 != null)
                                sectionPanel3.SendClippingPlaneDepthToWebview(clipObj, clipObj.ClippingPlaneGeometry.PlaneDepth);
                        }
                    }
                }
            }
            RhinoApp.WriteLine("Clearing ClippingToAdd");
            // The queue is cleared after the loop, including entries skipped as disposed or
            // ignored because of ObjectModified.
            ClippingPlanesToAdd.Clear();
        }

        /// <summary>
        /// Drains the delete queue. While ObjectModified is set, nothing is removed, because the
        /// deleted plane is taken to be part of a replace.
        /// </summary>
        private void ProcessDeletedClippingPlane()
        {
            RhinoApp.WriteLine("Processing Deleted Object");
            int count = 0;
            foreach (RhinoObject r in ClippingPlanesToDelete)
            {
                count++;
                RhinoApp.WriteLine($"Count: {count}");

                try
                {
                    RhinoApp.WriteLine("Trying");
                    if (r.ObjectType == Rhino.DocObjects.ObjectType.ClipPlane)
                    {
                        if (!ObjectModified)
                        {
                            //this is a clipping plane
                            ClippingPlaneObject clipObj = r as ClippingPlaneObject;
                            bool removed = SectionsTable.Instance.RemoveClippingPlaneFromTable(clipObj);

                            //if we have a panel, send the clipping plane frame to remove it
                            FormSections sectionPanel = PanelManager.GetPanel<FormSections>() as FormSections;
                            // The panel is told only when the table actually held the plane, so a
                            // plane the table never held sends nothing.
                            if (removed && sectionPanel != null)
                            {
                                sectionPanel.RemoveClippingPlaneFromWebview(clipObj);
                            }
                        }
                    }
                }
                catch (DocumentCollectedException)
                {
                    RhinoApp.WriteLine("Document Collected Exception");
                    continue;
                }
                catch 
                {
                    RhinoApp.WriteLine("Error on Delete Object");
                    continue;
                }
            }

            // Reached even when entries threw. The flag and the queue are always reset once a
            // delete batch has run.
            ObjectModified = false;
            ClippingPlanesToDelete.Clear();

        }

        private void ProcessSectionAttributeChange()
        {
            RhinoApp.WriteLine("Attributes Changed");

            foreach (object[] obj in ObjectsWithAttributeModified)
            {
                // Entries with any null element, such as an unset name, are dropped before the
                // type checks.
                if (obj.Any(item => item == null)) continue; //something failed on construction

                //make sure it's the right kind of objects
                if (obj[0] is Guid && obj[1] is String && obj[2] is String)
                {
                    String oldName = obj[1] as String;
                    String newName = obj[2] as String;

                    //check to make sure that this is not the same, sometimes it is for some reason.
                    if (oldName != newName)
                    {
                        FormSections sectionPanel = PanelManager.GetPanel<FormSections>() as FormSections;
                        Guid sectionGuid = (Guid)obj[0];
                        //if we have a panel, send the clipping plane info to the webview
                        if (sectionPanel != null)
                        {
                            sectionPanel.SendClippingPlaneNameToWebview(sectionGuid, oldName);
                        }
                    }
                }
            }

            // Runs after the loop, so an attribute batch is processed once and then forgotten.
            ObjectAttributesModified = false;
            ObjectsWithAttributeModified.Clear();
        }

        private void UpdateActiveViewport()
        {
            RhinoApp.WriteLine("Updating Active Viewport");

            //had a crash here where view to update with was null sometimes. Idk - happening when moving plugin window maybe - lets do a dirty null check
            if (ViewToUpdateWith == null) { return; }

            //the view gets its film view once, a known one is refreshed, and the active film view follows
            if (FilmView.AllFilmViews.TryGetValue(ViewToUpdateWith.MainViewport.Id, out FilmView filmView))
                filmView.UpdateFilmViewFromViewport();
            else
                _ = new FilmView(ViewToUpdateWith);
            // Runs after the FilmView for this viewport has been created or refreshed, so the
            // active film view it picks up is current.
            CamLensTracking.Instance.UpdateActiveFilmView();

            //Check Viewport Type to see if it should be added to Lensing interface or disabled
            switch (ViewToUpdateWith.ActiveViewport.ViewportType)
            {
                case ViewportType.StandardModelingViewport:
                    RhinoApp.WriteLine("Model View");
                    FilmViewport.Instance.SelectedRhinoView = ViewToUpdateWith;
                    UpdateSectionsPanelOnChangeView(false);
                    UpdateCamLensPanelOnChangeView();
                    break;
                case ViewportType.PageViewMainViewport:
                    RhinoApp.WriteLine("Layout View");
                    FilmViewport.Instance.SelectedRhinoView = ViewToUpdateWith; 
                    UpdateSectionsPanelOnChangeView(true);
                    SetCamLensPanelToDisabledView("Layout View");
                    break;
                case ViewportType.DetailViewport:
                    RhinoApp.WriteLine("Detail View");
                    FilmViewport.Instance.SelectedRhinoView = ViewToUpdateWith;
                    UpdateSectionsPanelOnChangeView(false);
                    UpdateCamLensPanelOnChangeView();
                    break;
                default:
                    RhinoApp.WriteLine("Every Other Viewport type");
                    UpdateSectionsPanelOnChangeView(true);
                    SetCamLensPanelToDisabledView(ViewToUpdateWith.ActiveViewport.ViewportType.ToString());
                    break;
            }

            // Clearing this ends the pending-update state that OnRhinoIdle checks.
            ViewToUpdateWith = null;
        }

        /// <summary>
        /// Loads the lensing page if needed, then sends only the values that differ from what is
        /// already stored, so the webview receives no message when nothing changed.
        /// </summary>
        private void UpdateCamLensPanelOnChangeView()
        {
            FormCamLens lensingInterface = PanelManager.GetPanel<FormCamLens>() as FormCamLens;
            if (lensingInterface == null)
                return;

            //if this page isn't loaded
            if(lensingInterface.CurrentLensingInterfaceState != FormCamLens.LensingInterfaceStates.Lensing) 
            {
                lensingInterface.LoadLensingInterface();
            }

            //Check if current view is in perspective mode. If so, send aspect ratio, stored lens info, and enabled status
            RhinoView currRhinoView = FilmViewport.Instance.SelectedRhinoView;
            if (currRhinoView == null) 
                return;

            // Enabled state follows the projection: non-perspective views disable the lens
            // controls and perspective views re-enable them. A message is sent only on a flip.
            if (!currRhinoView.ActiveViewport.IsPerspectiveProjection && lensingInterface.LensingInterfaceEnabled )
            {
                lensingInterface.LensingInterfaceEnabled = false;
                lensingInterface.SendInterfaceStateToWebview();
            }
            else if(currRhinoView.ActiveViewport.IsPerspectiveProjection && !lensingInterface.LensingInterfaceEnabled)
            {
                lensingInterface.LensingInterfaceEnabled = true;
                lensingInterface.SendInterfaceStateToWebview();
            }

            if (FilmViewport.Instance.AspectRatio != CamLensPresets.Instance.CurrentAspectRatio)
            {
                CamLensPresets.Instance.CurrentAspectRatio = FilmViewport.Instance.AspectRatio;
                lensingInterface.SendAspectRatioToWebview();
            }

            // Only an enabled interface has its lens synced from the viewport. A disabled one
            // keeps the last DesiredLensLength.
            if (lensingInterface.LensingInterfaceEnabled)
            {
                double camLensLength = currRhinoView.ActiveViewport.Camera35mmLensLength;
                double convertedLens = FilmViewport.Instance.MakeConvertedLensFromRhinolens(camLensLength, currRhinoView);
                if (convertedLens != CamLensTracking.Instance.DesiredLensLength)
                {
                    CamLensTracking.Instance.DesiredLensLength = convertedLens;
                    lensingInterface.SendLensLengthToWebview(convertedLens);
                }
            }
        }

        private void SetCamLensPanelToDisabledView(string viewType) {
            FormCamLens lensingInterface = PanelManager.GetPanel<FormCamLens>() as FormCamLens;
            if (lensingInterface == null)
                return;

            if(lensingInterface.CurrentLensingInterfaceState != FormCamLens.LensingInterfaceStates.Layout)
            {
                lensingInterface.LoadLayoutInterface();
            }    
        }

        /// <summary>
        /// inLayout = true tells the webview to lock section state changes. Per-plane enabled
        /// states are sent only when not in a layout.
        /// </summary>
        private void UpdateSectionsPanelOnChangeView(bool inLayout)
        {
            //Check if current view is in perspective mode. If not, disable changing state
            FormSections sectionsPanel = PanelManager.GetPanel<FormSections>() as FormSections;
            if (sectionsPanel == null)
                return;

            sectionsPanel.SendInterfaceStateToWebview(inLayout);

            //after checking that it's not a layout view, than we need to set state visibility of all clipping planes
            if (!inLayout)
            {
                ClippingPlaneObject[] objs = SectionsTable.Instance.GetAllClippingPlaneObjects();
                foreach(ClippingPlaneObject c in objs)
                {
                    bool shouldBeEnabled = CheckSelectedViewportForClip(c);
                    sectionsPanel.SendClippingPlaneStateToWebview(c,shouldBeEnabled);
                }
            }
            
        }

        /// <summary>
        /// True only when the plane's id is in the film viewport's list of clipping-plane ids for
        /// the selected view.
        /// </summary>
        private bool CheckSelectedViewportForClip(ClippingPlaneObject clip)
        {
            //check if it's selected
            bool selectedView = false;

            if (FilmViewport.Instance.ViewClippingPlaneGuids.Contains(clip.Id))
            {
                selectedView = true;
            }
            return selectedView;
        }
    }
}
