// Stand-in for the TFS test management client (not the real library): plans, suites, test cases,
// their steps, attachments and test points, with only the members this program calls, read from
// and written to the in-memory collection of CollectionStore.cs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TeamFoundationStandIn;

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    /// <summary>
    /// Only four outcomes exist in this stub; the real enum also has others, such as Blocked,
    /// NotExecuted and Inconclusive.
    /// </summary>
    public enum TestOutcome
    {
        Unspecified,
        None,
        Passed,
        Failed
    }

    /// <summary>
    /// The real enum also has states such as Queued and InProgress.
    /// </summary>
    public enum TestResultState
    {
        Unspecified,
        Pending,
        Completed
    }

    public interface ITestManagementService
    {
        ITestManagementTeamProject GetTeamProject(string projectName);
    }

    public interface ITestManagementTeamProject
    {
        ITestPlanHelper TestPlans { get; }
        ITestSuiteHelper TestSuites { get; }
        ITestCaseHelper TestCases { get; }
    }

    public interface ITestPlanHelper
    {
        IEnumerable<ITestPlan> Query(string queryText);
    }

    public interface ITestSuiteHelper
    {
        ITestSuiteBase Find(int id);
    }

    public interface ITestCaseHelper
    {
        ITestCase Find(int id);
    }

    public interface ITestPlan
    {
        int Id { get; }
        string Name { get; }
        IStaticTestSuite RootSuite { get; }
        IEnumerable<ITestPoint> QueryTestPoints(string queryText);
        ITestRun CreateTestRun(bool isAutomated);
    }

    public interface ITestRun
    {
        void AddTestPoint(ITestPoint testPoint, TeamFoundationIdentity tester);
        void Save();
        IEnumerable<ITestCaseResult> QueryResults();
    }

    public interface ITestCaseResult
    {
        int TestCaseId { get; }
        TestOutcome Outcome { get; set; }
        TestResultState State { get; set; }
        void Save();
    }

    public interface ITestSuiteBase
    {
        int Id { get; }
        string Title { get; }
        ITestPlan Plan { get; }
        IEnumerable<ITestSuiteEntry> TestCases { get; }
    }

    public interface IStaticTestSuite : ITestSuiteBase
    {
        IEnumerable<ITestSuiteBase> SubSuites { get; }
    }

    public interface ITestSuiteEntry
    {
        ITestCase TestCase { get; }
    }

    public interface ITestBase
    {
        int Id { get; }
        string Title { get; }
        WorkItem WorkItem { get; }
        IEnumerable<ITestAction> Actions { get; }
    }

    public interface ITestCase : ITestBase
    {
        IEnumerable<ITestAttachment> Attachments { get; }
    }

    public interface ISharedStep : ITestBase
    {
    }

    public interface ITestAction
    {
    }

    public interface ITestStep : ITestAction
    {
        ParameterizedString Title { get; }
        ParameterizedString ExpectedResult { get; }
    }

    public interface ISharedStepReference : ITestAction
    {
        ISharedStep FindSharedStep();
    }

    public interface ITestAttachment
    {
        string Name { get; }
        void DownloadToFile(string localPath);
    }

    public interface ITestPoint
    {
        int TestCaseId { get; }
        TestOutcome MostRecentResultOutcome { get; }
    }

    public class ParameterizedString
    {
        private readonly string text;

        internal ParameterizedString(string text)
        {
            this.text = text ?? "";
        }

        public string ToPlainText() => text;
    }

    internal class TestManagementService : ITestManagementService
    {
        private readonly CollectionData data;

        internal TestManagementService(CollectionData data)
        {
            this.data = data;
        }

        public ITestManagementTeamProject GetTeamProject(string projectName) => new TeamProject(data, data.Projects.Single(p => p.Name == projectName));
    }

    internal class TeamProject : ITestManagementTeamProject, ITestPlanHelper, ITestSuiteHelper, ITestCaseHelper
    {
        private readonly CollectionData data;
        private readonly ProjectData project;

        internal TeamProject(CollectionData data, ProjectData project)
        {
            this.data = data;
            this.project = project;
        }

        public ITestPlanHelper TestPlans => this;
        public ITestSuiteHelper TestSuites => this;
        public ITestCaseHelper TestCases => this;

        /// <summary>
        /// The query text is not parsed: every plan of the project is returned.
        /// </summary>
        public IEnumerable<ITestPlan> Query(string queryText) => project.Plans.Select(p => new TestPlan(data, p)).ToList();

        ITestSuiteBase ITestSuiteHelper.Find(int id)
        {
            var plan = project.Plans.Single(p => data.SuiteTree(p.RootSuite).Contains(id));
            return new TestSuite(data, data.Find(id), new TestPlan(data, plan));
        }

        ITestCase ITestCaseHelper.Find(int id) => new TestBase(data, data.Find(id));
    }

    internal class TestPlan : ITestPlan
    {
        private readonly CollectionData data;
        private readonly PlanData plan;

        internal TestPlan(CollectionData data, PlanData plan)
        {
            this.data = data;
            this.plan = plan;
        }

        public int Id => plan.Id;
        public string Name => plan.Name;
        public IStaticTestSuite RootSuite => new TestSuite(data, data.Find(plan.RootSuite), this);

        /// <summary>
        /// Reads only the "SuiteId = n" condition of the query: the points of that suite's cases.
        /// </summary>
        public IEnumerable<ITestPoint> QueryTestPoints(string queryText)
        {
            var suite = data.Find(int.Parse(Regex.Match(queryText, @"SuiteId\s*=\s*(\d+)").Groups[1].Value));
            lock (suite)
            {
                return suite.TestCases.Select(id => new TestPoint(suite, id, suite.Outcomes.TryGetValue(id, out var outcome) ? outcome : TestOutcome.None)).ToList();
            }
        }

        /// <summary>
        /// The automated flag is ignored and no run is recorded on the collection; in the real
        /// library the run is created on the server when it is saved.
        /// </summary>
        public ITestRun CreateTestRun(bool isAutomated) => new TestRun();
    }

    /// <summary>
    /// A run of test points; a result saved as completed becomes its point's most recent outcome.
    /// </summary>
    internal class TestRun : ITestRun
    {
        private readonly List<TestPoint> points = new List<TestPoint>();

        /// <summary>
        /// The tester is ignored in this stub.
        /// </summary>
        public void AddTestPoint(ITestPoint testPoint, TeamFoundationIdentity tester) => points.Add((TestPoint)testPoint);

        /// <summary>
        /// Saving does nothing in this stub, unlike the real run, which creates or updates it on
        /// the server; results come straight from the points held in memory.
        /// </summary>
        public void Save()
        {
        }

        public IEnumerable<ITestCaseResult> QueryResults() => points.Select(p => new TestCaseResult(p)).ToList();
    }

    internal class TestCaseResult : ITestCaseResult
    {
        private readonly TestPoint point;

        internal TestCaseResult(TestPoint point)
        {
            this.point = point;
        }

        public int TestCaseId => point.TestCaseId;
        public TestOutcome Outcome { get; set; }
        public TestResultState State { get; set; }

        public void Save()
        {
            if (State == TestResultState.Completed)
            {
                lock (point.Suite)
                {
                    point.Suite.Outcomes[TestCaseId] = Outcome;
                }
            }
        }
    }

    internal class TestSuite : IStaticTestSuite
    {
        private readonly CollectionData data;
        private readonly WorkItemData suite;

        internal TestSuite(CollectionData data, WorkItemData suite, ITestPlan plan)
        {
            this.data = data;
            this.suite = suite;
            Plan = plan;
        }

        public int Id => suite.Id;
        public string Title => suite.Title;
        public ITestPlan Plan { get; }
        public IEnumerable<ITestSuiteEntry> TestCases => suite.TestCases.Select(id => new TestSuiteEntry(new TestBase(data, data.Find(id)))).ToList();
        public IEnumerable<ITestSuiteBase> SubSuites => suite.SubSuites.Select(id => new TestSuite(data, data.Find(id), Plan)).ToList();
    }

    internal class TestSuiteEntry : ITestSuiteEntry
    {
        internal TestSuiteEntry(ITestCase testCase)
        {
            TestCase = testCase;
        }

        public ITestCase TestCase { get; }
    }

    /// <summary>
    /// A test case or shared steps work item.
    /// </summary>
    internal class TestBase : ITestCase, ISharedStep
    {
        private readonly CollectionData data;
        private readonly WorkItemData item;

        internal TestBase(CollectionData data, WorkItemData item)
        {
            this.data = data;
            this.item = item;
        }

        public int Id => item.Id;
        public string Title => item.Title;
        public WorkItem WorkItem => new WorkItem(item);
        public IEnumerable<ITestAction> Actions => item.Steps.Select(s => s.SharedStep == null ? new TestStep(s) : (ITestAction)new SharedStepReference(data, s.SharedStep.Value)).ToList();
        public IEnumerable<ITestAttachment> Attachments => item.Attachments.Select(a => new TestAttachment(a)).ToList();
    }

    internal class TestStep : ITestStep
    {
        internal TestStep(StepData step)
        {
            Title = new ParameterizedString(step.Action);
            ExpectedResult = new ParameterizedString(step.Expected);
        }

        public ParameterizedString Title { get; }
        public ParameterizedString ExpectedResult { get; }
    }

    internal class SharedStepReference : ISharedStepReference
    {
        private readonly CollectionData data;
        private readonly int sharedStepId;

        internal SharedStepReference(CollectionData data, int sharedStepId)
        {
            this.data = data;
            this.sharedStepId = sharedStepId;
        }

        public ISharedStep FindSharedStep() => new TestBase(data, data.Find(sharedStepId));
    }

    internal class TestAttachment : ITestAttachment
    {
        private readonly AttachmentData attachment;

        internal TestAttachment(AttachmentData attachment)
        {
            this.attachment = attachment;
        }

        public string Name => attachment.Name;

        /// <summary>
        /// The content is written as text, whereas the real method downloads the attachment's bytes
        /// from the server.
        /// </summary>
        public void DownloadToFile(string localPath) => File.WriteAllText(localPath, attachment.Content);
    }

    internal class TestPoint : ITestPoint
    {
        internal TestPoint(WorkItemData suite, int testCaseId, TestOutcome outcome)
        {
            Suite = suite;
            TestCaseId = testCaseId;
            MostRecentResultOutcome = outcome;
        }

        internal WorkItemData Suite { get; }
        public int TestCaseId { get; }
        public TestOutcome MostRecentResultOutcome { get; }
    }
}
