using Cephalopod.CamLens;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cephalopod.Form
{
    /// <summary>
    /// Turn the Instruction into a relevant object 
    /// </summary>
    public class QueryObject
    {
        /// <summary>
        /// Holds the most recently built query object until ResetCurrentQueryObject clears it. Each
        /// new query overwrites it.
        /// </summary>
        protected static QueryObject _currentqueryobject;
        public Guid ObjectGUID;
        public static QueryObject CurrentQueryObject { get { return _currentqueryobject; } }
        public string Parameter { get; set; }
        public string Value { get; set; }

        private object _objecttoaction;

        private string _guidstring { get; set; }
        public string GUIDString
        {
            get { return _guidstring; }
            set
            {
                _guidstring = value;
                // Lookup runs only for a parseable GUID. Otherwise ObjectGUID stays empty and
                // ObjectToActOn stays null.
                if(Guid.TryParse(value, out ObjectGUID))
                {
                    FindObjectFromGuid();
                }
            }
        }

        public object ObjectToActOn
        {
            get { return _objecttoaction; }
        }

        public object ReturnObject { get;  set; }

        public string[] ReturnToWebview = new string[] { };

        public QueryObject(string query, string guidstring) {
            // Set before parsing, so the instance is already current while derived constructors
            // act on the query.
            _currentqueryobject = this;

            // Turn the GUID into a normal text string
            if (guidstring != null)
            {
                GUIDString = ParseGuidString(guidstring);
            }

            // Turn the Query into another string for us to work with.
            if(query != null)
            {
                ParseQuery(query);
            }
        }

        /// <summary>
        /// Break the Query into Parameter and Value
        /// </summary>
        /// <param name="query"></param>
        private void ParseQuery(string query)
        {
            // The query will always contain and parameter followed by an equals sign and then the value
            if (query.Contains("="))
            {
                // Split the query into the two parameters
                var queryParameters = query.Split('=');

                Parameter = queryParameters[0];
                Value = queryParameters[1].Replace("%20", " ");
            }
        }

        /// <summary>
        /// Parse the parameter from GUID query. Typically it is like GUID=blahblahguid
        /// </summary>
        /// <param name="guidstring"></param>
        private string ParseGuidString(string guidstring)
        {
            if (guidstring.Contains("="))
            {
                // Split the GUIDString into the two parameters
                var guidParameters = guidstring.Split('=');

                // Splits on '=' and returns the second piece, so "guid=abc" gives "abc".
                return guidParameters[1];
            }

            return guidstring;
        }

        /// <summary>
        /// Reset the Current Query Object back to being null before the next one is made.
        /// </summary>
        public void ResetCurrentQueryObject()
        {
            _currentqueryobject = null;
        }

        /// <summary>
        /// Turn String GUID into System Guid. Failing that it should return an empty guid which we can interpret as a failure
        /// </summary>
        /// <param name="guidstring"></param>
        /// <returns></returns>
        public Guid GetGuidFromString(string guidstring)
        {
            try
            {
                Guid guid = Guid.Parse(guidstring);
                return guid;
            }
            catch (FormatException ex)
            {
                RhinoApp.WriteLine(ex.Message);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Try to find the object and set _currentobject
        /// </summary>
        /// <returns></returns>
        private void FindObjectFromGuid()
        {
            // Try Saved View First
            SavedView sv = SavedView.GetSavedViewFromID(ObjectGUID);
            if (sv != null)
            {
                _objecttoaction = sv;
                return;
            }

            // Try Active FIlmGates and then SavedGates
            FilmGate? gate = FilmGate.GetFilmGateByGuid(ObjectGUID);
            if (gate != null)
            {
                _objecttoaction = gate;
                return;
            }

            // Try by finding the object in file
            RhinoObject? rhobj = RhinoDoc.ActiveDoc.Objects.Find(ObjectGUID);
            if (rhobj != null)
            {
                _objecttoaction = rhobj;
                return;
            }
        }

        /// <summary>
        /// Turn String into Double
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public double ConvertStringToDouble(string stringValue)
        {
            double convertedValue;
            bool validparse = double.TryParse(stringValue, out convertedValue);

            if (validparse)
            {
                return convertedValue;
            }

            RhinoApp.WriteLine("Conversion of Value to Double Failed.");
            // -1 marks failure, so callers treat values that are not positive as invalid.
            return -1.0;
        }

        /// <summary>
        /// Take the Encoded String and decode it into an array or string
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public string[] DecodeString(string stringValue)
        {
            string decodedValue = DecodePercentEncoding(stringValue);

            string[] valueArray;

            // Check if the string constains a comma if so than split it by commas to break up what is an array
            
            // This might break if somebody gives us the ability to name saved views with commas...
            // We should avoid this in any way possible
            if (decodedValue.Contains(","))
            {
                // Values that contain commas themselves are split apart too.
                valueArray = decodedValue.Split(',');
            }
            else
            {
                valueArray = new string[] { decodedValue };
            }

            return valueArray;
        }

        /// <summary>
        /// Decode a Percent-encoded String
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string DecodePercentEncoding(string input)
        {
            // Each run of %XX escapes is decoded as UTF-8, so a multi-byte character such as
            // %C3%A9 becomes one character.
            var regex = new Regex("(%[0-9a-fA-F]{2})+");

            // Decode percent-encoded characters
            string decodedString = regex.Replace(input, match =>
                Uri.UnescapeDataString(match.Value));

            return decodedString;
        }
    }
}
