/*
 * Abstraction of the chunked blob upload and its progress event, which lets
 * MigrationServicesClient take a substitute for BlobClient through its constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.Huxley.API.Services.Migration;

namespace VALNEVIK.MigrationServices.SDK.Interfaces
{
    public interface IBlobClient
    {
        Task UploadFileToBlobInBlocksAsync(
            string blobUri,
            string sharedAccessSignature,
            string filePath,
            CancellationToken cancellationToken);

        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;
    }
}
