using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    public partial class Migration28 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTime>(
                name: "updated_at",
                table: "well_measurement",
                type: "timestamp",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "is_modified",
                table: "screen",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<DateTime>(
                name: "modified_at",
                table: "screen",
                type: "timestamp",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "modified_by",
                table: "screen",
                type: "varchar",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "updated_at",
                table: "screen",
                type: "timestamp",
                nullable: true);

            // protocols per plate type id, read by PlateTypeRepository.FetchProtocolCount (SqlQuery<ProtocolCountRow>)
            migrationBuilder.Sql(@"
CREATE OR REPLACE FUNCTION fetch_protocol_count(plate_type_ids uuid[])
RETURNS TABLE(""Guid"" uuid, ""ProtocolCount"" integer)
LANGUAGE sql STABLE
AS $$
    SELECT ids.id, COUNT(DISTINCT p.id)::integer
    FROM unnest(plate_type_ids) AS ids(id)
    LEFT JOIN protocol p ON p.plate_type = ids.id AND p.is_current AND p.deleted_at IS NULL
    GROUP BY ids.id;
$$;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("DROP FUNCTION IF EXISTS fetch_protocol_count(uuid[]);");

            migrationBuilder.DropColumn(
                name: "updated_at",
                table: "well_measurement");

            migrationBuilder.DropColumn(
                name: "is_modified",
                table: "screen");

            migrationBuilder.DropColumn(
                name: "modified_at",
                table: "screen");

            migrationBuilder.DropColumn(
                name: "modified_by",
                table: "screen");

            migrationBuilder.DropColumn(
                name: "updated_at",
                table: "screen");
        }
    }
}
