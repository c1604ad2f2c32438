using ErrorOr;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using Microsoft.EntityFrameworkCore;

namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Lookups return ErrorOr, so callers must check for errors before using the returned User.
    /// </summary>
    public interface IUserRepository
    {
        /// <summary>
        /// Processes the request to get user Id. The id is added to contributing user for protocols
        /// </summary>
        /// <param name="sub"> Sub is passed from the Authentication of the user </param>
        /// <returns> Id of the user </returns>
        Task<ErrorOr<User>> GetUserById(string sub);
    }
}
