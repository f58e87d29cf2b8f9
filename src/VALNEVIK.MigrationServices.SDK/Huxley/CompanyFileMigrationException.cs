using System;

namespace VALNEVIK.Huxley.API.Services.Migration
{
    /// <summary>
    /// Thrown when the company file can not be moved to the cloud storage.
    /// </summary>
    public class CompanyFileMigrationException : Exception
    {
        /// <summary>
        /// Keeps the underlying failure as InnerException, where the retry tests look for it.
        /// </summary>
        public CompanyFileMigrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
