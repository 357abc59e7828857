/*
 * Exercises the static helpers in Parse and Process and the message rules of HttpException and
 * ServiceException, each against literal input with no shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using RainforestExcavator.Core;
using RainforestExcavator.Core.Data;
using Xunit;

namespace RainforestExcavator.Tests
{
    public class ParseAndProcessTests
    {
        [Fact]
        public void ExtractIdFromTagsTrimsMatchesThePrefixAndRefusesTwo()
        {
            // Tags are trimmed before a case-sensitive prefix match, so " RFID42 " yields "42". A
            // lower-case "rfid42" or another prefix gives null, and two matching tags throw
            // InvalidOperationException.
            Assert.Equal("42", Parse.ExtractIdFromTags("RFID", new[] { "smoke", " RFID42 " }));
            Assert.Null(Parse.ExtractIdFromTags("RFID", new[] { "rfid42", "TFSID7" }));
            Assert.Throws<InvalidOperationException>(() => Parse.ExtractIdFromTags("RFID", new[] { "RFID1", "RFID2" }));
        }

        [Fact]
        public void ProjectNameToShortenedKnowsOnlyItsProjects()
        {
            // The lookup is exact and case-sensitive: ClientMgmt maps to id 11 and the short name
            // CM, while "clientmgmt" raises UnhandledProjectName.
            Assert.Equal(new KeyValuePair<int, string>(11, "CM"), Parse.ProjectNameToShortened("ClientMgmt"));
            var e = Assert.Throws<ServiceException>(() => Parse.ProjectNameToShortened("clientmgmt"));
            Assert.Equal(Error.UnhandledProjectName, e.Error);
        }

        [Fact]
        public void LineInjectHeaderValuesPutsInValuesByLowerCasedName()
        {
            var values = new Dictionary<string, string> { { "user", "bob" }, { "pass", "x1" } };
            // Variable names are lower-cased before the lookup, so ${User} finds the key "user".
            // Text outside ${...}, including the bare $, is left as it is.
            Assert.Equal("Create $ WITH user AS bob AND pass AS x1!", Process.LineInjectHeaderValues("Create $ WITH user AS ${User} AND pass AS ${pass}!", values));
        }

        /// <summary>
        /// Each case fails in its own way. An unclosed ${ and one opened inside another are
        /// formatting errors, while a well-formed name that is missing from the values is
        /// HeaderVarDoesNotExist.
        /// </summary>
        [Theory]
        [InlineData("login ${user", Error.InvalidTabVarFormatting)]
        [InlineData("login ${a${user}", Error.InvalidTabVarFormatting)]
        [InlineData("login ${name}", Error.HeaderVarDoesNotExist)]
        public void LineInjectHeaderValuesRefusesBadVariables(string line, Error error)
        {
            var values = new Dictionary<string, string> { { "user", "bob" } };
            Assert.Equal(error, Assert.Throws<ServiceException>(() => Process.LineInjectHeaderValues(line, values)).Error);
        }

        [Fact]
        public void GetFirstLineSkipsLinesOfCommasAndBlanks()
        {
            // Blank lines and comma-only lines are skipped. The reader is left just past the
            // header, so the next ReadLine gives the first data row.
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(",,\n  \nuser,pass\nbob,x1\n"))))
            {
                Assert.Equal("user,pass", Process.GetFirstLine(reader));
                Assert.Equal("bob,x1", reader.ReadLine());
            }
            using (var reader = new StreamReader(new MemoryStream(new byte[0])))
            {
                // An empty stream gives an empty string, not null.
                Assert.Equal("", Process.GetFirstLine(reader));
            }
        }

        [Fact]
        public void HttpExceptionTakesTheErrorOfAJsonBodyElseTheBody()
        {
            // A JSON body with an error field supplies the message; a body that is not JSON is
            // used whole.
            Assert.Equal("no such test", new HttpException(HttpMethod.Get, "1/tests/9.json", HttpStatusCode.NotFound, "{\"error\": \"no such test\"}").Message);
            Assert.Equal("Bad Gateway", new HttpException(HttpMethod.Get, "1/tests/9.json", HttpStatusCode.BadGateway, "Bad Gateway").Message);
        }

        [Fact]
        public void ServiceExceptionMessageIsTheGivenTextElseTheErrorsText()
        {
            // Text passed in becomes the message; without it, the message comes from the Error
            // value.
            Assert.Equal("refused", new ServiceException(Error.FailedRunStart, "3", "refused").Message);
            Assert.Equal("A test step has no expected result.", new ServiceException(Error.EmptyExpectedResult).Message);
        }
    }
}
