namespace BRITELIX.Entities.Dtos;

/// <summary>
/// Row of the SQL function fetch_protocol_count(uuid[]): number of protocols per plate type id.
/// </summary>
public class ProtocolCountRow
{
    public Guid Guid { get; set; }
    public int ProtocolCount { get; set; }
}
