/*
 * Uploads a local file to an Azure block blob addressed by a URI and a shared access signature.
 * UploadFileToBlobInBlocksAsync wraps the whole chunked upload in RetryActionAsync, so a failed
 * attempt starts again from the first block. DoUploadInChunksAsync gets a fresh blob reference
 * from GetBlob on each attempt. It then reads the file in 1 MB pieces, sends each piece as a block
 * with its MD5, raises UploadFileProgress after each block and finally commits the block list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.Huxley.Utilities.Cryptography;
using VALNEVIK.MigrationServices.SDK.Interfaces;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Globalization;

namespace VALNEVIK.MigrationServices.SDK.Clients
{
    public class BlobClient : IBlobClient
    {
        /// <summary>
        /// Size of each block read from the file and sent with PutBlockAsync; GetBlob also sets it
        /// as the library's single-upload threshold.
        /// </summary>
        private const int SingleBlobUploadThresholdInBytes = 1048576; // 1MB
        /// <summary>
        /// Server-side timeout of 8 minutes, applied to every request made through the blob's
        /// service client.
        /// </summary>
        private static readonly TimeSpan BlobRequestTimeout = TimeSpan.FromSeconds(480);


        public async Task UploadFileToBlobInBlocksAsync(string blobUri, string sharedAccessSignature, string filePath,
            CancellationToken cancellationToken)
        {
            // Three retries with 5000 ms between them allow up to four full uploads, and each
            // retry re-reads the file from its start.
            await RetryActionAsync(() => DoUploadInChunksAsync(blobUri, sharedAccessSignature, filePath, cancellationToken), 3, 5000);
        }
        
        public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnUploadFileProgress(UploadFileProgressEventArgs e)
        {
            var handler = UploadFileProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Tries action once, then retries it up to numRetries times with retryTimeout milliseconds
        /// between tries. Trace with 3: each failure sleeps and the counter falls to 2, 1, then 0,
        /// and the fourth failure sees 0 and throws. A final StorageException is wrapped in
        /// CompanyFileMigrationException and other exceptions are rethrown unchanged.
        /// TaskCanceledException is rethrown at once with no retry.
        /// </summary>
        public async Task RetryActionAsync(Func<Task> action, int numRetries, int retryTimeout)
        {
            do
            {
                try
                {
                    await action();
                    break;
                }
                catch (StorageException ex)
                {
                    if (numRetries <= 0)
                    {
                        throw new CompanyFileMigrationException(ex.Message, ex);
                    }
                    Thread.Sleep(retryTimeout);
                }
                catch (TaskCanceledException)
                {
                    throw;
                }
                catch
                {
                    if (numRetries <= 0)
                    {
                        throw;
                    }
                    Thread.Sleep(retryTimeout);
                }
            } while (numRetries-- > 0);
        }

        /// <summary>
        /// Blocks only become part of the blob when PutBlockListAsync commits them in list order. A
        /// 2,621,440-byte file gives three blocks of 1,048,576, 1,048,576 and 524,288 bytes. An
        /// empty file skips the loop, and an empty list is committed.
        /// </summary>
        private async Task DoUploadInChunksAsync(string blobUri, string sharedAccessSignature, string filePath, CancellationToken cancellationToken)
        {
            var blob = GetBlob(blobUri, sharedAccessSignature);

            // Get blob size.
            var fileSize = new FileInfo(filePath).Length;

            // Create a block list to keep track of the blocks that make up the blob.
            using (var stream = File.OpenRead(filePath))
            {
                var blockIDs = new List<string>();
                var blockNumber = 0;
                var bytesRead = 0;

                // Upload all blocks.
                var bytesLeft = fileSize;
                // One buffer is reused for every block, and the MemoryStream below wraps it, so
                // each block's upload is awaited before the next Read overwrites it.
                var bytes = new byte[SingleBlobUploadThresholdInBytes];

                // Cancellation is checked only between blocks; once it is requested the loop ends,
                // and the IDs gathered so far still go to PutBlockListAsync with the same token.
                while (bytesLeft > 0 && !cancellationToken.IsCancellationRequested)
                {
                    blockNumber++;
                    // Block IDs within a blob must all have one length, so the number is padded to
                    // 32 digits before Base64 encoding: block 1 becomes 31 zeros then 1. Ascending
                    // numbers also keep blockIDs in file order.
                    var blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockNumber.ToString(CultureInfo.InvariantCulture).PadLeft(32, '0')));
                    blockIDs.Add(blockId);
                    
                    // Read part of the stream and put it into bytes
                    var noOfBytesReadFromStream = stream.Read(bytes, 0, SingleBlobUploadThresholdInBytes);

                    // The Base64 MD5 of just this block is sent with PutBlockAsync so the service
                    // can check the block's content.
                    var md5String = Convert.ToBase64String(CryptographyHelper.GetMd5Hash(bytes, 0, noOfBytesReadFromStream));
                    
                    using (var ms = new MemoryStream(bytes, 0, noOfBytesReadFromStream))
                    {
                        await blob.PutBlockAsync(blockId, ms, md5String, cancellationToken);
                    }

                    bytesRead += noOfBytesReadFromStream;
                    // UploadedBytes is a running total. In the three-block example, handlers see
                    // 1,048,576, 2,097,152 and 2,621,440 against a TotalBytes of 2,621,440.
                    OnUploadFileProgress(new UploadFileProgressEventArgs { TotalBytes = fileSize, UploadedBytes = bytesRead });
                    bytesLeft -= noOfBytesReadFromStream;
                }

                await blob.PutBlockListAsync(blockIDs, cancellationToken);
            }
        }

        /// <summary>
        /// Builds a block-blob reference authenticated only by the shared access signature. A blank
        /// or whitespace-only argument throws ArgumentNullException before any URI is parsed.
        /// </summary>
        private static CloudBlockBlob GetBlob(string blobUri, string sharedAccessSignature)
        {
            if (string.IsNullOrWhiteSpace(blobUri))
            {
                throw new ArgumentNullException("blobUri");
            }
            if (string.IsNullOrWhiteSpace(sharedAccessSignature))
            {
                throw new ArgumentNullException("sharedAccessSignature");
            }

            var storageCredentials = new StorageCredentials(sharedAccessSignature);
            var blob = new CloudBlockBlob(new Uri(blobUri), storageCredentials);

            blob.ServiceClient.DefaultRequestOptions.SingleBlobUploadThresholdInBytes = SingleBlobUploadThresholdInBytes;
            blob.ServiceClient.DefaultRequestOptions.ServerTimeout = BlobRequestTimeout;

            // For a loopback host the service client is limited to one parallel operation thread.
            if (new Uri(blobUri).IsLoopback)
            {
                blob.ServiceClient.DefaultRequestOptions.ParallelOperationThreadCount = 1;
            }

            return blob;
        }
    }
}
