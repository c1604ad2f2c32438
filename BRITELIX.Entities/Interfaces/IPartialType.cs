/*
 * Wraps an optional value, where IsPresent lets a null Value still count as supplied.
 */
namespace BRITELIX.Entities.Interfaces;


public interface IPartialType
{
    bool IsPresent { get; }
    object? Value { get; }
}
