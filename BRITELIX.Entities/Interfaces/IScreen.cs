/*
 * Describes a screen run with its state, its start, stacker start and end times, device serial
 * number, last step, and the protocol version it runs.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRITELIX.Entities.Interfaces
{
    public interface IScreen
    {
        public int Id { get; set; }

        public string? Name { get; set; }
        public string? Comments { get; set; }

        public EnumTypes.ScreenState ScreenState { get; set; }
        public DateTime? StartAt { get; set; }
        public DateTime? StackerStartAt { get; set; }
        public DateTime StartTimes { get; set; }
        public DateTime? EndedAt { get; set; }
        public bool? CanContinue { get; set; }
        public string? DeviceSerialNumber { get; set; }
        public int? LastStep { get; set; }

        public Guid? ProtocolId { get; set; }
        /// <summary>
        /// NotMapped keeps EF Core from storing Protocol, and JsonIgnore drops it from JSON, so
        /// ProtocolId and ProtocolVersion hold the persisted link.
        /// </summary>
        [NotMapped, JsonIgnore]
        [ForeignKey("Id")]
        public Protocol? Protocol { get; set; }
        public Guid? ProtocolVersion { get; set; }
        public string? CreatedBy { get; set; }
    }
}
