/*
 * One entry of ProtocolsMeasurementDto.Operations: a name, an operation type, and the operations
 * kept as one string.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class KineticOperations
    {
        public string Name { get; set; }
        public EnumTypes.OperationType Type { get; set; }
        public string Operations { get; set; }
}
}
