/*
 * Flat summary of one screen for result lists, giving its protocol name, user, status, start time,
 * export flag and its measurement sequence as operations.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.Entities;

public class ScreenResultList
{
    public int Id { get; set; }
    public string? ProtocolName { get; set; }
    public string? Comments { get; set; }
    public string? UserName { get; set; }
    /// <summary>
    /// Kept out of JSON output, so it serves only server-side code. It starts empty rather than
    /// null.
    /// </summary>
    [JsonIgnore]
    public string FirstMeasurmentName { get; set; } = string.Empty;
    public ScreenState Status { get; set; }
    public DateTime? StartedAt { get; set; }
    public bool HasExports { get; set; }
    public List<Operation>? MeasurementSequence { get; set; }

}
