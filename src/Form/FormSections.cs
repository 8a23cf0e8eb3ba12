using Cephalopod.CamLens;
using Cephalopod.Presets;
using Cephalopod.Sections;
using Eto.Forms;
using Microsoft.Win32;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Cephalopod.Form
{
    /// <summary>
    /// Simple Eto panel which uses a WebView and the Sections interface page.
    /// </summary>
    [Guid("80EA83A2-8433-4D76-A419-259AAC16BE12")]
    public class FormSections : Panel, IPanel
    {
        public bool PanelActive;
        public bool IndexLoaded;

        private string scheme;
        private string path;
        private string query;
        private bool RunParseQuery;
        private bool InitialStateLoaded { get; set; }

        readonly uint m_document_sn;

        public static Guid PanelId
        {
            get { return typeof(FormSections).GUID; }
        }

        WebView SectionsWebView = new WebView();
        public FormSections(uint documentSerialNumber)
        {
            m_document_sn = documentSerialNumber;

            Title = this.GetType().Name;

            // Assign Document Loading and Document Loaded Handlers
            AssignHandlers();

            // Create the Sections Layout
            Content = CreateWebViewLayout();
        }

        /// <summary>
        /// Find the file in Cephalopod subdirectory called html and point the WebView to it.
        /// </summary>
        /// <returns></returns>
        private WebView CreateWebViewLayout()
        {
            // Get the Plugin Directory
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string pluginHtmlFolder = Path.Combine(Path.GetDirectoryName(assemblyLocation), "html");
            string htmlfile = Path.Combine(pluginHtmlFolder, "Cephalopod_Sections_Interface.html");

            // Replace the Backslashes with Slashes for URL
            string path = htmlfile.Replace("\\", "/");
            // A file path with forward slashes is turned into a file URI.
            SectionsWebView.Url = new Uri(path);
            return SectionsWebView;
        }

        /// <summary>
        /// Get all Clipping Planes and send them to the Webview via SendClippingPlaneToWebview
        /// This needs to happen when the panel is opened so we can update things from Grasshopper
        /// </summary>
        private void UpdateWebviewAllClippingPlanes()
        {
            var clippingPlanes = SectionsTable.Instance.GetAllClippingPlaneObjects();
            foreach (ClippingPlaneObject clippingPlane in clippingPlanes)
            {
                SendClippingPlaneToWebview(clippingPlane);
            }
        }

        /// <summary>
        /// Set the Clipping Plane States
        /// </summary>
        public void SetClippingPlanesInitialStates()
        {
            InitialStateLoaded = true;
            bool inLayout = false;
            // A layout page switches the page into layout mode.
            if (RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ViewportType == ViewportType.PageViewMainViewport)
            {
                inLayout = true;
            }

            SendDisplayModesToWebview();
            SendDetailScalesToWebview();
            SendInterfaceStateToWebview(inLayout);
        }

        /// <summary>
        /// Assign Document Loading and Document Loaded Handlers.
        /// </summary>
        private void AssignHandlers()
        {
            // Released first, so a PanelShown after the constructor adds each handler once.
            ReleaseHandlers();
            SectionsWebView.DocumentLoading += OnSectionsWebviewDocumentLoading;
            SectionsWebView.DocumentLoaded += OnSectionsWebviewDocumentLoaded;
            RhinoApp.Idle += OnRhinoIdle;

        }

        /// <summary>
        /// Release Document Loading, Document Loaded and Idle Handlers.
        /// </summary>
        private void ReleaseHandlers()
        {
            SectionsWebView.DocumentLoading -= OnSectionsWebviewDocumentLoading;
            SectionsWebView.DocumentLoaded -= OnSectionsWebviewDocumentLoaded;
            RhinoApp.Idle -= OnRhinoIdle;
        }

        /// <summary>
        /// Add a Section
        /// </summary>
        public void SendClippingPlaneToWebview(ClippingPlaneObject clippingPlane)
        {
            if(clippingPlane == null)
            {
                return;
            }

            string clippingPlaneName;
            // Create Name if Object doesn't have a name.
            if (clippingPlane.Attributes.Name == null)
            {
                clippingPlaneName = "Clipping Plane";
            }
            else
            {
                clippingPlaneName = clippingPlane.Attributes.Name;
            }

            // Get the Depth
            double clippingPlaneDepth;
            if (clippingPlane.ClippingPlaneGeometry.PlaneDepthEnabled)
            {
                clippingPlaneDepth = clippingPlane.ClippingPlaneGeometry.PlaneDepth;
            }
            else
            {
                clippingPlaneDepth = 0.0;
            }

            // Get the active clipping planes for the viewport, Loop through them if any clipping guids are returned, if this clipping plane guid is in there put that
            bool clippingplaneIsActive = false;

            // A plane counts as active only if it clips the active viewport, as FilmViewport keeps it.
            FilmViewport.Instance.UpdateClippingPlanes(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport);
            {
                var clippingplaneguids = FilmViewport.Instance.ViewClippingPlaneGuids;
                if (clippingplaneguids.Length > 0)
                {
                    if (clippingplaneguids.Contains(clippingPlane.Id))
                    {
                        clippingplaneIsActive = true;
                    }
                }
            }

            // Check if the Clipping Plane is Selected and add a class name accordingly
            bool isSelected = false;
            int SelectionLevel = clippingPlane.IsSelected(false);
            // IsSelected returns 1 or 2 when the object is selected, so both count as selected.
            if (SelectionLevel == 1 || SelectionLevel == 2)
            {
                isSelected = true;
            }

            // Dependant on deserializeJsons implementation order
            var JSONString = JSONSerializer.SerializeToJson(new
            {
                name = clippingPlaneName,
                guid = clippingPlane.Id,
                depth = clippingPlaneDepth,
                active = clippingplaneIsActive,
                selected = isSelected
            });

            string js = "CreateDraftingPlaneStrip(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        /// <summary>
        /// Remove a single Drafting Plane from the Webview
        /// </summary>
        /// <param name="draftplane"></param>
        public void RemoveClippingPlaneFromWebview(ClippingPlaneObject draftplane)
        {
            if(draftplane == null)
            {
                return;
            }

            // Dependant on deserializeJsons implementation order
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                guid = draftplane.Id,
            });

            string js = "RemoveDraftingPlaneStrip(" + JSONString + ");";
            ExecuteJavascript(js);
        }


        public void SendClippingPlaneStateToWebview(ClippingPlaneObject section, bool clippingState)
        {
            string toggleString = "";
            if (clippingState)
            {
                // The label is the inverse of the state: a clipping plane that is on offers
                // "Disable".
                toggleString = "Disable";
            }
            else
            {
                toggleString = "Enable";
            }
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                guid = section.Id,
                toggle = toggleString
            });

            string js = "UpdateDraftingPlaneState(" + JSONString + ");";

            ExecuteJavascript(js);
        }

        public void SendClippingPlaneNameToWebview(Guid sectionId, string newName)
        {
            if (newName == null)
            {
                return;
            }

            string JSONString = JSONSerializer.SerializeToJson(new
            {
                guid = sectionId,
                name = newName
            });

            string js = "UpdateDraftingPlaneName(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendInterfaceStateToWebview(bool inLayout)
        {
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                inLayout = inLayout,
            });

            string js = "SetInterfaceState(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendClippingPlaneDepthToWebview(ClippingPlaneObject clippingPlane, double newDepth)
        {
            // A negative depth is sent to the page as 0.
            if (newDepth < 0) { newDepth = 0; }

            string JSONString = JSONSerializer.SerializeToJson(new
            {
                guid = clippingPlane.Id,
                depth = newDepth,
            });

            string js = "UpdateDraftingPlaneDepth(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendDetailScalesToWebview()
        {
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                scalenames = DetailPresets.Instance.GetAllDisplayScales(),
            });

            string js = "UpdateDetailScales(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendDisplayModesToWebview()
        {
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                modenames = DetailPresets.Instance.DisplayModes,
            });

            string js = "UpdateDisplayTypes(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendClippingSelectionStateToWebview(ClippingPlaneObject clippingPlane, bool Selected)
        {
            string JSONString = JSONSerializer.SerializeToJson(new
            {
                guid = clippingPlane.Id,
                Selected = Selected,
            });

            string js = "UpdateClippingPlaneSelectedState(" + JSONString + ");";
            ExecuteJavascript(js);
        }

        public void SendClearAllClippingPlaneSelections()
        {
            string js = "ClearAllClippingPlaneSelectedState();";
            ExecuteJavascript(js);
        }

        /// <summary>
        /// Execute Script that Handles Exceptions
        /// </summary>
        /// <param name="js"></param>
        private void ExecuteJavascript(string js)
        {
            try
            {
                // Script failures are logged and swallowed, so page-side errors never reach Rhino.
                SectionsWebView.ExecuteScript(js);
            }
            catch (Exception)
            {
                RhinoApp.WriteLine("Execute Script Caused a Problem.");
            }
        }

        // Handler that intercepts ceph links requested by the WebView.
        private void OnSectionsWebviewDocumentLoading(object sender, WebViewLoadingEventArgs e)
        {
            // Cancel and keep the URL parts for parsing
            if (e.Uri.Scheme == "ceph")
            {
                // Cancelling keeps the page loaded. Only the last ceph URL is kept until the idle
                // handler parses it.
                e.Cancel = true;
                scheme = e.Uri.Scheme;
                path = e.Uri.AbsolutePath;
                query = e.Uri.Query;
            }
        }

        // Handler to let us know that the index.html page has been loaded in the WebView.
        private void OnSectionsWebviewDocumentLoaded(object sender, WebViewLoadedEventArgs e)
        {
            IndexLoaded = true;

            // Parsing is deferred to idle rather than run inside the browser callback.
            if (!String.IsNullOrEmpty(path))
            {
                RunParseQuery = true;
                return;
            }
        }

        private void OnRhinoIdle(object sender, EventArgs e)
        {
            if (IndexLoaded)
            {
                if (!InitialStateLoaded)
                {
                    SetClippingPlanesInitialStates();
                }

                if (RunParseQuery)
                {
                    ParseQuery();
                }
            }
        }

        /// <summary>
        /// On Webview Document Loaded Check the URL, it might be something we need to parse.
        /// </summary>
        private void ParseQuery()
        {
            // Cleared first so that one request is handled only once.
            RunParseQuery = false;
            // Check if we have a path
            if (!String.IsNullOrEmpty(path))
            {
                IndexLoaded = true;
            }
            else
            {
                return;
            }

            // We should only parse Urls whose scheme is ceph and whose path is sections.
            if (scheme == "ceph" && path == "sections" && query.StartsWith("?"))
            {
                // Break up the query into paramters.
                var q = query.Substring(1);

                var queryparams = q.Contains('&') ? q.Split('&') : new string[] { q };

                // Find GUID
                string GuidString = null;

                // The first parameter containing "guid" supplies the object for every other
                // parameter in the same URL.
                GuidString = queryparams.FirstOrDefault(s => s.ToLower().Contains("guid"));

                foreach (var qp in queryparams)
                {
                    if (!String.IsNullOrEmpty(GuidString) && qp == GuidString) 
                    { 
                        continue;
                    }

                    // Create QueryOject, which will lookup GUID if given and attempt to carry out the query
                    SectionsQueryObject qo = new SectionsQueryObject(qp, GuidString);

                    if (qo.ReturnToWebview != null)
                    {
                        foreach (var rtw in qo.ReturnToWebview)
                        {
                            switch (rtw)
                            {
                                case "loaddocclippings" :
                                    UpdateWebviewAllClippingPlanes();
                                    break;
                                case "setinitialstates":
                                    SetClippingPlanesInitialStates();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        public string Title { get; }

        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            PanelActive = true;

            // Find the ClipPlanes and Send Them to the Webview
            AssignHandlers();
            UpdateWebviewAllClippingPlanes();
        }

        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            PanelActive = false;
            ReleaseHandlers();
        }

        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            PanelActive = false;
            ReleaseHandlers();
        }
    }
}
