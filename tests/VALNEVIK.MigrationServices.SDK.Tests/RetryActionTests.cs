/*
 * Tests RetryActionAsync with actions that count their calls: a StorageException that keeps coming
 * is tried three times with 2 as second argument and then wrapped in
 * CompanyFileMigrationException. A TaskCanceledException passes through after one call, and one
 * failure followed by success stops at the second call.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.MigrationServices.SDK.Clients;
using Xunit;

namespace VALNEVIK.MigrationServices.SDK.Tests
{
    public class RetryActionTests
    {
        private readonly BlobClient _blobClient = new BlobClient();
        /// <summary>
        /// xUnit makes a fresh instance for each test, so the count starts at zero every time.
        /// </summary>
        private int _calls;

        [Fact]
        public async Task StorageFailureOutlastingRetries_EndsAsCompanyFileMigrationException()
        {
            var failure = new StorageException("storage down");

            var ex = await Assert.ThrowsAsync<CompanyFileMigrationException>(() => _blobClient.RetryActionAsync(() => { _calls++; throw failure; }, 2, 0));

            // Same checks that the inner exception is the very object the action threw.
            Assert.Same(failure, ex.InnerException);
            Assert.Equal(3, _calls);
        }

        [Fact]
        public async Task Cancellation_IsRethrownAtOnce()
        {
            await Assert.ThrowsAsync<TaskCanceledException>(() => _blobClient.RetryActionAsync(() => { _calls++; throw new TaskCanceledException(); }, 2, 0));

            Assert.Equal(1, _calls);
        }

        [Fact]
        public async Task FailureThenSuccess_RunsTwice()
        {
            await _blobClient.RetryActionAsync(() => ++_calls == 1 ? throw new StorageException("once") : Task.CompletedTask, 2, 0);

            Assert.Equal(2, _calls);
        }
    }
}
