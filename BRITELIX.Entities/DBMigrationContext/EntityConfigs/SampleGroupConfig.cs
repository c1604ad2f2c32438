/*
 * Configures SampleGroup with a UUID key, indexing flags that default to false, and a Type that
 * defaults to Undefined.
 */
using BRITELIX.Entities.EnumTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class SampleGroupConfig : IEntityTypeConfiguration<SampleGroup>
{
  public void Configure(EntityTypeBuilder<SampleGroup> builder)
  {
    builder.HasKey(p => p.Id);
    builder.Property(d => d.Id).HasDefaultValueSql("uuid_generate_v4()");
    builder.Property(d => d.CanIndex).HasDefaultValue(false);
    builder.Property(d => d.IsIndexed).HasDefaultValue(false);
    // Undefined is also the sentinel, so an unset type and an explicit Undefined both receive the
    // database default.
    builder.Property(d => d.Type).HasDefaultValue(EnumTypes.SampleType.Undefined).HasSentinel(EnumTypes.SampleType.Undefined);
  }
}
