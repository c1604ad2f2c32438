/*
 * Wraps a value with a flag telling whether it was supplied at all, so an absent value differs
 * from one present as null or default. The static helper, the constructor and the implicit
 * conversion all build a present wrapper. NotPresent is the struct default, whose IsPresent is
 * false. JSON goes through the attached converter factory.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using BRITELIX.Entities.Converters;
using BRITELIX.Entities.Interfaces;

namespace BRITELIX.Entities;

public static class PartialType
{
    public static PartialType<T> Create<T>(T Value) => new PartialType<T>(Value);
}

[JsonConverter(typeof(PartialTypeJsonConverterfactory))]
public struct PartialType<T> : IPartialType
{
    public bool IsPresent { get; }
    public T Value { get; }

    public static PartialType<T> NotPresent => default;

    bool IPartialType.IsPresent => IsPresent;
    object IPartialType.Value => Value;

    public PartialType(T Value)
    {
        this.Value = Value;
        IsPresent = true;
    }

    public static implicit operator PartialType<T>(T Value) => new PartialType<T>(Value);
    /// <summary>
    /// An absent wrapper casts to default(T), so an absent int gives 0, the same as a present 0.
    /// </summary>
    public static explicit operator T(PartialType<T> Optional) => Optional.IsPresent ? Optional.Value : default(T);

    public bool TryGetValue([NotNullWhen(true)] out T Value)
    {
        Value = this.Value;
        return IsPresent;
    }
}
