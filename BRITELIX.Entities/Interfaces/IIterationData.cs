/*
 * Holds one operation's results for a given iteration, linked by Guid to its operation and its
 * screen.
 */
using BRITELIX.Entities.Dtos.MeasurementSequence;

namespace BRITELIX.Entities.Interfaces;

public interface IIterationData
{
    Guid Id { get; set; }
    string OperationName { get; set; }
    int Iteration { get; set; }
    OperationAttributes Results { get; set; }
    Guid OperationId { get; set; }
    Guid ScreenId { get; set; }
}
