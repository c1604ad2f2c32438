using System;
using BRITELIX.Entities.DBMigrationContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ProtocolDBContext))]
    [Migration("20240731191124_Migration1.0")]
    public partial class Migration10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "protocols_plate_maps",
                columns: table => new
                {
                    protocol_id = table.Column<Guid>(type: "uuid", nullable: false),
                    protocol_version = table.Column<int>(type: "integer", nullable: false),
                    plate_map_id = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_protocols_plate_maps", x => new { x.protocol_id, x.protocol_version, x.plate_map_id });
                    table.ForeignKey(
                        name: "FK_protocols_plate_maps_plate_map_plate_map_id",
                        column: x => x.plate_map_id,
                        principalTable: "plate_map",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_protocols_plate_maps_protocol_protocol_id_protocol_version",
                        columns: x => new { x.protocol_id, x.protocol_version },
                        principalTable: "protocol",
                        principalColumns: new[] { "id", "version" },
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_protocols_plate_maps_plate_map_id",
                table: "protocols_plate_maps",
                column: "plate_map_id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "protocols_plate_maps");
        }
    }
}
