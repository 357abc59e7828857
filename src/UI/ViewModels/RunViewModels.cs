/*
 * Two view models drive the run and push panels, and both read and write browser and page flags on
 * a ContentPageViewModel passed in at construction. RFRunPanelViewModel starts a paid run for the
 * selected test cases after a confirmation dialog. Once a run exists it saves results instead, and
 * it can abort the run named by the selected suite's RUNID tag. RunControllerViewModel copies
 * selected test cases to Rainforest with the chosen browser set, and keeps the update-browser
 * toggle and the individual browser flags mutually exclusive. Both reach the main window, the test
 * explorer and other view models through the static ViewModelLocator, and report outcomes through
 * MahApps dialogs.
 */
namespace RainforestExcavator.UI.ViewModels
{
    using MahApps.Metro.Controls.Dialogs;
    using Operations;
    using RainforestExcavator.Core;
    using RainforestExcavator.UI.Helpers;
    using RainforestExcavator.UI.Messenger;
    using RainforestExcavator.Services.TFS;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.TeamFoundation.Common;

    /// <summary>
    /// Run panel state: HasResults chooses between starting a run and saving results, and
    /// InSecurityGroup decides whether the start command is enabled.
    /// </summary>
    public class RFRunPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Read directly by the start command's CanExecute, so starting is disabled until sign-in
        /// sets InSecurityGroup to true.
        /// </summary>
        private bool inSecurityGroup;
        /// <summary>
        /// False until a run has been created for the suite; once true, the start command saves
        /// results instead of starting another run.
        /// </summary>
        private bool hasResults;
        private bool hasMissingRFID;
        private string description;
        /// <summary>
        /// When true, the run uses the browser set built by the content page; when false, no
        /// browser list is sent at all.
        /// </summary>
        private bool overRide;

        public ICommand StartActionsCommand { get; set; }
        public ICommand AbortActionCommand { get; set; }

        /// <summary>
        /// Shared page state: the browser properties below read and write its flags, and StartSync
        /// calls its Operator.
        /// </summary>
        public ContentPageViewModel contentPageViewModel;

        public RFRunPanelViewModel(ContentPageViewModel contentPageViewModel)
        {
            // Assigned before anything else, because the browser properties and commands all go
            // through this object.
            this.contentPageViewModel = contentPageViewModel;
            // Set through the properties rather than the fields, so bound controls receive change
            // notifications from the start.
            InSecurityGroup = false;
            OverRide = false;
            this.LoadCommand();
        }

        private void LoadCommand()
        {
            // Only security group members can start; the abort command has no CanExecute
            // condition.
            this.StartActionsCommand = new CustomCommand(this.StartAction, obj => this.inSecurityGroup);
            this.AbortActionCommand = new CustomCommand(this.AbortAction);
        }

        /// <summary>
        /// With results already present this saves them. Otherwise it asks for confirmation,
        /// because starting a run costs money, and the run starts only from the dialog's Start
        /// button.
        /// </summary>
        private void StartAction(object obj)
        {
            if (HasResults)
            {
                this.StartSync();
            }
            else
            {
                CustomDialog genericCustomDialog = new CustomDialog();

                // Both callbacks hide the dialog without awaiting it, so StartRun begins while the
                // dialog is still closing.
                Action<object> startAction = b => { ViewModelLocator.MainWindowViewModel.MainWindow.HideMetroDialogAsync(genericCustomDialog); this.StartRun(); };
                Action<object> cancelAction = b => { ViewModelLocator.MainWindowViewModel.MainWindow.HideMetroDialogAsync(genericCustomDialog); };

                ViewModelLocator.MainWindowViewModel.MainWindow.ShowGenericDialogue(genericCustomDialog, "Start", "Cancel", "Attention: ", "This action will incur cost.  Do you want to proceed?", new CustomCommand(startAction), new CustomCommand(cancelAction));
            }
        }

        private void AbortAction(object obj)
        {
            // Takes the first suite tag containing "RUNID" and drops its first five characters to
            // get the run id, for example "RUNID1234" gives "1234". With no suite or no such tag
            // there is no run to abort.
            var runId = ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite?.suiteTags.Find(x => x.Contains("RUNID"))?.Substring(5);
            if (runId == null)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Invalid Selection", "No suite with a started run is selected.");
                return;
            }

            // Only a ServiceException is turned into a message; the success dialog appears only
            // when AbortRun returns without throwing.
            try
            {
                ViewModelLocator.RunsContentPageViewModel.Operator.Operations.AbortRun(runId);
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Operation Succeeded", "Run was successfully aborted.");
            }
            catch (ServiceException e)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Unexpected Operation Failure", e.Message);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; each expected failure is shown as a dialog and
        /// ends the method early.
        /// </summary>
        private async void StartRun()
        {
            // The selection is read straight from the runs page grid, with each selected row cast
            // to TestCaseTableData.
            var selectedTests = ViewModelLocator.MainWindowViewModel.MainWindow.runsPage.testCaseDataGrid.SelectedItems.Cast<TestCaseTableData>().ToList();
            
            if (selectedTests.IsNullOrEmpty())
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Invalid Selection", "Please select at least 1 test case.");
                return;
            }

            // Rows whose RFID is an empty string are dropped, so only rows that carry a Rainforest
            // id contribute to the run.
            var rfIds = selectedTests.Where(data => data.RFID != string.Empty).Select(data => data.RFID).ToList();

            // For example, 3 rows selected with 2 RFIDs gives 2 < 3, so the flag is set and
            // nothing is sent; a partial run is never created.
            this.HasMissingRFID = rfIds.Count < selectedTests.Count;

            if (this.HasMissingRFID)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Invalid Selection", "One or more of the selected items is not in Rainforest.\nPlease ensure all items selected have an RFID.");
                return;
            }

            // Stays null when override is off, and CreateRun then receives null rather than an
            // empty list.
            List<string> browserList = null;

            if (OverRide)
            {
                browserList = this.contentPageViewModel.GenerateBrowserSet();

                // An override with no browser ticked is refused instead of being sent as an empty
                // set.
                if (!browserList.Any())
                {
                    DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Invalid Browser Selection", "Browser override was enabled but no selection was made.");
                    return;
                }
            }

            try
            {
                // The run is created against the selected suite's id, with the optional
                // description typed into the panel.
                await ViewModelLocator.RunsContentPageViewModel.Operator.Operations.CreateRun(ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite.suiteId, rfIds, browserList, this.Description);
            }
            catch (ServiceException e)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Unexpected Operation Failure", e.Message);
                return;
            }

            // The suite is refreshed and only then is HasResults set, so the next press of start
            // saves results instead of creating another run.
            await ViewModelLocator.RunsTestExplorerViewModel.RefreshTestSuite();
            this.HasResults = true;
        }

        /// <summary>
        /// Saves the results of the run named by the selected suite's RUNID tag into that suite,
        /// then reloads the suite's children and its test case rows. The suite must carry a RUNID
        /// tag, which is parsed the same way as in AbortAction.
        /// </summary>
        private async void StartSync()
        {
            var runId = ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite.suiteTags.Find(x => x.Contains("RUNID")).Substring(5);
            int suiteId = ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite.suiteId;

            // A ServiceException is reported, but the reload below still runs, so the view shows
            // the suite's current state either way.
            try
            {
                await this.contentPageViewModel.Operator.Operations.SaveResults(runId, suiteId);
            }
			catch (ServiceException e)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Unexpected Operation Failure", e.Message);
            }

            await ViewModelLocator.RunsTestExplorerViewModel.contentPageViewModel.Operator.Operations.PopulateChildren(ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite, true);
            ViewModelLocator.RunsTestExplorerViewModel.PopulateTestCase(ViewModelLocator.RunsTestExplorerViewModel.SelectedTestSuite);
        }

        #region Property


        /// <summary>
        /// Set after sign-in from the session's security group membership; this value enables or
        /// disables the start command.
        /// </summary>
        public bool InSecurityGroup
        {
            get
            {
                return this.inSecurityGroup;
            }
            set
            {
                this.inSecurityGroup = value;
                RaisePropertyChanged(nameof(this.InSecurityGroup));
            }
        }

        /// <summary>
        /// Also switches what the start command does, as described in StartAction.
        /// </summary>
        public bool HasResults
		{
            get
			{
                return this.hasResults;
			}
            set
			{
                this.hasResults = value;
                RaisePropertyChanged(nameof(this.HasResults));
			}
		}

        public bool HasMissingRFID
        {
            get
            {
                return this.hasMissingRFID;
            }
            set
            {
                this.hasMissingRFID = value;
                RaisePropertyChanged(nameof(this.HasMissingRFID));
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
                RaisePropertyChanged(nameof(this.Description));
            }
        }

        public bool OverRide
        {
            get
            {
                return this.overRide;
            }
            set
            {
                this.overRide = value;
                RaisePropertyChanged(nameof(this.OverRide));
            }
        }

        /// <summary>
        /// Each browser flag is stored on the shared content page. Every change sends the string
        /// UpdateUsage with context UpdateRFUsage, so only Messenger recipients registered for that
        /// context with an Action&lt;string&gt; are invoked.
        /// </summary>
        public bool Chrome
        {
            get
            {
                return this.contentPageViewModel.chrome;
            }
            set
            {
                this.contentPageViewModel.chrome = value;
                RaisePropertyChanged(nameof(this.Chrome));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Firefox
        {
            get
            {
                return this.contentPageViewModel.firefox;
            }
            set
            {
                this.contentPageViewModel.firefox = value;
                RaisePropertyChanged(nameof(this.Firefox));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Edge
        {
            get
            {
                return this.contentPageViewModel.edge;
            }
            set
            {
                this.contentPageViewModel.edge = value;
                RaisePropertyChanged(nameof(this.Edge));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Ie11
        {
            get
            {
                return this.contentPageViewModel.ie11;
            }
            set
            {
                this.contentPageViewModel.ie11 = value;
                RaisePropertyChanged(nameof(this.Ie11));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Ie11win10
        {
            get
            {
                return this.contentPageViewModel.ie11win10;
            }
            set
            {
                this.contentPageViewModel.ie11win10 = value;
                RaisePropertyChanged(nameof(this.Ie11win10));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Ie10
        {
            get
            {
                return this.contentPageViewModel.ie10;
            }
            set
            {
                this.contentPageViewModel.ie10 = value;
                RaisePropertyChanged(nameof(this.Ie10));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Ie9
        {
            get
            {
                return this.contentPageViewModel.ie9;
            }
            set
            {
                this.contentPageViewModel.ie9 = value;
                RaisePropertyChanged(nameof(this.Ie9));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        public bool Office13
        {
            get
            {
                return this.contentPageViewModel.office13;
            }
            set
            {
                this.contentPageViewModel.office13 = value;
                RaisePropertyChanged(nameof(this.Office13));
                Messenger.Default.Send<string>("UpdateUsage", "UpdateRFUsage");
            }
        }

        #endregion

    }

    /// <summary>
    /// Push panel state: copies test cases to Rainforest and keeps the update-browser toggle and
    /// the browser flags exclusive.
    /// </summary>
    public class RunControllerViewModel : ViewModelBase
    {
        public ContentPageViewModel contentPageViewModel;
        private string runButtonValue;
        #region Property

        public ICommand RunSuite { get; set; }

        /// <summary>
        /// contentPageViewModel is assigned first because every property set below reads or writes
        /// through it. The button caption comes from the page name, and ResetAllBrowsers clears any
        /// flags left on that page.
        /// </summary>
        public RunControllerViewModel(ContentPageViewModel contentPageViewModel, bool showUpdateBrowserToggle)
        {

            this.contentPageViewModel = contentPageViewModel;
            UpdateBrowser = false;
            ShowBrowserUpdate = showUpdateBrowserToggle;
            RunButtonValue = contentPageViewModel.PageName;
            ResetAllBrowsers();
            this.LoadCommand();
        }

        private void LoadCommand()
        {
            RunSuite = new CustomCommand(RunSync);
        }

        public string RunButtonValue
        {
            get { return runButtonValue; }
            set
            {
                runButtonValue = value;
                RaisePropertyChanged(nameof(RunButtonValue));
            }
        }
        /// <summary>
        /// Acts only when this controller belongs to the to-Rainforest page; for any other page the
        /// command does nothing.
        /// </summary>
        private void RunSync(object obj)
        {
            if (contentPageViewModel.Equals(ViewModelLocator.ToRFContentPageViewModel))
            {
                SendToRainForest(obj);
                return;
            }
        }

        private void SendToRainForest(object obj)
        {
            var selectedIds = new List<int>();

            // With nothing selected the whole grid is selected, so an empty selection means every
            // row.
            if (ViewModelLocator.MainWindowViewModel.MainWindow.toRainforest.testCaseDataGrid.SelectedItems.Count.Equals(0))
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.toRainforest.testCaseDataGrid.SelectAll();
            }

            foreach (TestCaseTableData selectedItem in ViewModelLocator.MainWindowViewModel.MainWindow.toRainforest.testCaseDataGrid.SelectedItems)
            {
                selectedIds.Add(selectedItem.Id);
            }
            // Raised before the blocking call and cleared in finally, so it returns to false even
            // when the call throws.
            IsBusy = true;
            try
            {
                // Result blocks the calling thread until the copy finishes, and any exception from
                // the task arrives wrapped in an AggregateException, which is why the catch below
                // unwraps it. A non-empty result is shown as an error dialog; an empty one is
                // reported as success.
                var failures = contentPageViewModel.Operator.Operations.CopyTestToRainforest(selectedIds, this.contentPageViewModel.GenerateBrowserSet()).Result;

                if (failures.Any())
                {
                    ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Operation Completed With Failures", failures);
                }
                else
                {
                    DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Operation Succeeded", "TFS push operation has completed.");
                }
            }
            catch (AggregateException ae)
            {
                // Only HttpException is handled; any other inner exception is rethrown by Handle,
                // after the reset below.
                ae.Handle((e) =>
                {
                    if (e is HttpException httpException)
                    {
                        ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexpected Operation Failure", $"An HTTP {httpException.CallType} call caused an unresolvable error. Please report to tools team.\nuri : {httpException.Uri}");
                        return true;
                    }
                    return false;
                });
            }
            finally
            {
                // Browser choices are cleared after every push, whether it succeeded, reported
                // failures or threw.
                IsBusy = false;
                ResetAllBrowsers();
            }
        }

        /// <summary>
        /// Stored on the shared page, so the value set in the constructor is visible to anything
        /// else holding that page.
        /// </summary>
        public bool ShowBrowserUpdate
        {
            get { return contentPageViewModel.showBrowserUpdate; }
            set
            {
                contentPageViewModel.showBrowserUpdate = value;
                RaisePropertyChanged(nameof(ShowBrowserUpdate));
            }
        }
        /// <summary>
        /// Turning this on clears every browser flag, and the browser setters turn it off when a
        /// browser is ticked, so the two choices never hold at once.
        /// </summary>
        public bool UpdateBrowser
        {
            get { return contentPageViewModel.updateBrowser; }
            set
            {
                contentPageViewModel.updateBrowser = value;
                // ResetAllBrowsers only sets values to false, and a false browser leaves
                // UpdateBrowser untouched, so this never recurses.
                if (value) { ResetAllBrowsers(); }
                RaisePropertyChanged(nameof(UpdateBrowser));

            }
        }
        /// <summary>
        /// Goes through the properties rather than the fields, so each checkbox receives a change
        /// notification.
        /// </summary>
        public void ResetAllBrowsers()
        {
            Chrome = false;
            Firefox = false;
            Edge = false;
            Ie11 = false;
            Ie11win10 = false;
            Ie10 = false;
            Ie9 = false;
            Office13 = false;
        }

        #region BrowserSelectedProperties

        public bool Chrome
        {
            get { return contentPageViewModel.chrome; }
            set
            {
                contentPageViewModel.chrome = value;
                // Ticking any browser cancels update-browser mode; unticking one leaves that mode
                // as it is.
                if (value) { UpdateBrowser = false; }
                RaisePropertyChanged(nameof(Chrome));
            }
        }

        public bool Firefox
        {
            get { return contentPageViewModel.firefox; }
            set
            {
                contentPageViewModel.firefox = value;
                RaisePropertyChanged(nameof(Firefox));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Edge
        {
            get { return contentPageViewModel.edge; }
            set
            {
                contentPageViewModel.edge = value;
                RaisePropertyChanged(nameof(Edge));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Ie11
        {
            get { return contentPageViewModel.ie11; }
            set
            {
                contentPageViewModel.ie11 = value;
                RaisePropertyChanged(nameof(Ie11));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Ie11win10
        {
            get { return contentPageViewModel.ie11win10; }
            set
            {
                contentPageViewModel.ie11win10 = value;
                RaisePropertyChanged(nameof(Ie11win10));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Ie10
        {
            get { return contentPageViewModel.ie10; }
            set
            {
                contentPageViewModel.ie10 = value;
                RaisePropertyChanged(nameof(Ie10));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Ie9
        {
            get { return contentPageViewModel.ie9; }
            set
            {
                contentPageViewModel.ie9 = value;
                RaisePropertyChanged(nameof(Ie9));
                if (value) { UpdateBrowser = false; }
            }
        }
        public bool Office13
        {
            get { return contentPageViewModel.office13; }
            set
            {
                contentPageViewModel.office13 = value;
                RaisePropertyChanged(nameof(Office13));
                if (value) { UpdateBrowser = false; }
            }
        }

        #endregion
    }
}
#endregion
