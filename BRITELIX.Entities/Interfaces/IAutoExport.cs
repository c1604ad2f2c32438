/*
 * Describes a saved automatic-export setting tied to one protocol version, with file naming,
 * layout, format, delimiter and audit fields.
 */
using System.Text.Json.Serialization;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.Entities.Interfaces;

public interface IAutoExport
{
    public Guid Id { get; set; }
    /// <summary>
    /// System.Text.Json writes enums as numbers by default, but here the export type goes through
    /// JsonStringEnumMemberConverter instead.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public EnumTypes.ExportType AutoExportType { get; set; }
    public string FileName { get; set; }
    public EnumTypes.FileParameters[] FileParameters { get; set; }
    public string FilePath { get; set; }
    public EnumTypes.ExportLayoutType ContentType { get; set; }
    public EnumTypes.ExportFormat AutoExportMimetype { get; set; }
    public EnumTypes.Delimiter Delimiter { get; set; }
    /// <summary>
    /// ProtocolId and ProtocolVersion are both Guids, and together they pick one protocol version.
    /// </summary>
    public Guid ProtocolId { get; set; }
    public Guid ProtocolVersion { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public string LastModifiedBy { get; set; }
    public DateTime LastModifiedAt { get; set; }
}
