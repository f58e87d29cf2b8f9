/*
 * Base for REST clients that share one HttpClient, whose BaseAddress is the service address and
 * whose every request carries the caller's token in a Token header. Dispose releases that
 * HttpClient, so a derived client cannot send requests afterwards.
 */
using System;
using System.Net;
using System.Net.Http;
using VALNEVIK.Huxley.Utilities.RestClient;

namespace VALNEVIK.MigrationServices.SDK.Clients
{
    public abstract class ClientBase : IDisposable
    {
        private const string TokenHeaderName = "Token";

        private readonly string _serviceBaseAddress;

        protected ClientBase(string serviceBaseAddress, string token)
        {
            _serviceBaseAddress = serviceBaseAddress;

            HttpClient = new HttpClient { BaseAddress = new Uri(serviceBaseAddress) };
            SetupToken(token);
        }

        public HttpClient HttpClient { get; private set; }

        protected string ServiceBaseAddress
        {
            get { return _serviceBaseAddress; }
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }

        private void SetupToken(string token)
        {
            if (HttpClient == null)
            {
                throw new ApplicationException("Can not add Token to null Http client");
            }
            HttpClient.DefaultRequestHeaders.Add(TokenHeaderName, token);
        }

        /// <summary>
        /// Builds the exception but does not throw it; the caller throws it, and the status code is
        /// passed as an int.
        /// </summary>
        protected RestClientException HandleErrorException(HttpStatusCode statusCode, string reason, string content )
        {
            return new RestClientException(content, (int) statusCode, reason);
        }
    }
}
