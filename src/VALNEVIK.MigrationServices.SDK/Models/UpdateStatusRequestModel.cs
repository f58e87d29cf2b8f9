/*
 * Body of the status update. Status defaults to Unknown when unset, while both names must be
 * non-empty under validation.
 */
using System.ComponentModel.DataAnnotations;
using VALNEVIK.MigrationServices.SDK.Enums;

namespace VALNEVIK.MigrationServices.SDK.Models
{
    public class UpdateStatusRequestModel
    {
        public UploadStatus Status { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string BlobName { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string FileName { get; set; }
    }
}
