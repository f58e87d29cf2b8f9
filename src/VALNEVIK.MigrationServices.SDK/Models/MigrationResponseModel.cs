/*
 * Response of the create-migration call, holding the new migration's identifier.
 */
using System;

namespace VALNEVIK.MigrationServices.SDK.Models
{
    public class MigrationResponseModel
    {
        public Guid MigrationId { get; set; }
    }
}
