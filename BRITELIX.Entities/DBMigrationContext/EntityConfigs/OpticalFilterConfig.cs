/*
 * Keys OpticalFilter by a UUID that PostgreSQL generates, and gives new filters database defaults
 * of FACTORY_PRESET origin and the current time for both timestamps.
 */
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class OpticalFilterConfig : IEntityTypeConfiguration<OpticalFilter>
{
  public void Configure(EntityTypeBuilder<OpticalFilter> builder)
  {
    builder.HasKey(p => p.Id);
    builder.Property(p => p.Id).HasDefaultValueSql("uuid_generate_v4()");
    builder.Property(p => p.OpticsOrigin).HasDefaultValue(EnumTypes.OpticsOrigin.FACTORY_PRESET);
    builder.Property(p => p.Created_At).HasDefaultValueSql("now()");
    builder.Property(p => p.Last_Modified_At).HasDefaultValueSql("now()");
  }
}
