/*
 * Empty base class that the regression and statistics reply types derive from.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses;

public class CalculationResponse
{
    
}
