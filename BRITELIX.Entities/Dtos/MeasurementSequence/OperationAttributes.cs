/*
 * Empty base class for the delay, dispense, kinetic, shake and temperature DTOs. STOP maps to it
 * directly.
 */
namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class OperationAttributes
    { }
}
