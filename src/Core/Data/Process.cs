/*
 * Text helpers for line-based input. One replaces ${name} placeholders in a line with values from
 * a lookup. One skips leading blank or comma-only lines of a stream. One breaks a "name WITH key
 * AS value" line into parts. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RainforestExcavator.Core.Data
{
    public static class Process
    {
        /// <summary>
        /// Copies the line one character at a time and replaces each ${name} with searchDict's
        /// value for the lowercased name, so keys must be stored in lowercase. A missing }, a {
        /// inside the name, or a name not in searchDict throws ServiceException.
        /// </summary>
        public static string LineInjectHeaderValues(string line, Dictionary<string, string> searchDict)
        {
            var charArr = line.ToCharArray();
            var len = charArr.Length;

            var sb = new StringBuilder();

            for (var i = 0; i < len; i++)
            {
                var currChar = charArr[i];
                // '\0' means past the end, so a $ at the end of the line is copied as plain text.
                var nextChar = i + 1 < len ? charArr[i + 1] : '\0';

                if (currChar == '$' && nextChar == '{')
                {
                    var endIdx = line.IndexOf('}', i + 2);

                    if (endIdx == -1)
                    {
                        throw new ServiceException(Error.InvalidTabVarFormatting);
                    }

                    var str = line
                        .Substring(i + 2, endIdx - i - 2)
                        .ToLower();

                    if (str.Contains("{"))
                    {
                        throw new ServiceException(Error.InvalidTabVarFormatting);
                    }

                    if (searchDict.ContainsKey(str))
                    {
                        sb.Append(searchDict[str]);
                        // Moves i onto the closing brace so the loop's i++ resumes after it: for
                        // "a${x}b" with x mapped to "1", i goes from 1 to 4, then 5 reads 'b',
                        // giving "a1b".
                        i += str.Length + 2;
                    }
                    else
                    {
                        throw new ServiceException(Error.HeaderVarDoesNotExist);
                    }
                }
                else
                {
                    sb.Append(currChar);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first line that is not empty once commas and whitespace are trimmed, leaving
        /// the reader past it. If no such line exists, it returns the last line read, or an empty
        /// string when the stream is already at its end.
        /// </summary>
        public static string GetFirstLine(StreamReader inStream)
        {
            var firstLine = string.Empty;

            while (!inStream.EndOfStream)
            {
                firstLine = inStream.ReadLine();
                if (firstLine.Trim(',').Trim() != string.Empty)
                {
                    break;
                }
            }

            return firstLine;
        }

        /// <summary>
        /// "Login WITH user AS bob" gives callName "Login " (untrimmed) and user = "bob".
        /// </summary>
        public static void MapLineToCall(string inputLine)
        {
            var removeExtraCommas = inputLine.Replace(",", "");

            var varMap = new Dictionary<string, string>();

            var splitByWITH = removeExtraCommas
                .Split(new[] {"WITH"}, StringSplitOptions.RemoveEmptyEntries);

            varMap.Add("callName", splitByWITH[0]);

            for (var i = 1; i < splitByWITH.Length; i++)
            {
                var keyAndValue = splitByWITH[i]
                    .Split(new[] { "AS" }, StringSplitOptions.RemoveEmptyEntries);

                // Dictionary.Add throws ArgumentException on a repeated key, and a piece without
                // AS has no index 1, so it throws IndexOutOfRangeException.
                varMap.Add(keyAndValue[0].Trim(), keyAndValue[1].Trim());
            }
        }
    }
}
