/*
 * A dispense step for up to two reagents. Each reagent has a DispensingDetail giving pump, syringe
 * filling, volume, speed and an optional delay.
 */
using BRITELIX.Entities;

namespace BRITELIX.Entities.Dtos.MeasurementSequence
{
    public class DispenseDto : OperationAttributes
    {
        public PartialType<DispensingDetail> Reagent1Details { get; set; }

        /// <summary>
        /// Reagent 1 either targets all cycles through this flag or the cycles listed in
        /// Reagent1Cycles.
        /// </summary>
        public PartialType<bool> Reagent1AllCycles { get; set; }

        public PartialType<List<int>> Reagent1Cycles { get; set; }

        public PartialType<DispensingDetail> Reagent2Details { get; set; }
        /// <summary>
        /// Reagent 2 takes a single cycle value, stored as a double.
        /// </summary>
        public PartialType<double> Reagent2Cycle { get; set; }

        public PartialType<EnumTypes.MeasurementOrder> MeasurementOrder { get; set; }
    }
    public class DispensingDetail
    {
        public PartialType<EnumTypes.PumpSelectionType> Pump { get; set; } 
        public PartialType<EnumTypes.FillingType> SyringeFillingVolume { get; set; } 
        public PartialType<double> DispenseVolume { get; set; }
        public PartialType<double> DispenseSpeed { get; set; }
        public PartialType<double?> Delay { get; set; }
    }

}
