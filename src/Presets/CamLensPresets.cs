/*
 * Holds the camera settings shared across the plugin as one lazily created instance: current lens
 * length, film gate, lens group and aspect ratio. Creating it builds the built-in film gates and
 * lens groups and selects the first of each. Setting the film gate resolves the value against the
 * known gates, then reapplies the current lens length to every perspective model view of the
 * active document.
 */
using System.Collections.Generic;
using Rhino;
using Cephalopod.CamLens;


namespace Cephalopod.Presets
{
    public sealed class CamLensPresets
    {
        private static readonly object lockObject = new object();
        private static CamLensPresets _instance = null;
        
        private FilmGate _currentfilmgate = null;

        private CamLensPresets()
        {
            
            // The presets are created before the first entries are read below. The constructed
            // objects are not kept here, so LensGroup.SavedLensGroupList and
            // FilmGate.GetAllFilmGates must hold them by index 0.
            InitializeFilmGatePresets();
            InitializePrimeLensGroups();
            
            CurrentLensGroup = LensGroup.SavedLensGroupList[0];
            CurrentFilmGate = FilmGate.GetAllFilmGates()[0];
        }

        public static CamLensPresets Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock keeps two threads from both
                // constructing it.
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CamLensPresets();
                        }
                    }
                }
                return _instance;
            }
        }

        public double CurrentLensLength { get; set; }

        public FilmGate CurrentFilmGate
        {
            get
            {
                return _currentfilmgate;
            }
            set
            {
                // Redraw whenever a gate was already set, even if the new value is then rejected.
                bool redraw = false;

                if (_currentfilmgate != null)
                {
                    redraw = true;
                }


                if (FilmGate.GateExists(value))
                {
                    _currentfilmgate = value;
                    redraw = true;
                }
                else
                {
                    // An unknown gate is replaced by a match from FilmGate. If there is no match,
                    // the current gate stays, or the first gate is used when none is set yet.
                    var matchedGate = FilmGate.GetMatchingFilmGate(value, false, false);
                    if (matchedGate != null)
                    {
                        _currentfilmgate = matchedGate;
                        redraw = true;
                    }
                    else if (_currentfilmgate == null)
                    {
                        // Example: the first assignment of an unmatched value finds no current
                        // gate, so redraw is still false and this branch updates the viewports
                        // itself.
                        _currentfilmgate = FilmGate.GetAllFilmGates()[0];
                        UpdateAllViewports();
                    }

                }

                if (redraw)
                {
                    UpdateAllViewports();
                }
            }
        }

        public LensGroup CurrentLensGroup { get; set; }

        private double _currentaspectratio = 0;
        public double CurrentAspectRatio
        {
            get
            {
                return _currentaspectratio;
            }
            set
            {
                // Non-positive values are ignored, so the ratio stays 0 until a positive one
                // arrives; SendAspectRatioToWebview skips 0.
                if (value > 0 && _currentaspectratio != value)
                {
                    _currentaspectratio = value;
                }
            }
        }

        private void InitializeFilmGatePresets()
        {
            // The first gate created here, DSLR, becomes the default in the constructor and in
            // ResetFilmGateToDefault.
            new FilmGate(36, 24, "DSLR", "DSLR", false);
            new FilmGate(12.52, 7.58, "Super 16", "Spr 16", false);
            new FilmGate(24.89, 18.66, "Super 35", "Spr 35", false);
            new FilmGate(21.94, 16, "35mm Academy", "35 Acad", false);
            new FilmGate(54.12, 25.58, "Arri Alexa 65", "Alexa 65", false);
            new FilmGate(70.41, 56.63, "IMAX 70mm", "IMAX 70", false);
            new FilmGate(36, 24, "Custom", "Custom", false);
        }

        private void InitializePrimeLensGroups()
        {
            // Panavision Spherical is created first and becomes the starting lens group.
            new LensGroup("Panavision Spherical", "Pan Prime", new List<double> {
                8,
                10,
                14,
                16,
                17,
                20,
                21,
                24,
                27,
                28,
                29,
                30,
                32,
                35,
                40,
                50,
                55,
                65,
                75
            });

            new LensGroup("Panavision Anamorphic", "Pan Ana", new List<double> {
                20,
                24,
                28,
                30,
                35,
                40,
                50,
                55,
                60,
                75,
                85,
                100,
                135,
                150,
                180,
                252
            });

            new LensGroup("Arri Signature Prime", "Arri Prime", new List<double> {
                12,
                15,
                18,
                21,
                25,
                29,
                35,
                40,
                47,
                58,
                75,
                95,
                125,
                150,
                200
            });

            new LensGroup("Arri Anamorphic", "Arri Ana", new List<double> {
                28,
                35,
                40,
                50,
                60,
                75,
                100,
                135,
                180
            });

        }

        public void ResetFilmGateToDefault()
        {
            var Gates = FilmGate.GetAllFilmGates();
            if (Gates.Length > 0)
            {
                // The field is set directly, bypassing the setter, so no viewports are updated.
                _currentfilmgate = Gates[0];
            }
            else
            {
                _currentfilmgate = null;
            }
            
        }

        public void UpdateAllViewports()
        {
            RhinoApp.WriteLine("Updating All Viewports");

            if (RhinoDoc.ActiveDoc != null)
            {
                var rhinoViews = RhinoDoc.ActiveDoc.Views.GetViewList(Rhino.Display.ViewTypeFilter.Model);
                foreach (var view in rhinoViews)
                {
                    // Only perspective views get the lens length; parallel views are left as they
                    // are.
                    if (view.MainViewport.IsPerspectiveProjection)
                    {

                        FilmViewport.Instance.ApplyDesiredLensLength(CurrentLensLength, view);
                    }
                }
            }
        }
    }
}
