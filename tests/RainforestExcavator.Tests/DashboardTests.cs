/*
 * Exercises the dashboard operations against Rainforest: the list of recent runs, the remaining
 * step credits, smart folders, custom variables and the connectivity check. Each test sets up what
 * it needs through the Rainforest client classes directly, acts through Operations, then reads the
 * outcome back through those classes, so a check depends on what Rainforest keeps and not only on
 * what Operations returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using Xunit;
using RainforestTests = RainforestExcavator.Services.Rainforest.Tests;

namespace RainforestExcavator.Tests
{
    [Collection("StandIns")]
    public class DashboardTests : IClassFixture<StandIns>
    {
        private readonly Operations operations = new Operator().Operations;

        /// <summary>
        /// A Rainforest test of one step on one browser and a folder, to run.
        /// </summary>
        private static (Test, Folder) RunnableTest()
        {
            var test = RainforestTests.Create("Log in");
            // The created test is given one step and one browser and saved, and the saved copy is
            // returned for runs to refer to.
            test.elements = new List<TestElement> { new TestElement(new ElementDocumentation(null, "Open the page", "It opens"), false) };
            test.browsers = new List<string> { "chrome_1440_900" };
            return (RainforestTests.UpdateSingle(test), Folders.Create("All", true, "smoke"));
        }

        [Fact]
        public void DashboardListsTheNewest20Runs()
        {
            var (test, folder) = RunnableTest();
            var ids = Enumerable.Range(0, 22).Select(i => Runs.Create(folder.id, new List<string> { test.id }, null, $"run {i}").id).ToList();

            var runs = operations.GetRainforestRuns(20).ToList();

            // 22 runs are made, so the newest 20, newest first, are runs 21 down to 2; the two
            // oldest are left out.
            Assert.Equal(Enumerable.Reverse(ids).Take(20), runs.Select(r => r.id));
            Assert.Equal("run 21", runs[0].description);
        }

        [Fact]
        public void RemainingStepsAreTheCreditLimitLessTheCreditsUsed()
        {
            var (test, folder) = RunnableTest();
            var before = operations.GetAccountUsage();
            Runs.Create(folder.id, new List<string> { test.id }, new List<string> { "chrome_1440_900", "firefox_1440_900" }, null);

            var after = operations.GetAccountUsage();

            Assert.Equal(1000, after.credit_limit);
            // One step on two browsers costs 2 credits: if 10 of 1000 were used before, 990 remain
            // before and 988 after. Remaining credits are compared rather than absolute use
            // because other tests may already have spent some.
            Assert.Equal(before.credit_limit - before.credits_used - 2, after.credit_limit - after.credits_used);
        }

        [Fact]
        public void SmartFolderIsCreatedExtendedTrimmedAndDeleted()
        {
            operations.CreateSmartFolder("Checkout", new List<Logic> { new Logic("checkout", true, "AND") });
            var folder = Folders.GetAll().Single(f => f.title == "Checkout");
            Assert.Equal("checkout", folder.logic.Single().tag);

            // As the editor does: two rows added and filled, the first row given its operator.
            folder.logic[0].@operator = "and";
            folder.logic.Add(new Logic("smoke", false, "OR"));
            folder.logic.Add(new Logic("nightly", true, "OR"));
            operations.UpdateSmartFolder(folder.id, folder.title, folder.logic);
            // Operators come back as given, lowercase included, except the last row's, which comes
            // back empty.
            Assert.Equal(new[] { "checkout:True:and", "smoke:False:OR", "nightly:True:" },
                Folders.GetSingle(folder.id).logic.Select(l => $"{l.tag}:{l.inclusive}:{l.@operator}"));

            // Removing the middle row and saving again leaves the other two in their order.
            folder.logic.RemoveAt(1);
            operations.UpdateSmartFolder(folder.id, folder.title, folder.logic);
            Assert.Equal(new[] { "checkout", "nightly" }, Folders.GetSingle(folder.id).logic.Select(l => l.tag));

            operations.DeleteSmartFolder(folder);
            Assert.DoesNotContain(Folders.GetAll(), f => f.id == folder.id);
        }

        [Fact]
        public void SmartFolderWithABlankTagOrRefusedByRainforestIsAServiceException()
        {
            // A tag of only a space counts as blank even in the second row, and no folder titled
            // Blank is left behind.
            var blank = Assert.Throws<ServiceException>(() => operations.CreateSmartFolder("Blank", new List<Logic> { new Logic("a", true, "AND"), new Logic(" ", true, "OR") }));
            Assert.Equal(Error.SmartFolderTagBlank, blank.Error);

            // A blank title is refused by Rainforest rather than by a local check, and the
            // exception carries Rainforest's message.
            var refused = Assert.Throws<ServiceException>(() => operations.CreateSmartFolder(" ", new List<Logic> { new Logic("a", true, "AND") }));
            Assert.Equal(Error.FailedSmartFolderCreate, refused.Error);
            Assert.Equal("title must not be blank", refused.Message);
            Assert.DoesNotContain(Folders.GetAll(), f => f.title == "Blank");
        }

        [Fact]
        public async Task CustomVariableIsCreatedGivenARowUpdatedAndDeleted()
        {
            // A tabular generator made directly is not listed among the custom ones, which hold
            // only the variable made through Operations.
            Generators.CreateTabular("4711", new List<Dictionary<string, string>> { new Dictionary<string, string> { { "user", "ann" } } });
            var created = operations.CreateCustomVariable("login", "Login user", new Dictionary<string, string> { { "user", "bob" } });
            Assert.Equal(new[] { "login" }, operations.GetGenerators("custom").Select(g => g.name));

            // The update takes the whole row as names and values: the existing column is kept and
            // the new one added after it, in order.
            var data = created.data.ToDictionary(d => d.name, d => d.value);
            data.Add("pass", "x1");
            await operations.UpdateCustomVariable(created.id, "login", "Login user and password", data);
            var updated = operations.GetGenerators("custom").Single();
            Assert.Equal("Login user and password", updated.description);
            Assert.Equal(new[] { "user=bob", "pass=x1" }, updated.data.Select(d => $"{d.name}={d.value}"));

            operations.DeleteGenerator(created.id);
            Assert.Empty(operations.GetGenerators("custom"));
        }

        [Fact]
        public async Task CustomVariableRefusalsAreServiceExceptions()
        {
            var row = new Dictionary<string, string> { { "user", "bob" } };
            Assert.Equal(Error.CustomVariableNameDescBlank, Assert.Throws<ServiceException>(() => operations.CreateCustomVariable("", "Login", row)).Error);
            Assert.Equal(Error.CustomVariableValueBlank, Assert.Throws<ServiceException>(() => operations.CreateCustomVariable("login", "Login", new Dictionary<string, string> { { "user", " " } })).Error);
            var cards = operations.CreateCustomVariable("cards", "Cards", row);
            // Reusing an existing name is refused with the same error as a blank value, and only
            // one variable of that name remains.
            Assert.Equal(Error.CustomVariableValueBlank, Assert.Throws<ServiceException>(() => operations.CreateCustomVariable("cards", "Other cards", row)).Error);
            Assert.Single(operations.GetGenerators("custom"), g => g.name == "cards");
            operations.DeleteGenerator(cards.id);
            // Updating is asynchronous, so its refusal surfaces only when the task is awaited.
            Assert.Equal(Error.CustomVariableDoesNotExist, (await Assert.ThrowsAsync<ServiceException>(() => operations.UpdateCustomVariable(999, "login", "Login", row))).Error);
        }

        [Fact]
        public void RainforestConnectivityHoldsOnlyForTheRightToken()
        {
            Assert.True(Session.CheckRFConnectivity());
            // The token is restored in finally because Session is shared by every test of the
            // collection, which would otherwise all lose their connection.
            try
            {
                Session.ReplaceRFToken("wrong");
                Assert.False(Session.CheckRFConnectivity());
            }
            finally
            {
                Session.ReplaceRFToken(StandIns.RainforestToken);
            }
        }
    }
}
