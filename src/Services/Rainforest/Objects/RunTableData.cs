/*
 * Holds a run's id, state, result and total test count as strings, with its creation time as a
 * DateTime.
 */
namespace RainforestExcavator.Services.Rainforest.Objects
{
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System;

    public class RunTableData
    {
        public string Id { get; set; }
        public string State { get; set; }
        public string Result { get; set; }
        public string TotalTests { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
