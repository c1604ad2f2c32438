/*
 * Applies orderings named by strings to an IQueryable by building expression trees that call the
 * Queryable ordering methods, so the query provider translates them and nothing runs yet.
 * ApplySort takes one key, where a leading '-' means descending and dots reach nested properties.
 * ApplyMultipleSorts chains plain property names as one OrderBy followed by ThenBy steps.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace BRITELIX.Entities.HelperClasses;

public static class IQuerableExtensions
{
    /// <summary>
    /// -name gives OrderByDescending(x =&gt; x.name) and instrument.name gives OrderBy(x =&gt;
    /// x.instrument.name); each call starts a fresh primary ordering rather than adding a ThenBy,
    /// and an unknown property makes Expression.Property throw.
    /// </summary>
    public static IQueryable<T> ApplySort<T>(this IQueryable<T> source, string sortParameter)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (string.IsNullOrEmpty(sortParameter))
        {
            throw new ArgumentException("Sort parameter cannot be null or empty.");
        }

        bool isDescending = sortParameter.StartsWith('-');
        string propertyName = isDescending ? sortParameter.Substring(1) : sortParameter;

        var parameter = Expression.Parameter(typeof(T), "x");
        Expression propertyExpression = BuildPropertyExpression(parameter, propertyName);

        var lambda = Expression.Lambda(propertyExpression, parameter);

        string methodName = isDescending ? "OrderByDescending" : "OrderBy";

        // The two type arguments select Queryable's generic method for the source type and the key
        // type; Quote keeps the lambda as a tree that the provider can translate.
        var methodCallExpression = Expression.Call(
            typeof(Queryable),
            methodName,
            [source.ElementType, propertyExpression.Type],
            source.Expression,
            Expression.Quote(lambda)
        );

        return source.Provider.CreateQuery<T>(methodCallExpression);
    }

    /// <summary>
    /// Null or empty input returns the source unchanged, and names are not split on dots: [(Name,
    /// false), (CreatedAt, true)] gives OrderBy(Name).ThenByDescending(CreatedAt).
    /// </summary>
    public static IQueryable<T> ApplyMultipleSorts<T>(this IQueryable<T> source, params (string sortBy, bool isDescending)[] sortParams)
    {
        if (sortParams == null || sortParams.Length == 0)
            return source;

        var parameter = Expression.Parameter(typeof(T), "x");
        IQueryable<T>? orderedQuery = null;

        foreach (var (sortBy, isDescending) in sortParams)
        {
            var propertyExpression = Expression.Property(parameter, sortBy);
            var orderByLambda = Expression.Lambda(propertyExpression, parameter);

            string methodName = isDescending
                ? (orderedQuery == null ? "OrderByDescending" : "ThenByDescending")
                : (orderedQuery == null ? "OrderBy" : "ThenBy");

            var methodCallExpression = Expression.Call(
                typeof(Queryable),
                methodName,
                [source.ElementType, propertyExpression.Type],
                (orderedQuery ?? source).Expression,
                Expression.Quote(orderByLambda)
            );

            // Each step wraps the expression of the previous ordered query.
            orderedQuery = (orderedQuery ?? source).Provider.CreateQuery<T>(methodCallExpression);
        }

        return orderedQuery!;
    }

    // Expression to handle nested properties like "instrument.name"
    private static Expression BuildPropertyExpression(Expression parameter, string propertyName)
    {
        string[] parts = propertyName.Split('.');
        Expression body = parameter;

        foreach (var part in parts)
        {
            // If the current type is a generic collection, use Enumerable.FirstOrDefault
            if (body.Type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(body.Type))
            {
                // A generic collection reached before a segment is reduced to its first element,
                // so tags.name orders by the first tag's name; a collection named by the last
                // segment is not unwrapped, and strings are not generic, so they pass through.
                var elementType = body.Type.GetGenericArguments().First();
                body = Expression.Call(
                    typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public)
                        .Where(m => m.Name == "FirstOrDefault" && m.GetParameters().Length == 1)
                        .First()
                        .MakeGenericMethod(elementType),
                    body
                );
            }

            body = Expression.Property(body, part);
        }

        return body;
    }
}
