/*
 * Resolves the signed-in caller from the current HTTP request's claims and keeps a matching User
 * row in ProtocolDBContext. The constructor calls CheckUser at once, so just building the service
 * inserts and saves a User for any sub claim not yet in the table. GetUserId and FindUserAsync
 * later read the same request claims and the same table.
 */
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.DBMigrationContext;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.Interfaces;
using ErrorOr;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.Entities.AuthInfoService
{
    public class UserResolverService : IUserResolverService
    {
        private readonly IHttpContextAccessor _context;
        private readonly ProtocolDBContext _dbContext;
        public UserResolverService(IHttpContextAccessor context, ProtocolDBContext dbContext)
        {
            _context = context;
            _dbContext = dbContext;
            CheckUser();
        }

        public void CheckUser()
        {
            var userId = GetUserId();
            if (!string.IsNullOrWhiteSpace(userId))
            {
                // Users are matched by Sub against the sub claim. A missing name claim falls back
                // to the sub value and a missing email to an empty string, so claims holding only
                // sub u1 store Name u1 and Email "".
                if (_dbContext.user.FirstOrDefault(u => u.Sub == userId) == null)
                {
                    _dbContext.user.Add(new User
                    {
                        Sub = userId,
                        Name = _context.HttpContext?.User?.Claims?.FirstOrDefault(c => c.Type == "name")?.Value ?? userId,
                        Email = _context.HttpContext?.User?.Claims?.FirstOrDefault(c => c.Type == "email")?.Value ?? "",
                    });
                    _dbContext.SaveChanges();
                }
            }
        }

        public string? GetUser()
        {
            return _context.HttpContext?.User?.Identity?.Name;
        }

        public string? GetUserId()
        {
            var UserClaims = _context.HttpContext?.User?.Claims;
            // An anonymous request with no claims, or claims without a sub entry, both give null.
            if (UserClaims?.Any() == true)
            {
                return UserClaims?.FirstOrDefault(c => c.Type == "sub")?.Value;
            }
            return null;
        }

        public async Task<ErrorOr<User>> FindUserAsync(CancellationToken cancellationToken)
        {
            var userId = GetUserId();
            var user = await _dbContext.user.FirstOrDefaultAsync(u => u.Sub == userId, cancellationToken);
            // A miss becomes a NotFound error, and Errors.Common.NotFound also logs it.
            return user is not null ? user : Errors.Common.NotFound(ValidationErrorMessage.USER_NOTFOUND_CODE, ValidationErrorMessage.USER_NOTFOUND);
        }
    }
}
