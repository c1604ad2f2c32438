/*
 * Maps PlateMap with a UUID key generated in the database, cascading relations to its sample
 * groups, protocol links and plate type, timestamp defaults, and JSON conversions for its target
 * format and map.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Converters;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class PlateMapConfig : IEntityTypeConfiguration<PlateMap>
{
  public void Configure(EntityTypeBuilder<PlateMap> builder)
  {
    builder.HasKey(p => p.Id);
    builder.Property(d => d.Id).HasDefaultValueSql("uuid_generate_v4()");
    // Deleting a plate map also removes its sample groups and its protocol link rows.
    builder.HasMany(p => p.DefinedSampleGroups)
            .WithOne(c => c.PlateMap)
            .HasForeignKey(c => c.PlateMapId)
            .OnDelete(DeleteBehavior.Cascade);
    builder.HasMany(p => p.ProtocolsPlateMaps)
           .WithOne(c => c.PlateMap)
           .HasForeignKey(c => c.PlateMapId)
           .OnDelete(DeleteBehavior.Cascade);
    // The plate type has no navigation back to plate maps, and the cascade deletes every plate map
    // that uses a deleted plate type.
    builder.HasOne(p => p.PlateType)
            .WithMany()
            .HasForeignKey(c => c.PlateTypeId)
            .OnDelete(DeleteBehavior.Cascade);
    builder.Property(d => d.CreatedAt).HasDefaultValueSql("now()");
    builder.Property(d => d.LastModifiedAt).HasDefaultValueSql("now()");
    builder.Property(p => p.TargetFormat).HasJsonConversion(false);
    builder.Property(p => p.Map).HasJsonConversion(true);
  }
}
