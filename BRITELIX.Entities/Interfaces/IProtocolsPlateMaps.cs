/*
 * Links a plate map to one protocol version, keyed by ProtocolId plus ProtocolVersion.
 */
namespace BRITELIX.Entities.Interfaces;

public interface IProtocolsPlateMaps
{
    public Guid ProtocolId { get; set; }
    public Guid ProtocolVersion { get; set; }
    public Guid PlateMapId { get; set; }
}
