/*
 * Provides a singleton table of drawing scales and the names of Rhino's display modes, both built
 * when Instance is first read. Each scale pairs a label with a whole-number ratio, and lookups go
 * from label to ratio.
 */
using Rhino;
using Rhino.Display;
using System.Collections.Generic;
using System.Linq;

namespace Cephalopod.Presets
{
    public struct DetailScale
    {
        public string DisplayScale;
        /// <summary>
        /// Model length per unit of drawn length: "1/4"=1'-0"" gives 12 / 0.25 = 48.
        /// </summary>
        public int Scale;

        public DetailScale(string dispScale, int scale)
        {
            DisplayScale = dispScale;
            Scale = scale;
        }
    }
    public sealed class DetailPresets
    {
        public List<DetailScale> DetailScales = new List<DetailScale>();
        public List<string> DisplayModes = new List<string>();
        private static readonly object lockObject = new object();
        private static DetailPresets _instance = null;
        
        public static DetailPresets Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new DetailPresets();
                        }
                    }
                }
                return _instance;
            }
        }

        private DetailPresets()
        {
            InitiateDetailScalePresets();
            InitiateDisplayScales(); 
            
        }

        void InitiateDetailScalePresets()
        {
            // Listed from the smallest drawing up to full size; GetAllDisplayScales returns the
            // labels in this order.
            DetailScales.Add(new DetailScale("1/64\"=1'-0\"", 768));
            DetailScales.Add(new DetailScale("1/32\"=1'-0\"", 384));
            DetailScales.Add(new DetailScale("1/16\"=1'-0\"", 192));
            DetailScales.Add(new DetailScale("1/8\"=1'-0\"", 96));
            DetailScales.Add(new DetailScale("3/16\"=1'-0\"", 64));
            DetailScales.Add(new DetailScale("1/4\"=1'-0\"", 48));
            DetailScales.Add(new DetailScale("1/2\"=1'-0\"", 24));
            DetailScales.Add(new DetailScale("3/4\"=1'-0\"", 16));
            DetailScales.Add(new DetailScale("1\"=1'-0\"", 12));
            DetailScales.Add(new DetailScale("1 1/2\"=1'-0\"", 8));
            DetailScales.Add(new DetailScale("3\"=1'-0\"", 4));
            DetailScales.Add(new DetailScale("6\"=1'-0\"", 2));
            DetailScales.Add(new DetailScale("Full Size", 1));
        }

        void InitiateDisplayScales()
        {
            // Read once at creation, so display modes added later in the session are not listed.
            DisplayModes = DisplayModeDescription.GetDisplayModes().Select(mode => mode.EnglishName).ToList();
        }

        public string[] GetAllDisplayScales()
        {
            return DetailScales.Select(scale => scale.DisplayScale).ToArray();
        }

        /// <summary>
        /// Needs an exact label match: "1/2"=1'-0"" gives 24, and an unknown label gives 0, which
        /// is no valid ratio.
        /// </summary>
        public int GetScaleFromDisplayScale(string displayScale)
        {
            foreach( var scale in DetailScales)
            {
                if(scale.DisplayScale == displayScale)
                    return scale.Scale;
            }
            return 0;
        }
    }

}
