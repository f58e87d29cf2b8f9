/*
 * Client for the migration service's REST API and for uploading a company file to blob storage.
 * The REST calls create a migration request, fetch an upload URL and update the migration status,
 * each building an absolute URI from ServiceBaseAddress and a route and sending it through the
 * token-bearing HttpClient from ClientBase. UploadFileAsync splits a signed upload URL into blob
 * address and signature and hands them to an IBlobClient. That blob client is either created
 * lazily or supplied by the caller, and it also raises the progress event exposed here.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.MigrationServices.SDK.Interfaces;
using VALNEVIK.MigrationServices.SDK.Models;
using VALNEVIK.MigrationServices.SDK.Factories;

namespace VALNEVIK.MigrationServices.SDK.Clients
{
    public class MigrationServicesClient : ClientBase, IMigrationServicesClient
    {
        /// <summary>
        /// The default blob client is built only when first used; the three-argument constructor
        /// replaces it with one that wraps the given instance.
        /// </summary>
        private readonly Lazy<IBlobClient> _blobClient = new Lazy<IBlobClient>(() => new BlobClient());

        public MigrationServicesClient(string serviceBaseAddress, string token) : base(serviceBaseAddress, token)
        {            
        }

        public MigrationServicesClient(string serviceBaseAddress, string token, IBlobClient blobClient)
            : base(serviceBaseAddress, token)
        {
            _blobClient = new Lazy<IBlobClient>(() => blobClient);
        }

        /// <summary>
        /// Uploads company file to Cloud Storage Service.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="uploadUrl"></param>
        /// <param name="cancellationToken"></param>
        public async Task UploadFileAsync(
            string filePath,
            string uploadUrl,
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(uploadUrl) || string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Upload url or file path can not be null or empty");
            }

            // The upload URL's query string becomes the shared access signature and the rest of
            // the URL becomes the blob URI.
            await _blobClient.Value.UploadFileToBlobInBlocksAsync(GetBlobUrl(uploadUrl), GetSharedAccessSignature(uploadUrl), filePath, cancellationToken);
        }
        
        /// <summary>
        /// Handlers are attached directly to the blob client's event. Adding one therefore creates
        /// the lazy default client if needed, and the handler sees every upload made through that
        /// blob client.
        /// </summary>
        public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress
        {
            add { _blobClient.Value.UploadFileProgress += value; }
            remove { _blobClient.Value.UploadFileProgress -= value; }
        }

        #region Calls to Migration Service Api to prepare the upload place in cloud
        /// <summary>
        /// Calls Migration Service API to create Migration Request and status
        /// </summary>
        /// <param name="route"></param>
        /// <param name="request"></param>
        /// <returns>Object containing Migration id</returns>
        public async Task<TResponse> CreateMigrationRequestAsync<TRequest, TResponse>(string route, TRequest request) where TRequest : MigrationRequestModel
        {
            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentException("route can not be null or empty.");
            }

            if (request == null)
            {
                throw new ArgumentException("request class can not be null.");
            }

            // UriFactory joins base and route with one slash, so a base ending in /api/ and a
            // route of /migrations give .../api/migrations.
            var uri = UriFactory.BuildUri(ServiceBaseAddress, route);

            var response = await HttpClient.PostAsJsonAsync(uri.OriginalString, request);
            // A non-success status throws HttpRequestException here without reading the error
            // body, unlike GetUploadUrlAsync.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<TResponse>();
        }
        

        /// <summary>
        /// Calls Migration Service API to get upload url
        /// </summary>
        /// <param name="route"></param>
        /// <returns>Object containing uploadUrl to use when uploading to</returns>
        public async Task<TResponse> GetUploadUrlAsync<TResponse>(string route) where TResponse : UploadResponseModel
        {
            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentException("route can not be null or empty.");
            }

            var uri = UriFactory.BuildUri(ServiceBaseAddress, route);

            var response = await HttpClient.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsAsync<TResponse>();
            }
            // On failure the body is read and passed as both the message and the reason of the
            // RestClientException, together with the status code.
            var content = await response.Content.ReadAsStringAsync();
            throw HandleErrorException(response.StatusCode, content, content);
        }

        /// <summary>
        /// Updates status of the migration request by route
        /// </summary>
        /// <param name="route"></param>
        /// <param name="request"></param>
        public async Task UpdateMigrationStatusAsync<TRequest>(string route, TRequest request) where TRequest : UpdateStatusRequestModel
        {
            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentException("Route can not be null or empty.");
            }

            var uri = UriFactory.BuildUri(ServiceBaseAddress, route);

            // The request is sent as JSON with PUT. Success returns nothing, and a non-success
            // status throws HttpRequestException.
            var response = await HttpClient.PutAsJsonAsync(uri.OriginalString, request);
            response.EnsureSuccessStatusCode();
        }
        #endregion

        /// <summary>
        /// Returns the query part of the upload URL including its leading '?'; for a query of
        /// ?sv=1&amp;sig=x the result is ?sv=1&amp;sig=x. A URL without a query throws, because the
        /// blob client would then have no credentials.
        /// </summary>
        protected string GetSharedAccessSignature(string uploadUrl)
        {
            if (string.IsNullOrEmpty(uploadUrl))
            {
                throw new ArgumentException("Upload URL can not be null");
            }

            var uri = new Uri(uploadUrl);
            var sharedAccessSignature = uri.Query;
            if (string.IsNullOrEmpty(sharedAccessSignature))
            {
                throw new ArgumentException("Internal error. The shared access key can not be null.");
            }

            return sharedAccessSignature;
        }

        /// <summary>
        /// Keeps scheme, authority (host and any port) and path, dropping query and fragment, so
        /// the blob is addressed without its signature. A relative or malformed URL makes the Uri
        /// constructor throw.
        /// </summary>
        protected string GetBlobUrl(string uploadUrl)
        {
            if (string.IsNullOrEmpty(uploadUrl))
            {
                throw new ArgumentException("Upload URL can not be null");
            }

            var uri = new Uri(uploadUrl);
            var blobUrl = $"{uri.Scheme}://{uri.Authority}{uri.LocalPath}";
            if (string.IsNullOrEmpty(blobUrl))
            {
                throw new ArgumentException("Internal error. The blob URL can not be null.");
            }

            return blobUrl;
        }
    }
}
