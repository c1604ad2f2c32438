/*
 * Keys well measurements by Id and fills each new id from the PostgreSQL sequence
 * well_measurement_id_seq when the row is inserted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class WellMeasurementConfig : IEntityTypeConfiguration<WellMeasurement>
{
  public void Configure(EntityTypeBuilder<WellMeasurement> builder)
  {
    builder.HasKey(s => s.Id);
    builder.Property(e => e.Id)
        .HasDefaultValueSql("nextval('well_measurement_id_seq')")
        .ValueGeneratedOnAdd();
  }
}
