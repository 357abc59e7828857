/*
 * Checks TFS sign-in and the reading of projects, plans, suite trees and suite rows, and how a
 * suite's tags pick its Rainforest environment and smart folder. Tests change work items through
 * standIns.Tfs and read them back through Operations. LoginSuite walks from project ClientMgmt to
 * its single plan and then to the Login child of the suite tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using RainforestExcavator.UI.ViewModels.Operations;
using Xunit;
using RainforestTests = RainforestExcavator.Services.Rainforest.Tests;

namespace RainforestExcavator.Tests
{
    [Collection("StandIns")]
    public class TfsTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;
        private readonly Operations operations = new Operator().Operations;

        public TfsTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        private async Task<CustomTreeViewItem> LoginSuite()
        {
            var project = (await operations.GetProjects()).Single(p => p.Name == "ClientMgmt");
            var plan = (await operations.GetTestPlans(project)).Single();
            return (await operations.GenerateSuiteTreeRoot(plan)).Children.Single(c => c.Title == "Login");
        }

        [Fact]
        public void SignInSetsTheGroupFlagsAndSignOutDropsThem()
        {
            // The finally signs the admin back in, because the session is shared and the other
            // tests rely on the fixture's admin sign-in.
            try
            {
                // A valid non-admin token connects but sets neither group flag.
                Assert.True(Session.VSTSConnect("tfs-tom-token"));
                Assert.True(Session.IsVSTSConnected());
                Assert.False(Session.IsItAdmin || Session.RainforestSecurityMember);

                Assert.True(Session.VSTSConnect(StandIns.AdminToken));
                Assert.True(Session.IsItAdmin && Session.RainforestSecurityMember);

                // Signing out clears both flags; a wrong, empty or null token then returns false
                // and leaves the session disconnected.
                Session.VSTSDisconnect();
                Assert.False(Session.IsVSTSConnected() || Session.IsItAdmin || Session.RainforestSecurityMember);
                Assert.False(Session.VSTSConnect("wrong-token"));
                Assert.False(Session.VSTSConnect(""));
                Assert.False(Session.VSTSConnect(null));
                Assert.False(Session.IsVSTSConnected());
            }
            finally
            {
                Session.VSTSConnect(StandIns.AdminToken);
            }
        }

        [Fact]
        public async Task ProjectsPlansAndTheSuiteTreeAreListed()
        {
            var projects = await operations.GetProjects();
            Assert.Equal(new[] { "ClientMgmt", "Research" }, projects.Select(p => p.Name));

            var plan = (await operations.GetTestPlans(projects.First())).Single();
            Assert.Equal("Release 1", plan.Name);

            var root = await operations.GenerateSuiteTreeRoot(plan);
            Assert.Equal(new[] { "Login", "Reports" }, root.Children.Select(c => c.Title));
            var login = root.Children[0];
            // Login carries one environment tag and one smart folder tag, listed in the order they
            // are stored.
            Assert.Equal(new[] { "env:Staging", "SFID1" }, login.suiteTags);
            Assert.Equal("Login errors", login.Children.Single().Title);
        }

        [Fact]
        public async Task RefreshingASuiteReadsItsTagsAndSubSuitesAnew()
        {
            var project = (await operations.GetProjects()).First();
            var reports = (await operations.GenerateSuiteTreeRoot((await operations.GetTestPlans(project)).Single())).Children[1];
            Assert.Empty(reports.suiteTags);
            // The suite is changed in the collection after the tree was built. It gets a new tag
            // and suite 13, which appears under Login as "Login errors", added as a child.
            standIns.Tfs.Find(reports.suiteId).Tags = "env:QA";
            standIns.Tfs.Find(reports.suiteId).SubSuites.Add(13);

            // Passing true re-reads the suite. The same tree item comes back, now holding the new
            // tag and its one new child.
            var refreshed = await operations.PopulateChildren(reports, true);

            Assert.Same(reports, refreshed);
            Assert.Equal(new[] { "env:QA" }, refreshed.suiteTags);
            Assert.Equal("Login errors", refreshed.Children.Single().Title);
        }

        [Fact]
        public async Task SuiteRowsJoinTfsAndRainforest()
        {
            var login = await LoginSuite();
            var test = RainforestTests.Create("Sign in");
            // Two steps and two browsers on the Rainforest test become the row's StepCount and
            // BrowserCount of 2 and 2.
            test.elements = new List<TestElement> { new TestElement(new ElementDocumentation(null, "a", "b"), false), new TestElement(new ElementDocumentation(null, "c", "d"), false) };
            test.browsers = new List<string> { "chrome_1440_900", "firefox_1440_900" };
            RainforestTests.UpdateSingle(test);
            // Case 100 carries the real test id among other tags, while 101 points at an id
            // Rainforest does not have.
            standIns.Tfs.Find(100).Tags = $"smoke; RFID{test.id}";
            standIns.Tfs.Find(101).Tags = "RFID999";

            var rows = (await operations.GenerateGridData(login.suiteId, 1)).ToDictionary(r => r.Id);

            Assert.Equal(new[] { 100, 101, 102 }, rows.Keys);
            // Case 100 shows Passed. The unknown id on 101 leaves an empty result and zero counts,
            // and 102 has no RFID tag but does carry a data seed.
            Assert.Equal((test.id, "Passed", 2, 2, false), (rows[100].RFID, rows[100].Result, rows[100].StepCount, rows[100].BrowserCount, rows[100].HasDataSeed));
            Assert.Equal(("999", "", 0, 0), (rows[101].RFID, rows[101].Result, rows[101].StepCount, rows[101].BrowserCount));
            Assert.Equal(("", true), (rows[102].RFID, rows[102].HasDataSeed));
        }

        [Fact]
        public void SuiteEnvironmentIsFoundByNameWithoutCase()
        {
            // The env: prefix and letter case are ignored when matching. A null tag yields null,
            // and an unknown name throws EnvironmentNotFound.
            Assert.Equal("Staging", operations.FindEnvironmentMatch("ENV:staging").name);
            Assert.Null(operations.FindEnvironmentMatch(null));
            Assert.Equal(Error.EnvironmentNotFound, Assert.Throws<ServiceException>(() => operations.FindEnvironmentMatch("env:Production")).Error);
        }

        [Fact]
        public void SuiteSmartFolderIsTheOneItsTagNames()
        {
            var folder = Folders.Create("Login", true, "login");
            // The pair is the folder's title and id, found from the SFID tag even when other tags
            // come first.
            Assert.Equal(new KeyValuePair<string, string>("Login", folder.id), operations.FindSmartFolderPair(11, new List<string> { "env:Staging", $"SFID{folder.id}" }));
        }

        [Theory]
        [InlineData(Error.SmartFolderTagMissing, "Error: No smart folder tag (SFID<folder id>) found.", new[] { "env:Staging" })]
        [InlineData(Error.SmartFolderTagRepeated, "Error: The suite has more than one smart folder tag.", new[] { "SFID1", "SFID2" })]
        [InlineData(Error.SmartFolderNotFound, "Error: Rainforest has no smart folder with the suite's SFID.", new[] { "SFID999" })]
        public void SuiteWithoutItsSmartFolderGivesTheErrorText(Error error, string text, string[] tags)
        {
            var e = Assert.Throws<ServiceException>(() => operations.FindSmartFolderPair(11, tags.ToList()));
            Assert.Equal((error, text, "11"), (e.Error, e.Message, e.AffectedId));
        }
    }
}
