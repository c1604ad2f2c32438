/*
 * Links a screen id and an operation name to raw measurement JSON.
 */
using System.Text.Json;

namespace BRITELIX.Entities.Dtos
{
    public class PlateMeasurementDto
    {
        public int ScreenId { get; set; }
        public string OperationName { get; set; }
        public JsonDocument Measurements { get; set; }
    }
}
