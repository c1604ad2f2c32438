/*
 * Looks up a stored user by its Sub value and returns the user through ErrorOr, mapping both an
 * empty key and a missing row to the same not-found error.
 */
using ErrorOr;

using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;

using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.Repository
{
    public class UserRepository : IUserRepository
    {
        private readonly ProtocolDBContext _context;

        public UserRepository(ProtocolDBContext context)
        {
            _context = context;
        }

        /// <summary>
        ///this Get user by ID
        /// </summary>
        /// <param name="sub">this is a sub of element</param>
        public async Task<ErrorOr<User>> GetUserById(string sub)
        {
            // A null or empty sub returns the not-found error without querying, so callers cannot
            // tell it apart from an unknown user.
            if (!string.IsNullOrEmpty(sub))
            {
                // Takes the first row whose Sub equals the argument exactly.
                var result = await _context.user.FirstOrDefaultAsync(u => u.Sub == sub);
                if (result == null)
                {
                    return Errors.Common.NotFound(ValidationErrorMessage.USER_NOTFOUND_CODE, ValidationErrorMessage.USER_NOTFOUND);
                }
                else
                {
                    return result;
                }
            }
            else
            {
                return Errors.Common.NotFound(ValidationErrorMessage.USER_NOTFOUND_CODE, ValidationErrorMessage.USER_NOTFOUND);
            }
        }
    }
}
