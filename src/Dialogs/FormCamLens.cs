/*
 * Hosts a web page in a Rhino panel and passes camera and lens settings between that page and
 * Rhino. The page is a local HTML file in an html folder beside the plugin assembly. Rhino talks
 * to the page by running JavaScript calls with JSON arguments. The page talks back by navigating
 * to ceph: URIs, which the loading handler cancels and stores. Once the page reports it has
 * loaded, the Rhino idle handler sends the initial state once and parses any stored query, sending
 * back the updates each request asks for. Showing, hiding and closing the panel attach and detach
 * these handlers.
 */
using System;
using System.Globalization;
using System.Linq;
using Eto.Forms;
using Rhino;
using System.Web;
using Rhino.UI;
using Rhino.Commands;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Input;
using Rhino.DocObjects;
using Cephalopod.CamLens;
using Cephalopod.Form;
using Rhino.Display;

namespace Cephalopod.Dialogs
{
    /// <summary>
    /// The Guid attribute gives the panel its identity, and PanelId reads it back through the type.
    /// </summary>
    [Guid("3D489FD7-C0AF-49A8-AB87-FBA6B891D1DB")]
    public class FormCamLens : Panel, IPanel
    {
        readonly uint m_document_sn;

        private Eto.Forms.WebView LensingWebView = new Eto.Forms.WebView();
        /// <summary>
        /// Set by DocumentLoaded; the idle handler does nothing until it is true.
        /// </summary>
        bool IndexLoaded = false;
        bool PanelVisible = false;
        /// <summary>
        /// Guards SetLensingInitialStates so that the idle handler runs it once per lensing page
        /// load.
        /// </summary>
        public bool LensingInitialStateLoaded { get; set; } = false;

        public static Guid PanelId
        {
            get => typeof(FormCamLens).GUID;
        }

        public bool LensingInterfaceEnabled { get; set; } = true;
        /// <summary>
        /// Read by the idle handler: the initial state is sent only while this is Lensing.
        /// </summary>
        public LensingInterfaceStates CurrentLensingInterfaceState { get; set; }
        public enum LensingInterfaceStates
        {
            Lensing,
            Layout,
            Disabled
        }

        public FormCamLens(uint documentSerialNumber)
        {
            m_document_sn = documentSerialNumber;
            // Title is a getter-only property that can be assigned only here; it becomes the type
            // name, FormCamLens.
            this.Title = this.GetType().Name;

            // Handlers are attached before the page URL is set, so the first load events are
            // caught.
            AssignHandlers();

            LoadLensingInterface();

        }

        public void LoadLensingInterface()
        {
            string folder = "html";
            string filename = "Cephalopod_LensingInterface.html";

            Assembly assembly = Assembly.GetExecutingAssembly();
            var CSscriptLocation = assembly.Location;
            var csassemblyDirectory = Path.GetDirectoryName(CSscriptLocation);
            var htmlFolderLocation = Path.Combine(csassemblyDirectory, folder);
            var htmlfile = Path.Combine(htmlFolderLocation, filename);
            var url = htmlfile.Replace("\\", "/");
            
            // Cleared until the new page reports it has loaded, so no state goes to the old page.
            IndexLoaded = false;
            LensingWebView.Url = new Uri(url);
            CurrentLensingInterfaceState = LensingInterfaceStates.Lensing;
            this.Content = LensingWebView;
        }

        public void LoadLayoutInterface()
        {
            // Cleared here so that a later LoadLensingInterface makes the idle handler send the
            // initial state to the new lensing page.
            LensingInitialStateLoaded = false;
            string folder = "html";
            string filename = "Cephalopod_Lensing_LayoutInterface.html";

            Assembly assembly = Assembly.GetExecutingAssembly();
            var CSscriptLocation = assembly.Location;
            var csassemblyDirectory = Path.GetDirectoryName(CSscriptLocation);
            var htmlFolderLocation = Path.Combine(csassemblyDirectory, folder);
            var htmlfile = Path.Combine(htmlFolderLocation, filename);
            var url = htmlfile.Replace("\\", "/");

            LensingWebView.Url = new Uri(url);
            CurrentLensingInterfaceState = LensingInterfaceStates.Layout;
            this.Content = LensingWebView;
        }
        private void AssignHandlers()
        {
            ReleaseHandlers();
            LensingWebView.DocumentLoading += OnLensingWebviewDocumentLoading;
            LensingWebView.DocumentLoaded += OnLensingWebviewDocumentLoaded;
            RhinoApp.Idle += OnRhinoIdle;
        }

        private void ReleaseHandlers()
        {
            LensingWebView.DocumentLoading -= OnLensingWebviewDocumentLoading;
            LensingWebView.DocumentLoaded -= OnLensingWebviewDocumentLoaded;
            RhinoApp.Idle -= OnRhinoIdle;
        }

        public void SetLensingInitialStates()
        {
            RhinoApp.WriteLine("Setting Lensing Initial States");
            // Set before any sends so that the next idle pass does not call this again while the
            // page is still being filled.
            LensingInitialStateLoaded = true;

            // set focal length to current rhino viewport 
            var rhinoView = FilmViewport.Instance.SelectedRhinoView;
            if (rhinoView != null)
            {
                // The Rhino lens is converted through FilmViewport for the selected view. The
                // converted length becomes both the shared current lens length and the value shown
                // on the page.
                double rhinoLens = rhinoView.ActiveViewport.Camera35mmLensLength;

                double lensLength = FilmViewport.Instance.MakeConvertedLensFromRhinolens(rhinoLens, rhinoView);

                Presets.CamLensPresets.Instance.CurrentLensLength = lensLength;

                SendLensLengthToWebview(lensLength);
            }       

            SendAspectRatioToWebview();
            
            RhinoApp.WriteLine("Sending Initial Lens Group Presets");
            SendLensGroupPresetToWebview();
            RhinoApp.WriteLine("Sending Initial Film Gate Presets");
            SendFilmGatePresetsToWebview();
            // Clearing first and then sending each saved view with newView false rebuilds the
            // page's list from SavedView.GetAllSavedViews on every initial load.
            SendClearSavedViewsToWebview();

            var currentSavedViews = SavedView.GetAllSavedViews();
            if (currentSavedViews.Length > 0)
            {
                foreach (var savedview in currentSavedViews)
                {
                    SendSavedViewToWebview(savedview, false);
                }
            }
        }

        private void SaveCurrentView()
        {
            var rhinoView = FilmViewport.Instance.SelectedRhinoView;
            if (rhinoView != null)
            {
                // The saved view takes the current film gate and lens length from the presets
                // singleton, plus the selected Rhino view, and is sent with newView true.
                var newSavedView = new SavedView("Saved View", Presets.CamLensPresets.Instance.CurrentFilmGate, Presets.CamLensPresets.Instance.CurrentLensLength, rhinoView);

                SendSavedViewToWebview(newSavedView, true);

            }
        }

        public void SendLensLengthToWebview(double lensLength) {
            // Zero or negative lengths are not sent.
            if (lensLength > 0)
            {
                // Invariant culture keeps a dot as the decimal separator: 35.5 becomes
                // SetCurrentLensLength(35.5); rather than 35,5, which JavaScript would read as two
                // arguments.
                string template = $"SetCurrentLensLength({lensLength.ToString(CultureInfo.InvariantCulture)});";
                ExecuteJavascript(template);
            }
        }

        public void SendAspectRatioToWebview() {
            double ar = Presets.CamLensPresets.Instance.CurrentAspectRatio;
            // The ratio stays 0 until the presets receive a positive value, so nothing is sent
            // before that.
            if (ar > 0)
            {
                // An anonymous object with a single member named ar is serialized and passed to
                // SetAspectRatioDisplay.
                var ratio = new { ar };
                var json = JSONSerializer.SerializeToJson(ratio);
                string template = "SetAspectRatioDisplay(" + json + ");";
                ExecuteJavascript(template);
            }
        }

        private void SendLensGroupPresetToWebview()
        {
            SendTestingToWebview("lens group presets");
            var currentLensGroup = Presets.CamLensPresets.Instance.CurrentLensGroup;
            if (currentLensGroup != null)
            {
                // The page gets the short names of all saved lens groups, plus the current group's
                // names and lens lengths.
                var jsonData = new
                {
                    GroupShortNames = LensGroup.SavedLensGroupList.Select(x => x.ShortName).ToList(),
                    ShortName = currentLensGroup.ShortName,
                    Name = currentLensGroup.Name,
                    LensLengths = currentLensGroup.LensLengthList
                };

                var json = JSONSerializer.SerializeToJson(jsonData);
                string template = "SetLensGroupDisplay(" + json + ");";
                ExecuteJavascript(template);
            }
        }

        private void SendFilmGatePresetsToWebview()
        {
            SendTestingToWebview("film gate presets");
            var currentFilmGate = Presets.CamLensPresets.Instance.CurrentFilmGate;
            // Short names are gathered from every film gate so the page can list all of them,
            // while the rest of the payload describes only the current gate.
            FilmGate[] filmGates = FilmGate.GetAllFilmGates();
            var filmGateShortNames = filmGates.Select(x => x.ShortName).ToArray();
            if (currentFilmGate != null)
            {
                var jsonData = new
                {
                    ShortName = currentFilmGate.ShortName,
                    Name = currentFilmGate.Name,
                    GateShortNames = filmGateShortNames,
                    Width = currentFilmGate.Width,
                    Height = currentFilmGate.Height
                };

                var json = JSONSerializer.SerializeToJson(jsonData);
                string template = "SetFilmGateDisplay(" + json + ");";
                ExecuteJavascript(template);
            }
        }

        private void SendCurrentFilmGateToWebview()
        {
            // Same payload as the film gate presets but without the list of gate short names; used
            // when only the current gate has changed.
            var currentFilmGate = Presets.CamLensPresets.Instance.CurrentFilmGate;
            if (currentFilmGate != null)
            {
                var jsonData = new
                {
                    ShortName = currentFilmGate.ShortName,
                    Name = currentFilmGate.Name,
                    Width = currentFilmGate.Width,
                    Height = currentFilmGate.Height
                };
                var json = JSONSerializer.SerializeToJson(jsonData);
                string template = "SetCurrentFilmGate(" + json + ");";
                ExecuteJavascript(template);
            }
        }

        private void SendSavedViewToWebview(SavedView savedview, bool newView)
        {
            // SavedFilmGate is dereferenced without a check, so each saved view must carry a film
            // gate.
            var jsonData = new
            {
                Id = savedview.Id,
                Name = savedview.Name,
                Gate = savedview.SavedFilmGate.ShortName,
                FocalLength = savedview.ConvertedLensLength,
                NewView = newView
            };
            var json = JSONSerializer.SerializeToJson(jsonData);
            string template = "CreateSavedView(" + json + ");";
            ExecuteJavascript(template);
        }

        private void SendClearSavedViewsToWebview()
        {
            string template = $"ClearAllSavedViews();";
            ExecuteJavascript(template);
        }

        public void SendInterfaceStateToWebview()
        {
            var enabled = new {LensingInterfaceEnabled = LensingInterfaceEnabled };
            var json = JSONSerializer.SerializeToJson(enabled);
            string template = "SetLensInterfaceState(" + json + ");";
            ExecuteJavascript(template);
        }

        /// <summary>
        /// Sends the given label to a page function; the preset senders call it before sending
        /// their data.
        /// </summary>
        private void SendTestingToWebview(string fuckedmethod)
        {
            var fmthd = new { fmthd = fuckedmethod };
            var json = JSONSerializer.SerializeToJson(fmthd);
            string template = "TestShit(" + json + ");";
            ExecuteJavascript(template);
        }

        private void ExecuteJavascript(string js)
        {
            // Each script is echoed to the Rhino command line. Any exception from the webview is
            // caught and dropped, so a failed call leaves nothing beyond that line.
            RhinoApp.WriteLine("Executing JS: " + js);
            try
            {
                LensingWebView.ExecuteScript(js);
            }
            catch (Exception)
            {
            }
        }

        void OnRhinoIdle(object sender, EventArgs e)
        {
            // Nothing here runs before a DocumentLoaded event has set IndexLoaded.
            if (IndexLoaded)
            {
                if (CurrentLensingInterfaceState == LensingInterfaceStates.Lensing && !LensingInitialStateLoaded)
                {
                    SetLensingInitialStates();
                }

                if (RunParseQuery)
                {
                    ParseQuery();
                }
            }
        }

        private void OnLensingWebviewDocumentLoading(object sender, WebViewLoadingEventArgs e)
        {
            // Navigating to a ceph: URI is how the page sends a request; the navigation is
            // cancelled so the webview stays on the current page.
            if (e.Uri.Scheme == "ceph")
            {
                e.Cancel = true;

                // Only the lensing path is kept; other ceph: URIs are cancelled and dropped. The
                // query is stored for ParseQuery.
                if (e.Uri.Scheme == "ceph" && e.Uri.AbsolutePath == "lensing")
                {
                    scheme = e.Uri.Scheme;
                    path = e.Uri.AbsolutePath;
                    query = e.Uri.Query;
                }
            } 
        }

        private void OnLensingWebviewDocumentLoaded(object sender, WebViewLoadedEventArgs e)
        {
            IndexLoaded = true;
            // A stored path marks a pending request, and the idle handler runs ParseQuery on its
            // next pass.
            if (!String.IsNullOrEmpty(path))
            {
                RunParseQuery = true;
            }
        }

        /// <summary>
        /// Pending request state shared by the loading handler, the loaded handler and ParseQuery;
        /// path also serves as the pending marker.
        /// </summary>
        bool RunParseQuery = false;
        string scheme = null;
        string path = null;
        string query = null;
        private void ParseQuery()
        {
            // Both are cleared first, so the same request is parsed only once even if another load
            // event follows.
            RunParseQuery = false;
            path = null;

            if (query.StartsWith("?"))
            {
                var q = query.Substring(1);
                // Example: ?a=1&guid=x gives the parts a=1 and guid=x. guidPart is the first part
                // whose lowercase text contains guid, here guid=x, and only a=1 becomes a
                // LensingQueryObject, built with that guid part.
                var parts = q.Contains('&') ? q.Split('&') : new String[] { q };
                string guidPart = null;
                // guidPart is null when no part contains guid, and each part then receives null.
                guidPart = parts.FirstOrDefault(s => s.ToLower().Contains("guid"));

                foreach (var part in parts)
                {
                    if (part == guidPart)
                    {
                        continue;
                    }

                    var queryObject = new LensingQueryObject(part, guidPart);
                    if (queryObject.ReturnToWebview.Length > 0)
                    {
                        foreach (string retVal in queryObject.ReturnToWebview)
                        {
                            // Each name the query object returns picks which state is sent back;
                            // names not listed here are ignored.
                            switch (retVal)
                            {
                                case "UpdateLensLength":
                                    double lensLen = Presets.CamLensPresets.Instance.CurrentLensLength;
                                    SendLensLengthToWebview(lensLen);
                                    break;
                                case "UpdateLensGroup":
                                    SendLensGroupPresetToWebview();
                                    break;
                                case "UpdateFilmGate":
                                     SendCurrentFilmGateToWebview();
                                    break;
                                case "SaveCurrentView":
                                    SaveCurrentView();
                                    break;
                                case "SendSavedViewToWebview":
                                    // Only a SavedView return object is sent, and it is sent as a
                                    // new view.
                                    if(queryObject.ReturnObject != null && queryObject.ReturnObject is SavedView){
                                        SavedView sv = (queryObject.ReturnObject as SavedView);
                                        SendSavedViewToWebview(sv, true);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }        

        public String Title { get; }

        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            RhinoApp.WriteLine("Showing Lens Panel");
            PanelVisible = true;
            // AssignHandlers releases the handlers first, so a show after the constructor does not
            // add them twice.
            AssignHandlers();
        }
        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            RhinoApp.WriteLine("Hiding Lens Panel");
            PanelVisible = false;
            // The webview and Idle handlers are removed until the panel is shown again.
            ReleaseHandlers();
        }
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            RhinoApp.WriteLine("Closing Lens Panel");
            PanelVisible = false;
            CurrentLensingInterfaceState = LensingInterfaceStates.Disabled;
            ReleaseHandlers();
        }
    }
}
