using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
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
        public TFS TFS { get; set; }
        public Session Session { get; set; }

        public Task<IEnumerable<Project>> GetProjects() => Task.Run(() => TFS.GetProjects());

        public Task<IEnumerable<ITestPlan>> GetTestPlans(Project project) => Task.Run(() => TFS.GetTestPlans(project));

        /// <summary>
        /// The plan's root suite with all the suites below it.
        /// </summary>
        public Task<CustomTreeViewItem> GenerateSuiteTreeRoot(ITestPlan plan)
        {
            return Task.Run(() => FillTreeItem(new CustomTreeViewItem { suiteId = plan.RootSuite.Id }, plan.RootSuite));
        }

        /// <summary>
        /// Reads the item's suite anew: its title, tags and the suites below it.
        /// </summary>
        public Task<CustomTreeViewItem> PopulateChildren(CustomTreeViewItem item, bool refresh)
        {
            return Task.Run(() => FillTreeItem(item, TFS.GetSuite(item.suiteId)));
        }

        private CustomTreeViewItem FillTreeItem(CustomTreeViewItem item, ITestSuiteBase suite)
        {
            item.Title = suite.Title;
            item.suiteTags = TFS.GetTags(TFS.GetWorkItem(suite.Id));
            item.Children = ((suite as IStaticTestSuite)?.SubSuites ?? Enumerable.Empty<ITestSuiteBase>())
                .Select(subSuite => FillTreeItem(new CustomTreeViewItem { suiteId = subSuite.Id }, subSuite))
                .ToList();
            return item;
        }

        /// <summary>
        /// A row per test case of the suite, with at most maxLookups Rainforest look-ups at once.
        /// </summary>
        public Task<ObservableCollection<TestCaseTableData>> GenerateGridData(int suiteId, int maxLookups)
        {
            return Task.Run(async () =>
            {
                var suite = TFS.GetSuite(suiteId);
                var outcomes = TFS.GetOutcomes(suite);
                var lookups = new SemaphoreSlim(maxLookups);

                var rows = await Task.WhenAll(suite.TestCases.Select(async entry =>
                {
                    var testCase = entry.TestCase;
                    outcomes.TryGetValue(testCase.Id, out var outcome);
                    var row = new TestCaseTableData
                    {
                        Id = testCase.Id,
                        Title = testCase.Title,
                        RFID = Parse.ExtractIdFromTags("RFID", TFS.GetTags(testCase.WorkItem)) ?? "",
                        Result = outcome == TestOutcome.None || outcome == TestOutcome.Unspecified ? "" : outcome.ToString(),
                        HasDataSeed = testCase.Attachments.Any(attachment => attachment.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    };

                    if (row.RFID != "")
                    {
                        await lookups.WaitAsync();
                        try
                        {
                            var test = await Task.Run(() => Tests.GetSingle(row.RFID));
                            row.StepCount = test.elements?.Count ?? 0;
                            row.BrowserCount = test.browsers?.Count ?? 0;
                        }
                        catch (HttpException)
                        {
                            // Rainforest no longer has the test: its counts stay 0.
                        }
                        finally
                        {
                            lookups.Release();
                        }
                    }
                    return row;
                }));

                return new ObservableCollection<TestCaseTableData>(rows);
            });
        }

        /// <summary>
        /// The one Rainforest environment named by an "env:name" tag, compared without case; null
        /// for no tag.
        /// </summary>
        public Environment FindEnvironmentMatch(string envTag)
        {
            if (envTag == null)
            {
                return null;
            }

            var name = envTag.Substring(envTag.ToLower().IndexOf("env:") + 4).Trim();
            var matches = Environments.GetAll().Where(environment => string.Equals(environment.name, name, StringComparison.OrdinalIgnoreCase)).ToList();

            if (matches.Count == 0)
            {
                throw new ServiceException(Error.EnvironmentNotFound);
            }
            if (matches.Count > 1)
            {
                throw new ServiceException(Error.EnvironmentAmbiguous);
            }
            return matches[0];
        }

        /// <summary>
        /// The suite's smart folder, named by its SFID tag, as (title, id).
        /// </summary>
        public KeyValuePair<string, string> FindSmartFolderPair(int suiteId, List<string> suiteTags)
        {
            string folderId;
            try
            {
                folderId = Parse.ExtractIdFromTags("SFID", suiteTags);
            }
            catch (InvalidOperationException)
            {
                throw new ServiceException(Error.SmartFolderTagRepeated, suiteId.ToString());
            }

            if (folderId == null)
            {
                throw new ServiceException(Error.SmartFolderTagMissing, suiteId.ToString());
            }

            try
            {
                var folder = Folders.GetSingle(folderId);
                return new KeyValuePair<string, string>(folder.title, folder.id);
            }
            catch (HttpException)
            {
                throw new ServiceException(Error.SmartFolderNotFound, suiteId.ToString());
            }
        }

        /// <summary>
        /// Copies each TFS test case to Rainforest, going on after a failure; returns the failures.
        /// </summary>
        public Task<List<ServiceException>> CopyTestToRainforest(List<int> tfsIds, List<string> browsers)
        {
            return Task.Run(() =>
            {
                var failures = new List<ServiceException>();
                var copiedSharedSteps = new Dictionary<int, int>();
                foreach (var tfsId in tfsIds)
                {
                    try
                    {
                        CopyToRainforest(TFS.GetTestCase(tfsId), browsers, copiedSharedSteps);
                    }
                    catch (ServiceException e)
                    {
                        e.AffectedId = tfsId.ToString();
                        failures.Add(e);
                    }
                }
                return failures;
            });
        }

        /// <summary>
        /// Copies a test case or shared steps into the Rainforest test that its RFID tag names, or
        /// into a new one that the tag then names; returns the Rainforest test id. Shared steps are
        /// copied once per call and referred to from the test.
        /// </summary>
        private int CopyToRainforest(ITestBase item, List<string> browsers, Dictionary<int, int> copiedSharedSteps)
        {
            var elements = item.Actions.Select(action =>
            {
                if (action is ISharedStepReference reference)
                {
                    var sharedStep = reference.FindSharedStep();
                    if (!copiedSharedSteps.TryGetValue(sharedStep.Id, out var sharedTestId))
                    {
                        copiedSharedSteps[sharedStep.Id] = sharedTestId = CopyToRainforest(sharedStep, browsers, copiedSharedSteps);
                    }
                    return new TestElement(new ElementDocumentation(sharedTestId, sharedStep.Title, null), false);
                }
                var step = (ITestStep)action;
                return new TestElement(new ElementDocumentation(null, step.Title.ToPlainText(), step.ExpectedResult.ToPlainText()), false);
            }).ToList();

            var workItem = item.WorkItem;
            var tags = TFS.GetTags(workItem);
            var test = FindRainforestTest(Parse.ExtractIdFromTags("RFID", tags));
            if (test == null)
            {
                test = Tests.Create(item.Title);
                TFS.SaveTags(workItem, tags.Where(tag => !tag.StartsWith("RFID")).Concat(new[] { "RFID" + test.id }));
            }

            test.title = item.Title;
            test.elements = elements;
            if (!test.tags.Contains("TFSID" + item.Id))
            {
                test.tags.Add("TFSID" + item.Id);
            }
            if (browsers.Any())
            {
                test.browsers = browsers;
            }
            return int.Parse(Tests.UpdateSingle(test).id);
        }

        /// <summary>
        /// The Rainforest test of that id; null for no id or a test Rainforest no longer has.
        /// </summary>
        private static Test FindRainforestTest(string rfId)
        {
            try
            {
                return rfId == null ? null : Tests.GetSingle(rfId);
            }
            catch (HttpException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the Rainforest test of each case that has one, and the case's RFID tag.
        /// </summary>
        public void PurgeFromRF(List<TestCaseTableData> cases)
        {
            foreach (var row in cases.Where(row => row.RFID != ""))
            {
                Tests.Delete(row.RFID);
                var workItem = TFS.GetWorkItem(row.Id);
                TFS.SaveTags(workItem, TFS.GetTags(workItem).Where(tag => !tag.StartsWith("RFID")));
            }
        }

        /// <summary>
        /// Starts a Rainforest run of the tests in the working smart folder (null browsers: the
        /// tests' own) and tags the suite with its RUNID; returns the run id.
        /// </summary>
        public Task<string> CreateRun(int suiteId, List<string> rfIds, List<string> browsers, string description)
        {
            return Task.Run(() =>
            {
                var run = Runs.Create(Session.workingSmartFolder.Value, rfIds, browsers, description);
                var suite = TFS.GetWorkItem(suiteId);
                TFS.SaveTags(suite, TFS.GetTags(suite).Concat(new[] { "RUNID" + run.id }));
                return run.id.ToString();
            });
        }

        public void AbortRun(string runId)
        {
            try
            {
                Runs.Abort(runId);
            }
            catch (HttpException e)
            {
                throw new ServiceException(Error.FailedRunAbort, runId, e.Message);
            }
        }

        /// <summary>
        /// Once the run has finished, drops the suite's RUNID tag and records the result of each of
        /// the suite's test cases that ran on its TFS test point: failed when any browser failed.
        /// </summary>
        public Task SaveResults(string runId, int suiteId)
        {
            return Task.Run(() =>
            {
                var run = Runs.GetSingle(runId);
                if (run.state != "complete" && run.state != "aborted")
                {
                    throw new ServiceException(Error.RunNotFinished, runId);
                }

                var suiteItem = TFS.GetWorkItem(suiteId);
                TFS.SaveTags(suiteItem, TFS.GetTags(suiteItem).Where(tag => tag != "RUNID" + runId));
                if (run.state == "aborted")
                {
                    throw new ServiceException(Error.RunAborted, runId);
                }

                var suite = TFS.GetSuite(suiteId);
                var outcomes = new Dictionary<int, TestOutcome>();
                foreach (var testCase in suite.TestCases.Select(entry => entry.TestCase))
                {
                    var rfId = Parse.ExtractIdFromTags("RFID", TFS.GetTags(testCase.WorkItem));
                    var results = rfId == null ? new List<HistoryEntry>() : Tests.GetHistory(rfId).Where(entry => entry.run_id == run.id).ToList();
                    if (results.Any())
                    {
                        outcomes[testCase.Id] = results.Any(entry => entry.result == "failed") ? TestOutcome.Failed : TestOutcome.Passed;
                    }
                }
                TFS.RecordOutcomes(suite, outcomes);
            });
        }

        /// <summary>
        /// The web address of the test's result on that browser in the newest run it had there.
        /// </summary>
        public string GeneratePreviewUrl(string rfId, string browser)
        {
            var newest = Tests.GetHistory(rfId).Where(entry => entry.browser == browser).OrderByDescending(entry => entry.run_id).FirstOrDefault()
                ?? throw new ServiceException(Error.NoRunResult, rfId);
            return $"https://app.rainforestqa.com/runs/{newest.run_id}/tests/{rfId}/browsers/{browser}";
        }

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

        public Generator CreateCustomVariable(string name, string description, Dictionary<string, string> data)
        {
            return Generators.CreateCustom(name, description, data);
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

        /// <summary>
        /// Empties what compiling writes: UploadDir and the instructions file; a file held open is an
        /// IOException.
        /// </summary>
        public void PurgeLocalFileRepo()
        {
            foreach (var file in Directory.GetFiles(Filepaths.UploadDir))
            {
                File.Delete(file);
            }
            File.Delete(Filepaths.VerbOutFile);
        }

        public StateEnum GetAggregateState()
        {
            return File.Exists(Filepaths.AggrStateFile) ? (StateEnum)int.Parse(File.ReadAllText(Filepaths.AggrStateFile)) : StateEnum.Start;
        }

        private static void SaveAggregateState(StateEnum state) => File.WriteAllText(Filepaths.AggrStateFile, ((int)state).ToString());

        /// <summary>
        /// Compiles the data seed of each test: its instructions, with the values put in, go to the
        /// instructions file and its values to UploadDir as "TFS id.csv". Returns the failures, or
        /// null when no test is given.
        /// </summary>
        public Task<List<ServiceException>> AggregateRfDataFiles(string projectName, IEnumerable<TestCaseTableData> tests)
        {
            if (tests == null || !tests.Any())
            {
                return null;
            }

            SaveAggregateState(StateEnum.Incomplete);
            return Task.Run(() =>
            {
                var failures = new List<ServiceException>();
                foreach (var test in tests)
                {
                    try
                    {
                        CompileDataSeed(projectName, test.Id);
                    }
                    catch (ServiceException e)
                    {
                        e.AffectedId = test.Id.ToString();
                        failures.Add(e);
                    }
                }
                SaveAggregateState(failures.Any() ? StateEnum.Incomplete : StateEnum.Ready);
                return failures;
            });
        }

        /// <summary>
        /// A seed's first line names the test's values, the next holds them, and every later line
        /// is an instruction in which ${name} stands for a value.
        /// </summary>
        private void CompileDataSeed(string projectName, int tfsId)
        {
            var shortName = Parse.ProjectNameToShortened(projectName).Value;
            var seed = TFS.GetTestCase(tfsId).Attachments.FirstOrDefault(attachment => attachment.Name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                ?? throw new ServiceException(Error.NoDataSeed);
            var seedFile = Path.Combine(Filepaths.SaveDir, seed.Name);
            seed.DownloadToFile(seedFile);

            try
            {
                string[] names, values;
                var instructions = new List<string>();
                using (var reader = new StreamReader(seedFile))
                {
                    names = SeedCells(Process.GetFirstLine(reader));
                    values = SeedCells(reader.ReadLine() ?? "");
                    if (names.Length != values.Length)
                    {
                        throw new ServiceException(Error.SeedValueCountMismatch);
                    }

                    var valueOf = new Dictionary<string, string>();
                    for (var i = 0; i < names.Length; i++)
                    {
                        valueOf[names[i].ToLower()] = values[i];
                    }

                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        if (line.Trim(',').Trim() != string.Empty)
                        {
                            instructions.Add(Process.LineInjectHeaderValues(line, valueOf));
                        }
                    }
                }

                File.AppendAllLines(Filepaths.VerbOutFile, instructions.Select(instruction => $"{shortName},{tfsId},\"{instruction.Replace("\"", "\"\"")}\""));
                File.WriteAllLines($"{Filepaths.UploadDir}{tfsId}.csv", new[] { string.Join(",", names), string.Join(",", values) });
            }
            finally
            {
                File.Delete(seedFile);
            }
        }

        private static string[] SeedCells(string line) => line.Trim().TrimEnd(',').Split(',').Select(cell => cell.Trim()).ToArray();

        /// <summary>
        /// Uploads each compiled file of UploadDir as the tabular variable named by its TFS id,
        /// creating or updating it, and removes the file. Returns the failures, or null when there
        /// is nothing to upload.
        /// </summary>
        public Task<List<ServiceException>> UploadTabVarSet()
        {
            var files = Directory.GetFiles(Filepaths.UploadDir, "*.csv");
            if (!files.Any())
            {
                return null;
            }

            return Task.Run(() =>
            {
                var failures = new List<ServiceException>();
                foreach (var file in files)
                {
                    var tfsId = Path.GetFileNameWithoutExtension(file);
                    try
                    {
                        var lines = File.ReadAllLines(file);
                        var names = lines[0].Split(',');
                        var values = lines[1].Split(',');
                        var row = new Dictionary<string, string>();
                        for (var i = 0; i < names.Length; i++)
                        {
                            row[names[i]] = values[i];
                        }

                        var data = new List<Dictionary<string, string>> { row };
                        var existing = Generators.GetByName(tfsId);
                        if (existing == null)
                        {
                            Generators.CreateTabular(tfsId, data);
                        }
                        else
                        {
                            Generators.UpdateTabular(existing, data);
                        }
                        File.Delete(file);
                    }
                    catch (ServiceException e)
                    {
                        e.AffectedId = tfsId;
                        failures.Add(e);
                    }
                }
                SaveAggregateState(failures.Any() ? StateEnum.Incomplete : StateEnum.Start);
                return failures;
            });
        }
    }
}
