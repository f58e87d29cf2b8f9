/*
 * Upload outcomes reported to the service; Unknown is the default value, zero.
 */
namespace VALNEVIK.MigrationServices.SDK.Enums
{
    public enum UploadStatus
    {
        Unknown,
        Initiated,
        Succeeded ,
        Failed,
        Cancelled
    }
}
