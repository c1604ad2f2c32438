/*
 * Up adds a nullable is_excluded flag to well_measurement and three audit columns to screen, and
 * Down drops the same four columns. The two screen timestamps are NOT NULL with a now() default,
 * so rows already in screen get the time at which the migration runs.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    public partial class Migration26 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing measurements read null here rather than false.
            migrationBuilder.AddColumn<bool>(
                name: "is_excluded",
                table: "well_measurement",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "created_at",
                table: "screen",
                type: "timestamp",
                nullable: false,
                defaultValueSql: "now()");

            migrationBuilder.AddColumn<DateTime>(
                name: "last_modified_at",
                table: "screen",
                type: "timestamp",
                nullable: false,
                defaultValueSql: "now()");

            // Unlike the timestamps, this column has no default and stays null for existing rows.
            migrationBuilder.AddColumn<string>(
                name: "last_modified_by",
                table: "screen",
                type: "varchar",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back loses any values written to these columns since Up ran.
            migrationBuilder.DropColumn(
                name: "is_excluded",
                table: "well_measurement");

            migrationBuilder.DropColumn(
                name: "created_at",
                table: "screen");

            migrationBuilder.DropColumn(
                name: "last_modified_at",
                table: "screen");

            migrationBuilder.DropColumn(
                name: "last_modified_by",
                table: "screen");
        }
    }
}
