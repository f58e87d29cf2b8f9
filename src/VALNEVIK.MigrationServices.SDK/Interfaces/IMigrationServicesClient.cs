/*
 * Contract for the migration client. It covers an upload of a local file to a URL that carries its
 * own signature, a progress event, and three generic REST calls whose type parameters are
 * constrained to the SDK models.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.MigrationServices.SDK.Models;

namespace VALNEVIK.MigrationServices.SDK.Interfaces
{
    public interface IMigrationServicesClient
    {
        /// <summary>
        /// Uploads company file to Cloud Storage Service.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="uploadUrl"></param>
        /// <param name="cancellationToken"></param>
        Task UploadFileAsync(
            string filePath,
            string uploadUrl,
            CancellationToken cancellationToken);

        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        #region Calls to Migration Service Api
        /// <summary>
        /// TResponse is unconstrained, so any type the response JSON can be read into works, such
        /// as MigrationResponseModel.
        /// </summary>
        Task<TResponse> CreateMigrationRequestAsync<TRequest, TResponse>(string route, TRequest request) where TRequest : MigrationRequestModel;
        Task<TResponse> GetUploadUrlAsync<TResponse>(string route) where TResponse : UploadResponseModel;
        Task UpdateMigrationStatusAsync<TRequest>(string route, TRequest request) where TRequest : UpdateStatusRequestModel;
        #endregion
    }
}
