/*
 * Maps an automatic export setting to a table row, covering file naming, layout, format and
 * delimiter. It also carries audit columns and an optional link to a protocol version. The columns
 * use named database enum types, and FilenameParameters is stored as an array of one of them.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities
{
    public class AutoExport
    {
        [Column(name: "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// New exports default to the LIST type unless another type is set.
        /// </summary>
        [Column(name: "type", TypeName = "auto_export_type_enum")]
        public EnumTypes.ExportType Type { get; set; } = EnumTypes.ExportType.LIST;

        /// <summary>
        /// Filename and FilenameParameters are required, so both must be set in the object
        /// initializer or the code does not compile.
        /// </summary>
        [Column(name: "filename", TypeName = "varchar")]
        public required string Filename { get; set; }

        [Column(name: "filename_parameters", TypeName = "auto_export_filename_parameters_enum[]")]
        public required EnumTypes.FileParameters[] FilenameParameters { get; set; }

        [Column(name: "layout_type", TypeName = "auto_export_layout_type_enum")]
        public EnumTypes.ExportLayoutType LayoutType { get; set; }

        [Column(name: "format", TypeName = "auto_export_format_enum")]
        public EnumTypes.ExportFormat Format { get; set; }

        /// <summary>
        /// Delimiter is nullable, so a row can have no delimiter at all.
        /// </summary>
        [Column(name: "delimiter", TypeName = "auto_export_delimiter_enum")]
        public EnumTypes.Delimiter? Delimiter { get; set; }

        /// <summary>
        /// This class does not inherit AuditFields, and unlike that class its timestamp defaults
        /// are converted to local time.
        /// </summary>
        [Column(name: "created_at", TypeName = "timestamp")]
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow.ToLocalTime();

        [Column(name: "created_by", TypeName = "varchar")]
        public string? CreatedBy { get; set; }

        [Column(name: "last_modified_at", TypeName = "timestamp")]
        public DateTime LastModifiedAt { get; set; } = DateTime.UtcNow.ToLocalTime();

        [Column(name: "last_modified_by", TypeName = "varchar")]
        public string? LastModifiedBy { get; set; }

        [Column(name: "protocol_id")]
        public Guid? ProtocolId { get; set; }

        [Column(name: "protocol_version")]
        public Guid? ProtocolVersion { get; set; }

        /// <summary>
        /// Protocol is excluded from column mapping and from JSON output. ProtocolId and
        /// ProtocolVersion carry the link instead.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public Protocol Protocol { get; set; }
    }
}
