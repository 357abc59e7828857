/*
 * Sends every request of the service layer. Each request is built from a relative uri, optional
 * headers and an optional string body. MakeRequest blocks on the async calls and returns the
 * response body as text. It throws Core.HttpException for any status other than 200 or 201.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Core;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Net.Http;

    public class HTTP
    {
        private static System.Net.Http.HttpClient _HttpClient;

        public static System.Net.Http.HttpClient HttpClient
        {
            get
            {
                // The client is created on first access and then reused by every later call.
                return _HttpClient ?? (_HttpClient = new System.Net.Http.HttpClient());
            }
        }

        /// <summary>
        /// The API base that every relative uri goes to, read from the RainforestApiBase setting.
        /// </summary>
        public static string BaseAddress = ConfigurationManager.AppSettings["RainforestApiBase"];

        public static string MakeRequest(System.Net.Http.HttpMethod method, string uri, Dictionary<string, string> headers = null, string content = null)
        {
            // The uri argument is relative to BaseAddress.
            HttpRequestMessage message = new HttpRequestMessage(method, BaseAddress + uri);
            HttpResponseMessage response;

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    message.Headers.Add(header.Key, header.Value);
                }
            }

            if (content != null)
            {
                message.Content = new System.Net.Http.StringContent(content);
            }

            // .Result blocks the calling thread until the response arrives.
            response = HttpClient.SendAsync(message).Result;

            // Other success codes, such as 204, also throw here. The exception carries the method,
            // the relative uri, the status and the response body.
            if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Created)
            {
                throw new Core.HttpException(method, uri, response.StatusCode, response.Content.ReadAsStringAsync().Result);
            }

            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
