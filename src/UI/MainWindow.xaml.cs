/*
 * Hosts the two main tabs and serves as the dialog host for the other view models. The constructor
 * puts the To Rainforest and runs pages into their frames and registers the window on the main
 * window view model, which is how other code reaches its fields and dialogs. On load it either
 * connects and announces a successful login or shows a sign-in dialog. Error and generic dialogs
 * are built fresh on each call and shown without being awaited.
 */
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Collections.Generic;
using RainforestExcavator.Core;
using RainforestExcavator.UI.Helpers;
using System;
using System.Text;

namespace RainforestExcavator.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Created by the constructor; PurgeRainforest in the admin settings view model reads the
        /// selected rows from toRainforest's testCaseDataGrid.
        /// </summary>
        public Core.ToRainforest toRainforest;
        public Core.RunsPage runsPage;
        public Core.SignInControl signInControl;
        public CustomDialog _customDialog;
        public CustomDialog _errorDialog;
        public CustomDialog _genericDialog;

        public Window AdminSettingsWindow;



        public MainWindow()
        {
            InitializeComponent();
            toRainforest = new Core.ToRainforest();
            runsPage = new Core.RunsPage();
            toRainforestFrame.Content = toRainforest;
            runsFrame.Content = runsPage;

            // Runs after the pages exist, because the admin settings and error dialog view models
            // reach this window, its toRainforest page and _errorDialog through this reference.
            ViewModelLocator.MainWindowViewModel.MainWindow = this;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Ends the process even if other windows, such as the admin settings window, are still
            // open.
            Application.Current.Shutdown();
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            //default tab is "ToRainforest"  
            Session.workingTab = ViewModelLocator.ToRFContentPageViewModel;
            // The sign-in dialog is built up front but shown only when connecting fails.
            _customDialog = new CustomDialog();
            Core.SignInControl _signInControl = new Core.SignInControl();
            _customDialog.Content = _signInControl;
            // The && short-circuits, so Rainforest connectivity is checked only after the VSTS
            // connection with the stored token succeeds; either failure leads to the sign-in
            // dialog.
            if (Session.VSTSConnect(Session.GetVSTSAcessToken()) && Session.CheckRFConnectivity())
            {
                // DataVisualsViewModel registers for this token and resets its selection cost to
                // zero when it arrives.
                RainforestExcavator.UI.Messenger.Messenger.Default.Send("Success", "LoginSuccessful");

                // Assigns the session's admin flag to the view model and then tests it, so IsAdmin
                // is refreshed on every successful load and the admin window exists only for
                // admins.
                if (ViewModelLocator.MainWindowViewModel.IsAdmin = Session.IsItAdmin)
                {
                    ViewModelLocator.MainWindowViewModel.MainWindow.AdminSettingsWindow = new Core.AdminSettingWindow();
                }
            }
            else
            {
                this.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
                // Set only in this branch, so signInControl stays null after an automatic login.
                signInControl = _signInControl;
                await this.ShowMetroDialogAsync(_customDialog);

            }
        }

        public void ShowErrorDialog(string title, List<ServiceException> errorList)
        {
            // Example: errors with ids 12 and 15 and messages Timeout and Not found give this
            // header, a blank line, then one id, tab, message line for each; an empty list leaves
            // the header alone.
            StringBuilder sb = new StringBuilder("The following Rainforest tests were not completed:\n\n");
            foreach (ServiceException error in errorList)
            {
                sb.Append(string.Format("{0}\t{1}\n", error.AffectedId, error.Message));
            }

            ShowErrorDialog(title, sb.ToString());
        }

        public void ShowErrorDialog(string title, string content)
        {
            this.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
            _errorDialog = new CustomDialog();
            Core.ErrorDialogContent errorDialogContent = new Core.ErrorDialogContent();
            _errorDialog.Content = errorDialogContent;


            // The error content view model is one shared instance from the locator, so these
            // values overwrite whatever the previous error dialog showed.
            ViewModelLocator.ErrorDialogContentViewModel.Title = title;
            ViewModelLocator.ErrorDialogContentViewModel.Content = content;
            this.ShowMetroDialogAsync(_errorDialog);
        }

        public void ShowGenericDialogue(CustomDialog genericCustomDialog, string confirmationBtnContent, string cancellationBtnContent, string header, string message, CustomCommand confirmationCommand, CustomCommand cancellationCommand)
        {
            this.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
            Core.GenericDialogue genericDialogue = new Core.GenericDialogue();

            ViewModels.GenericDialogueViewModel genericDialogueViewModel = new ViewModels.GenericDialogueViewModel(confirmationCommand, cancellationCommand);
            genericDialogue.DataContext = genericDialogueViewModel;
            genericDialogueViewModel.ConfirmationBtnContent = confirmationBtnContent;
            genericDialogueViewModel.CancellationBtnContent = cancellationBtnContent;
            genericDialogueViewModel.Header = header;
            genericDialogueViewModel.Message = message;

            genericCustomDialog.Content = genericDialogue;
            this.ShowMetroDialogAsync(genericCustomDialog);
        }

        /// <summary>
        /// Selections inside the tabs bubble up here too; only the tab control's own ones switch
        /// the working tab, passing the content page view model held in the tab's Tag.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == sender)
            {
                // SelectedItem must be a TabItem, otherwise the cast throws.
                ViewModelLocator.MainWindowViewModel.UpdateTabDataCommand.Execute(((TabItem)((TabControl)sender).SelectedItem).Tag);
            }
        }

        /// <summary>
        /// The user turns to an existing folder: creation ends, and the folder the list shows as
        /// selected goes to the editor, even if the click picks it again.
        /// </summary>
        private void SmartFolderListView_GotFocus(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.DashboardContentPageViewModel.ResetSFCreationToggleCommand.Execute(null);
            smartFolderListView.GetBindingExpression(DataGrid.SelectedItemProperty).UpdateSource();
        }

        /// <summary>
        /// Works like the smart folder handler: it ends custom variable creation and pushes the
        /// grid's current selection to its bound source.
        /// </summary>
        private void CustomVariablesDataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.DashboardContentPageViewModel.ResetCVCreationToggleCommand.Execute(null);
            customVariablesDataGrid.GetBindingExpression(DataGrid.SelectedItemProperty).UpdateSource();
        }


    }
}
