using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RainforestExcavator.Core.Data;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using RainforestExcavator.Services.TFS;
using RainforestExcavator.UI.ViewModels.Operations;
using Environment = RainforestExcavator.Services.Rainforest.JsonObjects.Environment;

namespace RainforestExcavator.Core
{
    /// <summary>
    /// The jobs the pages ask for, joining TFS and Rainforest.
    /// </summary>
    public class Operations
    {
        private const string RainforestIssue = "Rainforest stand-in server, the API address setting, and the dashboard jobs";
        private const string TfsIssue = "TFS stand-in, VSTS sign-in, and browsing projects, plans, suites and test cases";
        private const string CopyIssue = "Copy TFS test cases to Rainforest, and the admin purge";
        private const string RunsIssue = "Rainforest runs: start, abort, sync results into TFS, preview";
        private const string SeedIssue = "Data seeding: compile the seed files, upload them as tabular variables";

        public TFS TFS { get; set; }
        public Session Session { get; set; }

        public Task<IEnumerable<Project>> GetProjects() => throw new NotImplementedException(TfsIssue);
        public Task<IEnumerable<ITestPlan>> GetTestPlans(Project project) => throw new NotImplementedException(TfsIssue);
        public Task<CustomTreeViewItem> GenerateSuiteTreeRoot(ITestPlan plan) => throw new NotImplementedException(TfsIssue);
        public Task<CustomTreeViewItem> PopulateChildren(CustomTreeViewItem item, bool refresh) => throw new NotImplementedException(TfsIssue);
        public Task<ObservableCollection<TestCaseTableData>> GenerateGridData(int suiteId, int maxLookups) => throw new NotImplementedException(TfsIssue);
        public Environment FindEnvironmentMatch(string envTag) => throw new NotImplementedException(TfsIssue);
        public KeyValuePair<string, string> FindSmartFolderPair(int suiteId, List<string> suiteTags) => throw new NotImplementedException(TfsIssue);

        public Task<List<ServiceException>> CopyTestToRainforest(List<int> tfsIds, List<string> browsers) => throw new NotImplementedException(CopyIssue);
        public void PurgeFromRF(List<TestCaseTableData> cases) => throw new NotImplementedException(CopyIssue);

        public Task<string> CreateRun(int suiteId, List<string> rfIds, List<string> browsers, string description) => throw new NotImplementedException(RunsIssue);
        public void AbortRun(string runId) => throw new NotImplementedException(RunsIssue);
        public Task SaveResults(string runId, int suiteId) => throw new NotImplementedException(RunsIssue);
        public string GeneratePreviewUrl(string rfId, string browser) => throw new NotImplementedException(RunsIssue);

        public IEnumerable<RunInfo> GetRainforestRuns(int count) => throw new NotImplementedException(RainforestIssue);
        public UsageStats GetAccountUsage() => throw new NotImplementedException(RainforestIssue);
        public void CreateSmartFolder(string title, List<Logic> logic) => throw new NotImplementedException(RainforestIssue);
        public void UpdateSmartFolder(string folderId, string title, List<Logic> logic) => throw new NotImplementedException(RainforestIssue);
        public void DeleteSmartFolder(Folder folder) => throw new NotImplementedException(RainforestIssue);
        public IEnumerable<Generator> GetGenerators(string type) => throw new NotImplementedException(RainforestIssue);
        public Task<Generator> CreateCustomVariable(string name, string description, Dictionary<string, string> data) => throw new NotImplementedException(RainforestIssue);
        public Task<Generator> UpdateCustomVariable(int id, string name, string description, Dictionary<string, string> data) => throw new NotImplementedException(RainforestIssue);
        public void DeleteGenerator(int id) => throw new NotImplementedException(RainforestIssue);

        public void PurgeLocalFileRepo() => throw new NotImplementedException(SeedIssue);
        public StateEnum GetAggregateState() => throw new NotImplementedException(SeedIssue);
        public Task<List<ServiceException>> AggregateRfDataFiles(string projectName, IEnumerable<TestCaseTableData> tests) => throw new NotImplementedException(SeedIssue);
        public Task<List<ServiceException>> UploadTabVarSet() => throw new NotImplementedException(SeedIssue);
    }
}
