/*
 * Hosts a local web page in a Rhino panel and keeps it in step with the camera lens tracking
 * state. Data goes to the page as JavaScript calls whose arguments are JSON built by
 * JSONSerializer. Requests come back as navigations to the "ceph" scheme; these are cancelled and
 * their query is kept. The Rhino idle handler does the real work: once the page has reported it
 * loaded, it pushes the initial lensing state one time and parses any pending query, answering
 * with more script calls. Showing, hiding and closing the panel add or remove the handlers, and
 * showing it on a layout switches to the layout page.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Eto.Forms;
using Rhino.UI;

using Cephalopod.CamLens;
using Rhino;
using System.Linq;
using Rhino.Display;



namespace Cephalopod.Form
{
    [Guid("3D489FD7-C0AF-49A8-AB87-FBA6B891D1DB")]
    public class FormCamLens : Panel, IPanel
    {
        /// <summary>
        /// Sent to the page only through SendInterfaceStateToWebview, wrapped in an Enabled object.
        /// </summary>
        public bool LensingInterfaceEnabled { get; set; } = true;
        bool PanelVisible = false;
        /// <summary>
        /// The idle handler pushes initial state while this is false and the lensing page is
        /// current; SetLensingInitialStates sets it and LoadLayoutInterface clears it.
        /// </summary>
        public bool LensingInitialStateLoaded { get; set; }
        /// <summary>
        /// True once the web view reports a loaded document; all idle work waits on it.
        /// </summary>
        bool IndexLoaded = false;
        /// <summary>
        /// Set after a page load when a ceph request was recorded, and cleared at the start of
        /// ParseQuery.
        /// </summary>
        bool RunParseQuery = false;
        public enum LensingInterfaceStates
        {
            Lensing,
            Layout,
            Disabled
        }
        public LensingInterfaceStates CurrentLensingInterfaceState { get; set; }
        WebView LensingWebView = new WebView();
        /// <summary>
        /// Parts of the last intercepted ceph request; a non-empty path marks a request still
        /// waiting to be parsed.
        /// </summary>
        string scheme = null;
        string path = null;
        string query = null;
        readonly uint m_document_sn;

        /// <summary>
        /// Reads back the Guid attribute above, which identifies this panel type.
        /// </summary>
        public static Guid PanelId => typeof(FormCamLens).GUID;

        public FormCamLens(uint documentSerialNumber)
        {
            m_document_sn = documentSerialNumber;

            Title = this.GetType().Name;
            AssignHandlers();
            LoadLensingInterface();


        }

        public void LoadLensingInterface()
        {

            var subdirect = @"html";
            var filename = "Cephalopod_Lensing_Interface.html";
            // The page sits in an html folder beside the plugin assembly; backslashes become
            // forward slashes before the path is made into a Uri.
            var baseUrl = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), subdirect), filename).Replace("\\", "/");
            // Cleared until the new page reports it has loaded, so no state goes to the old page.
            IndexLoaded = false;
            LensingWebView.Url = new Uri(baseUrl);
            // The idle handler pushes initial state only while the state is Lensing.
            CurrentLensingInterfaceState = LensingInterfaceStates.Lensing;
            Content = LensingWebView;
        }
        public void LoadLayoutInterface()
        {
            // Cleared so that a later return to the lensing page gets its initial state pushed
            // again; nothing is pushed while the layout page is current.
            LensingInitialStateLoaded = false;

            var subdirect = @"html";
            var filename = "Cephalopod_Lensing_LayoutInterface.html";
            var baseUrl = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), subdirect), filename).Replace("\\", "/");
            LensingWebView.Url = new Uri(baseUrl);
            CurrentLensingInterfaceState = LensingInterfaceStates.Layout;
            Content = LensingWebView;
        }

        
        /// <summary>
        /// Called both from the constructor and on every PanelShown; the handlers are released
        /// first, so each is added once. ReleaseHandlers removes the web view and idle handlers.
        /// </summary>
        void AssignHandlers()
        {
            ReleaseHandlers();
            LensingWebView.DocumentLoading += OnLensingWebviewDocumentLoading;
            LensingWebView.DocumentLoaded += OnLensingWebviewDocumentLoaded;
            RhinoApp.Idle += OnRhinoIdle;
        }

        void ReleaseHandlers()
        {
            LensingWebView.DocumentLoading -= OnLensingWebviewDocumentLoading;
            LensingWebView.DocumentLoaded -= OnLensingWebviewDocumentLoaded;
            RhinoApp.Idle -= OnRhinoIdle;
        }

        public void SetLensingInitialStates()
        {
            // Set before anything is sent, so even if a later step throws, the idle loop does not
            // call this again for the same page.
            LensingInitialStateLoaded = true;

            var view = CamLensTracking.Instance.ActiveRhinoView;

            if (view != null)
            {
                // Rhino gives the lens as a 35mm length; the active film view converts it, and the
                // result becomes the desired length before it is sent.
                var rhinoLens = view.ActiveViewport.Camera35mmLensLength;
                var convertedLens = CamLensTracking.Instance.ActiveFilmView.MakeConvertedLensFromRhinolens( rhinoLens);
                CamLensTracking.Instance.DesiredLensLength = convertedLens;
                SendLensLengthToWebview( convertedLens);

            }

            SendAspectRatioToWebview();
            SendLensGroupPresetToWebview();
            SendFilmGatePresetsToWebview();

            // The page's list is cleared before every saved view is sent again, so repeating this
            // method does not duplicate entries; false marks them as existing, not newly made.
            SendClearSavedViewsToWebview();
            var savedViews = SavedView.GetAllSavedViews();
            if (savedViews.Length > 0)
            {
                foreach(var savedView in savedViews)
                {
                    SendSavedViewToWebview(savedView, false);
                }
            }

        }

        void SaveCurrentView()
        {
            var view = CamLensTracking.Instance.ActiveRhinoView;
            if (view != null)
            {
                
                // The new view records the desired film gate and lens length with the Rhino view,
                // and it is sent with true as a newly made view.
                SavedView currentView = new SavedView("Saved View", CamLensTracking.Instance.DesiredFilmGate,CamLensTracking.Instance.DesiredLensLength,view);

                // Send Updates to Webview:
                SendSavedViewToWebview(currentView,true);



            }
            else
                RhinoApp.WriteLine("Can't Find Current View");

        }

        public void SendLensLengthToWebview(double lensLength)
        {
            // Zero or negative lengths are not sent. Invariant formatting keeps a dot as the
            // decimal mark in any culture, so 35.5 becomes SetCurrentLensLength(35.5); and never
            // uses a comma.
            if (lensLength > 0)
            {
                string script = FormattableString.Invariant($"SetCurrentLensLength({lensLength});");
                ExecuteJavascript(script);
            }


        }

        public void SendAspectRatioToWebview()
        {

            // Once the aspect ratio is recorded, this sends nothing more.
            if (CamLensTracking.Instance.AspectRatioRecorded)
                return;

            var cams = CamLensTracking.Instance;
            // A detail has no film view of its own, and then nothing is sent.
            var asp = cams.ActiveFilmView?.ViewportAspectRatio ?? 0;

            if (asp > 0)
            {
                var aspObject = new AspectRatioObject(asp);
                string aspJson = JSONSerializer.SerializeToJson(aspObject);

                string script = "SetAspectRatioDisplay(" + aspJson + ");";
                ExecuteJavascript(script);


            }
        }

        private void SendLensGroupPresetToWebview()
        {

            var lg = CamLensTracking.Instance.CurrentLensGroup;

            if (lg != null)
            {
                // Sends the short names of all saved groups together with the current group's
                // names and its lens lengths; with no current group, nothing is sent.
                string[] lgList = LensGroup.SavedLensGroupList.Select(x => x.ShortName).ToArray();
                double[] lengths = lg.LensLengthList;
                var lgPre = new GroupPresetObject(lgList.ToList(), lg.ShortName, lg.Name, lengths);
                string lgJSON = JSONSerializer.SerializeToJson(lgPre);

                string script = "SetLensGroupDisplay(" + lgJSON + ");";
                ExecuteJavascript(script);


            }
        }

        private void SendFilmGatePresetsToWebview()
        {
            var fg = CamLensTracking.Instance.DesiredFilmGate;
            // Unlike SendCurrentFilmGateToWebview, this also sends the short names of all film
            // gates, so the page has the full list.
            var fgAll = FilmGate.GetAllFilmGates().Select(x => x.ShortName).ToArray();
            if (fg != null)
            {

                var fgPre = new FilmGatePresetObject(
                    fg.ShortName,
                    fg.Name,
                    fgAll ,
                    fg.Width,
                    fg.Height
                    );

                string fgJSON = JSONSerializer.SerializeToJson(fgPre);

                string script = "SetFilmGateDisplay(" + fgJSON + ");";
                ExecuteJavascript(script);


            }

        }

        private void SendCurrentFilmGateToWebview()
        {
            var fg = CamLensTracking.Instance.DesiredFilmGate;
            if (fg != null)
            {

                var fgPre = new CurrentFilmGateObject(
                    fg.ShortName,
                    fg.Name,
                    fg.Width,
                    fg.Height
                    );

                string fgJSON = JSONSerializer.SerializeToJson(fgPre);

                string script = "SetCurrentFilmGate(" + fgJSON + ");";
                ExecuteJavascript(script);


            }

        }

        private void SendSavedViewToWebview(SavedView savedview, bool newView)
        {
            // SavedFilmGate is read without a null check, so a saved view that reaches here must
            // carry a film gate or this throws.
            var saveViewDataObject = new SavedViewObject(savedview.Id,savedview.Name, savedview.SavedFilmGate.ShortName, savedview.ConvertedLensLength, newView);
            string saveData = JSONSerializer.SerializeToJson(saveViewDataObject);

            string script = "CreateSavedView(" + saveData + ");";
            ExecuteJavascript(script);


        }

        private void SendClearSavedViewsToWebview()
        {

            string script = "ClearAllSavedViews();";
            ExecuteJavascript(script);

        }

        public void SendInterfaceStateToWebview()
        {
            var enabled = new Enabled(LensingInterfaceEnabled);
            string saveData = JSONSerializer.SerializeToJson(enabled);

            string script = "SetLensInterfaceState(" + saveData + ");";
            ExecuteJavascript(script);


        }

        void ExecuteJavascript(string js)
        {
            // Exceptions from running the script are swallowed, so a failed call does not reach
            // the idle handler or any other caller.
            try
            {
                LensingWebView.ExecuteScript(js);
            }
            catch (Exception)
            { }

        }
        void OnRhinoIdle(object sender, EventArgs e)
        {
            // Nothing runs until the page reports loaded; LoadLensingInterface clears IndexLoaded
            // again for each new page.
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

        void OnLensingWebviewDocumentLoading(object sender, WebViewLoadingEventArgs e)
        {
            
            // Every ceph navigation is a request from the page, not a page to load, so it is
            // cancelled; only one whose absolute path is "lensing" is kept for ParseQuery.
            if (e.Uri.Scheme == "ceph")
            {
                e.Cancel = true;

                if (e.Uri.Scheme == "ceph" && e.Uri.AbsolutePath == "lensing")
                {
                    scheme = e.Uri.Scheme;
                    path = e.Uri.AbsolutePath;
                    query = e.Uri.Query;

                    
                }
            }
        }

        void OnLensingWebviewDocumentLoaded(object sender, WebViewLoadedEventArgs e)
        {
            IndexLoaded = true;
            // A recorded request is only flagged here; the idle handler parses it later.
            if (!String.IsNullOrEmpty(path))
                RunParseQuery = true;
        }

        void ParseQuery()
        {
            // Cleared first so a failure in parsing cannot make the idle loop, or a later page
            // load, repeat the same query.
            RunParseQuery = false;
            path = null;
            // A query without a leading "?" is dropped. For example, "?a=1&guid=x" splits into
            // "a=1" and "guid=x"; the guid token is found case-insensitively, skipped in the loop,
            // and passed with "a=1" to LensingQueryObject.
            if (query.StartsWith("?"))
            {
                var q = query.Substring(1);
                string[] tokens = q.Contains('&') ? q.Split('&') : new[] { q };
                string? guidToken = null;
                guidToken = tokens.FirstOrDefault(s => s.ToLower().Contains("guid"));
                foreach (var token in tokens)
                {
                    if (token == guidToken)
                        continue;
                    var lo = new LensingQueryObject(token, guidToken);

                    // Each name in ReturnToWebview picks a reply, and several replies may run for
                    // one token, in list order.
                    if (lo.ReturnToWebview.Length > 0)
                    {
                        foreach (string r in lo.ReturnToWebview)
                        {
                            if (r == "UpdateLensLength")
                            {
                                var len = CamLensTracking.Instance.DesiredLensLength;
                                SendLensLengthToWebview(len);
                            }
                            if (r == "UpdateLensGroup")
                            {
                                SendLensGroupPresetToWebview();

                            }
                            if (r == "UpdateFilmGate")
                            {
                                SendCurrentFilmGateToWebview();

                            }
                            if (r == "SaveCurrentView")
                            {
                                SaveCurrentView();
                            }

                            // Only this reply uses the object the query produced, and only when
                            // that object is a SavedView.
                            if (r == "SendSavedViewToWebview"
                                   && lo.ReturnObject != null && lo.ReturnObject is SavedView)
                            {
                                var sv = lo.ReturnObject as SavedView;
                                SendSavedViewToWebview(sv,true);
                            }

                        }
                    }
                }

            }



        }


        public string Title { get; }

        #region Optional/Template Methods
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            PanelVisible = true;
            if(RhinoDoc.ActiveDoc is not null && CamLensTracking.Instance.ActiveRhinoView is not null)
            {
                // With a detail active there is no tracked view, and the page stays as it is.
                ViewportType activeVpType =  CamLensTracking.Instance.ActiveRhinoView.MainViewport.ViewportType;
                ViewportType actualVpType = CamLensTracking.Instance.ActiveRhinoView.ActiveViewport.ViewportType;
                // When the main viewport is not a standard modeling viewport, as on a layout page,
                // and no detail is active, the layout page is loaded unless it is already shown.
                if(activeVpType != ViewportType.StandardModelingViewport 
                    && actualVpType != ViewportType.DetailViewport
                    && CurrentLensingInterfaceState != LensingInterfaceStates.Layout
                    )
                {
                    LoadLayoutInterface();
                }

            }
            // Handlers are added again here because PanelHidden removed them.
            AssignHandlers();

        }

        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            PanelVisible = false;
            // With the handlers removed, idle ticks and page events are ignored while the panel is
            // hidden.
            ReleaseHandlers();

        }

        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            PanelVisible = false;
            // Disabled keeps the idle handler from pushing initial state, even if handlers are
            // added again.
            CurrentLensingInterfaceState = LensingInterfaceStates.Disabled;

            ReleaseHandlers();

        }
        #endregion

    }
}
