/*
 * Turns an object's public properties into a flat JSON object by reflection. Each value is
 * formatted by GetValueAsString, which calls itself for the items of any sequence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections;

namespace Cephalopod
{
    internal class JSONSerializer
    {
        public static string SerializeToJson(object obj)
        {
            var sb = new StringBuilder();
            sb.Append("{");

            var properties = obj.GetType().GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo prop = properties[i];
                // Properties are written in the order reflection returns them; a nested object is
                // not expanded but falls to the quoted ToString branch.
                object propValue = prop.GetValue(obj);
                sb.Append($"\"{prop.Name}\":{GetValueAsString(propValue)}");
                if (i < properties.Length - 1)
                    sb.Append(",");
            }

            sb.Append("}");
            return sb.ToString();
        }

        private static string GetValueAsString(object value)
        {
            if (value == null)
            {
                return "null";
            }
            else if (value is string strValue)
            {
                // The string test must come before the IEnumerable test, since a string is a
                // sequence of chars and would otherwise be written as an array of single
                // characters.
                return "\"" + HandleSpecialCharacters(strValue) + "\"";
            }
            else if (value is IEnumerable objEnumerable)
            {
                // Any sequence, a list of doubles included, is written as an array.
                var arrayValues = objEnumerable.Cast<object>().Select(item => GetValueAsString(item));
                // An empty sequence gives [].
                return "[" + string.Join(",", arrayValues) + "]";
            }
            else if (value is Array arr)
            {
                if (arr.Length > 0)
                {
                    var arrayValues = arr.Cast<object>().Select(item => GetValueAsString(item));
                    return "[" + string.Join(",", arrayValues) + "]";
                }
                else
                {
                    return "[]";
                }
            }
            else if (value is double doubleValue)
            {
                // Two fixed decimals with a dot, so 35.456 becomes 35.46 and 50 becomes 50.00.
                return doubleValue.ToString("F2", CultureInfo.InvariantCulture);
            }
            else if (value is float floatValue)
            {
                return floatValue.ToString("F2", CultureInfo.InvariantCulture);
            }
            else if (value is int intValue)
            {
                return intValue.ToString();
            }
            else if (value is Guid guid)
            {
                return $"\"{guid}\"";
            }
            else
            {
                // Anything else, a bool included, becomes its quoted ToString text, so true is
                // written as "True".
                return "\"" + HandleSpecialCharacters(value.ToString()) + "\"";
            }
        }

        private static string HandleSpecialCharacters(string input)
        {
            // Backslashes, quotes, newlines, returns and tabs are escaped; backslashes first, so
            // the escapes added after them are not doubled.
            return input.Replace("\\", "\\\\")
                        .Replace("\"", "\\\"")
                        .Replace("\n", "\\n")
                        .Replace("\r", "\\r")
                        .Replace("\t", "\\t");
        }



    }
}
