/*
 * Stores named camera states together with a film gate and a lens length in camera terms, and
 * registers every constructed instance in a static dictionary under a fresh Guid. The first
 * constructor captures a live view through UpdateSavedView, while the second copies another saved
 * view field by field under a new id. Lookup, listing, deletion and clearing all act on that
 * dictionary. FilmViewport.RestoreSavedView later reads the position, target, up vector and lens
 * back into a view.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Linq;

namespace Cephalopod.CamLens
{
    [Serializable]
     public class SavedView 
    {
       public Guid Id {get; set;}
       public  string Name {get; set;}
        
        public  FilmGate SavedFilmGate {get; set;}
        
        public  double ConvertedLensLength {get; set;}


        public bool IsPerspective {get;set;}
        public bool IsParallel {get;set;}
        public bool IsTwoPointPerspective {get; set;}

        public Point3d CameraPosition{get; set;}
        public Point3d CameraTarget{get; set;}
        public Vector3d CameraUp {get;set;}
        public Vector3d CameraDirection {get; set;}
        public double Rotation {get; set;}

        public SavedView( string name, FilmGate savedgate, double lenslength , RhinoView viewtosave)
        {
            Id = Guid.NewGuid();
            // Registered before any field is set. A null view leaves the projection flags and
            // camera vectors at their default values.
            AllSavedViews[Id] = this;

            Name = name;
            SavedFilmGate = savedgate;
            ConvertedLensLength = lenslength;
            if ( viewtosave != null)
           {
            UpdateSavedView(viewtosave, lenslength);
           }  
        }
     /// <summary>
     /// Copy Confstructer
     /// </summary>
       public SavedView( SavedView savedview, bool copy = false)
        {
            Id = Guid.NewGuid();
            AllSavedViews[Id] = this;
            Name = savedview.Name;
            if ( copy ) { Name +=" Copy";}
            // The film gate object is shared with the source view, not copied, so changes to it
            // show in both.
            SavedFilmGate = savedview.SavedFilmGate;
            ConvertedLensLength = savedview.ConvertedLensLength;
            IsPerspective = savedview.IsPerspective; 
            IsParallel = savedview.IsParallel;
            IsTwoPointPerspective = savedview.IsTwoPointPerspective;
            CameraPosition = savedview.CameraPosition;
            CameraTarget = savedview.CameraTarget;
            CameraUp = savedview.CameraUp;
            CameraDirection = savedview.CameraDirection;
            Rotation = savedview.Rotation;
        }

        /// <summary>
        /// Takes the view's camera and projection again, with the new lens length.
        /// </summary>
        public void UpdateSavedView( RhinoView viewtosave, double lenslength)
        {
            ConvertedLensLength = lenslength;
            // Reads only the active viewport, so on a layout with a detail active, the detail's
            // camera is the one stored.
            IsPerspective = viewtosave.ActiveViewport.IsPerspectiveProjection; 
            IsParallel = viewtosave.ActiveViewport.IsParallelProjection;
            IsTwoPointPerspective = viewtosave.ActiveViewport.IsTwoPointPerspectiveProjection;
            CameraPosition = viewtosave.ActiveViewport.CameraLocation;
            CameraTarget = viewtosave.ActiveViewport.CameraTarget;
            CameraUp = viewtosave.ActiveViewport.CameraUp;
            CameraDirection = viewtosave.ActiveViewport.CameraDirection;
        }

        public static  SavedView GetSavedViewFromID(Guid guid)
        {
            if ( AllSavedViews.ContainsKey(guid))
            {
                return AllSavedViews[guid];
            } 
            return null;
        }

         public static  SavedView[] GetAllSavedViews()
         {

             // Returns a snapshot array; views added or removed later do not change it.
             SavedView[] allSavedViewsArray = AllSavedViews.Values.ToArray();
             return allSavedViewsArray;
         }

        public static bool DeleteSavedView( SavedView savedview)
        {
            // Removes by Id; returns false when that id is not listed.
            bool success = AllSavedViews.Remove(savedview.Id);
           
            return success;
        }

        public static bool ClearSavedViews()
        {
            RhinoApp.WriteLine("Clearing All Saved Views");
            AllSavedViews.Clear();
            if (AllSavedViews.Count == 0){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by all callers for the life of the process. Entries leave it only through
        /// DeleteSavedView and ClearSavedViews.
        /// </summary>
        static System.Collections.Generic.Dictionary<Guid, SavedView> AllSavedViews = new System.Collections.Generic.Dictionary<Guid, SavedView>();

    }
}
