/*
 * Holds named sets of lens lengths. Every constructed group is appended to the static
 * SavedLensGroupList, and GetLensGroupByShortName returns the first listed group with that short
 * name, or null if none matches.
 */
using System.Collections.Generic;

namespace Cephalopod.CamLens
{
    public class LensGroup
    {
        private string _name;
        private string _shortname;
        private double[] _lenslengthlist;

        public string Name{
            get {return  _name;}
            set {_name = value;}
        }
        public string ShortName {
            get {return _shortname; } 
            set {_shortname = value;} 
        }
        
        public double[] LensLengthList{
            get {return _lenslengthlist;}
            set {_lenslengthlist = value;    }
        }
        
       

        public LensGroup(string longname, string shortname, List<double> lenslist)
        {
            // The group is listed before its fields are set. The lens list is copied into a new
            // array, so later changes to the caller's List do not reach LensLengthList.
            SavedLensGroupList.Add(this);
            Name = longname;
            ShortName = shortname;
            LensLengthList = lenslist.ToArray();
        }
        
            public static LensGroup GetLensGroupByShortName( string name_to_match)
            {
            foreach (LensGroup lensGroup in SavedLensGroupList ){
                if ( lensGroup.ShortName == name_to_match ){
                    return lensGroup;
                }
            }
            return null;
            }

        public static List<LensGroup> SavedLensGroupList = new List<LensGroup>();
       

}

        
}
