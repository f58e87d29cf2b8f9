using System;

namespace VALNEVIK.Huxley.Utilities.RestClient
{
    /// <summary>
    /// A non-success answer of a REST service: its content, status code and reason.
    /// </summary>
    public class RestClientException : Exception
    {
        /// <summary>
        /// The content becomes Message; statusCode is the HTTP code, such as 404 for an unknown
        /// migration.
        /// </summary>
        public RestClientException(string content, int statusCode, string reason) : base(content)
        {
            StatusCode = statusCode;
            Reason = reason;
        }

        public int StatusCode { get; private set; }

        public string Reason { get; private set; }
    }
}
