/*
 * Read-only endpoints under migration that report Entity Framework Core migration state for the
 * protocol database context; none of them applies a migration.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using BRITELIX.Entities.Constants;

namespace BRITELIX.API.Controllers
{
    [Route("migration")]
    public class MigrationController : Controller
    {
        private readonly Entities.DBMigrationContext.ProtocolDBContext _context;

        public MigrationController(Entities.DBMigrationContext.ProtocolDBContext context)
        {
            _context = context;
        }
        
        
        [HttpGet]
        [Route("code-migrations")]
        public IActionResult GetMigrations()
        {
            // Lists every migration defined in the compiled assembly, whether or not the database
            // has it, without querying the database.
            var pendingMigrations = _context.Database.GetMigrations();
            return Ok(pendingMigrations);
        }
        
        [HttpGet]
        [Route("applied-migrations")]
        public IActionResult GetAppliedMigrations()
        {
            // Reads the database's migrations history table, so this call needs a reachable
            // database.
            var pendingMigrations = _context.Database.GetAppliedMigrations();
            return Ok(pendingMigrations);
        }
        
        [HttpGet]
        [Route("pending-migrations")]
        public IActionResult GetPendingMigrations()
        {
            // Lists defined migrations not yet applied; an empty list means the schema matches the
            // code's migrations.
            var pendingMigrations = _context.Database.GetPendingMigrations();
            return Ok(pendingMigrations);
        }
        
    }
}
