/*
 * Join row linking one protocol version, identified by both id and version, to a plate map, with
 * navigations to both ends.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace BRITELIX.Entities;

public class ProtocolsPlateMaps
{
    [Column("protocol_id")]
    public Guid ProtocolId { get; set; }

    [Column("protocol_version")]
    public Guid ProtocolVersion { get; set; }

    [Column("plate_map_id")]
    public Guid PlateMapId { get; set; }
    public Protocol Protocol { get; set; }
    public PlateMap PlateMap { get; set; }
}
