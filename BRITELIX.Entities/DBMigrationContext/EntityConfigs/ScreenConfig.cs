/*
 * Maps Screen with ids drawn from screen_id_seq, an index on name, timestamp defaults and an
 * optional link to the user who created it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class ScreenConfig : IEntityTypeConfiguration<Screen>
{
  public void Configure(EntityTypeBuilder<Screen> builder)
  {
    builder.HasKey(s => s.Id);
    builder.HasIndex(b => new { Name = b.Name }).HasDatabaseName("IX_screen_name");

    // CreatedBy may be null, and NoAction makes EF leave screens unchanged when their user is
    // deleted, so the database constraint decides the outcome.
    builder.HasOne(b => b.User)
           .WithMany(a => a.Screens)
           .HasForeignKey(b => b.CreatedBy)
           .IsRequired(false)
           .HasConstraintName("FK_screen_protocol_created_by")
           .OnDelete(DeleteBehavior.NoAction);

    builder.Property(e => e.Id)
        .HasDefaultValueSql("nextval('screen_id_seq')")
        .ValueGeneratedOnAdd();

    builder.Property(s => s.CreatedAt).HasDefaultValueSql("now()");
    builder.Property(s => s.LastModifiedAt).HasDefaultValueSql("now()");
  }
}
