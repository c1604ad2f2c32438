/*
 * Maps one calculation of a protocol to a row, with audit columns inherited from AuditFields.
 * Parameters is kept as a string and Attributes in a JSON column. The JsonDerivedType attributes
 * let the listed DTO subclasses serialize with their own properties through a Calculation
 * reference.
 */
using BRITELIX.Entities.Dtos.Calculations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities
{
    /// <summary>
    /// No type discriminator is given, so deserializing to Calculation yields the base type, not
    /// one of the DTOs.
    /// </summary>
    [JsonDerivedType(typeof(BasicArithmeticDto))]
    [JsonDerivedType(typeof(BlankCorrectionDto))]
    [JsonDerivedType(typeof(StatisticsDto))]
    public class Calculation: AuditFields
    {
        [Column(name: "id")]
        public Guid Id { get; set; }

        [Column(name: "type", TypeName = "calculation_type_enum")]
        public EnumTypes.CalculationType Type { get; set; }

        [Column(name: "ordinal")]
        public int Ordinal { get; set; }

        [Column(name: "display_name", TypeName = "varchar")]
        public required string DisplayName { get; set; }

        [Column(name: "parameters")]
        public required string Parameters { get; set; }

        [Column(name: "attributes", TypeName = "json")]
        public required object Attributes { get; set; }

        [Column(name: "protocol_id")]
        public Guid? ProtocolId { get; set; }

        [Column(name: "protocol_version")]
        public Guid? ProtocolVersion { get; set; }

        /// <summary>
        /// Protocol is neither mapped nor serialized. ProtocolId and ProtocolVersion hold the link
        /// instead.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public Protocol Protocol { get; set; }
    }
}
