namespace RainforestExcavator.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Core;
    using Helpers;
    using Extensions;
    using MahApps.Metro.Controls.Dialogs;
    using Microsoft.TeamFoundation.Common;
    using Services.Rainforest;
    using Services.Rainforest.JsonObjects;
    using Services.Rainforest.Objects;
    using Services.TFS;

    /// <summary>
    ///     View model class holding functionality for top ContentPageViewModel
    /// </summary>
    public class ContentPageViewModel : ViewModelBase
    {
        /// <summary>
        ///     Operator object for Rainforest Operations
        /// </summary>
        public Core.Operator Operator;

        public Page Page;

        #region Properties

        public ICommand OpenPreviewCommand { get; set; }
        public ICommand OpenInRFCommand { get; set; }
        public ICommand CompileDataCommand { get; set; }
        public ICommand OpenContainingFolderCommand { get; set; }
        public ICommand UploadSeedingDataCommand { get; set; }
        public ICommand UpdateSelectionCommand { get; set; }
        public ICommand CreateOrUpdateSmartFolderCommand { get; set; }
        public ICommand AddConditionCommand { get; set; }
        public ICommand DeleteSmartFolderCommand { get; set; }
        public ICommand RemoveConditionCommand { get; set; }
        public ICommand ResetSFCreationToggleCommand { get; set; }
        public ICommand DeleteCustomVariableCommand { get; set; }
        public ICommand AddRowCommand { get; set; }
        public ICommand RemoveRowCommand { get; set; }
        public ICommand CreateOrUpdateCustomVariableCommand { get; set; }
        public ICommand ResetCVCreationToggleCommand { get; set; }

        private ObservableCollection<TestCaseTableData> tfsTestCaseItems;
        private ObservableCollection<RunTableData> rfTableData;
        private Folder selectedSmartFolder;
        private ObservableCollection<Folder> smartFolders;
        private TestCaseTableData selectedTestCaseItem;
        private string pageName;
        private int aggregateStatus;
        private int availableSteps;
        private ObservableCollection<RunInfo> top20Runs;
        private string smartFolderName;
        private ObservableCollection<Generator> availableCustomVariables;
        private Generator selectedCustomVariable;
        private bool createNewCVToggle;
        private bool createNewSFToggle;
        private Operations.CustomTreeViewItem selectedTestSuite;
        private bool updateflicker;
        private DispatcherTimer timer;

        internal bool showBrowserUpdate;
        internal bool updateBrowser;
        internal bool chrome;
        internal bool firefox;
        internal bool edge;
        internal bool ie11;
        internal bool ie11win10;
        internal bool ie10;
        internal bool ie9;
        internal bool office13;

        #endregion

        /// <summary>
        ///     Constructor for ContentPageViewModel
        ///     Accepts a View mode object
        /// </summary>
        /// <param name="pageName"></param>
        public ContentPageViewModel(string pageName)
        {
            // Both subscriptions are registered before Operator is created, so a message delivered
            // during construction would reach handlers that use a null Operator.
            Messenger.Messenger.Default.Register<string>(
                    this, OnUpdateListMessageReceived,
                    "LoginSuccessful");

            Messenger.Messenger.Default.Register<string>(
                 this, UpdateRFUsage,
                 "UpdateRFUsage");
           
            // Must be assigned before any command or message handler runs, since every service
            // call goes through Operator.Operations.
            Operator = new Operator();

            // PageName decides which branches run in OnUpdateListMessageReceived and
            // RefreshOperation, so it is set before any login message can arrive.
            PageName = pageName;
            AggregateStatus = 0;
            LoadCommand();
        }

        /// <summary>
        ///     Function to load all the commands into commands objects
        /// </summary>
        private void LoadCommand()
        {
            OpenPreviewCommand = new CustomCommand(OpenPreview, CanOpen);
            OpenInRFCommand = new CustomCommand(OpenInRF, CanOpen);
            CompileDataCommand = new CustomCommand(CompileData, CanCompile);
            OpenContainingFolderCommand = new CustomCommand(OpenContainingFolder);
            UploadSeedingDataCommand = new CustomCommand(UploadSeedingData);
            UpdateSelectionCommand = new CustomCommand(UpdateSelection);
            CreateOrUpdateSmartFolderCommand = new CustomCommand(CreateOrUpdateSmartFolder);
            AddConditionCommand = new CustomCommand(AddCondition);
            DeleteSmartFolderCommand = new CustomCommand(DeleteSmartFolder, CanDeleteSmartFolder);
            RemoveConditionCommand = new CustomCommand(RemoveCondition);
            ResetSFCreationToggleCommand = new CustomCommand(ResetSFCreationToggle);
            DeleteCustomVariableCommand = new CustomCommand(DeleteCustomVariable, CanAlterCustomVariable);
            AddRowCommand = new CustomCommand(AddRow, CanAlterCustomVariable);
            RemoveRowCommand = new CustomCommand(RemoveRow);
            CreateOrUpdateCustomVariableCommand = new CustomCommand(CreateOrUpdateCustomVariable);
            ResetCVCreationToggleCommand = new CustomCommand(ResetCVCreationToggle);
        }

        /// <summary>
        ///     Method to refresh the page, currently used only for the Dashboard page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshOperation(object sender, EventArgs e)
        {
            // Called by the 30-second timer; only the "Dashboard" page reloads its run list and
            // custom variables, while the other pages ignore the tick.
            if (PageName.Equals("Dashboard"))
            {
                // Replacing the whole collection rather than editing it raises one change
                // notification and rebinds the list.
                Top20Runs = Operator.Operations.GetRainforestRuns(20).ToObservableCollection();
                // The new list clears the grid's selection, which reaches SelectedCustomVariable;
                // the variable being edited, or the New placeholder, is put back.
                var editedVariable = SelectedCustomVariable;
                AvailableCustomVariables = GetCurrentAvailableCustomVariables();
                SelectedCustomVariable = editedVariable;
            }
        }

        #region ViewModel Actions

        /// <summary>
        ///     Wrapper property for Page, used for determinging which TabItem panel to load
        /// </summary>
        public string PageName
        {
            get => pageName;
            set
            {
                pageName = value;
                RaisePropertyChanged("PageName");
            }
        }

        #endregion
        /// <summary>
        ///     Used for refreshing the listview of custom variable on the Dashboard.
        /// </summary>
        public bool Updateflicker
        {
            get => updateflicker;
            set
            {
                updateflicker = value;
                RaisePropertyChanged("Updateflicker");
            }
        }

        /// <summary>
        /// Setting true and then false raises two change notifications, which makes the bound
        /// listbox redraw even though the final value never changes.
        /// </summary>
        private void UpdateFeedback()
        {
            // toggle the boolean to update the listbox
            Updateflicker = true;
            Updateflicker = false;
        }

        /// <summary>
        ///     Function to update the step cost whenever a new test is selected in a test plan.
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateSelection(object obj)
        {
            SelectionUpdated();
        }

        /// <summary>
        ///     This function will update the Smartfolder list and call the refresh operation
        /// </summary>
        /// <param name="input"></param>
        public void OnUpdateListMessageReceived(string input)
        {
            // Runs on every "LoginSuccessful" message, so folders and custom variables are loaded
            // only after a session exists.
            SmartFolders = Folders.GetAll().ToObservableCollection();
            AvailableCustomVariables = GetCurrentAvailableCustomVariables();

            if (PageName.Equals("Runs"))
            {
                var usageStats = Operator.Operations.GetAccountUsage();
                // Remaining steps are the credit limit minus credits used, e.g. 1000 - 250 = 750;
                // the result can be negative if usage is over the limit.
                AvailableSteps = usageStats.credit_limit - usageStats.credits_used;
            }
            if (PageName.Equals("Dashboard"))
            {
                Top20Runs = Operator.Operations.GetRainforestRuns(20).ToObservableCollection();
                // Clearing both toggles leaves the Dashboard editors showing existing items, not
                // the "New" placeholders.
                CreateNewCVToggle = false;
                CreateNewSFToggle = false;
            }

            // begin refresh cycle; a later login replaces the timer rather than adding one
            timer?.Stop();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Tick += RefreshOperation;
            timer.Start();
        }
        /// <summary>
        /// Handler for the "UpdateRFUsage" message; the input string is ignored, and only the Runs
        /// page, whose run panel sends it, recomputes the step cost of its selection.
        /// </summary>
        public void UpdateRFUsage(String input)
        {
            if (PageName.Equals("Runs"))
            {
                SelectionUpdated();
            }
        }

        #region SmartFolder Data

        /// <summary>
        ///     Toggle to handle behavior of Create/Update SmartFolder button
        /// </summary>
        public bool CreateNewSFToggle
        {
            get => createNewSFToggle;
            set
            {
                createNewSFToggle = value;
                // Turning the toggle on replaces the selection with an unsaved placeholder holding
                // one AND condition; turning it off leaves the current selection unchanged.
                if (value)
                {
                    SelectedSmartFolder = new Folder
                    {
                        title = "New",
                        logic = new List<Logic> {new Logic("new", true, "AND")}
                    };
                }
                RaisePropertyChanged("CreateNewSFToggle");
            }
        }

        /// <summary>
        ///     Observable collection of all TestCaseTableData objects to be displayed in view
        /// </summary>
        public ObservableCollection<TestCaseTableData> TFSTestCaseItems
        {
            get => tfsTestCaseItems;
            set
            {
                tfsTestCaseItems = value;
                RaisePropertyChanged("TFSTestCaseItems");
            }
        }

        /// <summary>
        ///     Observable Collection of all tabular Rainforest data
        /// </summary>
        public ObservableCollection<RunTableData> RFTableData
        {
            get => rfTableData;
            set
            {
                rfTableData = value;
                RaisePropertyChanged("RFTableData");
            }
        }

        /// <summary>
        ///     SmartFolder selected in smartfolder combobox
        /// </summary>
        public Folder SelectedSmartFolder
        {
            get => selectedSmartFolder;
            set
            {
                selectedSmartFolder = value;
                RaisePropertyChanged("SelectedSmartFolder");
            }
        }

        /// <summary>
        ///     All smartfolders that can be browsed
        /// </summary>
        public ObservableCollection<Folder> SmartFolders
        {
            get => smartFolders;
            set
            {
                smartFolders = value;
                RaisePropertyChanged("SmartFolders");
            }
        }

        public string SmartFolderName
        {
            get => smartFolderName;
            set
            {
                smartFolderName = value;
                RaisePropertyChanged("SmartFolderName");
            }
        }

        /// <summary>
        ///     Used by input button to determine whether a new SmartFolder needs to be made or an old one updated.
        /// </summary>
        /// <param name="obj"></param>
        private void CreateOrUpdateSmartFolder(object obj)
        {
            // The toggle decides whether the selected folder is sent as a new folder or as an
            // update of an existing id.
            if (CreateNewSFToggle)
            {
                CreateSmartFolder();
                // Re-selecting the folder makes the bound condition controls show the edited
                // logic.
                RefreshSelectedSmartFolder();
            }
            else
            {
                UpdateSmartFolder();
                RefreshSelectedSmartFolder();
            }
        }

        /// <summary>
        ///     Creates a API call to create a SmartFolder.
        /// </summary>
        private void CreateSmartFolder()
        {
            try
            {
                // Only ServiceException is caught here; any other exception propagates, and the
                // folder list below is then not reloaded.
                Operator.Operations.CreateSmartFolder(SelectedSmartFolder.title, SelectedSmartFolder.logic);
            }
            catch (ServiceException e)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexpected Operation Failure", e.Message);
            }

            // Reloads the list so the new folder, whose id comes from the service, can be
            // selected.
            SmartFolders = Folders.GetAll().ToObservableCollection();
        }

        /// <summary>
        ///     Creates the API Call to update SmartFolder
        /// </summary>
        private void UpdateSmartFolder()
        {
            // Needs an existing folder id, so it must not run while the "New" placeholder is
            // selected.
            Operator.Operations.UpdateSmartFolder(SelectedSmartFolder.id, SelectedSmartFolder.title,
                SelectedSmartFolder.logic);
        }

        /// <summary>
        ///     Adds another criteria line.
        /// </summary>
        /// <param name="obj"></param>
        private void AddCondition(object obj)
        {
            // New condition rows start with an empty field name and the "OR" operator.
            SelectedSmartFolder.logic.Add(new Logic("", true, "OR"));
            RefreshSelectedSmartFolder();
        }

        /// <summary>
        ///     Delete selected SmartFolder.
        /// </summary>
        /// <param name="obj"></param>
        private void DeleteSmartFolder(object obj)
        {
            // The deleted folder leaves the editor, so Delete waits for another folder to be
            // picked.
            try
            {
                Operator.Operations.DeleteSmartFolder(SelectedSmartFolder);
                SelectedSmartFolder = null;
            }
            catch (ServiceException e)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexpected Operation Failure", e.Message);
            }
            SmartFolders = Folders.GetAll().ToObservableCollection();
        }

        /// <summary>
        ///     Check if a SmartFolder is selected before deletion.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanDeleteSmartFolder(object obj)
        {
            return SelectedSmartFolder != null;
        }

        /// <summary>
        ///     Removes a criteria line from SmartFolder.
        /// </summary>
        /// <param name="obj"></param>
        private void RemoveCondition(object obj)
        {
            // As in AddCondition, the refresh makes the view drop the removed row.
            SelectedSmartFolder.logic.Remove((Logic) obj);
            RefreshSelectedSmartFolder();
        }

        /// <summary>
        ///     Refreshes the SmartFolder boxes.
        /// </summary>
        private void RefreshSelectedSmartFolder()
        {
            // refreshes the combobox for custom criteria fields
            var tmpSelection = SelectedSmartFolder;
            // Setting null and then the same object forces two change notifications, so the
            // bindings re-read a folder whose inner list was changed in place.
            SelectedSmartFolder = null;
            SelectedSmartFolder = tmpSelection;
            UpdateFeedback();
        }

        /// <summary>
        ///     Resets the toggle when the list of existing items takes focus.
        /// </summary>
        /// <param name="obj"></param>
        private void ResetSFCreationToggle(object obj)
        {
            CreateNewSFToggle = false;
        }

        #endregion

        #region Custom Variable Data

        /// <summary>
        ///     All available custom variables in Rainforest.
        /// </summary>
        public ObservableCollection<Generator> AvailableCustomVariables
        {
            get => availableCustomVariables;
            set
            {
                availableCustomVariables = value;
                RaisePropertyChanged("AvailableCustomVariables");
            }
        }

        /// <summary>
        ///     The custom variable selected in combobox
        /// </summary>
        public Generator SelectedCustomVariable
        {
            get => selectedCustomVariable;
            set
            {
                selectedCustomVariable = value;
                RaisePropertyChanged("SelectedCustomVariable");
            }
        }

        /// <summary>
        ///     Funct to update the UI elements to the correct state to create a new custom variable.
        /// </summary>
        public bool CreateNewCVToggle
        {
            get => createNewCVToggle;
            set
            {
                createNewCVToggle = value;
                if (value)
                {
                    SelectedCustomVariable = new Generator
                    {
                        name = "New",
                        description = "New Description",
                        data = new List<Data> {new Data("Field", "Value")}
                    };
                }
                RaisePropertyChanged("CreateNewCVToggle");
            }
        }

        /// <summary>
        ///     Function to delete currently selected custom variable
        /// </summary>
        /// <param name="obj"></param>
        private void DeleteCustomVariable(object obj)
        {
            // Requires a selected variable; CanAlterCustomVariable guards this command.
            Operator.Operations.DeleteGenerator(SelectedCustomVariable.id);
            AvailableCustomVariables =
                Operator.Operations.GetGenerators("custom").ToObservableCollection();
            // The deleted variable leaves the editor.
            SelectedCustomVariable = null;
        }

        /// <summary>
        ///     Ensures a custom variable is selected before making any changes
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanAlterCustomVariable(object obj)
        {
            return SelectedCustomVariable != null;
        }

        /// <summary>
        ///     Adds a new key-value pair row to the selected Custom Variable.
        /// </summary>
        /// <param name="obj"></param>
        private void AddRow(object obj)
        {
            // Blank rows added here are dropped by ComposeCustomVariableSet if their name is still
            // empty when the variable is saved.
            SelectedCustomVariable.data.Add(new Data());
            RefreshSelectedVariable();
        }

        /// <summary>
        ///     Removes selected key-value pair row from selected Custom Variable.
        /// </summary>
        /// <param name="obj"></param>
        private void RemoveRow(object obj)
        {
            SelectedCustomVariable.data.Remove((Data) obj);
            RefreshSelectedVariable();
        }

        /// <summary>
        ///     Refreshes the generator panel.
        /// </summary>
        private void RefreshSelectedVariable()
        {
            // refreshes the combobox and the listview 
            var tmpSelection = SelectedCustomVariable;
            // Null and then the same object makes the combobox and listview pick up rows changed
            // in place in data.
            SelectedCustomVariable = null;
            SelectedCustomVariable = tmpSelection;
        }

        /// <summary>
        ///     Function to make an API call which updates Custom Variable with new data.
        /// </summary>
        /// <param name="customSet"></param>
        private async void UpdateCustomVariable(Dictionary<string, string> customSet)
        {
            try
            {
                var updatedVariable = await Operator.Operations.UpdateCustomVariable(SelectedCustomVariable.id,
                    SelectedCustomVariable.name, SelectedCustomVariable.description, customSet);
                AvailableCustomVariables = GetCurrentAvailableCustomVariables();
                // Selects the object returned by the service, so the editor shows the saved state.
                SelectedCustomVariable = updatedVariable;
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Operation Successful",
                    "Custom variable was updated successfully.");
            }
            catch (ServiceException e)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexepected Operation Failure", e.Message);
            }
        }

        /// <summary>
        ///     Function to make an API call to create a new Custom Variable with data.
        /// </summary>
        /// <param name="customSet"></param>
        private void CreateCustomVariable(Dictionary<string, string> customSet)
        {
            try
            {
                Operator.Operations.CreateCustomVariable(SelectedCustomVariable.name,
                    SelectedCustomVariable.description, customSet);
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Operation Successful",
                    "Custom variable was created successfully.");
            }
            catch (ServiceException e)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexepected Operation Failure", e.Message);
            }
        }

        /// <summary>
        ///     Composes the Dictionary variable with name and value pairs to be submitted to Rainforest
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> ComposeCustomVariableSet()
        {
            // Rows with an empty name are deleted from the variable itself, not only left out of
            // the result, so they are gone from the editor too.
            SelectedCustomVariable.data.RemoveAll(x => x.name.IsNullOrEmpty());

            // Any named row with an empty value stops the whole save, and null is returned to mean
            // "do not submit".
            if (SelectedCustomVariable.data.Any(x => x.value.IsNullOrEmpty()))
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexepected Operation Failure",
                    "One or more variables have been left with empty values.");
                return null;
            }
            try
            {
                // ToDictionary throws ArgumentException on a repeated key, e.g. two rows both
                // named "user", which is shown as a duplicate-name error.
                return SelectedCustomVariable.data.ToDictionary(x => x.name, x => x.value);
            }
            catch (ArgumentException)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexepected Operation Failure",
                    "One or more variables have the same name.");
                return null;
            }
        }

        /// <summary>
        ///     Used by input button to determine whether a new Custom Variable needs to be made or an old one updated.
        /// </summary>
        /// <param name="obj"></param>
        private void CreateOrUpdateCustomVariable(object obj)
        {
            var customSet = ComposeCustomVariableSet();
            // Null means validation already showed an error dialog, so nothing is sent.
            if (customSet == null) return;
            if (CreateNewCVToggle)
            {
                CreateCustomVariable(customSet);
                // The toggle is cleared after the create call so the placeholder stops being
                // treated as new.
                CreateNewCVToggle = false;
                AvailableCustomVariables =
                    Operator.Operations.GetGenerators("custom").ToObservableCollection();
            }
            else
            {
                UpdateCustomVariable(customSet);
            }
        }

        /// <summary>
        ///     Resets the toggle when the list of existing items takes focus.
        /// </summary>
        /// <param name="obj"></param>
        private void ResetCVCreationToggle(object obj)
        {
            CreateNewCVToggle = false;
        }

        #endregion

        #region Dashboard

        /// <summary>
        ///     Observable collection of last 20 runs
        /// </summary>
        public ObservableCollection<RunInfo> Top20Runs
        {
            get => top20Runs;
            set
            {
                top20Runs = value;
                RaisePropertyChanged("Top20Runs");
            }
        }

        /// <summary>
        ///     Selected TFS grid item selected in run panel
        /// </summary>
        public TestCaseTableData SelectedTestCaseItem
        {
            get => selectedTestCaseItem;
            set
            {
                selectedTestCaseItem = value;
                RaisePropertyChanged("SelectedTestCaseItem");
            }
        }

        /// <summary>
        ///     Observable UI item selected on TFS Panel
        /// </summary>
        public Operations.CustomTreeViewItem SelectedTestSuite
        {
            get => selectedTestSuite;
            set
            {
                selectedTestSuite = value;
                RaisePropertyChanged("SelectedTestSuite");
            }
        }

        #endregion

        #region Run Options

        /// <summary>
        ///     Function to check if a TFS Case and RF Run is selected to execute the following features
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanOpen(object obj)
        {
            // Open and Preview require a linked Rainforest test; an empty RFID means the case has
            // no Rainforest counterpart.
            return SelectedTestCaseItem != null && !SelectedTestCaseItem.RFID.Equals("");
        }

        /// <summary>
        ///     Function to open the selected Case in Rainforest Test Editor Website
        /// </summary>
        /// <param name="obj"></param>
        private void OpenInRF(object obj)
        {
            Process.Start("https://app.rainforestqa.com/tests/" + SelectedTestCaseItem.RFID + "/steps");
        }

        /// <summary>
        ///     Function to generate a rainforest preview link for last Rainforest run of the currect TFS case.
        /// </summary>
        /// <param name="obj"></param>
        private void OpenPreview(object obj)
        {
            try
            {
                // The command parameter is passed on as a string, so the binding must supply one.
                Process.Start(Operator.Operations.GeneratePreviewUrl(SelectedTestCaseItem.RFID, (string) obj));
            }
            catch (ServiceException e)
            {
                DialogManager.ShowMessageAsync(ViewModelLocator.MainWindowViewModel.MainWindow, "Unexpected Operation Failure",
                    e.Message);
            }
        }

        /// <summary>
        ///     Function to get the files directory to write the temp rainforst files to send to rainforest.
        /// </summary>
        public string SaveDir
        {
            get => Filepaths.SaveDir;
            set
            {
                Filepaths.SaveDir = value;
                RaisePropertyChanged("SaveDir");
            }
        }

        /// <summary>
        ///     Aggregate status wrapper property
        /// </summary>
        public int AggregateStatus
        {
            get => aggregateStatus;
            set
            {
                aggregateStatus = value;
                RaisePropertyChanged("AggregateStatus");
            }
        }

        /// <summary>
        ///     Function to open the containing folder of rainforest files
        /// </summary>
        /// <param name="obj"></param>
        private void OpenContainingFolder(object obj)
        {
            Process.Start(SaveDir);
        }

        /// <summary>
        ///     Function to check if an item in RF Run View is selected before data can be compiled
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanCompile(object obj)
        {
            // Reads the grid selection directly from the view; the command's CanExecute depends on
            // MainWindow and runsPage already being loaded.
            return ViewModelLocator.MainWindowViewModel.MainWindow.runsPage.testCaseDataGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        ///     Function to compile test data 
        /// </summary>
        /// <param name="obj"></param>
        private void CompileData(object obj)
        {
            var selected = ViewModelLocator.MainWindowViewModel.MainWindow.runsPage.testCaseDataGrid.SelectedItems
                .Cast<TestCaseTableData>();

            // Every selected item must be in Rainforest and carry seed data, otherwise nothing is
            // compiled.
            if (selected.Any(item => !item.HasDataSeed || item.RFID == ""))
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Error",
                    "Some selected tests are not in Rainforest or do not contain seeding information.");
                return;
            }
            try
            {
                // The local file folder is emptied before aggregation, so files from a previous
                // compile are never mixed in; an IOException means a file is still open.
                Operator.Operations.PurgeLocalFileRepo();
            }
            catch (IOException)
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Error",
                    "One or more dataseed files have been left open and could not be written to.");
                return;
            }
            // Files are aggregated under the project currently selected in
            // RunsTestExplorerViewModel.
            UpdateStatus(
                Operator.Operations.AggregateRfDataFiles(ViewModelLocator.RunsTestExplorerViewModel.SelectedProject.Name,
                    selected));
        }

        /// <summary>
        ///     Function to upload seeding data to Rainforest Custom Variables
        /// </summary>
        /// <param name="obj"></param>
        public void UploadSeedingData(object obj)
        {
            UpdateStatus(Operator.Operations.UploadTabVarSet());
        }

        /// <summary>
        ///     Amount of Steps available to run.
        /// </summary>
        public int AvailableSteps
        {
            get => availableSteps;
            set
            {
                availableSteps = value;
                RaisePropertyChanged("AvailableSteps");
            }
        }

        /// <summary>
        ///     Step count weighted by Browsers in tab selection.
        /// </summary>
        private void SelectionUpdated()
        {
            var currentSteps = 0;

            // With OverRide set, the browsers ticked in this panel apply to every selected test;
            // otherwise each test uses its own BrowserCount.
            if (ViewModelLocator.RFRunPanelViewModel.OverRide)
            {
                int browsers;
                try
                {
                    // The shown GenerateBrowserSet always returns a list, so the catch only gives
                    // a fallback of zero browsers.
                    browsers = GenerateBrowserSet().Count;
                }
                catch (ArgumentNullException)
                {
                    browsers = 0;
                }
                foreach (TestCaseTableData item in ViewModelLocator.MainWindowViewModel.MainWindow.runsPage.testCaseDataGrid
                    .SelectedItems)

                {
                    // Cost is steps times browsers, e.g. 12 steps on 3 browsers cost 36.
                    currentSteps = currentSteps + item.StepCount * browsers;
                }
            }
            else
            {
                foreach (TestCaseTableData item in ViewModelLocator.MainWindowViewModel.MainWindow.runsPage.testCaseDataGrid
                    .SelectedItems)
                {
                    currentSteps = currentSteps + item.StepCount * item.BrowserCount;
                }
            }

            // The raw step total is assigned to SelectionCostPercent; no percentage is computed
            // here.
            ViewModelLocator.RunsDataVisualsViewModel.SelectionCostPercent = currentSteps;
        }

        #endregion

        #region Helper methods

        // Generate and update 
        internal async void UpdateStatus(Task<List<ServiceException>> task)
        {
            // A null task means there was nothing to start, so the status is left unchanged.
            if (task == null) return;

            var failures = await task;
            AggregateStatus = (int) Operator.Operations.GetAggregateState();

            if (failures.Any())
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.ShowErrorDialog("Unexpected Error Occured", failures);
            }
        }

        /// <summary>
        /// Generate list of browsers from toggles in UI
        /// </summary>
        /// <returns></returns>
        internal List<string> GenerateBrowserSet()
        {
            // The order follows the checks below, and office13 adds no browser.
            List<string> browserlist = new List<string>();
            if (chrome)
            {
                browserlist.Add("chrome_1440_900");
            }
            if (firefox)
            {
                browserlist.Add("firefox_1440_900");
            }
            if (edge)
            {
                browserlist.Add("windows10_edge");
            }
            if (ie11)
            {
                browserlist.Add("ie11_1440_900");
            }
            if (ie11win10)
            {
                browserlist.Add("windows10_ie11");
            }
            if (ie10)
            {
                browserlist.Add("ie10_1440_900");
            }
            if (ie9)
            {
                browserlist.Add("ie9_1440_900");
            }
            return browserlist;
        }

        /// <summary>
        /// Only "custom" generators are shown as custom variables.
        /// </summary>
        internal ObservableCollection<Generator> GetCurrentAvailableCustomVariables()
        {
            return new ObservableCollection<Generator>(Operator.Operations.GetGenerators("custom"));
        }
    }

    #endregion
}
