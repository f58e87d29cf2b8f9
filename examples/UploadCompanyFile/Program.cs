/*
 * Runs one company file migration from the command line: it creates a migration, asks for an
 * upload URL for it, uploads the file to that URL while printing progress, then reports success
 * with the blob and file names. Each step uses the id or URL that the step before it returned, so
 * the calls must stay in this order. The exit code is 0 once every step finishes and 1 on any
 * exception, including too few arguments.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.MigrationServices.SDK.Clients;
using VALNEVIK.MigrationServices.SDK.Enums;
using VALNEVIK.MigrationServices.SDK.Models;

namespace UploadCompanyFile
{
    /// <summary>
    /// Moves a company file into the cloud: UploadCompanyFile SERVICE_BASE_ADDRESS TOKEN FILE_PATH
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            try
            {
                // args[0] is the service base address and args[1] the token; the client is
                // disposed when the block ends, after the status update.
                using (var client = new MigrationServicesClient(args[0], args[1]))
                {
                    var migration = await client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("api/migrations",
                        new MigrationRequestModel { SerialNumber = "612345678901", FromProduct = "Desktop", ToProduct = "Cloud", Region = "NO", CallingSystem = "UploadCompanyFile" });
                    Console.WriteLine($"Migration {migration.MigrationId}");

                    var upload = await client.GetUploadUrlAsync<UploadResponseModel>($"api/migrations/{migration.MigrationId}/uploadurl");
                    // The handler is attached before UploadFileAsync so that every progress event
                    // raised during the upload is printed.
                    client.UploadFileProgress += (sender, e) => Console.WriteLine($"Uploaded {e.UploadedBytes} of {e.TotalBytes} bytes");
                    await client.UploadFileAsync(args[2], upload.UploadUrl, CancellationToken.None);

                    // BlobName is the last path segment of the upload URL, and AbsolutePath leaves
                    // out the query, so the signature is not part of the name; a URL ending in
                    // /migrations/<id>?...sig=... gives the migration id.
                    var status = new UpdateStatusRequestModel
                    {
                        Status = UploadStatus.Succeeded,
                        BlobName = Path.GetFileName(new Uri(upload.UploadUrl).AbsolutePath),
                        FileName = Path.GetFileName(args[2])
                    };
                    await client.UpdateMigrationStatusAsync($"api/migrations/{migration.MigrationId}/status", status);
                    Console.WriteLine($"Done: {status.Status}");
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a missing argument, which throws
                // IndexOutOfRangeException from args; a migration that was already created then
                // gets no status update.
                Console.Error.WriteLine($"Error: {ex.Message}");
                return 1;
            }
        }
    }
}
