// Stand-in for the Migration Services API: a migration as the SDK's MigrationRequestModel sends it.
using VALNEVIK.MigrationServices.SDK.Enums;

/// <summary>
/// A migration request and its last status.
/// </summary>
public class Migration
{
    public string SerialNumber { get; set; }
    public string FromProduct { get; set; }
    public string ToProduct { get; set; }
    public string Region { get; set; }
    public string CallingSystem { get; set; }
    public UploadStatus Status { get; set; }
}
