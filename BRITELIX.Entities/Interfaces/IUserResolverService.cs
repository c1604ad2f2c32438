/*
 * Contract for resolving the current caller's identity and stored User, implemented by
 * UserResolverService.
 */
using ErrorOr;

namespace BRITELIX.Entities.Interfaces;

public interface IUserResolverService

{
    void CheckUser();
    string? GetUser();
    string? GetUserId();
    Task<ErrorOr<User>> FindUserAsync(CancellationToken cancellationToken);
}
