namespace BRITELIX.DatabaseService.IRepository
{
    /// <summary>
    /// Represents a base repository for entities.
    /// </summary>
    public interface IBaseRepository
    {
        /// <summary>
        /// Updates an entity in the database.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="entity">The entity to update.</param>
        /// <param name="keyValues">The key values of the entity.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains a boolean indicating whether the update was successful.</returns>
        Task<bool> UpdateAsync<T>(T entity, params object[] keyValues) where T : class;

    }
}
