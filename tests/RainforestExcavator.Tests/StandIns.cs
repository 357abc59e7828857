using System;
using System.IO;
using System.Net.Http;
using RainforestApi;
using RainforestExcavator.Services.Rainforest;

namespace RainforestExcavator.Tests
{
    /// <summary>
    /// A fresh Rainforest stand-in for one test class, with the program pointed at it. Classes
    /// that use it share the collection "StandIns", so they never run at the same time.
    /// </summary>
    public class StandIns : IDisposable
    {
        public const string RainforestToken = "rf-sample-token";

        public RainforestApiServer Rainforest { get; }

        public StandIns()
        {
            Rainforest = new RainforestApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rainforest.json"));
            HTTP.BaseAddress = Rainforest.BaseAddress;
            Session.ReplaceRFToken(RainforestToken);
        }

        /// <summary>
        /// Finishes a run through the stand-in's control path, e.g. {"4": "passed"}.
        /// </summary>
        public void CompleteRun(string runId, string results)
        {
            var address = Rainforest.BaseAddress.Replace("/api/", $"/control/runs/{runId}/complete");
            HTTP.HttpClient.PostAsync(address, new StringContent(results)).Result.EnsureSuccessStatusCode();
        }

        public void Dispose() => Rainforest.Dispose();
    }
}
