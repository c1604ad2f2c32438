namespace BRITELIX.Entities.Interfaces;

/// <summary>
/// Unlike IOperation.ValidateData, this returns a message string, not a FluentValidation result.
/// </summary>
public interface ICalculation
{
    /// <summary>
    /// Validates the data used for calculation without performing the calculation
    /// </summary>
    /// <returns>Error message if invalid, empty string if valid</returns>
    string ValidateData();
}
