/*
 * Checks that the client's service calls throw ArgumentException for an empty or null route, a
 * null request body, an empty file path, a null upload URL or an upload URL without a query
 * string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.MigrationServices.SDK.Clients;
using VALNEVIK.MigrationServices.SDK.Models;
using Xunit;

namespace VALNEVIK.MigrationServices.SDK.Tests
{
    public class ArgumentCheckTests
    {
        /// <summary>
        /// Every call below is expected to fail its argument checks, so no request should reach
        /// this address.
        /// </summary>
        private readonly MigrationServicesClient _client = new MigrationServicesClient("http://localhost", "token");

        [Fact]
        public async Task ServiceCalls_RefuseEmptyRouteOrRequest()
        {
            var request = new MigrationRequestModel();
            // xUnit's ThrowsAsync matches the exact exception type, so the null cases must throw
            // ArgumentException itself, not ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentException>(() => _client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("", request));
            await Assert.ThrowsAsync<ArgumentException>(() => _client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("api/migrations", null));
            await Assert.ThrowsAsync<ArgumentException>(() => _client.GetUploadUrlAsync<UploadResponseModel>(null));
            await Assert.ThrowsAsync<ArgumentException>(() => _client.UpdateMigrationStatusAsync("", new UpdateStatusRequestModel()));
        }

        [Fact]
        public async Task UploadFileAsync_RefusesEmptyValuesAndUrlWithoutQuery()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => _client.UploadFileAsync("", "http://localhost/c/b?sig=1", CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => _client.UploadFileAsync("file", null, CancellationToken.None));
            // This URL differs from the first case's only in lacking the ?sig=1 query, so this
            // case tests the query check alone.
            await Assert.ThrowsAsync<ArgumentException>(() => _client.UploadFileAsync("file", "http://localhost/c/b", CancellationToken.None));
        }
    }
}
