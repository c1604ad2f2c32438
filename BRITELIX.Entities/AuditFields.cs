/*
 * Holds the four audit columns inherited by entities: who created and who last modified a row, and
 * when. Both timestamps default to the moment the object is constructed, in UTC.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BRITELIX.Entities
{
    public class AuditFields
    {
        [Column(name: "created_by", TypeName = "varchar")]
        public string? CreatedBy { get; set; }

        [Column(name: "last_modified_by", TypeName = "varchar")]
        public string? LastModifiedBy { get; set; }

        /// <summary>
        /// UtcNow already has UTC kind, so ToUniversalTime leaves the value unchanged.
        /// </summary>
        [Column(name: "created_at", TypeName = "timestamp")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow.ToUniversalTime();

        [Column(name: "last_modified_at", TypeName = "timestamp")]
        public DateTime LastModifiedAt { get; set; } = DateTime.UtcNow.ToUniversalTime();
    }
}
