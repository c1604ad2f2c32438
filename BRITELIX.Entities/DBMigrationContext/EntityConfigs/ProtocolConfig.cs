/*
 * Maps Protocol as a versioned entity keyed by Id and Version, so every dependent refers to both
 * columns. Operations, calculations and auto-exports are deleted with their protocol version,
 * while deleting a plate type only clears the protocol's link to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class ProtocolConfig : IEntityTypeConfiguration<Protocol>
{
  public void Configure(EntityTypeBuilder<Protocol> builder)
  {
    // Each version of a protocol is its own row sharing the same Id, and the database generates an
    // Id only when none is supplied.
    builder.HasKey(p => new { p.Id, p.Version });
    builder.Property(p => p.Id)
            .HasDefaultValueSql("uuid_generate_v4()");
    builder.Property(p => p.IsCurrent).HasDefaultValue(true);
    builder.Property(p => p.CreatedAt).HasDefaultValueSql("now()");
    builder.Property(p => p.LastModifiedAt).HasDefaultValueSql("now()");
    builder.Property(p => p.IsFactoryPreset).HasDefaultValue(false);
    // Separate indexes support lookups by name, by deletion time and by the current-version flag.
    builder.HasIndex(b => new { Name = b.Name }).HasDatabaseName("IX_protocol_name");
    builder.HasIndex(b => new { DeletedAt = b.DeletedAt }).HasDatabaseName("IX_protocol_deletedAt");
    builder.HasIndex(b => new { IsCurrent = b.IsCurrent }).HasDatabaseName("IX_protocol_is_current");

    // N : 1
    builder.HasOne(b => b.PlateType)
                .WithMany(a => a.Protocols)
                .HasForeignKey(b => b.PlateTypeId)
                .OnDelete(DeleteBehavior.SetNull);

    // 1 : N

    builder.HasMany(p => p.Operations)
                .WithOne(c => c.Protocol)
                .HasForeignKey(c => new { c.ProtocolId, c.ProtocolVersion })
                .OnDelete(DeleteBehavior.Cascade);

    // Calculations follow the same composite foreign key and cascade as operations.
    builder.HasMany(p => p.Calculations)
            .WithOne(c => c.Protocol)
            .HasForeignKey(c => new { c.ProtocolId, c.ProtocolVersion })
            .OnDelete(DeleteBehavior.Cascade);

    builder.HasMany(p => p.AutoExports)
           .WithOne(c => c.Protocol)
           .HasForeignKey(c => new { c.ProtocolId, c.ProtocolVersion })
           .OnDelete(DeleteBehavior.Cascade);

    // Plate map links and screens set no delete behavior, so EF Core's default for their foreign
    // keys applies.
    builder.HasMany(p => p.ProtocolsPlateMaps)
           .WithOne(c => c.Protocol)
           .HasForeignKey(c => new { c.ProtocolId, c.ProtocolVersion });

    builder.HasMany(p => p.Screens)
            .WithOne(c => c.Protocol)
            .HasForeignKey(c => new { c.ProtocolId, c.ProtocolVersion });
  }
}
