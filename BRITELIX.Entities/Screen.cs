using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using BRITELIX.Entities.EnumTypes;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace BRITELIX.Entities;

public class Screen:AuditFields
{
    // Id for the screen.
    [Column("id")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    // Name for the screen or sheet.
    [Column("name", TypeName = "varchar")]
    public required string Name { get; set; }

    // Things about this specific use of the instument.
    [Column("comments")]
    public required string Comments { get; set; }

    // What is the current state of the screen.
    [Column("screen_state", TypeName = "screen_screen_state_enum")]
    public ScreenState ScreenState { get; set; }

    [Column("started_at", TypeName = "timestamp")]

    public DateTime? StartedAt { get; set; }

    [Column("stacker_started_at", TypeName = "timestamp")]

    public DateTime? StackerStartAt { get; set; }

    [Column("start_times", TypeName = "timestamp[]")]
    public required List<DateTime> StartTimes { get; set; }

    [Column("ended_at", TypeName = "timestamp")]
    public DateTime? EndedAt { get; set; }

    [Column("can_continue")]
    public bool? CanContinue { get; set; }

    [Column("device_serial_number", TypeName = "varchar")]
    public string? DeviceSerialNumber { get; set; }

    // last exected operation id, one less then actual is currund operation
    [Column("last_step")]
    public int? LastStep { get; set; }

    [Column("protocol_id")]
    public Guid? ProtocolId { get; set; }

    [NotMapped]
    [JsonIgnore]
    public Protocol? Protocol { get; set; }

    [Column("protocol_version")]
    public Guid? ProtocolVersion { get; set; }

    // set when the calculations of a finished run were edited
    [Column("is_modified")]
    public bool IsModified { get; set; }

    [Column("modified_at", TypeName = "timestamp")]
    public DateTime? ModifiedAt { get; set; }

    [Column("modified_by", TypeName = "varchar")]
    public string? ModifiedBy { get; set; }

    [Column("updated_at", TypeName = "timestamp")]
    public DateTime? UpdatedAt { get; set; }

    [NotMapped]
    [JsonIgnore]
    public User? User { get; set; }

    public List<IterationData> CurrentIterationData { get; set; } = new List<IterationData>();

    public List<WellMeasurement> WellMeasurements { get; set; } = new List<WellMeasurement>();
}
