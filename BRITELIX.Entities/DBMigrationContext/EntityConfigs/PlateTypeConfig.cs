/*
 * Configures PlateType with a UUID key generated in the database and defaults for the
 * factory-preset flag, both well shapes and the timestamps.
 */
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class PlateTypeConfig : IEntityTypeConfiguration<PlateType>
{
  public void Configure(EntityTypeBuilder<PlateType> builder)
  {
    builder.HasKey(p => p.Guid);
    builder.Property(p => p.Guid)
            .HasDefaultValueSql("uuid_generate_v4()");

    builder.Property(p => p.IsFactoryPreset)
            .HasDefaultValue(true);

    builder.Property(p => p.WellShapeTop)
            .HasDefaultValue(EnumTypes.WellShapeTop.ROUND);

    // The sentinel equals the default, so a new plate type whose bottom is U_BOTTOM is inserted
    // without that column and the database supplies U_BOTTOM, while any other shape is written as
    // set.
    builder.Property(p => p.WellShapeBottom)
            .HasDefaultValue(EnumTypes.WellShapeBottom.U_BOTTOM)
            .HasSentinel(EnumTypes.WellShapeBottom.U_BOTTOM);

    builder.Property(p => p.CreatedAt).HasDefaultValueSql("now()");
    builder.Property(p => p.LastModifiedAt).HasDefaultValueSql("now()");
  }
}
