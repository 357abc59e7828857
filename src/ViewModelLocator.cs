/*
 * Holds one shared instance of each view model in static fields, created when the class is first
 * used and exposed through read-only static properties. Several view models receive a content page
 * view model in their constructor. This lets the Runs and ToRainforest pages share state with
 * their test explorers, run panel and run controller instead of each owning a copy.
 */
using RainforestExcavator.UI.ViewModels;

namespace RainforestExcavator
{
    public class ViewModelLocator
    {
        private static MainWindowViewModel mainWindowViewModel = new MainWindowViewModel();
        public static MainWindowViewModel MainWindowViewModel => mainWindowViewModel;


        private static SignInViewModel signInViewModel = new SignInViewModel();
        public static SignInViewModel SignInViewModel => signInViewModel;


        /// <summary>
        /// Each page view model is built with a fixed page key; the Runs and ToRainforest instances
        /// are passed into view models declared below, so these lines must stay above them.
        /// </summary>
        private static ContentPageViewModel toRFContentPageViewModel = new ContentPageViewModel("ToRainforest");
        private static ContentPageViewModel runsContentPageViewModel = new ContentPageViewModel("Runs");
        private static ContentPageViewModel dashboardContentPageViewModel = new ContentPageViewModel("Dashboard");
        private static AdminSettingsWindowViewModel adminSettingsWindowViewModel = new AdminSettingsWindowViewModel();

        /// <summary>
        /// Static initializers run in textual order, so these properties already return the page
        /// instances built above; moving these lines before them would pass null instead.
        /// </summary>
        private static TestExplorerViewModel runsTestExplorerViewModel = new TestExplorerViewModel(RunsContentPageViewModel);
        private static TestExplorerViewModel toRFTestExplorerViewModel = new TestExplorerViewModel(ToRFContentPageViewModel);
        private static RFRunPanelViewModel rfRunPanelViewModel = new RFRunPanelViewModel(RunsContentPageViewModel);

        /// <summary>
        /// Only the ToRainforest page gets a run controller, and it is built with the
        /// update-browser toggle shown.
        /// </summary>
        private static RunControllerViewModel toRFRunControllerViewModel = new RunControllerViewModel(toRFContentPageViewModel, showUpdateBrowserToggle: true);

        private static DataVisualsViewModel runsDataVisualsViewModel = new DataVisualsViewModel();
        private static ErrorDialogContentViewModel errorDialogContentViewModel = new ErrorDialogContentViewModel();

        public static ErrorDialogContentViewModel ErrorDialogContentViewModel => errorDialogContentViewModel;

        public static RunControllerViewModel ToRFRunControllerViewModel => toRFRunControllerViewModel;
        public static TestExplorerViewModel ToRFTestExplorerViewModel => toRFTestExplorerViewModel;
        public static ContentPageViewModel ToRFContentPageViewModel => toRFContentPageViewModel;

        public static ContentPageViewModel DashboardContentPageViewModel => dashboardContentPageViewModel;
        public static AdminSettingsWindowViewModel AdminSettingsWindowViewModel => adminSettingsWindowViewModel;

        public static ContentPageViewModel RunsContentPageViewModel => runsContentPageViewModel;
        public static TestExplorerViewModel RunsTestExplorerViewModel => runsTestExplorerViewModel;
        public static RFRunPanelViewModel RFRunPanelViewModel => rfRunPanelViewModel;

        public static DataVisualsViewModel RunsDataVisualsViewModel => runsDataVisualsViewModel;
    }
}
