/*
 * Maps each listed operation type to the DTO class that holds its settings, so callers can look up
 * a concrete Type from an OperationType.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public static class OperationClassType
    {
        /// <summary>
        /// Several keys share one class, so the class alone does not identify the operation type.
        /// FI and FI_MONO share FluorescenceIntensityDto. Lum, LUM_MONO and LUM_BYPASS share
        /// LuminescenceDto. PLATE_KINETIC and WELL_KINETIC share KineticDto. Looking up a key that
        /// is not listed throws KeyNotFoundException through the indexer, while TryGetValue returns
        /// false. The field is public and not readonly, so any code can replace or edit the map.
        /// </summary>
        public static Dictionary<EnumTypes.OperationType, Type> operationClassTypes = new()
        {
            { EnumTypes.OperationType.ABF, typeof(AbsorbanceFilterDto) },
            { EnumTypes.OperationType.ABS_MONO, typeof(AbsorbanceMonochromatorDto) },
            { EnumTypes.OperationType.Abs, typeof(AbsorbanceSpectrometryDto) },
            { EnumTypes.OperationType.ALPHA_HT, typeof(AlphaHighThroughputDto)},
            { EnumTypes.OperationType.ALPHA, typeof(AlphaDto) },
            { EnumTypes.OperationType.DELAY, typeof(DelayDto) },
            { EnumTypes.OperationType.DISPENSE, typeof(DispenseDto) },
            { EnumTypes.OperationType.FI, typeof(FluorescenceIntensityDto) },
            { EnumTypes.OperationType.FI_MONO, typeof(FluorescenceIntensityDto) },
            { EnumTypes.OperationType.FP, typeof(FluorescencePolarizationDto) },
            { EnumTypes.OperationType.Lum, typeof(LuminescenceDto) },
            { EnumTypes.OperationType.LUM_MONO, typeof(LuminescenceDto) },
            { EnumTypes.OperationType.LUM_BYPASS, typeof(LuminescenceDto) },
            { EnumTypes.OperationType.LUM_ENHANCED, typeof(LuminescenceEnhancedDto) },
            { EnumTypes.OperationType.LUM_ULTRA, typeof(LuminescenceUltraSensitiveDto) },
            { EnumTypes.OperationType.TRF_LAMP, typeof(TimeResolvedFluorescenceLampDto) },
            { EnumTypes.OperationType.TRF_LASER, typeof(TimeResolvedFluorescenceLaserDto) },
            { EnumTypes.OperationType.UPCON, typeof(UpconvertingNanoparticlesDto) },
            { EnumTypes.OperationType.SHAKE, typeof(ShakeDto) },
            { EnumTypes.OperationType.PLATE_KINETIC, typeof(KineticDto) },
            { EnumTypes.OperationType.WELL_KINETIC, typeof(KineticDto) },
            { EnumTypes.OperationType.TEMPERATURE, typeof(TemperatureAdjustmentDto) },
            { EnumTypes.OperationType.STOP, typeof(OperationAttributes) },

        };
    }
}
