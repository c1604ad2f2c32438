using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    /// <summary>
    /// Name is required, so every initializer must set it. Operations has no initializer and may be
    /// null.
    /// </summary>
    public class ProtocolsMeasurementDto
    {
        /// <summary>
        /// For backward compatibility when saving a protocol as a version1 
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// For backward compatibility when saving a protocol as a version1
        /// </summary>
        public EnumTypes.OperationType Type { get; set; }

        /// <summary>
        /// For backward compatibility when saving a protocol as a version1
        /// </summary>
        public List<KineticOperations> Operations { get; set; }

        /// <summary>
        /// For backward compatibility when saving a protocol as a version1
        /// </summary>
        public bool? IsDual { get; set; }
    }
}
