using System;

namespace VALNEVIK.Huxley.API.Services.Migration
{
    /// <summary>
    /// Progress of a company file upload: bytes uploaded so far of the file's total bytes.
    /// </summary>
    public class UploadFileProgressEventArgs : EventArgs
    {
        public long TotalBytes { get; set; }

        /// <summary>
        /// Counts all bytes so far, not one block: 1048576, 2097152, 2621440 for the 2.5 MiB test
        /// file.
        /// </summary>
        public long UploadedBytes { get; set; }
    }
}
