// Stand-in for the Migration Services API: a status update as the SDK's UpdateStatusRequestModel sends it.
using VALNEVIK.MigrationServices.SDK.Enums;

public class StatusUpdate
{
    public UploadStatus Status { get; set; }
    public string BlobName { get; set; }
    public string FileName { get; set; }
}
