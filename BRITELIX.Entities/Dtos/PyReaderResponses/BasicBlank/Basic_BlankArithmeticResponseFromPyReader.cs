/*
 * Result of a basic blank arithmetic calculation, extending CalculationResponse with an id, result
 * data and an error object.
 */
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;

namespace BRITELIX.Entities.Dtos.PyReaderResponses.BasicBlank
{
    public class Basic_BlankArithmeticResponseFromPyReader: CalculationResponse
    {
        public string Id { get; set; } 

        public ResponseResultData Result { get; set; } 

        public Error Error { get; set; }
    }
}
