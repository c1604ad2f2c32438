/*
 * Statistics reply with an Id, a nullable metrics Result and an Error, shaped like the regression
 * reply.
 */
namespace BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;

public class StatisticalAnalysisResultDto : CalculationResponse
{
    public string Id { get; set; }
    public StatisticalMetricsDto? Result { get; set; }
    public Error Error { get; set; }
}
