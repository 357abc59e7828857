/*
 * Holds chart data: DataVisualsViewModel exposes a pie series collection and a selection cost
 * shown as a percent of the runs page's available steps, reset to zero on each login message.
 * DataGenerator counts test cases by result and turns the counts into one pie slice per result.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using RainforestExcavator.Services.TFS;
using RainforestExcavator.UI.Messenger;
using System.Collections.Generic;

namespace RainforestExcavator.UI.ViewModels
{
    public class DataVisualsViewModel : ViewModelBase
    {
        private SeriesCollection seriesCollection = null;
        private int selectionCostPercent;
        public DataVisualsViewModel()
        {
            Messenger.Messenger.Default.Register<string>(this, OnUpdateListMessageReceived, "LoginSuccessful");
        }

        public void OnUpdateListMessageReceived(string input)
        {
            SelectionCostPercent = 0;
        }

        public SeriesCollection SeriesCollection
        {
            get
            {
                return seriesCollection;
            }
            set
            {
                seriesCollection = value;
                RaisePropertyChanged(nameof(SeriesCollection));
            }
        }
        public int SelectionCostPercent
        {
            get
            {
                return selectionCostPercent;
            }
            set
            {
                // Stores a percent, not the value passed in, using integer division: 37 with 120
                // available steps gives 3700 / 120 = 30. Zero available steps yields 0 instead of
                // dividing by zero.
                selectionCostPercent  = (ViewModelLocator.RunsContentPageViewModel.AvailableSteps == 0) ? 0 : (value * 100) / ViewModelLocator.RunsContentPageViewModel.AvailableSteps;
                RaisePropertyChanged(nameof(SelectionCostPercent));

            }
        }
    }

    public class DataGenerator
    {
        /// <summary>
        /// Lives as long as the generator, so repeated GetData calls add to the same counts.
        /// </summary>
        Dictionary<string, int> verdictByTestSuite = new Dictionary<string, int>(); // build the dictionary

        public void GetData(List<TestCaseTableData> testCases)
        {
            foreach (TestCaseTableData testCase in testCases)
            {
                // Rewrites blank results on the caller's own objects, so they count as No Verdict;
                // Result must not be null. Example: Passed, blank, Passed gives Passed 2 and No
                // Verdict 1.
                if (testCase.Result.Equals(""))
                {
                    testCase.Result = "No Verdict";
                }

                if (!verdictByTestSuite.ContainsKey(testCase.Result))
                {
                    verdictByTestSuite.Add(testCase.Result, 1);
                }
                else
                {
                    verdictByTestSuite[testCase.Result]++;
                }
            }
        }

        public SeriesCollection PieChartData()
        {
            SeriesCollection seriesCollection = new SeriesCollection();

            foreach (KeyValuePair<string, int> keyValuePair in verdictByTestSuite)
            {
                // Each distinct result becomes a labelled slice whose single value is its count.
                PieSeries pieSeries = new PieSeries
                {
                    Title = keyValuePair.Key,
                    Values = new ChartValues<ObservableValue> { new ObservableValue(keyValuePair.Value) },
                    DataLabels = true
                };

                seriesCollection.Add(pieSeries);
            }

            return seriesCollection;
        }
    }
}
