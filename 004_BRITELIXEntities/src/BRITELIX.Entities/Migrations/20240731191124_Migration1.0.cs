using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BRITELIX.Entities.Migrations
{
    /// <inheritdoc />
    public partial class Migration10 : Migration
    {
    }
}
