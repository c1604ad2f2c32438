/*
 * Maps IterationData with a UUID key that PostgreSQL generates, stores Results through
 * HasJsonConversion, and adds a named index on Iteration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Converters;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs
{
    public class IterationDataConfig : IEntityTypeConfiguration<IterationData>
    {
        public void Configure(EntityTypeBuilder<IterationData> builder)
        {
            builder.HasKey(p => p.Id);

            builder.Property(d => d.Id)
                .HasDefaultValueSql(@"uuid_generate_v4()");

            builder.Property(d => d.Results)
            .HasJsonConversion();

            // The index covers only Iteration and is named explicitly, so migrations create
            // IX_iteration_data_iteration instead of a name that EF generates.
            builder.HasIndex(b => new
            {
                b.Iteration
            }).HasDatabaseName("IX_iteration_data_iteration");
        }
    }
}
