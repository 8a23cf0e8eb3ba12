using Rhino;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.Runtime;
using Rhino.PlugIns;
using Rhino.Display;
using Eto.Forms;
using Cephalopod.CamLens;
using Cephalopod.Form;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Cephalopod.Presets;
using Rhino.DocObjects;
using Cephalopod.Sections;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


namespace Cephalopod
{
    public class CephalopodPlugin : Rhino.PlugIns.PlugIn
    {
        const int MAJOR = 1;
        const int MINOR = 0;
        public CephalopodPlugin()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the CephalopodPlugin plug-in.</summary>
        public static CephalopodPlugin Instance
        {
            get; private set;
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage) 
        {
            RhinoApp.WriteLine("Starting Cephalopod");

            // The panel must be registered during load, before anything calls
            // PanelManager.GetPanel<FormCamLens>.
            Rhino.UI.Panels.RegisterPanel(this, typeof(FormCamLens), "Film Lens", Properties.Resources.Ceph_Logo_01,PanelType.System);

            //create the clipping planes
            SectionsTable sectionsTable = SectionsTable.Instance;

            //create the presets before the lens tracking reads them, then switch the letterbox conduit on
            CamLensPresets presets = CamLensPresets.Instance;
            CamLensTracking.Instance.ToggleLetterboxConduit();

            //initialize listeners for new clipping planes
            CephalopodListeners listeners = CephalopodListeners.Instance;
            
            // Close clears per-document state, and open rebuilds it once the initial view exists.
            RhinoDoc.CloseDocument += OnCloseDocument;
            RhinoDoc.EndOpenDocumentInitialViewUpdate += OnOpenDocument;

            return LoadReturnCode.Success;
        }

        /// <summary>
        /// Plugin data is written for full saves only. Geometry-only and selected-objects-only
        /// writes skip it.
        /// </summary>
        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            //Return false so it does not Plugin's Read/Write Document funcs
            return !options.WriteGeometryOnly && !options.WriteSelectedObjectsOnly;
        }

        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            //Version the data we write to the document
            archive.Write3dmChunkVersion(MAJOR, MINOR);

            //Serialize our document data into a byte array
            byte[] bytes = GetBytesToWrite();
            //Write the byte array to the document
            archive.WriteByteArray(bytes);
        }

        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options ) 
        {
            RhinoApp.WriteLine("Reading Cephalopod Saved Data");
            //Read the chunk version of our data
            archive.Read3dmChunkVersion(out int major, out int minor);

            // Data is read only when the chunk version matches exactly. A chunk with any other
            // major or minor version is left unread and nothing is loaded.
            if (major == MAJOR && minor == MINOR)
            {
                //read the bytes from the document
                byte[] bytes = archive.ReadByteArray();
                CephalopodPluginData pData;
                //Deserialize our document data from the byte array
                IFormatter formatter = new BinaryFormatter { Binder = new CephalopodPluginDataBinder() };
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    pData = (CephalopodPluginData)formatter.Deserialize(stream);
                }

                //don't load data if any import options are enabled
                if (options.ImportMode || options.InsertMode || options.ImportReferenceMode) return;

                //next, check to see if the stored data matches the displayed. if not, make it the stored data.

                //film back first
                FilmGate storedFG = pData.currFilmgate;
                LoadCurrFilmGate(storedFG);

                //saved views second
                SavedView[] storedSavedViews = pData.savedViews;
                LoadSavedViews(storedSavedViews);
            }
        }

        private byte[] GetBytesToWrite()
        {
            // The constructor snapshots the current film gate and saved views, so the bytes
            // reflect the state at save time.
            CephalopodPluginData pData = new CephalopodPluginData();

            IFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream,pData);
                return stream.ToArray();                
            }
        }

        private void LoadCurrFilmGate(FilmGate storedFG)
        {
            FilmGate matching = FilmGate.GetMatchingFilmGate(storedFG, false, true);
            // With no matching gate, the current DesiredFilmGate is kept and the stored one is
            // ignored.
            if(matching is not null)
            {
                RhinoApp.WriteLine("Stored Film Gate: " + storedFG.Name);
                CamLensTracking.Instance.DesiredFilmGate = matching;
            }
        }

        private void LoadSavedViews(SavedView[] savedviews)
        {
            if (savedviews is null || savedviews.Length == 0) { return; }

            foreach (SavedView view in savedviews)
            {
                // Constructed only for its side effects. The new instance itself is discarded.
                _ = new SavedView(view, false);
            }
        }

        private void OnOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            //get the current view, set it
            RhinoView currView = RhinoDoc.ActiveDoc.Views.ActiveView;
            if(currView is not null)FilmViewport.Instance.SelectedRhinoView = RhinoDoc.ActiveDoc.Views.ActiveView;

            ResetCamLensPanel(e.Document);

            //this has to get generated when the document is opened, not when Cephalopod listener is initialized
            //before it was getting null references from accessing document.
            SectionsTable.Instance.GetAllClippingPlanesFromCurrentDoc();            
        }

        private void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            SavedView.ClearSavedViews();
            CamLensTracking.Instance.ResetFilmGateToDefault();

            SectionsTable.Instance.ClearTable();
        }

        private void ResetCamLensPanel(Rhino.RhinoDoc document)
        {
            Guid uid = FormCamLens.PanelId;


            // An empty PanelId means there is no panel to look up.
            if (uid != System.Guid.Empty)
            {
                object rhinoCommonObject = Rhino.UI.Panels.GetPanel(uid, document);

                if(rhinoCommonObject != null && rhinoCommonObject is FormCamLens)
                {
                    FormCamLens lensInterface = rhinoCommonObject as FormCamLens;
                    if (lensInterface != null)
                    {
                        // Cleared so the lens panel reloads its initial state for the newly opened
                        // document.
                        lensInterface.LensingInitialStateLoaded = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Lets the document's data chunk name only the types that CephalopodPluginData holds; any
    /// other type stops the read.
    /// </summary>
    internal class CephalopodPluginDataBinder : SerializationBinder
    {
        static readonly Type[] AllowedTypes = { typeof(CephalopodPluginData), typeof(FilmGate), typeof(SavedView), typeof(SavedView[]), typeof(Rhino.Geometry.Point3d), typeof(Rhino.Geometry.Vector3d), typeof(Guid) };

        /// <summary>
        /// Matches on the type's full name only. The assembly name in the data is not checked.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in AllowedTypes)
                if (type.FullName == typeName) return type;
            throw new SerializationException("Unexpected type in Cephalopod data: " + typeName);
        }
    }

    [Serializable]
    internal class CephalopodPluginData {

        public FilmGate currFilmgate {  get; set; } = null!;

        public SavedView[] savedViews { get; set; } = null!;

        /// <summary>
        /// Only runs when building data to write. BinaryFormatter does not run constructors when
        /// deserializing, so read data keeps its stored values.
        /// </summary>
        public CephalopodPluginData()
        {
            this.currFilmgate = CamLensTracking.Instance.DesiredFilmGate;
            this.savedViews = SavedView.GetAllSavedViews();
        }
    }
}
