/*
 * Adds a mapping option that makes AutoMapper skip a destination member whose same-named source
 * property is a PartialType not marked present, so that only supplied fields are copied. Members
 * with no matching source property, or whose type is not a PartialType, are always mapped.
 */
using AutoMapper;
using BRITELIX.Entities.Interfaces;
using System.Reflection;

namespace BRITELIX.Entities.AutoMapper
{
    public static class MappingExpressionExtensions
    {
        public static IMappingExpression<TSource, TDest> IgnoreAllNotPresentUnmapped<TSource, TDest>
            (this IMappingExpression<TSource, TDest> expression)
        {
            expression.ForAllMembers(opt => opt.Condition((src, dest, srcMember, destMember, mapContext) =>
            {
                PropertyInfo? propInfo = typeof(TSource).GetProperty(opt.DestinationMember.Name);
                Type? type = propInfo?.PropertyType;

                // The prefix match on the full name also catches generic forms such as
                // PartialType<string?>, whose full name starts with this text.
                string fullName = typeof(PartialType).FullName ?? "NOT_FOUND";
            
                if (type != null && type.FullName != null && type.FullName.StartsWith(fullName))
                {
                    // A PartialType property whose value is null or not an IPartialType is skipped
                    // rather than mapped.
                    if (propInfo?.GetValue(src) is not IPartialType val) return false;
                    return val.IsPresent;
                }
                
                return true;
            }));

            return expression;
        }
    }
}
