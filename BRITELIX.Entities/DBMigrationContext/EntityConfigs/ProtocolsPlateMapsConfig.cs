using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

// PlateMaps joins on all columns from protocol since it uses the composite key.
namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class ProtocolsPlateMapsConfig : IEntityTypeConfiguration<ProtocolsPlateMaps>
{
  public void Configure(EntityTypeBuilder<ProtocolsPlateMaps> builder)
  {
    // A protocol version can be linked to a given plate map only once.
    builder.HasKey(p => new { p.ProtocolId, p.ProtocolVersion, p.PlateMapId });
  }
}
