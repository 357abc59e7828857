/*
 * Lets the admin settings window purge test cases: the purge command copies the rows selected in
 * the To Rainforest grid into a list and passes them to the To Rainforest operator's PurgeFromRF.
 * IsOpen is a flag that raises a change notification when set.
 */
using RainforestExcavator.UI.Helpers;
using System.Windows.Input;
using System.Collections.Generic;
using RainforestExcavator.Core;
using RainforestExcavator.Services.TFS;

namespace RainforestExcavator.UI.ViewModels
{
    public class AdminSettingsWindowViewModel : ViewModelBase
    {
  

        public ICommand PurgeRainforestCommand { get; set; }
        private bool isOpen;
        public AdminSettingsWindowViewModel()
        {
            LoadCommand();
        }
    
        private void LoadCommand()
        {
            PurgeRainforestCommand = new CustomCommand(PurgeRainforest);
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        private void PurgeRainforest(object obj)
        {
            Operator toRFOperator = ViewModelLocator.ToRFContentPageViewModel.Operator;
            List<TestCaseTableData> cases = new List<TestCaseTableData>();
            // SelectedItems is a non-generic list, so each row is cast here; a row of another type
            // throws, and an empty selection passes an empty list on.
            foreach (TestCaseTableData testCaseTableData in ViewModelLocator.MainWindowViewModel.MainWindow.toRainforest.testCaseDataGrid.SelectedItems)
            {
                cases.Add(testCaseTableData);
            }
            toRFOperator.Operations.PurgeFromRF(cases);
       

        }

    }
}
