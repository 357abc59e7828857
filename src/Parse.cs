/*
 * Groups static helpers: JSON round-tripping through Json.NET with default settings, pulling a
 * single prefixed ID out of a tag list, and mapping known project names to a numeric ID plus an
 * abbreviation, with a ServiceException for any other name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RainforestExcavator.Core;

namespace RainforestExcavator
{
    internal class Parse
    {
        public static string Serialize(object stuffToSerialize)
        {
            return JsonConvert.SerializeObject(stuffToSerialize);
        }

        public static T Deserialize<T>(string deserializeThis)
        {
            return JsonConvert.DeserializeObject<T>(deserializeThis);
        }

        /// <summary>
        /// Used to handle Rainforest run related tags we've placed on TFS objects. Returns null if not found.
        /// </summary>
        public static string ExtractIdFromTags(string matchPrefix, IEnumerable<string> tagList)
        {
            // Each tag is trimmed before the prefix test, so with prefix "RF:" the tags [" RF:42
            // ", "x"] yield ["42"]; only the prefix is cut off and the rest of the trimmed tag is
            // kept as is.
            var ids = tagList
                .Select(tag => tag.Trim())
                .Where(tag => tag.StartsWith(matchPrefix))
                .Select(tag => tag.Substring(matchPrefix.Length))
                .ToList();
            // No match gives null and one match gives its suffix, while two or more matching tags
            // make Single throw an InvalidOperationException rather than pick one.
            return ids.Any() ? ids.Single() : null;
        }

        /// <summary>
        /// TFS's project names don't quite match ours. This method takes a project name, and returns the ID and an computer friendly abbreviation
        /// </summary>               
        public static KeyValuePair<int, string> ProjectNameToShortened(string projectName)
        {
            // Matching is exact and case-sensitive, so "clientmgmt" or a name with extra spaces
            // falls through to the exception below.
            switch (projectName)
            {
                case "ClientMgmt":
                    return new KeyValuePair<int, string> (11, "CM");
                case "DocMgmt":
                    return new KeyValuePair<int, string>(6, "DM");
                case "FAWeb":
                    return new KeyValuePair<int, string>(12, "FAW");
                case "Spreadsheets":
                    return new KeyValuePair<int, string>(13, "SS");
                case "ITPWeb":
                    return new KeyValuePair<int, string>(14, "ITP");
                case "PlatformWeb":
                    return new KeyValuePair<int, string>(1, "Administration");
                case "SURFWeb":
                    return new KeyValuePair<int, string>(4, "SURF");
                case "StateTaxWeb":
                    return new KeyValuePair<int, string>(2, "STA");
                case "Sandbox - Mock Sales and Use Tax":
                    return new KeyValuePair<int, string>(99, "Sandbox");
            }
            throw new ServiceException(Error.UnhandledProjectName);
        }
    }
}
