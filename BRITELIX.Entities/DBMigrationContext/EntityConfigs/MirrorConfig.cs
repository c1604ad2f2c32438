/*
 * Maps Mirror with an Id primary key that PostgreSQL fills through uuid_generate_v4 when the
 * entity's Id is left at Guid.Empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Converters;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs
{
    public class MirrorConfig : IEntityTypeConfiguration<Mirror>
    {
        public void Configure(EntityTypeBuilder<Mirror> builder)
        {
            builder.HasKey(p => p.Id);

            builder.Property(p => p.Id)
                .HasDefaultValueSql("uuid_generate_v4()");
        }
    }
}
