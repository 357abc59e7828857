using System;
using System.IO;
using System.Net.Http;
using RainforestApi;
using RainforestExcavator.Services.Rainforest;
using TeamFoundationStandIn;

namespace RainforestExcavator.Tests
{
    /// <summary>
    /// A fresh Rainforest stand-in and a fresh copy of the sample TFS collection for one test
    /// class, with the program pointed at both and signed in. Classes that use it share the
    /// collection "StandIns", so they never run at the same time.
    /// </summary>
    public class StandIns : IDisposable
    {
        public const string RainforestToken = "rf-sample-token";
        public const string AdminToken = "tfs-ann-token";

        public RainforestApiServer Rainforest { get; }

        public StandIns()
        {
            Rainforest = new RainforestApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rainforest.json"));
            HTTP.BaseAddress = Rainforest.BaseAddress;
            Session.ReplaceRFToken(RainforestToken);

            var collectionFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "collection.json"), collectionFile);
            Session.CollectionAddress = new Uri(collectionFile).AbsoluteUri;
            Session.VSTSConnect(AdminToken);
        }

        /// <summary>
        /// The TFS stand-in's collection, to change a work item as someone in TFS would.
        /// </summary>
        public CollectionData Tfs => CollectionData.Open(new Uri(Session.CollectionAddress));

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
