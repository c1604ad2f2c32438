using FluentValidation.Results;

namespace BRITELIX.Entities.Dtos.Validators;

/// <summary>
/// Base interface for validation strategies
/// </summary>
public interface IValidatorStrategy
{
    /// <summary>
    /// Validates an operation and returns validation results
    /// </summary>
    /// <param name="dto">The operation DTO to validate</param>
    /// <returns>Validation result containing any errors found during validation</returns>
    ValidationResult Validate(object dto);
}
