using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace RainforestExcavator.Core
{
    /// <summary>
    /// The TFS calls that Operations makes, on the session's connection, in the team project whose
    /// plans were read last.
    /// </summary>
    public class TFS
    {
        private readonly Operations operations;
        private readonly Session session;
        private ITestManagementTeamProject teamProject;

        public TFS(Operations operations, Session session)
        {
            this.operations = operations;
            this.session = session;
        }

        public IEnumerable<Project> GetProjects() => Session.Collection.GetService<WorkItemStore>().Projects.Cast<Project>().ToList();

        public IEnumerable<ITestPlan> GetTestPlans(Project project)
        {
            teamProject = Session.Collection.GetService<ITestManagementService>().GetTeamProject(project.Name);
            return teamProject.TestPlans.Query("SELECT * FROM TestPlan").ToList();
        }

        public ITestSuiteBase GetSuite(int suiteId) => teamProject.TestSuites.Find(suiteId);

        public ITestCase GetTestCase(int testCaseId) => teamProject.TestCases.Find(testCaseId);

        public WorkItem GetWorkItem(int id) => Session.Collection.GetService<WorkItemStore>().GetWorkItem(id);

        /// <summary>
        /// The most recent outcome of each test case of the suite.
        /// </summary>
        public Dictionary<int, TestOutcome> GetOutcomes(ITestSuiteBase suite)
        {
            return GetTestPoints(suite).ToDictionary(point => point.TestCaseId, point => point.MostRecentResultOutcome);
        }

        /// <summary>
        /// Records the outcomes, by test case id, on the suite's test points as one TFS test run.
        /// </summary>
        public void RecordOutcomes(ITestSuiteBase suite, Dictionary<int, TestOutcome> outcomes)
        {
            if (!outcomes.Any())
            {
                return;
            }

            var run = suite.Plan.CreateTestRun(false);
            foreach (var point in GetTestPoints(suite).Where(point => outcomes.ContainsKey(point.TestCaseId)))
            {
                run.AddTestPoint(point, null);
            }
            run.Save();

            foreach (var result in run.QueryResults())
            {
                result.Outcome = outcomes[result.TestCaseId];
                result.State = TestResultState.Completed;
                result.Save();
            }
        }

        private static IEnumerable<ITestPoint> GetTestPoints(ITestSuiteBase suite) => suite.Plan.QueryTestPoints($"SELECT * FROM TestPoint WHERE SuiteId = {suite.Id}");

        /// <summary>
        /// A work item's tags, which TFS keeps as one text, "a; b".
        /// </summary>
        public static List<string> GetTags(WorkItem workItem) => workItem.Tags.Split(';').Select(tag => tag.Trim()).Where(tag => tag != "").ToList();

        public static void SaveTags(WorkItem workItem, IEnumerable<string> tags)
        {
            workItem.Tags = string.Join("; ", tags);
            workItem.Save();
        }
    }
}
