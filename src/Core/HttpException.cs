/*
 * An exception that records the HTTP method, URI and status code of a failed call. Its message is
 * taken from a JSON body's error property when the body can be parsed that way.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;

namespace RainforestExcavator.Core
{
    public class HttpException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }
        public HttpMethod CallType { get; set; }
        public string Uri { get; set; }

        public override string Message { get; }

        public HttpException(HttpMethod type, string uri, HttpStatusCode statusCode, string message = null)
        {
            CallType = type;
            Uri = uri;
            StatusCode = statusCode;

            var errClassType = new { error = string.Empty };

            try
            {
                // {"error":"bad id"} yields "bad id", and valid JSON with no error field yields
                // null. Text that fails to deserialize falls back to the raw message.
                Message = JsonConvert.DeserializeAnonymousType(message, errClassType).error;
            }
            catch
            {
                Message = message;
            }
        }
    }
}
