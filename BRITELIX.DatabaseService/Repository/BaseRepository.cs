/*
 * Generic EF Core helpers that the derived repositories reuse for upserts, criteria deletes,
 * delete-then-insert replacement and dynamically built PostgreSQL filters. UpdateListAsync feeds
 * each entity to UpdateAsync, DeleteAndInsertAsync combines DeleteByCriteriaAsync with an insert,
 * and UpdateOrdinals builds its WHERE clause through FilterExpression. FilterExpression turns a
 * dotted property path, an Op and a string value into an expression tree, using MakePropPath for
 * the member access and BuildComparisonExpression for the relational operators. All methods share
 * the one DbContext passed in, so each save also writes any other changes pending on that context.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using System.Reflection;
using System.ComponentModel;
using BRITELIX.Entities.EnumTypes;

namespace BRITELIX.DatabaseService.Repository
{
    public class BaseRepository
    {
        private readonly DbContext _context;
        public BaseRepository(DbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Upserts each entity in turn, saving once per entity. includeProperties are key property
        /// names, in key order, whose values are read by reflection and passed to FindAsync. The
        /// result reflects only the last entity, and a null or empty list returns false.
        /// </summary>
        public async Task<bool> UpdateListAsync<T>(List<T> entities, params string[] includeProperties) where T : class
        {
            var result = false;
            if (entities != null)
            {
                var type = typeof(T);

                foreach (var entity in entities)
                {
                    // A name with no matching public property yields a null key value; for
                    // example, ["Id"] on an entity whose Id is 7 gives [7].
                    var keyValues = includeProperties.Select(propertyName => type.GetProperty(propertyName)?.GetValue(entity, null)).ToArray();
                    result = await UpdateAsync(entity, keyValues);
                }
            }
            return result;
        }
        /// <summary>
        /// The delete runs at once in the database while the inserts go through SaveChangesAsync,
        /// so both are wrapped in a transaction opened here unless the caller already has one. If
        /// saving throws, disposing the uncommitted transaction rolls the delete back. A null list
        /// deletes nothing and returns false, while an empty list still deletes and then returns
        /// false.
        /// </summary>
        public async Task<bool> DeleteAndInsertAsync<T>(Expression<Func<T, bool>> deleteCriteria, List<T> data) where T : class
        {
            if (data != null)
            {
                await using var transaction = _context.Database.CurrentTransaction == null ? await _context.Database.BeginTransactionAsync() : null;
                await DeleteByCriteriaAsync(deleteCriteria);
                await _context.AddRangeAsync(data);
                var saved = await _context.SaveChangesAsync() > 0;
                // Only a transaction opened by this method is committed here; an outer transaction
                // is left for its owner to commit.
                if (transaction != null)
                {
                    await transaction.CommitAsync();
                }
                return saved;
            }
            return false;
        }

        /// <summary>
        /// ExecuteDeleteAsync issues one DELETE statement directly, bypassing the change tracker,
        /// so tracked copies of the deleted rows stay in memory. It returns true when at least one
        /// row was removed.
        /// </summary>
        public async Task<bool> DeleteByCriteriaAsync<T>(Expression<Func<T, bool>> deleteCriteria) where T : class
        {
            return await this._context.Set<T>().Where(predicate: deleteCriteria).ExecuteDeleteAsync() > 0;
        }
        /// <summary>
        /// Set the ordinal of the entity with the given id (the id may come as a JSON value)
        /// </summary>
        public async Task<int> UpdateOrdinals<T>(object entityId, int newOrdinal, CancellationToken cancellationToken) where T : class
        {
            // The id is turned into a string and parsed back to the Id property's type by
            // FilterExpression, so both Guid and int ids work. ExecuteUpdateAsync then sets the
            // Ordinal column in a single UPDATE and returns the affected row count, which is 0
            // when no row has that id.
            return await _context.Set<T>()
                .Where(FilterExpression<T, T>("Id", Op.Eq, entityId.ToString()!))
                .ExecuteUpdateAsync(s => s.SetProperty(e => EF.Property<int>(e, "Ordinal"), newOrdinal), cancellationToken);
        }
        /// <summary>
        /// keyValues must match the primary key in order and type, because FindAsync checks tracked
        /// entities before it queries. SetValues copies the incoming values onto the found entity
        /// and marks only the properties that differ, so an unchanged entity saves 0 rows and
        /// returns false. When no row is found, the entity is inserted instead.
        /// </summary>
        public async Task<bool> UpdateAsync<T>(T entity, params object[] keyValues) where T : class
        {
            if (entity != null)
            {
                var existing = await _context.Set<T>().FindAsync(keyValues);
                if (existing != null)
                {
                    this._context.Entry(existing).CurrentValues.SetValues(entity);
                }
                else
                {
                    this._context.Add(entity);
                }
                var updationResult = await _context.SaveChangesAsync();
                return updationResult > 0;
            }
            return false;
        }

        /// <summary>
        /// Construct a lambda expression based on the provided body.
        /// The expression will have the paramtere of the class type provided in generic input and that param will be 
        /// further used to create expression on provided filterKey and filterValue.
        /// Construced expression will  be formatted in key = value.
        /// Here if filterKey is nestedProperty then traverse through each property and forms the expression. 
        /// </summary>
        public Expression<Func<T, bool>> FilterExpression<T, NestedListType>(string filterKey, Op filterType, string filterValue, Expression<Func<NestedListType, bool>>? nestedFilterExpresion = null) where T : class where NestedListType : class
        {
            if (filterType == Op.Any && nestedFilterExpresion == null)
            {
                throw new Exception("If Filter type is any, then we need to provide Nested filter expression");
            }
            var parameter = Expression.Parameter(typeof(T), "i");
            var member = MakePropPath(parameter, filterKey);

            // EF.Functions is only a marker receiver, which is why a null DbFunctions constant is
            // passed below; the call is translated to SQL ILIKE and never executed.
            var iLikeMethodInfo = typeof(NpgsqlDbFunctionsExtensions)
                .GetMethod("ILike", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(DbFunctions), typeof(string), typeof(string) }, null);

            object? targetType = null;
            // The string is converted to the member's type with the invariant culture; for
            // example, "42" becomes int 42 for an int property. With a nested expression or no
            // value, targetType stays null.
            if (nestedFilterExpresion == null && filterValue != null)
            {
                if (!TypeDescriptor.GetConverter(member.Type).CanConvertFrom(typeof(string)))
                    throw new NotSupportedException();

                targetType = TypeDescriptor.GetConverter(member.Type).ConvertFromInvariantString(filterValue);
            }
            Expression? exp = null;
            // ILIKE needs text, so any member that is not a string is wrapped in a ToString call.
            var expressionConstant = member.Type == typeof(string)
                 ? member
                 : Expression.Call(member, member.Type.GetMethod("ToString", Type.EmptyTypes) ?? typeof(object).GetMethod("ToString", Type.EmptyTypes)!);
            switch (filterType)
            {
                case Op.Eq:
                    exp = BuildComparisonExpression(member, ExpressionType.Equal, targetType);
                    break;
                case Op.Neq:
                    exp = BuildComparisonExpression(member, ExpressionType.NotEqual, targetType);
                    break;
                case Op.Lt:
                    exp = BuildComparisonExpression(member, ExpressionType.LessThan, targetType);
                    break;
                case Op.Lte:
                    exp = BuildComparisonExpression(member, ExpressionType.LessThanOrEqual, targetType);
                    break;
                case Op.Gt:
                    exp = BuildComparisonExpression(member, ExpressionType.GreaterThan, targetType);
                    break;
                case Op.Gte:
                    exp = BuildComparisonExpression(member, ExpressionType.GreaterThanOrEqual, targetType);
                    break;
                case Op.Contains:
                    // Contains, StartsWith and EndsWith differ only in where % goes: "abc" gives
                    // "%abc%", "abc%" and "%abc". A null value gives just the wildcards.
                    exp = iLikeMethodInfo != null
                        ? Expression.Call(iLikeMethodInfo, Expression.Constant(null, typeof(DbFunctions)), expressionConstant, Expression.Constant("%" + targetType?.ToString() + "%", typeof(string)))
                        : null;
                    break;
                case Op.StartsWith:
                    exp = iLikeMethodInfo != null
                        ? Expression.Call(iLikeMethodInfo, Expression.Constant(null, typeof(DbFunctions)), expressionConstant, Expression.Constant(targetType?.ToString() + "%", typeof(string)))
                        : null;
                    break;
                case Op.EndsWith:
                    exp = iLikeMethodInfo != null
                        ? Expression.Call(iLikeMethodInfo, Expression.Constant(null, typeof(DbFunctions)), expressionConstant, Expression.Constant("%" + targetType?.ToString(), typeof(string)))
                        : null;
                    break;
                case Op.Any:
                    if (nestedFilterExpresion != null)
                    {
                        // The collection's first generic argument is its element type; for
                        // example, List<Step> gives Step, which closes Enumerable.Any(source,
                        // predicate).
                        Type elementType = member.Type.GetGenericArguments()[0];
                        exp = Expression.Call(
                            typeof(Enumerable).GetMethods().Where(m => m.Name == "Any" && m.GetParameters().Length == 2).First().MakeGenericMethod(elementType),
                            member,
                            nestedFilterExpresion);
                    }
                    break;
            }
            if (exp != null)
            {
                return Expression.Lambda<Func<T, bool>>(exp, parameter);
            }
            return null;
        }
        private Expression MakePropPath(Expression objExpression, string path)
        {
            // A path such as "Protocol.Name" becomes i.Protocol.Name. Each segment may be a
            // property or a field, and an unknown name throws.
            return path.Split('.').Aggregate(objExpression, Expression.PropertyOrField);
        }

        private Expression BuildComparisonExpression(Expression property, ExpressionType comparisonType, object? value)
        {
            // Eq and the relational operators throw here when the filter value was null or a
            // nested expression was given.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // for datetime type property comparison we should compare only date not with time.
            if (property.Type == typeof(DateTime) || property.Type == typeof(DateTime?))
            {
                // Both sides are reduced to their Date, so 10:30 and 18:00 on the same day compare
                // equal. A nullable member is read through Value.
                var leftExpression = property.Type == typeof(DateTime?)
                   ? Expression.Property(Expression.Property(property, "Value"),
                   "Date")
                   : Expression.Property(property, "Date");

                var rightExpression = Expression.Property(Expression.Constant(value),
                    "Date");

                return Expression.MakeBinary(comparisonType, leftExpression, rightExpression);
            }

            // The constant is typed as the member's type, so nullable members such as int? compare
            // without a type mismatch.
            return Expression.MakeBinary(comparisonType, property, Expression.Constant(value, property.Type));
        }
    }
}
