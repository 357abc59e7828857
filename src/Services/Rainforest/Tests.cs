/*
 * Wraps the remote API's test endpoints: create, delete, list, fetch one, fetch history and
 * update. Each call sends the CLIENT_TOKEN header through HTTP.MakeRequest and deserializes the
 * reply into Test objects or history entries. Listing pages through results with optional tag and
 * folder filters until an empty page arrives. HTTP failures reach callers as Core.HttpException.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System;
    using System.Collections.Generic;
    using System.Web;

    public class Tests
    {
        public static Test Create(string title)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            // A new test gets only a title and an empty start uri. The rest is filled in later
            // through UpdateSingle.
            var json = new Dictionary<string, string>
            {
                { "title", title },
                { "start_uri", "" }
            };

            var content = Parse.Serialize(json);

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Post, Core.URIS.Rainforest.Tests.CreateTest, headers, content);

            return Parse.Deserialize<Test>(response);
        }

        public static void Delete(string rfid)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            HTTP.MakeRequest(System.Net.Http.HttpMethod.Delete, Core.URIS.Rainforest.Tests.DeleteSingleTest.Replace("#", rfid), headers);
        }

        public static List<Test> GetAll(List<string> tagList = null, string smartFolderId = null)
        {
            var allTests = new List<Test>();

            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            // Gives an empty query collection whose ToString produces a URL-encoded query string.
            var parameters = HttpUtility.ParseQueryString(string.Empty);

            // The tag list goes out under the "tags" key as one comma-joined value.
            if (tagList != null)
            {
                parameters.Add("tags", string.Join(",", tagList));
            }

            if (smartFolderId != null)
            {
                parameters.Add("smart_folder_id", smartFolderId);
            }

            int page = 1;
            string response = null;
            do
            {
                // "page" is added for this request and removed after it. Without the removal, the
                // collection would carry every earlier page number as well.
                parameters.Add("page", page.ToString());

                response = HTTP.MakeRequest
                (
                    System.Net.Http.HttpMethod.Get,
                    $"{Core.URIS.Rainforest.Tests.GetAllTests}?{parameters.ToString()}",
                    headers
                );

                allTests.AddRange(Parse.Deserialize<List<Test>>(response));
                page++;
                parameters.Remove("page");

            } while (response != "[]");
            
            return allTests;
        }
        
        public static Test GetSingle(string testCaseId)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Tests.GetSingleTest.Replace("#", testCaseId), headers);

            return Parse.Deserialize<Test>(response);
        }

        /// <summary>
        /// The test's results, one per run and browser.
        /// </summary>
        public static List<HistoryEntry> GetHistory(string testCaseId)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Tests.TestHistory.Replace("#", testCaseId), headers);

            return Parse.Deserialize<List<HistoryEntry>>(response);
        }

        public static Test UpdateSingle(Test test)
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            // Only these fields are sent, so the test's id, variables and extras are not part of
            // the update body.
            var json = new Dictionary<string, object>
            {
                { "title", test.title },
                { "start_uri", test.start_uri },
                { "tags", test.tags },
                { "elements", test.elements },
                { "browsers", test.browsers },
                { "description", test.description }
            };

            var content = Parse.Serialize(json);

            // Updating uses the same per-test uri as fetching, with "#" replaced by the test id.
            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Put, Core.URIS.Rainforest.Tests.GetSingleTest.Replace("#", test.id), headers, content);

            return Parse.Deserialize<Test>(response);
        }
    }
}
