/*
 * Drives runs through start, refusal, sync, abort and preview against the services held by the
 * StandIns fixture. Each constructor call loads the first project's plans, copies cases 100 to 102
 * into Rainforest on one browser, and sets the session's working smart folder from a folder's SFID
 * tag. It then maps suite 11's TFS case ids to Rainforest ids, so every test starts a run of cases
 * 100 and 102 on two browsers. Runs and tags pile up in the shared fixture, so assertions look for
 * the specific run id or compare credits before and after.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest;
using Xunit;

namespace RainforestExcavator.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, so they do not race on the
    /// shared session and services.
    /// </summary>
    [Collection("StandIns")]
    public class RunTests : IClassFixture<StandIns>
    {
        private static readonly List<string> TwoBrowsers = new List<string> { "chrome_1440_900", "firefox_1440_900" };
        private readonly StandIns standIns;
        /// <summary>
        /// xUnit builds a new class instance for each test, so this Operations object and the
        /// constructor's setup are fresh every time.
        /// </summary>
        private readonly Operations operations = new Operator().Operations;
        private readonly Dictionary<int, string> rfIds;

        /// <summary>
        /// As a tester would: the Login suite opened on the runs page, its cases in Rainforest on
        /// one browser, its smart folder found from its tag.
        /// </summary>
        public RunTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Each call is waited on, so plans are loaded before the copy and the copy finishes
            // before the folder and grid are read.
            operations.GetTestPlans(operations.GetProjects().Result.First()).Wait();
            operations.CopyTestToRainforest(new List<int> { 100, 101, 102 }, new List<string> { "chrome_1440_900" }).Wait();
            // Reuses the first existing folder, or creates one. Its id becomes the SFID tag that
            // FindSmartFolderPair resolves into the working folder.
            var folder = Folders.GetAll().FirstOrDefault() ?? Folders.Create("Login", true, "login");
            operations.Session.workingSmartFolder = operations.FindSmartFolderPair(11, new List<string> { "SFID" + folder.id });
            // Maps each TFS case id to the Rainforest id from its row, because CreateRun takes
            // Rainforest ids.
            rfIds = operations.GenerateGridData(11, 4).Result.ToDictionary(row => row.Id, row => row.RFID);
        }

        /// <summary>
        /// Reads the suite's tags from the collection anew on each use, split on ';' and trimmed.
        /// </summary>
        private List<string> SuiteTags => standIns.Tfs.Find(11).Tags.Split(';').Select(tag => tag.Trim()).ToList();

        private Task<string> StartRun() => operations.CreateRun(11, new List<string> { rfIds[100], rfIds[102] }, TwoBrowsers, "nightly");

        [Fact]
        public async Task StartingARunChargesStepsTimesBrowsersAndTagsTheSuite()
        {
            var creditsBefore = operations.GetAccountUsage().credits_used;

            var runId = await StartRun();

            // The two cases hold 3 steps between them, so on two browsers the run costs (2 + 1) *
            // 2 = 6 credits.
            Assert.Equal(creditsBefore + (2 + 1) * 2, operations.GetAccountUsage().credits_used);
            Assert.Contains("RUNID" + runId, SuiteTags);
            Assert.Equal(("in_progress", "nightly"), (Runs.GetSingle(runId).state, Runs.GetSingle(runId).description));
        }

        [Fact]
        public async Task RunRefusedByRainforestIsAServiceException()
        {
            // Rainforest has no folder 999, so it refuses the run, and its error text becomes the
            // exception message.
            operations.Session.workingSmartFolder = new KeyValuePair<string, string>("Gone", "999");
            var e = await Assert.ThrowsAsync<ServiceException>(StartRun);
            Assert.Equal((Error.FailedRunStart, "no folder with id 999"), (e.Error, e.Message));
        }

        [Fact]
        public async Task SyncBeforeTheRunCompletesFailsAndKeepsTheTag()
        {
            var runId = await StartRun();

            // The run was never completed, so SaveResults refuses it, and the RUNID tag stays on
            // the suite.
            var e = await Assert.ThrowsAsync<ServiceException>(() => operations.SaveResults(runId, 11));

            Assert.Equal(Error.RunNotFinished, e.Error);
            Assert.Contains("RUNID" + runId, SuiteTags);
        }

        [Fact]
        public async Task SyncOfACompletedRunRecordsItsVerdictsInTfs()
        {
            var runId = await StartRun();
            // Gives a verdict to each Rainforest id in the run; case 101 was not in the run and
            // gets none.
            standIns.CompleteRun(runId, $"{{\"{rfIds[100]}\": \"failed\", \"{rfIds[102]}\": \"passed\"}}");

            await operations.SaveResults(runId, 11);

            Assert.DoesNotContain("RUNID" + runId, SuiteTags);
            var rows = await operations.GenerateGridData(11, 4);
            // Rows follow case order: 100 failed, 101 empty, 102 passed. Saving has also removed
            // the tag, and the finished run can no longer be aborted.
            Assert.Equal(new[] { "Failed", "", "Passed" }, rows.Select(row => row.Result));
            Assert.Equal(Error.FailedRunAbort, Assert.Throws<ServiceException>(() => operations.AbortRun(runId)).Error);
        }

        [Fact]
        public async Task SyncOfAnAbortedRunFailsAndDropsTheTag()
        {
            var runId = await StartRun();
            operations.AbortRun(runId);

            var e = await Assert.ThrowsAsync<ServiceException>(() => operations.SaveResults(runId, 11));

            // Sync fails with the aborted-run message but still removes the run's RUNID tag.
            Assert.Equal("The run was aborted, so it has no results to sync.", e.Message);
            Assert.DoesNotContain("RUNID" + runId, SuiteTags);
        }

        [Fact]
        public async Task PreviewIsTheNewestResultOfTheTestOnThatBrowser()
        {
            var runId = await StartRun();
            standIns.CompleteRun(runId, $"{{\"{rfIds[100]}\": \"passed\"}}");

            // The preview URL points into the run holding that test's result on that browser. Case
            // 101 has no result, so it raises NoRunResult.
            Assert.Equal($"https://app.rainforestqa.com/runs/{runId}/tests/{rfIds[100]}/browsers/firefox_1440_900", operations.GeneratePreviewUrl(rfIds[100], "firefox_1440_900"));
            Assert.Equal(Error.NoRunResult, Assert.Throws<ServiceException>(() => operations.GeneratePreviewUrl(rfIds[101], "firefox_1440_900")).Error);
        }
    }
}
