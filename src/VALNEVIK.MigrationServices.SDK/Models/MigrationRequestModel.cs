/*
 * Body of the create-migration call. The Required attributes mark all five strings as mandatory,
 * but only where data-annotation validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace VALNEVIK.MigrationServices.SDK.Models
{
    public class MigrationRequestModel
    {
        [Required]
        public string SerialNumber { get; set; }

        [Required]
        public string FromProduct { get; set; }

        [Required]
        public string ToProduct { get; set; }

        [Required]
        public string Region { get; set; }

        [Required]
        public string CallingSystem { get; set; }
    }
}
