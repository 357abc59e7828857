/*
 * Loads the runs page and, on each test-case grid selection change, runs the locator's runs view
 * model update-selection command with no parameter.
 */
using System.Windows.Controls;

namespace RainforestExcavator.Core
{
    public partial class RunsPage : Page
    {
        public RunsPage()
        {
            InitializeComponent();
        }

        private void TestCaseDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModelLocator.RunsContentPageViewModel.UpdateSelectionCommand.Execute(null);
        }
    }
}
