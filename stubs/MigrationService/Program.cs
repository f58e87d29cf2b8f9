// Stand-in for the Migration Services API, the maker's server, which can't be had here: it keeps
// migrations in memory and hands out upload URLs, signed for writing, of blobs on Azurite.
using System.Collections.Concurrent;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

var migrations = new ConcurrentDictionary<Guid, Migration>();
var container = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("migrations");

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("api/migrations", (HttpRequest http, Migration request) =>
{
    if (string.IsNullOrEmpty(http.Headers["Token"]))
    {
        return Results.Unauthorized();
    }
    if (new[] { request.SerialNumber, request.FromProduct, request.ToProduct, request.Region, request.CallingSystem }.Any(string.IsNullOrEmpty))
    {
        return Results.BadRequest("SerialNumber, FromProduct, ToProduct, Region and CallingSystem are required.");
    }
    var id = Guid.NewGuid();
    migrations[id] = request;
    return Results.Ok(new { MigrationId = id });
});

app.MapGet("api/migrations/{id:guid}/uploadurl", async (Guid id) =>
{
    if (!migrations.ContainsKey(id))
    {
        return Results.NotFound($"Migration {id} not found.");
    }
    await container.CreateIfNotExistsAsync();
    var blob = container.GetBlockBlobReference(id.ToString());
    var signature = blob.GetSharedAccessSignature(new SharedAccessBlobPolicy
    {
        Permissions = SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Write,
        SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
    });
    return Results.Ok(new { UploadUrl = blob.Uri + signature });
});

app.MapPut("api/migrations/{id:guid}/status", (Guid id, StatusUpdate update) =>
{
    if (!migrations.TryGetValue(id, out var migration))
    {
        return Results.NotFound($"Migration {id} not found.");
    }
    if (string.IsNullOrEmpty(update.BlobName) || string.IsNullOrEmpty(update.FileName))
    {
        return Results.BadRequest("BlobName and FileName are required.");
    }
    migration.Status = update.Status;
    Console.WriteLine($"Migration {id}: {update.Status}, blob {update.BlobName}, file {update.FileName}");
    return Results.NoContent();
});

app.Run();
