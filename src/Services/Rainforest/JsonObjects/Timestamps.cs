/*
 * Holds a run's timestamps for complete, in progress, validating and created, each kept as a
 * string.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    public class Timestamps
    {
        public string complete { get; set; }
        public string in_progress { get; set; }
        public string validating { get; set; }
        public string created_at { get; set; }
    }
}
