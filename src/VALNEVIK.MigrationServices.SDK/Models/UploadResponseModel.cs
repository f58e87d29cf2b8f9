/*
 * Response carrying the signed upload URL that is later passed to UploadFileAsync.
 */
namespace VALNEVIK.MigrationServices.SDK.Models
{
    public class UploadResponseModel
    {
        public string UploadUrl { get; set; }
    }
}
