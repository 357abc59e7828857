/*
 * Checks copying TFS test cases into Rainforest: each case and each shared steps item becomes one
 * Rainforest test tagged TFSID with its work item id, and the work item gets an RFID tag naming
 * that test. A failing case is reported without stopping the rest, and purging removes both the
 * tests and the tags. Each check finds a case's Rainforest test through that RFID tag, and reads
 * work items straight from the fixture's in-memory data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using TeamFoundationStandIn;
using Xunit;
using RainforestTests = RainforestExcavator.Services.Rainforest.Tests;

namespace RainforestExcavator.Tests
{
    /// <summary>
    /// The shared collection name makes xUnit run this class serially with the other classes of
    /// that collection, as they share static session state.
    /// </summary>
    [Collection("StandIns")]
    public class CopyTests : IClassFixture<StandIns>
    {
        private static readonly List<string> TwoBrowsers = new List<string> { "chrome_1440_900", "firefox_1440_900" };
        private readonly StandIns standIns;
        private readonly Operations operations = new Operator().Operations;

        /// <summary>
        /// xUnit builds a new instance for each test, so the project is chosen again before every
        /// test; the tasks are waited on because a constructor cannot await.
        /// </summary>
        public CopyTests(StandIns standIns)
        {
            this.standIns = standIns;
            // As the page does, the project is chosen before its test cases are copied.
            operations.GetTestPlans(operations.GetProjects().Result.First()).Wait();
        }

        /// <summary>
        /// Tags are one text split on ';', so items may keep a leading space; the RFID-prefixed one
        /// gives the id of the Rainforest test that is fetched.
        /// </summary>
        private Test RainforestTestOf(int tfsId) => RainforestTests.GetSingle(Parse.ExtractIdFromTags("RFID", standIns.Tfs.Find(tfsId).Tags.Split(';').ToList()));

        [Fact]
        public async Task NewCasesAreCopiedWithTheirStepsSharedStepsTagsAndBrowsers()
        {
            Assert.Empty(await operations.CopyTestToRainforest(new List<int> { 100, 101 }, TwoBrowsers));

            var signIn = RainforestTestOf(100);
            Assert.Equal("Sign in with a valid password", signIn.title);
            Assert.Equal(new[] { "step:Open the sign-in page:The sign-in form shows", "step:Sign in as bob with his password:The dashboard shows" },
                signIn.elements.Select(e => $"{e.type}:{e.element.action}:{e.element.response}"));
            Assert.Equal(new[] { "TFSID100" }, signIn.tags);
            Assert.Equal(TwoBrowsers, signIn.browsers);
            // The case's existing tag stays first, with the RFID tag added after it.
            Assert.Equal("smoke", standIns.Tfs.Find(100).Tags.Split(';')[0]);

            var sharedStep = RainforestTestOf(200);
            Assert.Equal(new[] { "TFSID200" }, sharedStep.tags);
            Assert.Equal(2, sharedStep.elements.Count);
            var changePassword = RainforestTestOf(101);
            // Case 101 starts with its shared steps, copied as one element of type test that
            // points at the shared steps' own Rainforest test.
            Assert.Equal(("test", int.Parse(sharedStep.id), "Sign in"), (changePassword.elements[0].type, changePassword.elements[0].element.id, changePassword.elements[0].element.action));
            Assert.Equal(3, changePassword.elements.Count);
        }

        [Fact]
        public async Task CopyingAgainUpdatesTheSameTestAndKeepsItsBrowsers()
        {
            await operations.CopyTestToRainforest(new List<int> { 104 }, TwoBrowsers);
            var first = RainforestTestOf(104);
            standIns.Tfs.Find(104).Steps.Add(new StepData { Action = "Print it", Expected = "It prints" });

            // An empty browser list leaves the browsers set by the first copy in place.
            Assert.Empty(await operations.CopyTestToRainforest(new List<int> { 104 }, new List<string>()));

            var second = RainforestTestOf(104);
            Assert.Equal(first.id, second.id);
            Assert.Equal(new[] { "Open the monthly report", "Print it" }, second.elements.Select(e => e.element.action));
            Assert.Equal(TwoBrowsers, second.browsers);
            Assert.Equal(new[] { "TFSID104" }, second.tags);
        }

        [Fact]
        public async Task CaseWithAStepMissingItsExpectedResultFailsAndTheOthersAreCopied()
        {
            var failures = await operations.CopyTestToRainforest(new List<int> { 103, 102 }, TwoBrowsers);

            Assert.Equal(("103", Error.EmptyExpectedResult), (failures.Single().AffectedId, failures.Single().Error));
            // The failed case gets no RFID tag, and the case after it in the list is still copied.
            Assert.Equal("", standIns.Tfs.Find(103).Tags);
            Assert.Equal("Create users from the seed", RainforestTestOf(102).title);
        }

        [Fact]
        public async Task TestWhoseRainforestCopyIsGoneGetsANewOne()
        {
            await operations.CopyTestToRainforest(new List<int> { 104 }, TwoBrowsers);
            var gone = RainforestTestOf(104);
            RainforestTests.Delete(gone.id);

            await operations.CopyTestToRainforest(new List<int> { 104 }, TwoBrowsers);

            Assert.NotEqual(gone.id, RainforestTestOf(104).id);
            // Exactly one RFID tag remains: the tag of the deleted copy is replaced, not joined by
            // a second.
            Assert.Single(standIns.Tfs.Find(104).Tags.Split(';'), tag => tag.Trim().StartsWith("RFID"));
        }

        [Fact]
        public async Task PurgeDeletesTheRainforestTestsAndTheRfidTags()
        {
            await operations.CopyTestToRainforest(new List<int> { 100 }, TwoBrowsers);
            var rows = await operations.GenerateGridData(11, 4);
            var rfId = rows.Single(r => r.Id == 100).RFID;

            operations.PurgeFromRF(rows.ToList());

            // Purging leaves only the tags the case had before it was copied.
            Assert.Equal("smoke", standIns.Tfs.Find(100).Tags);
            var e = Assert.Throws<HttpException>(() => RainforestTests.GetSingle(rfId));
            Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
        }
    }
}
