namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    /// <summary>
    /// One result of a test in a run, on one browser.
    /// </summary>
    public class HistoryEntry
    {
        public int run_id { get; set; }
        public string browser { get; set; }
        public string result { get; set; }
    }
}
