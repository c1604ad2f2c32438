/*
 * Maps Calculation with a UUID key that PostgreSQL generates and stores its Attributes value
 * through the HasJsonConversion extension.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Converters;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs
{
    public class CalculationConfig : IEntityTypeConfiguration<Calculation>
    {
        public void Configure(EntityTypeBuilder<Calculation> builder)
        {
            builder.HasKey(p => p.Id);

            // uuid_generate_v4 needs the uuid-ossp extension enabled in the database.
            builder.Property(d => d.Id)
                .HasDefaultValueSql(@"uuid_generate_v4()");

            builder.Property(d => d.Attributes)
                .HasJsonConversion();
        }
    }
}
