/*
 * Maps Operation and OperationResults for Entity Framework Core. An operation owns its iteration
 * data and a tree of child operations. Results are keyed per screen and operation name and store
 * their measurements through a JSON conversion.
 */
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs;

public class OperationConfig : IEntityTypeConfiguration<Operation>
{
  public void Configure(EntityTypeBuilder<Operation> builder)
  {
    builder.Property(b => b.Id)
        .ValueGeneratedOnAdd();

    builder.HasKey(p => p.Id);
    builder.HasMany(p => p.IterationDatas)
            .WithOne(c => c.Operation)
            .HasForeignKey(c => c.OperationId);
    // Children point to their parent through ParentId, so deleting an operation cascades through
    // its whole subtree.
    builder.HasMany(p => p.Children)
            .WithOne(c => c.Parent)
            .HasForeignKey(c => new { c.ParentId })
            .HasConstraintName("kinetic_parent_id")
            .OnDelete(DeleteBehavior.Cascade);
    builder.Property(d => d.CreatedAt).HasDefaultValueSql("now()");
    builder.Property(d => d.LastModifiedAt).HasDefaultValueSql("now()");
    builder.Property(d => d.Attributes).HasJsonConversion(false);

    // Configures Id a second time to add the column name and a PostgreSQL sequence default, so new
    // rows take ids from operation_id_seq.
    builder.Property(e => e.Id)
        .HasColumnName("id")
        .HasDefaultValueSql("nextval('operation_id_seq')")
        .ValueGeneratedOnAdd();
  }
}

public class OperationResultConfig : IEntityTypeConfiguration<OperationResults>
{
  public void Configure(EntityTypeBuilder<OperationResults> builder)
  {
    // Composite key: at most one result row per screen and operation name.
    builder.HasKey(p => new { p.ScreenId, p.OperationName });
    builder.Property(d => d.Measurements).HasJsonConversion<OperationAttributes>(false);
  }
}
