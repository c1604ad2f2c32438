/*
 * Empty base class from which the five calculation attribute types derive.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class CalculationAttributes
{
}
