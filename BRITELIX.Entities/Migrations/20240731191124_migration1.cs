#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace BRITELIX.Entities.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    public partial class Migration10 : Migration
    {
        #region Protected Members

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The first ten drops include operation_results, protocols_plate_maps and
            // well_measurement, which come before operation, plate_map and protocol, so any
            // reordering should keep that sequence.
            migrationBuilder.DropTable(
                "auto_export");

            migrationBuilder.DropTable(
                "calculation");

            migrationBuilder.DropTable(
                "iteration_data");

            migrationBuilder.DropTable(
                "login");

            migrationBuilder.DropTable(
                "mirror");

            migrationBuilder.DropTable(
                "operation_results");

            migrationBuilder.DropTable(
                "optical_filter");

            migrationBuilder.DropTable(
                "protocols_plate_maps");

            migrationBuilder.DropTable(
                "sample_group");

            migrationBuilder.DropTable(
                "well_measurement");

            migrationBuilder.DropTable(
                "operation");

            migrationBuilder.DropTable(
                "plate_map");

            migrationBuilder.DropTable(
                "screen");

            migrationBuilder.DropTable(
                "user");

            migrationBuilder.DropTable(
                "protocol");

            migrationBuilder.DropTable(
                "plate_type");

            // The sequences are dropped only after all sixteen tables, so moving them above any
            // table drop changes the emitted order.
            migrationBuilder.DropSequence(
                "operation_id_seq");

            migrationBuilder.DropSequence(
                "screen_id_seq");

            migrationBuilder.DropSequence(
                "well_measurement_id_seq");
        }

        #endregion
    }
}
#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional
