/*
 * Maps Login with Sub as its primary key and sets no database-side default for it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Converters;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs
{
    public class LoginConfig : IEntityTypeConfiguration<Login>
    {
        public void Configure(EntityTypeBuilder<Login> builder)
        {
            builder.HasKey(p => p.Sub);
        }
    }
}
