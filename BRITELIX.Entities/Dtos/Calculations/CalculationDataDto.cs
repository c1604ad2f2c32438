/*
 * Bundles a ScreenDto with a list of WellMeasurementDto items.
 */
namespace BRITELIX.Entities.Dtos.Calculations;

public class CalculationDataDto
{
    public ScreenDto ScreenDto { get; set; }

    public List<WellMeasurementDto> MeasurementsDto { get; set; }
}
