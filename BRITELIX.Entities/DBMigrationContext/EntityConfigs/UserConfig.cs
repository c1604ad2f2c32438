/*
 * Keys users by Sub rather than by a generated id, so each Sub identifies one user row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class UserConfig : IEntityTypeConfiguration<User>
{
  public void Configure(EntityTypeBuilder<User> builder)
  {
    builder.HasKey(p => p.Sub);
  }
}
