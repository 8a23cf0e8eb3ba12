using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;


namespace Cephalopod.CamLens
{
    /// <summary>
    /// A film gate in millimetres, with width, height and their ratio kept in step by every setter.
    /// </summary>
    [Serializable]
    public class FilmGate
    {
        private double _aspectratio;
        private double _width;
        private double _height;
        //Guid feed
        public Guid Id { get; set; }

        // Name feed
        public string Name;
        public string ShortName;
        public bool ViewportFilmGate;
        public double AspectRatio
        {
            get { return _aspectratio ; }

        }

        public double Width
        {
            get { return _width;}
        }
        
        public double Height
        {
            get { return  _height;}
        }

       public bool IsVertical = false;

        public FilmGate()
        {

        }
        public FilmGate( double aspectRatio, string name, string shortname,  bool viewportFilmGate = false)
        {
            Id = Guid.NewGuid();
            SetGateFromAspectRatio(aspectRatio);
            Name = name;
            ShortName = shortname;
            ViewportFilmGate = viewportFilmGate;
            if ( aspectRatio < 1 ){IsVertical = true; RhinoApp.WriteLine( "Vertical Filmgate");}
            // Viewport gates are made temporarily from the window size and are never added to the
            // shared gate list; every other gate is added.
            if (!ViewportFilmGate ) AllGates[Id]=this;
        }
        public FilmGate( double width, double height, string name, string shortname,  bool viewportFilmGate = false)
        {
            Id = Guid.NewGuid();
            SetGateDims(width, height);
            Name = name;
            ShortName = shortname;
            ViewportFilmGate = viewportFilmGate;
            if ( width < height ){IsVertical = true;  RhinoApp.WriteLine( "Vertical Filmgate");}
            if (!ViewportFilmGate ) AllGates[Id]=this;
        }

        public void SetGateDims( double width, double height)
        {
            _width = width;
            _height = height;
           // A zero height gives an infinite or NaN ratio, not an exception.
           _aspectratio = Width / Height;
           
         
        }

           public void SetGateWidth( double width)
        {
            _width = width;
           _aspectratio= Width / Height; 
           RhinoApp.WriteLine( $"Film Gate Width Set To {Width}" );
        }

          public void SetGateHeight( double height)
        {
            _height = height;
            _aspectratio = Width / Height;
            RhinoApp.WriteLine( $"Film Gate Height Set To {Height}" );
        }

        /// <summary>
        /// The short side is fixed at 24: 1.5 gives 36 by 24, and 0.5 gives 24 by 48.
        /// </summary>
        public void SetGateFromAspectRatio(double aspectratio)
        {
            _aspectratio= aspectratio;
            if ( aspectratio > 1 ){
                _width = 24 * _aspectratio;
                _height = 24;
            } else {
                _width = 24;
                _height = 24 / AspectRatio;
            }
        }
        /// <summary>
        /// Only size and name are copied; Id, ShortName and IsVertical stay as they were.
        /// </summary>
        public void CopyGate( FilmGate GateToCopy)
        {
            SetGateDims( GateToCopy.Width, GateToCopy.Height);
            Name = GateToCopy.Name;
           
        }
        /// <summary>
        /// When two gates share a short name, the first in dictionary order is returned.
        /// </summary>
        public static FilmGate  GetFilmGateByShortName(string name_to_match)
        {
           
            
            FilmGate[] filmGateArray = AllGates.Values.ToArray();
            foreach ( FilmGate filmGate in filmGateArray ){
               if ( filmGate.ShortName == name_to_match ){
                   RhinoApp.WriteLine( "Found Chosen Film Gate: " + filmGate.Name);
                   return filmGate;
               }
            }
            return null;
        }

         public static FilmGate GetFilmGateByGuid(Guid guidtomatch)
        {
            if ( AllGates.ContainsKey(guidtomatch))
            {
                return AllGates[guidtomatch];
            }
         return null;
        }

      /// <summary>
      /// If we want to search for an eqauls types, we don't change the instance that was sent 
      /// So we can keep all camera information, but link to the other camera that has the same digits
      /// This way we always keep the guid of the instance sent
      /// if it doesn't find a film gate, it nulls out that instance
      /// </summary>
      ///  Should a film gate exist that has the same name and dims ... it migth be good to let the one saved match with the one retrieved from the user
      public static FilmGate GetMatchingFilmGate( FilmGate gatetomatch , bool CheckName, bool keepinstanceifnotfound)
        {
           
           FilmGate[] filmGateArray = AllGates.Values.ToArray();
           foreach ( FilmGate filmGate in filmGateArray ){
               if ( filmGate.Width == gatetomatch.Width && filmGate.Height == gatetomatch.Height  && filmGate != gatetomatch ){
                   if (CheckName && filmGate.Name ==gatetomatch.Name)
                   {
                        RemoveSavedFilmGate( gatetomatch);
                        return filmGate;
                   }
                  
                   // With the name check on, a gate of the same size but another name is passed over.
                   if (CheckName) continue;
                   RemoveSavedFilmGate( gatetomatch);
                   return filmGate;
               }
            }
            
            // With no match, gatetomatch is either kept in the list and returned, or removed and
            // null returned.
            if ( keepinstanceifnotfound ) {
             return gatetomatch; }
            else {
                RemoveSavedFilmGate( gatetomatch);
                return null;
            }
            
        }


            public static FilmGate[] GetAllFilmGates()
           {
               FilmGate[] filmgatearray = AllGates.Values.ToArray();
               return filmgatearray;
           }

       
        public static bool  GateExists( FilmGate gatetocheck )
        {
         if ( AllGates.ContainsValue(gatetocheck) ) {
               return true;
           }
            
            return false;
            
        }

        private static void  RemoveSavedFilmGate( FilmGate gatetoremove)
        {
            Guid gateguid = gatetoremove.Id;
            // Only this very instance is removed: a gate read back from a file shares its Id with the listed one.
            if ( AllGates.ContainsKey(gateguid) && AllGates[gateguid] == gatetoremove ){
                AllGates.Remove(gateguid);
            }
        }
        // just have a flat list for film gates. Don't need any nesting
        static System.Collections.Generic.Dictionary<Guid, FilmGate> AllGates = new Dictionary<Guid, FilmGate>();


    }
}
