/*
 * Wraps the remote API's run endpoints to abort, start, list and fetch runs. Each call sends the
 * CLIENT_TOKEN header through HTTP.MakeRequest and deserializes the reply into RunInfo. Only
 * Create turns an HTTP failure into a ServiceException.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Core;
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Runs
    {
        public static bool Abort(string runId)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            // A failed abort throws HttpException from MakeRequest, so the method only ever
            // returns true.
            HTTP.MakeRequest(System.Net.Http.HttpMethod.Delete, Core.URIS.Rainforest.Runs.AbortRun.Replace("#", runId), headers);

            return true;
        }

        public static RunInfo Create(string smartFolderId, List<string> rfTestIds, List<string> browsers, string description)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var parameters = new Dictionary<string, string>();

            // When browsers is null, the key is left out of the body.
            if (browsers != null)
            {
                parameters.Add("browsers", string.Join(",", browsers));
            }

            parameters.Add("smart_folder_id", smartFolderId);
            // Test ids are comma-joined into one string. For example, ["1","2"] is sent as "1,2".
            parameters.Add("tests", string.Join(",", rfTestIds));
            parameters.Add("description", description);

            var content = Parse.Serialize(parameters);

            try
            {
                var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Post, Core.URIS.Rainforest.Runs.CreateRun, headers, content);
                return Parse.Deserialize<RunInfo>(response);
            }
            catch (RainforestExcavator.Core.HttpException ex)
            {
                // Any HTTP failure on start becomes Error.FailedRunStart, carrying the server's
                // message.
                throw new ServiceException(Error.FailedRunStart, null, ex.Message);
            }
        }

        public static List<RunInfo> GetMultiple(int pageSize, int numPages)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            List<RunInfo> infos = new List<RunInfo>();
            string response = "";

            // Always requests exactly numPages pages, even if some come back empty. For example,
            // pageSize 50 and numPages 2 mean two requests and up to 100 runs.
            for (int page = 1; page <= numPages; page++)
            {
                response = HTTP.MakeRequest
                (
                    System.Net.Http.HttpMethod.Get,
                    $"{Core.URIS.Rainforest.Runs.GetAllRuns}?page={page}&page_size={pageSize}",
                    headers
                );

                infos.AddRange(Parse.Deserialize<List<RunInfo>>(response));
            }

            return infos;
        }
        
        public static RunInfo GetSingle(string runId)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Runs.GetSingleRun.Replace("#", runId), headers);

            return Parse.Deserialize<RunInfo>(response);
        }
    }
}
