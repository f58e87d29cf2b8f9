/*
 * Runs the client end to end against the service at MIGRATION_SERVICE_URL and the development
 * storage account. Each test creates its own migration through CreateMigrationAsync, and
 * GetUploadUrlAsync turns that id into a signed upload URL, so no test depends on another's server
 * state. The upload test reads the blob back with storage credentials to compare its bytes, block
 * count and progress events. The last test checks which exception type each refused call ends in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.Huxley.Utilities.RestClient;
using VALNEVIK.MigrationServices.SDK.Clients;
using VALNEVIK.MigrationServices.SDK.Enums;
using VALNEVIK.MigrationServices.SDK.Models;
using Xunit;

namespace VALNEVIK.MigrationServices.SDK.Tests
{
    /// <summary>
    /// The jobs against the stand-ins that stubs/run.sh starts: Azurite and stubs/MigrationService.
    /// </summary>
    public class MigrationJobTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test method, so progress handlers added to this
        /// client do not carry over between tests.
        /// </summary>
        private readonly MigrationServicesClient _client =
            new MigrationServicesClient(Environment.GetEnvironmentVariable("MIGRATION_SERVICE_URL"), "token");

        /// <summary>
        /// All five fields are filled because the service refuses a migration when any of them is
        /// empty, which the last test relies on.
        /// </summary>
        private Task<MigrationResponseModel> CreateMigrationAsync()
        {
            return _client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("api/migrations", new MigrationRequestModel
            {
                SerialNumber = "612345678901",
                FromProduct = "Desktop",
                ToProduct = "Cloud",
                Region = "NO",
                CallingSystem = "Tests"
            });
        }

        private async Task<string> GetUploadUrlAsync(Guid migrationId)
        {
            return (await _client.GetUploadUrlAsync<UploadResponseModel>($"api/migrations/{migrationId}/uploadurl")).UploadUrl;
        }

        [Fact]
        public async Task CreateMigrationRequest_ReturnsMigrationId()
        {
            var migration = await CreateMigrationAsync();

            Assert.NotEqual(Guid.Empty, migration.MigrationId);
        }

        [Fact]
        public async Task GetUploadUrl_ReturnsSignedBlobUrlOfMigration()
        {
            var migrationId = (await CreateMigrationAsync()).MigrationId;

            // The blob is named after the migration id, so the path ends with it, and the
            // signature travels in the query as sig=.
            var uploadUrl = new Uri(await GetUploadUrlAsync(migrationId));

            Assert.EndsWith(migrationId.ToString(), uploadUrl.AbsolutePath);
            Assert.Contains("sig=", uploadUrl.Query);
        }

        [Fact]
        public async Task UploadFile_PutsFileInBlocksWithRisingProgress()
        {
            var uploadUrl = await GetUploadUrlAsync((await CreateMigrationAsync()).MigrationId);
            // The assertions below expect 1 MiB blocks: 2621440 bytes split into 1048576, 1048576
            // and 524288, which gives three blocks and running totals of 1048576, 2097152 and
            // 2621440.
            var content = new byte[2621440];
            // A fixed seed gives the same content on every run, and random bytes make blocks
            // stored in the wrong order show up in the comparison.
            new Random(7).NextBytes(content);
            var filePath = Path.GetTempFileName();
            File.WriteAllBytes(filePath, content);
            var progress = new List<UploadFileProgressEventArgs>();
            // Every event is kept so that the whole sequence can be compared once the upload has
            // finished.
            _client.UploadFileProgress += (sender, e) => progress.Add(e);

            try
            {
                await _client.UploadFileAsync(filePath, uploadUrl, CancellationToken.None);
            }
            finally
            {
                // The temp file is deleted even when the upload throws.
                File.Delete(filePath);
            }

            // GetLeftPart(UriPartial.Path) drops the upload signature, and the blob is read with
            // the development account's own credentials instead.
            var blob = new CloudBlockBlob(new Uri(new Uri(uploadUrl).GetLeftPart(UriPartial.Path)), CloudStorageAccount.DevelopmentStorageAccount.Credentials);
            var stored = new MemoryStream();
            await blob.DownloadToStreamAsync(stored);
            Assert.Equal(content, stored.ToArray());
            // Three listed blocks show that the file went up as separate blocks and not in a
            // single put.
            Assert.Equal(3, (await blob.DownloadBlockListAsync()).Count());
            // UploadedBytes is a running total with one event per block and no event at zero.
            Assert.Equal(new long[] { 1048576, 2097152, 2621440 }, progress.Select(e => e.UploadedBytes));
            Assert.All(progress, e => Assert.Equal(content.Length, e.TotalBytes));
        }

        [Fact]
        public async Task UpdateMigrationStatus_IsAccepted()
        {
            var migrationId = (await CreateMigrationAsync()).MigrationId;

            // The test passes if no exception is thrown, because the call returns nothing to
            // check.
            await _client.UpdateMigrationStatusAsync($"api/migrations/{migrationId}/status",
                new UpdateStatusRequestModel { Status = UploadStatus.Succeeded, BlobName = migrationId.ToString(), FileName = "company.dat" });
        }

        [Fact]
        public async Task RefusedRequests_EndInErrors()
        {
            var unknown = Guid.NewGuid();

            // The service answers 400 here and 404 for the unknown status update, and both end in
            // HttpRequestException, whereas the upload URL call ends in RestClientException with
            // StatusCode 404. The client's calls therefore differ in how they report a refused
            // request.
            await Assert.ThrowsAsync<HttpRequestException>(() =>
                _client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("api/migrations", new MigrationRequestModel()));
            var ex = await Assert.ThrowsAsync<RestClientException>(() => GetUploadUrlAsync(unknown));
            Assert.Equal(404, ex.StatusCode);
            await Assert.ThrowsAsync<HttpRequestException>(() => _client.UpdateMigrationStatusAsync($"api/migrations/{unknown}/status",
                new UpdateStatusRequestModel { Status = UploadStatus.Failed, BlobName = "blob", FileName = "company.dat" }));
        }
    }
}
