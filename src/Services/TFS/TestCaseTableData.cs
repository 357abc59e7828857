namespace RainforestExcavator.Services.TFS
{
    /// <summary>
    /// One row of the test case grid: a TFS test case and what Rainforest holds of it.
    /// </summary>
    public class TestCaseTableData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The Rainforest test id, "" when the case has none.
        /// </summary>
        public string RFID { get; set; } = "";
        /// <summary>
        /// The suite's latest verdict for the case, "" when it has none.
        /// </summary>
        public string Result { get; set; } = "";
        public bool HasDataSeed { get; set; }
        public int StepCount { get; set; }
        public int BrowserCount { get; set; }
    }
}
