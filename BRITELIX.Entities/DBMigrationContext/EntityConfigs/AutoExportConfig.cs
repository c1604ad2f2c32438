/*
 * Maps AutoExport to its table. PostgreSQL fills the key and both timestamps, and each of the
 * three enum columns gets a database default.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using BRITELIX.Entities.Dtos.Exports;

namespace BRITELIX.Entities.DBMigrationContext.EntityConfigs
{
    public class AutoExportConfig : IEntityTypeConfiguration<AutoExport>
    {
        public void Configure(EntityTypeBuilder<AutoExport> builder)
        {
            builder.HasKey(p => p.Id);

            builder.Property(d => d.Id)
                .HasDefaultValueSql(@"uuid_generate_v4()");
            // The sentinel is set to LIST, so EF leaves a LIST value out of inserts and the column
            // default, also LIST, is stored.
            builder.Property(d => d.Type)
                .HasDefaultValue(EnumTypes.ExportType.LIST)
                .HasSentinel(EnumTypes.ExportType.LIST);

            // With no sentinel set, EF omits the enum's CLR default value on insert, so this
            // default applies in its place.
            builder.Property(d => d.LayoutType)
                .HasDefaultValue(EnumTypes.ExportLayoutType.STANDARD);

            builder.Property(d => d.Format)
                .HasDefaultValue(EnumTypes.ExportFormat.CSV);




            //Configure default timestamps
            builder.Property(d => d.CreatedAt)
            .HasDefaultValueSql("now()");

            builder.Property(d => d.LastModifiedAt)
            .HasDefaultValueSql("now()");

           

        }
    }
}
