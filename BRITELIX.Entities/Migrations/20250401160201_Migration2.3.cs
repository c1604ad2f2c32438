/*
 * Replaces the PostgreSQL enum type operation_type_enum. Up rebuilds it with a label list that has
 * no 'pause', and Down rebuilds it with 'pause' added at the end. PostgreSQL cannot remove a label
 * from an existing enum, so each direction does four steps in order: create a new type, move every
 * column of the old type onto it, drop the old type, and rename the new one into its place.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BRITELIX.Entities.DBMigrationContext;

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtocolDBContext))]
    [Migration("20250401160201_Migration2.3")]
    public partial class Migration23 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This label list matches the operation_type_enum entry in the model snapshot, and
            // label order sets the type's sort order in SQL.
            migrationBuilder.Sql(@"
            CREATE TYPE new_operation_type_enum AS ENUM 
            ('abf', 'abs_mono', 'abs', 'alpha', 'alpha_ht', 'custom', 'delay', 'dispense', 'fi', 'fi_mono', 'fp', 'plate_kinetic', 'well_kinetic', 'lum', 'lum_mono', 'lum_bypass', 'lum_enhanced', 'lum_ultra', 'shake', 'stacker', 'stop', 'temperature', 'trf_lamp', 'trf_laser', 'undefined', 'upcon');
            ");
            // Finds each column that information_schema reports as operation_type_enum and casts
            // it through text, so every stored label must also exist in the new type or that ALTER
            // fails.
            migrationBuilder.Sql(@"
            DO $$
            DECLARE
                r RECORD;
            BEGIN
                FOR r IN (SELECT table_name, column_name 
                          FROM information_schema.columns 
                          WHERE udt_name = 'operation_type_enum') 
                LOOP
                    EXECUTE format('ALTER TABLE %I ALTER COLUMN %I 
                                    TYPE new_operation_type_enum 
                                    USING (%I::text::new_operation_type_enum)',
                                    r.table_name, r.column_name, r.column_name);
                END LOOP;
            END $$;
            ");
            // The drop only succeeds once no column still uses the old type, which is why it comes
            // after the loop.
            migrationBuilder.Sql(@"DROP TYPE operation_type_enum;");
            // Renaming restores the name that the model and later migrations refer to.
            migrationBuilder.Sql(@"
            ALTER TYPE new_operation_type_enum
            RENAME TO operation_type_enum;
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // 'pause' is placed after 'upcon', so the existing labels keep their relative sort
            // order.
            migrationBuilder.Sql(@"
            CREATE TYPE new_operation_type_enum AS ENUM 
            ('abf', 'abs_mono', 'abs', 'alpha', 'alpha_ht', 'custom', 'delay', 'dispense', 'fi', 'fi_mono', 'fp', 'plate_kinetic', 'well_kinetic', 'lum', 'lum_mono', 'lum_bypass', 'lum_enhanced', 'lum_ultra', 'shake', 'stacker', 'stop', 'temperature', 'trf_lamp', 'trf_laser', 'undefined', 'upcon', 'pause');
            ");
            migrationBuilder.Sql(@"
            DO $$
            DECLARE
                r RECORD;
            BEGIN
                FOR r IN (SELECT table_name, column_name 
                          FROM information_schema.columns 
                          WHERE udt_name = 'operation_type_enum') 
                LOOP
                    EXECUTE format('ALTER TABLE %I ALTER COLUMN %I 
                                    TYPE new_operation_type_enum 
                                    USING (%I::text::new_operation_type_enum)',
                                   r.table_name, r.column_name, r.column_name);
                END LOOP;
            END $$;
            ");
            migrationBuilder.Sql(@"DROP TYPE operation_type_enum;");
            migrationBuilder.Sql(@"
            ALTER TYPE new_operation_type_enum
            RENAME TO operation_type_enum;
            ");
        }
        }
}
