/*
 * Drives a project → plan → suite browser and loads the selected suite's test cases into the
 * content page. A "LoginSuccessful" message loads the project list. Choosing a project loads its
 * plans and switches to the plan tab. Choosing a plan switches to the suite tab, and
 * PopulateTestSuiteCommand builds the suite tree from that plan. Choosing a tree item loads its
 * grid rows, environment and, on the runs page, its smart folder and result stats. The selected
 * suite, environment and smart folder live on the content page and its Operator.Session, so other
 * views read the same values.
 */
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RainforestExcavator.Extensions;
using RainforestExcavator.UI.Messenger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RainforestExcavator.UI.ViewModels.Operations;
using RainforestExcavator.UI.Helpers;
using RainforestExcavator.Services.TFS;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using RainforestExcavator.Core;
using Environment = RainforestExcavator.Services.Rainforest.JsonObjects.Environment;

namespace RainforestExcavator.UI.ViewModels
{
   public class TestExplorerViewModel : ViewModelBase
   {
      /// <summary>
      /// Every data call goes through this object's Operator. Comparing it with
      /// ViewModelLocator.RunsContentPageViewModel decides whether run-specific visuals are
      /// updated.
      /// </summary>
      public ContentPageViewModel contentPageViewModel;
      private ObservableCollection<Project> project;
      private ObservableCollection<ITestPlan> plan;
      private ObservableCollection<CustomTreeViewItem> testSuites;
      private Project selectedProject;
      private ITestPlan selectedPlan;
      /// <summary>
      /// The three tab flags start with the project tab shown. UpdatePlans and UpdateSuites set all
      /// three together, so only one is true after either runs.
      /// </summary>
      private bool projectTabIsSelected = true;
      private bool planTabIsSelected;
      private bool suiteTabIsSelected;
      private bool isExpanded;

      #region commands
      public ICommand PopulateTestSuiteCommand { get; set; }
      public ICommand PopulateTestCaseCommand { get; set; }

      public ICommand RefreshTestSuiteCommand { get; set; }
      #endregion

      #region Constructor
      public TestExplorerViewModel(ContentPageViewModel contentPageViewModel)
      {
         // The string payload of the message is not used; receiving it only triggers the project
         // load.
         Messenger.Messenger.Default.Register<string>(this, OnUpdateListMessageReceived, "LoginSuccessful");

         this.contentPageViewModel = contentPageViewModel;
         LoadCommand();
      }

      public TestExplorerViewModel()
      {
         // Registers no message handler and sets no content page; only the commands are created.
         LoadCommand();
      }
      #endregion

      #region Command Constructors
      public void LoadCommand()
      {
         #region toolbar Commands
         PopulateTestSuiteCommand = new CustomCommand(PopulateTestSuite);
         PopulateTestCaseCommand = new CustomCommand(PopulateTestCase);
         // Unlike RefreshTestSuite, this neither awaits nor stores the refreshed item returned by
         // PopulateChildren.
         RefreshTestSuiteCommand = new CustomCommand((obj) =>
         {
            contentPageViewModel.Operator.Operations.PopulateChildren(SelectedTestSuite, true);
         });
         #endregion
      }
      #endregion

      #region Command Functions
      internal async void PopulateTestSuite(object obj)
      {
         if (SelectedPlan == null) return;
         ViewModelLocator.MainWindowViewModel.TaskManager.AddTask();
         // A new one-item collection replaces the old one, so the tree gets a single property
         // change and drops the previous plan's suites.
         var treeItemCollection = new ObservableCollection<CustomTreeViewItem>();
         var root = await this.contentPageViewModel.Operator.Operations.GenerateSuiteTreeRoot(SelectedPlan);
         treeItemCollection.Add(root);
         TestSuites = treeItemCollection;
         ViewModelLocator.MainWindowViewModel.TaskManager.RemoveTask();
      }

      internal async void PopulateTestCase(object sender)
      {
         if (sender == null) return;
         var item = sender as CustomTreeViewItem;
         SelectedTestSuite = item;

         ViewModelLocator.MainWindowViewModel.TaskManager.AddTask();

         #region Data update
         // All data
         var gridTask = this.contentPageViewModel.Operator.Operations.GenerateGridData(item.suiteId, 16);
         try
         {
            // Picks the first tag containing "env:" in any case, so tags ["Smoke","ENV:staging"]
            // pass "ENV:staging". With no such tag, Find yields null. If no match comes back, a
            // placeholder environment carries the error text and 0.
            SelectedSuiteEnvironment = this.contentPageViewModel.Operator.Operations.FindEnvironmentMatch(item.suiteTags.Find(x => x.ToLower().Contains("env:"))) ?? new Environment("Error: No environment tag found.", 0);
         }
         catch (ServiceException e)
         {
            // The service error message is shown in place of the environment name.
            SelectedSuiteEnvironment = new Environment(e.Message, 0);
         }

         #region Run Data Visuals
         if (contentPageViewModel.Equals(ViewModelLocator.RunsContentPageViewModel))
         {
            try
            {
               // Smart folder lookup runs only for the runs content page.
               SelectedSuiteSmartFolder = this.contentPageViewModel.Operator.Operations.FindSmartFolderPair(item.suiteId, item.suiteTags);
            }
            catch (ServiceException e)
            {
               // On failure the error text becomes the key and "1" the value.
               SelectedSuiteSmartFolder = new KeyValuePair<string,string>(e.Message, "1");
            }
            
         }
         #endregion

         // Update TFS table view
         try
         {
            var rows = await gridTask;
            // A suite selected while this one was loading keeps its own rows; these are dropped.
            if (SelectedTestSuite != item) return;
            contentPageViewModel.TFSTestCaseItems = rows;
         }
         catch (Exception e)
         {
            // Any failure while loading rows shows a dialog and returns before the stats update;
            // the finally block still removes the task.
            ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexpected Operation Failure", e.Message);
            return;
         }
         finally
         {
            ViewModelLocator.MainWindowViewModel.TaskManager.RemoveTask();
         }
         #endregion

         // Stats and HasResults are updated only for the runs page. HasResults is true when any
         // tag contains "RUNID", matched case-sensitively.
         if (contentPageViewModel.Equals(ViewModelLocator.RunsContentPageViewModel))
         {
            UpdateTestSuiteStats();
            ViewModelLocator.RFRunPanelViewModel.HasResults = SelectedTestSuite.suiteTags.Exists(x => x.Contains("RUNID"));
         }

         
      }

      internal Task RefreshTestSuite()
      {
         // Runs on the thread pool and returns the task so callers can await the refresh. The
         // refreshed item replaces SelectedTestSuite before HasResults is recomputed from its
         // tags.
         return Task.Run(async () =>
         {
            var result = await this.contentPageViewModel.Operator.Operations.PopulateChildren(this.SelectedTestSuite, true);
            SelectedTestSuite = result;
            ViewModelLocator.RFRunPanelViewModel.HasResults = SelectedTestSuite.suiteTags.Exists(x => x.Contains("RUNID"));
         });
         
      }

      #endregion

      #region Helpers
      private void UpdateTestSuiteStats()
      {
         // Builds the pie chart from the rows currently in the grid. The Cast throws if any row is
         // not a TestCaseTableData.
         var dataVisualsGen = new DataGenerator();
         dataVisualsGen.GetData(contentPageViewModel.TFSTestCaseItems.Cast<TestCaseTableData>().ToList());
         ViewModelLocator.RunsDataVisualsViewModel.SeriesCollection = dataVisualsGen.PieChartData();
      }
      public ObservableCollection<Project> Project
      {
         get { return project; }
         set
         {
            project = value;
            RaisePropertyChanged("Project");
         }
      }

      public Project SelectedProject
      {
         get { return selectedProject; }
         set
         {
            // A null selection is ignored, so the previous project stays selected.
            if (value == null)
            { }
            else
            {
               selectedProject = value;
               // Clearing Plan first empties the plan list until UpdatePlans fills it for the new
               // project.
               Plan = null;
               UpdatePlans();

               #region Task List
               // Also reloads the project list on a background task, blocking that task with Wait
               // until the result arrives.
               Task.Factory.StartNew(() =>
               {
                  ViewModelLocator.MainWindowViewModel.TaskManager.AddTask();

                  var projectTask = this.contentPageViewModel.Operator.Operations.GetProjects();
                  projectTask.Wait();
                  Project = projectTask.Result.ToObservableCollection();

                  ViewModelLocator.MainWindowViewModel.TaskManager.RemoveTask();
               });
               #endregion

               // Raised right after the loads start, before either has finished.
               RaisePropertyChanged("SelectedProject");
            }
         }
      }

      public bool ProjectTabIsSelected
      {
         get { return projectTabIsSelected; }
         set
         {
            projectTabIsSelected = value;
            RaisePropertyChanged("ProjectTabIsSelected");
         }
      }

      public ObservableCollection<ITestPlan> Plan
      {
         get { return plan; }
         set
         {
            plan = value;
            RaisePropertyChanged("Plan");
         }
      }

      public ITestPlan SelectedPlan
      {
         get { return selectedPlan; }
         set
         {
            // A null selection is ignored, keeping the previous plan.
            if (value == null)
            { }
            else
            {
               selectedPlan = value;

               #region Task List
               // Reloads the plan list for the current project in the background; the suite tree
               // is built only when PopulateTestSuiteCommand runs.
               Task.Factory.StartNew(() =>
               {

                  var planListTask = this.contentPageViewModel.Operator.Operations.GetTestPlans(SelectedProject);
                  planListTask.Wait();
                  Plan = planListTask.Result.ToObservableCollection();
               });
               #endregion

               // Switches to the suite tab right away, without waiting for the plan reload.
               UpdateSuites();

               RaisePropertyChanged("SelectedPlan");
            }
         }
      }

      public bool PlanTabIsSelected
      {
         get { return planTabIsSelected; }
         set
         {
            planTabIsSelected = value;
            RaisePropertyChanged("PlanTabIsSelected");
         }
      }

      public ObservableCollection<CustomTreeViewItem> TestSuites
      {
         get { return testSuites; }
         set
         {
            testSuites = value;
            RaisePropertyChanged("TestSuites");
         }
      }


      public CustomTreeViewItem SelectedTestSuite
      {
         // Reads and writes the content page's selection, so both view models share one selected
         // suite.
         get { return contentPageViewModel.SelectedTestSuite; }
         set { contentPageViewModel.SelectedTestSuite = value; RaisePropertyChanged("SelectedTestSuite"); }
      }

      public Environment SelectedSuiteEnvironment
      {
         // Stored on the operator's session rather than in this class.
         get { return contentPageViewModel.Operator.Session.workingEnvironment; }
         set { contentPageViewModel.Operator.Session.workingEnvironment = value; RaisePropertyChanged("SelectedSuiteEnvironment");}
      }

      public KeyValuePair<string,string> SelectedSuiteSmartFolder
      {
         // Also kept on the session, beside the working environment.
         get { return contentPageViewModel.Operator.Session.workingSmartFolder; }
         set { contentPageViewModel.Operator.Session.workingSmartFolder = value; RaisePropertyChanged("SelectedSuiteSmartFolder"); }
      }

      public bool SuiteTabIsSelected
      {
         get { return suiteTabIsSelected; }
         set
         {
            suiteTabIsSelected = value;
            RaisePropertyChanged("SuiteTabIsSelected");
         }
      }

      public bool IsExpanded
      {
         get { return isExpanded; }
         set
         {
            isExpanded = value;
            RaisePropertyChanged("IsExpanded");
         }
      }
      #endregion

      #region Message Handlers
      private async void OnUpdateListMessageReceived(string loggedIn)
      {
         ViewModelLocator.MainWindowViewModel.TaskManager.AddTask();
         var projectList = await this.contentPageViewModel.Operator.Operations.GetProjects();
         Project = projectList.ToObservableCollection();
         ViewModelLocator.MainWindowViewModel.TaskManager.RemoveTask();
      }
      #endregion

      #region Nav Handlers
      /// <summary>
      /// Called from the SelectedProject setter. Once the plans arrive, it shows the plan tab.
      /// </summary>
      private async void UpdatePlans()
      {
         ViewModelLocator.MainWindowViewModel.TaskManager.AddTask();
         if (SelectedProject == null) return;
         var planList = await this.contentPageViewModel.Operator.Operations.GetTestPlans(SelectedProject);

         Plan = planList.ToObservableCollection();

         PlanTabIsSelected = true;
         ProjectTabIsSelected = false;
         SuiteTabIsSelected = false;
         ViewModelLocator.MainWindowViewModel.TaskManager.RemoveTask();
      }


      private void UpdateSuites()
      {
         // Shows the suite tab only; no suites are loaded here.
         PlanTabIsSelected = false;
         ProjectTabIsSelected = false;
         SuiteTabIsSelected = true;
      }
      #endregion
   }
}
