/*
 * Keeps one shared set of camera-lens settings for the plug-in: the desired lens length, film
 * gate, lens group and aspect ratio, the tracked viewport id, and one Letterbox and one
 * MouseTracker. FilmView.AllFilmViews, keyed by viewport id, is the shared registry these members
 * read. Setting DesiredFilmGate pushes DesiredLensLength to every registered perspective model
 * view through UpdateAllViewports. Setting DesiredAspectRatio refreshes every registered
 * letterbox. Both lists read in the constructor must be non-empty, because it takes their first
 * entries.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Eto.Forms;
using Rhino.UI;
using Cephalopod.Form;

namespace Cephalopod.CamLens
{
    public sealed class CamLensTracking
    {
        private FilmGate _desiredfilmgate;
        private double _desiredAspectRatio;

        /// <summary>
        /// One letterbox conduit and one mouse tracker exist per singleton, created with it and
        /// exposed read-only below.
        /// </summary>
        Letterbox _letterbox = new();
        MouseTracker _mousetracker = new();
        private CamLensTracking()
        {
            // UpdateActiveFilmView dereferences RhinoDoc.ActiveDoc without a check, so it is only
            // called here when a document exists.
            if (RhinoDoc.ActiveDoc is not null)
                UpdateActiveFilmView();

            CurrentLensGroup = LensGroup.SavedLensGroupList[0];
            // Assigning through the property, not the field, runs the setter's gate validation and
            // triggers UpdateAllViewports during construction.
            DesiredFilmGate = FilmGate.GetAllFilmGates()[0];
        }

        //Thread-Safe Singleton
        private static readonly object lockObject = new();
        private static CamLensTracking? _instance = null;

        public static CamLensTracking Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a second thread that waited on the lock from building
                // another instance.
                if(_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CamLensTracking();
                        }
                    }
                }
                return _instance;
            }
        }

        public RhinoView? ActiveRhinoView
        {
            get
            {
                // Finds the view by ActiveViewportId; while that id is Guid.Empty no view matches,
                // so the message is printed and null returned.
                var view = RhinoDoc.ActiveDoc.Views.Find(ActiveViewportId);
                if (view is not null)
                    return view;

                RhinoApp.WriteLine("Couldn't Find View");
                return null;
            }
        }

        public FilmView? ActiveFilmView
        {
            get
            {
                // Null when ActiveViewportId is Guid.Empty or has no registered FilmView.
                if (FilmView.AllFilmViews.TryGetValue(ActiveViewportId, out FilmView? currview))
                    return currview;
                return null;
            }
        }

        public Guid ActiveViewportId { get; set; } = Guid.Empty;

        /// <summary>
        /// Plain storage: changing it updates no viewport by itself; UpdateAllViewports reads it
        /// whenever the film gate is set.
        /// </summary>
        public double DesiredLensLength
        {
            get;
            set;
        }

        public FilmGate DesiredFilmGate
        {
            get => _desiredfilmgate;
            set
            {
                //There's an update if we have a change of film gate, or if we weren't using a default gate but now we will
                bool needsUpdate = false;

                // A gate already held at entry forces an update even when the new value is
                // rejected and the old gate kept.
                if (_desiredfilmgate is not null)
                    needsUpdate = true;

                if (FilmGate.GateExists(value))
                {
                    _desiredfilmgate = value;
                    needsUpdate = true;
                }
                else
                {
                    // Unknown gates are replaced by the closest known one, when
                    // GetMatchingFilmGate returns one.
                    FilmGate? matchedGate = FilmGate.GetMatchingFilmGate(value, false, false);
                    if(matchedGate is not null)
                    {
                        _desiredfilmgate = matchedGate;
                        needsUpdate = true;
                    }
                    //There is no active film gate and we need one
                    else if(_desiredfilmgate is null)
                    {
                        // Fallback when nothing matched and no gate was held; needsUpdate stays
                        // false on this path, so the viewports update only once here.
                        _desiredfilmgate = FilmGate.GetAllFilmGates()[0];
                        UpdateAllViewports();
                    }
                }

                if (needsUpdate)
                    UpdateAllViewports();
            }
        }

        public LensGroup CurrentLensGroup
        {
            get;
            set;
        }

        public double DesiredAspectRatio
        {
            get => _desiredAspectRatio;
            set
            {
                // Zero, negative and unchanged values are ignored: setting 1.85 twice refreshes
                // once, and setting 0 changes nothing.
                if(value > 0 && _desiredAspectRatio != value)
                {
                    _desiredAspectRatio = value;
                    // Set by the first accepted value and never cleared in this class.
                    if(!AspectRatioRecorded)
                    {
                        AspectRatioRecorded = true;
                    }

                    UpdateAllLetterboxes();
                }
            }
        }

        public bool AspectRatioRecorded { get; set; }
        public bool LetterboxConduitEnabled { get; set; }
        public Letterbox LetterboxConduit { get { return _letterbox; } }

        public MouseTracker MouseTrax { get { return _mousetracker; } }

        /// <summary>
        /// Writes the field directly, bypassing the setter, so no viewport is updated; with no
        /// gates defined the gate becomes null.
        /// </summary>
        public void ResetFilmGateToDefault()
        {
            var gates = FilmGate.GetAllFilmGates();
            if(gates.Length != 0)
                _desiredfilmgate = gates[0];
            else
                _desiredfilmgate = null;
        }

        public void UpdateAllViewports()
        {
            if (RhinoDoc.ActiveDoc is not null)
            {
                var views = RhinoDoc.ActiveDoc.Views.GetViewList(ViewTypeFilter.Model);
                foreach (var view in views)
                {
                    // Only perspective model views that have a registered FilmView get the lens
                    // length; parallel views and unregistered views are skipped.
                    if (view.MainViewport.IsPerspectiveProjection && FilmView.AllFilmViews.TryGetValue(view.ActiveViewportID, out FilmView? filmView))
                        filmView.ApplyDesiredLensLength(DesiredLensLength);
                }
            }
        }

        public void UpdateAllLetterboxes()
        {
            var filmViews = FilmView.AllFilmViews.Values;
            foreach (var fv in filmViews)
            {
                fv.UpdateFilmViewLetterbox();
            }
        }

        public void UpdateActiveFilmView()
        {
            // Tracks the active view only when it is registered as a FilmView; otherwise the id is
            // reset to Guid.Empty, which makes ActiveFilmView and ActiveRhinoView return null.
            if (RhinoDoc.ActiveDoc.Views.ActiveView is not null &&
                FilmView.AllFilmViews.ContainsKey(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID))
            {
                ActiveViewportId = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID;
            }
            else
            {
                ActiveViewportId = Guid.Empty;
            }
        }

        public void ToggleLetterboxConduit()
        {
            // Mouse tracking and the letterbox conduit are switched together, and
            // LetterboxConduitEnabled records which state this method last chose.
            if (!LetterboxConduitEnabled)
            {
                MouseTrax.Enabled = true;
                LetterboxConduit.Enabled = true;
                LetterboxConduitEnabled = true;
            }
            else
            {
                MouseTrax.Enabled = false;
                LetterboxConduit.Enabled = false;
                LetterboxConduitEnabled = false;
            }
        }
    }
}
