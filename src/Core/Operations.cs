using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RainforestExcavator.Core.Data;
using RainforestExcavator.Services.Rainforest;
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

        /// <summary>
        /// The newest count runs, newest first.
        /// </summary>
        public IEnumerable<RunInfo> GetRainforestRuns(int count) => Runs.GetMultiple(count, 1);

        public UsageStats GetAccountUsage() => Usage.Get();

        /// <summary>
        /// Creates the folder with its first condition, then sets the rest of its logic.
        /// </summary>
        public void CreateSmartFolder(string title, List<Logic> logic)
        {
            if (logic.Any(condition => string.IsNullOrWhiteSpace(condition.tag)))
            {
                throw new ServiceException(Error.SmartFolderTagBlank);
            }

            try
            {
                var folder = Folders.Create(title, logic[0].inclusive, logic[0].tag);
                if (logic.Count > 1)
                {
                    Folders.Update(folder.id, title, WithoutLastOperator(logic));
                }
            }
            catch (HttpException e)
            {
                throw new ServiceException(Error.FailedSmartFolderCreate, null, e.Message);
            }
        }

        public void UpdateSmartFolder(string folderId, string title, List<Logic> logic)
        {
            Folders.Update(folderId, title, WithoutLastOperator(logic));
        }

        public void DeleteSmartFolder(Folder folder) => Folders.Delete(folder.id);

        public IEnumerable<Generator> GetGenerators(string type) => Generators.GetAll().Where(generator => generator.generator_type == type);

        public Task<Generator> CreateCustomVariable(string name, string description, Dictionary<string, string> data)
        {
            return Task.Run(() => Generators.CreateCustom(name, description, data));
        }

        public Task<Generator> UpdateCustomVariable(int id, string name, string description, Dictionary<string, string> data)
        {
            return Task.Run(() => Generators.UpdateCustom(id, name, description, data));
        }

        public void DeleteGenerator(int id) => Generators.Delete(id);

        /// <summary>
        /// The service takes no operator after the last condition.
        /// </summary>
        private static List<Logic> WithoutLastOperator(List<Logic> logic)
        {
            return logic.Select((condition, i) => new Logic(condition.tag, condition.inclusive, i == logic.Count - 1 ? null : condition.@operator)).ToList();
        }

        public void PurgeLocalFileRepo() => throw new NotImplementedException(SeedIssue);
        public StateEnum GetAggregateState() => throw new NotImplementedException(SeedIssue);
        public Task<List<ServiceException>> AggregateRfDataFiles(string projectName, IEnumerable<TestCaseTableData> tests) => throw new NotImplementedException(SeedIssue);
        public Task<List<ServiceException>> UploadTabVarSet() => throw new NotImplementedException(SeedIssue);
    }
}
