namespace RainforestExcavator.UI.ViewModels
{
    using System.IO;
    using System.Windows.Input;
    using Core;
    using Helpers;
    using MahApps.Metro.Controls.Dialogs;

    /// <summary>
    ///     View model class holding functionality for top MainWindowViewModel
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        public MainWindow MainWindow;

        public TaskManager TaskManager;

        #region Properties

        private bool isPaneOpen;
        private bool isAdmin;
        public ICommand UpdateTabDataCommand { get; set; }
        public ICommand OpenAdminPanelCommand { get; set; }

        #endregion

        /// <summary>
        ///     Constructor for MainWindowViewModel
        /// </summary>
        public MainWindowViewModel()
        {
            // TaskManager is created before anything else, because SpinnerOn reads its
            // running-task state.
            TaskManager = new TaskManager(this);
            IsPaneOpen = true;

            var outDirInfo = new DirectoryInfo(Filepaths.OutDir);
            // Creates the output and upload folders at startup so later file writes do not fail on
            // a missing path.
            if (!outDirInfo.Exists)
            {
                Directory.CreateDirectory(Filepaths.OutDir);
            }
            var uploadDirInfo = new DirectoryInfo(Filepaths.UploadDir);
            if (!uploadDirInfo.Exists)
            {
                Directory.CreateDirectory(Filepaths.UploadDir);
            }

            LoadCommand();
            
            
        }

        /// <summary>
        ///     Function to load all the commands into commands objects
        /// </summary>
        private void LoadCommand()
        {
            UpdateTabDataCommand = new CustomCommand(UpdateTabData);
            OpenAdminPanelCommand = new CustomCommand(OpenAdminPanel);
        }

        /// <summary>
        ///     (Admin Property) Determine if the menu to open in admin panel
        /// </summary>
        public bool IsAdmin
        {
            get => isAdmin;
            set
            {
                isAdmin = value;
                RaisePropertyChanged("IsAdmin");
            }
        }

        public bool SpinnerOn
        {
            get => TaskManager.HasRunningTasks;
            // The value passed in is ignored; setting this property only raises a notification so
            // the view reads TaskManager again.
            set => RaisePropertyChanged("SpinnerOn");
        }

        /// <summary>
        ///     Admin setting to open the login pane
        /// </summary>
        public bool IsPaneOpen
        {
            get => isPaneOpen;
            set
            {
                isPaneOpen = value;
                RaisePropertyChanged("IsPaneOpen");
            }
        }

        /// <summary>
        /// Open state of admin panel
        /// </summary>
        public bool IsAdminOpen
        {
            // The open state is stored in the admin settings view model, not here.
            get => ViewModelLocator.AdminSettingsWindowViewModel.IsOpen;
            set {
                ViewModelLocator.AdminSettingsWindowViewModel.IsOpen = value;
                RaisePropertyChanged("IsAdminOpen");
            }
                
        }
        /// <summary>
        ///     Function to swap tabs
        /// </summary>
        /// <param name="obj"></param>
        private void UpdateTabData(object obj)
        {
            // The command parameter must be a ContentPageViewModel; any other type throws
            // InvalidCastException.
            Session.workingTab = (ContentPageViewModel) obj;
            ViewModelLocator.RFRunPanelViewModel.InSecurityGroup = Session.RainforestSecurityMember;
        }

        /// <summary>
        ///     Function to open Windows Admin Panel
        /// </summary>
        /// <param name="obj"></param>
        private void OpenAdminPanel(object obj)
        {
            if (IsAdminOpen)
            {
                
                 // The window is hidden rather than closed, so it can be shown again later.
                 ViewModelLocator.MainWindowViewModel.MainWindow.AdminSettingsWindow.Hide();
                IsAdminOpen = false;

            }
            else
            {
                ViewModelLocator.MainWindowViewModel.MainWindow.AdminSettingsWindow.Show();
                IsAdminOpen = true;
            }
        }
    }
}
