/*
 * Turns one operation of a measurement sequence into the list of export rows that describes its
 * settings. GetMeasurementSpecificData picks a builder by operation type, and each builder casts
 * the operation's attributes to its own DTO and appends label/value rows. Shared pieces come from
 * GetWellScanDetails, GetWavelengths and GetCommonParams. Kinetic operations call back into
 * GetMeasurementSpecificData for their children, so nested sequences come out depth-first between
 * a start row and an end row. All labels, and any values derived from enums, are looked up through
 * the one static translation reader.
 */
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.Optics;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Utilities;
using Serilog;
using System.IO;

namespace BRITELIX.BusinessLogic.Export
{
    public static class MeasurementDetailsExporter
    {
        /// <summary>
        /// Built once, when the class is first used, from Resources/translation.json under the
        /// application base directory. Many keys are made by putting an enum value into a string,
        /// so a new enum member needs a matching entry in that file.
        /// </summary>
        private static readonly JsonReader _reader = JsonReader.GetInstance(Path.Combine(AppContext.BaseDirectory, "Resources", "translation.json"));
        /// <summary>
        /// Lum and LUM_MONO share one builder, as do SHAKE and DELAY, and PLATE_KINETIC and
        /// WELL_KINETIC. Any other type gives an empty list, so it adds no rows to the export.
        /// </summary>
        public static List<string> GetMeasurementSpecificData(OperationDto operation) =>
            operation.Type.Value switch
            {
                OperationType.ABS_MONO => GetABS_MONO(operation),
                OperationType.FI_MONO => GetFI_MONO(operation),
                OperationType.LUM_MONO or OperationType.Lum => GetLUM_MONO(operation),
                OperationType.SHAKE or OperationType.DELAY => GetDelayOrShake(operation),
                OperationType.PLATE_KINETIC or OperationType.WELL_KINETIC => GetKinetics(operation),
                OperationType.STOP => GetPause(operation),
                _ => [],
            };


        /// <summary>
        /// If the attributes are not an AbsorbanceMonochromatorDto, the cast yields null and every
        /// attribute-based value below becomes null instead of throwing.
        /// </summary>
        private static List<string> GetABS_MONO(OperationDto operation)
        {
            var list = new List<string>();

            var attributes = operation.Attributes.Value as AbsorbanceMonochromatorDto;
            var measurementMode = attributes?.Mode.Value;

            list.AddRow(_reader.Get("export.operation_info.title"), [_reader.Get(operation.Name.Value) + " - " + operation.DisplayName.Value]);
            list.AddRow(_reader.Get("export.operation_info.mode"),
                [_reader.Get($"export.operation_info.{measurementMode?.Type.Value}")]);

            // The type row has a value only when the mode has a type. Absorbance type keys carry a
            // "spec_" prefix, which the fluorescence builder does not use.
            list.AddRow(_reader.Get("export.operation_info.type"),
                [(measurementMode?.Type.Value != null ?
                    _reader.Get($"export.operation_info.spec_{attributes?.MeasurementType.Value}") :
                    null)]);

            list.AddRange(GetWellScanDetails(measurementMode));
            // The null-forgiving operator only silences the compiler. A failed cast still passes
            // null, and GetWavelengths then casts it again with as.
            list.AddRange(GetWavelengths(attributes!));

            list.AddRow(_reader.Get("export.operation_info.order"),
                [_reader.Get($"export.operation_info.{attributes?.MeasurementOrder.Value}")]);

            list.AddRow(_reader.Get("export.operation_info.height"), [attributes?.MeasurementHeight.Value]);
            list.AddRow(_reader.Get("export.operation_info.time"), [attributes?.MeasurementTime.Value]);

            list.AddRow(_reader.Get("export.operation_info.pathlength"), [attributes?.PathLength.Value]);

            list.AddRow(_reader.Get("export.operation_info.pathlength_correction"), [attributes?.PathLengthCorrectionEnabled.Value]);

            list.AddRow(_reader.Get("export.operation_info.display_name"), [operation.DisplayName.Value]).AddNull();

            return list;
        }

        /// <summary>
        /// Same row layout as absorbance, plus detection direction and optimized-height rows. Its
        /// type key has no "spec_" prefix.
        /// </summary>
        private static List<string> GetFI_MONO(OperationDto operation)
        {
            var list = new List<string>();

            var attributes = operation.Attributes.Value as FluorescenceIntensityDto;
            var measurementMode = attributes?.Mode.Value;

            list.AddRow(_reader.Get("export.operation_info.title"), [$"{_reader.Get(operation.Name.Value)} - {operation.DisplayName.Value}"]);
            list.AddRow(_reader.Get("export.operation_info.mode"),
                [_reader.Get($"export.operation_info.{measurementMode?.Type.Value}")]);

            list.AddRow(_reader.Get("export.operation_info.type"),
                 [(measurementMode?.Type.Value != null ?
                    _reader.Get($"export.operation_info.{attributes?.MeasurementType.Value}") :
                    null)]);

            list.AddRange(GetWellScanDetails(measurementMode));
            list.AddRange(GetWavelengths(attributes!));

            list.AddRow(_reader.Get("export.operation_info.direction"),
                [_reader.Get($"export.operation_info.direction_{attributes?.MeasurementHead.Value}")]);

            list.AddRow(_reader.Get("export.operation_info.order"),
                [_reader.Get($"export.operation_info.{attributes?.MeasurementOrder.Value}")]);

            // With a TOP measurement head the height and optimized-height values are left null, so
            // only the label is exported.
            list.AddRow(_reader.Get("export.operation_info.height"), [
                (attributes?.MeasurementHead.Value == MeasurementHeadType.TOP) ? null : (attributes?.MeasurementHeight.Value)
                ]);

            list.AddRow(_reader.Get("export.operation_info.optimized_height"), [
                (attributes?.MeasurementHead.Value == MeasurementHeadType.TOP) ? null : (attributes?.OptimizedMeasurementHeightEnabled.Value)
                ]);

            list.AddRow(_reader.Get("export.operation_info.time"), [attributes?.MeasurementTime.Value]);

            list.AddRow(_reader.Get("export.operation_info.display_name"), [operation.DisplayName.Value]).AddNull();

            return list;
        }
        private static List<string> GetLUM_MONO(OperationDto operation)
        {
            var list = new List<string>();

            var attributes = operation.Attributes.Value as LuminescenceDto;

            list.AddRow((_reader.Get("export.operation_info.title")), [_reader.Get(operation.Name.Value) + " - " + operation.DisplayName.Value]);

            list.AddRow(_reader.Get("export.operation_info.order"),
                    [_reader.Get($"export.operation_info.{attributes?.MeasurementOrder.Value}")]);

            // The `?? false` treats missing attributes as "not optimized". For example, enabled
            // with optimized height 7.5 and configured height 9 exports 7.5; disabled exports 9.
            list.AddRow(_reader.Get("export.operation_info.height"), [
                    attributes?.OptimizedMeasurementHeightEnabled.Value ?? false
                        ? attributes?.OptimizedMeasurementHeight.Value
                        : attributes?.MeasurementHeight.Value
                ]);

            list.AddRow(_reader.Get("export.operation_info.optimized_height"), [attributes?.OptimizedMeasurementHeightEnabled.Value]);

            list.AddRow(_reader.Get("export.operation_info.time"), [attributes?.MeasurementTime.Value]);

            list.AddRow(_reader.Get("export.operation_info.display_name"), [operation.DisplayName.Value]).AddNull();

            return list;
        }

        /// <summary>
        /// Both casts are tried because this builder serves two types. Duration prefers the shake
        /// value and falls back to the delay value.
        /// </summary>
        private static List<string> GetDelayOrShake(OperationDto operation)
        {
            var list = new List<string>();

            var delayDto = operation.Attributes.Value as DelayDto;
            var shakeDto = operation.Attributes.Value as ShakeDto;
            var duration = shakeDto?.Duration.Value ?? delayDto?.Duration.Value;

            list.AddRow(_reader.Get("export.operation_info.title"), [_reader.Get(operation.Name.Value) ?? ""]);

            // For a delay, shakeMode and speed are null. A null enum interpolates as an empty
            // string, so the keys become "export.operation_info.shake_" and
            // "export.operation_info.speed_".
            list.AddRange(GetCommonParams(operation.Type.Value, duration, shakeDto?.ShakeMode.Value, shakeDto?.Speed.Value));

            return list.AddNull();
        }

        /// <summary>
        /// Output order is start title, cycle count, timing and shake rows, order and display name,
        /// then the rows of every child, then an end title row.
        /// </summary>
        private static List<string> GetKinetics(OperationDto operation)
        {
            var list = new List<string>();

            var kineticDto = operation.Attributes.Value as KineticDto;

            var speedValueString = kineticDto?.ShakeSpeed.Value?.ToString();

            // The speed is turned back into a ShakeSpeed enum through its string form, so
            // GetCommonParams can build its "speed_" key the same way as for shake operations.
            var speed = speedValueString?.ToEnumValue<ShakeSpeed>();

            list.AddRow(_reader.Get("export.operation_info.title"), [_reader.Get($"export.operation_info.{operation.Type.Value}_start") + " - " + operation.DisplayName.Value]);
            list.AddRow(_reader.Get("export.operation_info.kinetic_cycles"), [kineticDto?.NumberOfIterations.Value]);
            // Passing the iteration count is what makes GetCommonParams fill the total-time row.
            // The shake and delay path leaves it null.
            list.AddRange(GetCommonParams(operation.Type.Value, (double?)kineticDto?.CycleTime.Value, kineticDto?.ShakeMode.Value, speed, kineticDto?.NumberOfIterations.Value));

            list.AddRow(_reader.Get("export.operation_info.order"),
                    [_reader.Get($"export.operation_info.{kineticDto?.MeasurementOrder.Value}")]);
            list.AddRow(_reader.Get("export.operation_info.display_name"), [operation.DisplayName.Value]).AddNull();

            // Recursion through the dispatcher means a child kinetic is expanded the same way,
            // with its own start and end rows. A null Children list adds nothing.
            list.AddRange(operation.Children.Value?.SelectMany(GetMeasurementSpecificData) ?? []);
            list.AddRow(_reader.Get("export.operation_info.title"), [_reader.Get($"export.operation_info.{operation.Type.Value}_end") + " - " + operation.DisplayName.Value]).AddNull();

            return list;
        }

        private static List<string> GetPause(OperationDto operation)
        {
            var list = new List<string>();

            list.AddRow(_reader.Get("export.operation_info.title"), [_reader.Get(operation.Name.Value) ?? ""]).AddNull();

            return list;
        }

        /// <summary>
        /// Writes the hours, minutes and seconds rows and the total-time row only when a duration
        /// is given. The two shake rows are always written.
        /// </summary>
        private static List<string> GetCommonParams(OperationType opType, double? duration, ShakeDirection? shakeMode, ShakeSpeed? shakeSpeed, int? numberOfIterations = null)
        {
            var list = new List<string>();

            if (duration != null)
            {
                // The duration is in milliseconds. For example, 3,725,000 ms gives 1 hour, 2
                // minutes and 5 seconds: TotalHours is floored, and minutes and seconds are taken
                // modulo 60.
                var shakeTime = TimeSpan.FromMilliseconds(duration.Value);
                // Total time covers iterations minus one cycles. For example, a 60,000 ms cycle
                // with 5 iterations gives 240,000 ms, shown as "00:04:00". Without an iteration
                // count the factor is 0, but that value is not exported.
                var totalTime = TimeSpan.FromMilliseconds(duration.Value * ((numberOfIterations ?? 1) - 1));
                var hoursPart = (int)Math.Floor(shakeTime.TotalHours);
                var minutesPart = (int)Math.Floor(shakeTime.TotalMinutes % 60);
                var secondsPart = (int)Math.Floor(shakeTime.TotalSeconds % 60);

                list.AddRow(_reader.Get("export.operation_info.plate_time_hours"), [hoursPart]);
                list.AddRow(_reader.Get("export.operation_info.plate_time_minutes"), [minutesPart]);
                list.AddRow(_reader.Get("export.operation_info.plate_time_seconds"), [secondsPart]);
                // The label key includes the operation type, for example
                // "PLATE_KINETIC_total_time". The custom format prints only the hours, minutes and
                // seconds components of the TimeSpan.
                list.AddRow(_reader.Get($"export.operation_info.{opType}_total_time"),
                    [numberOfIterations.HasValue ? totalTime.ToString(@"hh\:mm\:ss") : null]);
            }

            list.AddRow(_reader.Get("export.operation_info.shake_type"), [_reader.Get($"export.operation_info.shake_{shakeMode}")]);
            list.AddRow(_reader.Get("export.operation_info.shake_speed"), [_reader.Get($"export.operation_info.speed_{shakeSpeed}")]);

            return list;
        }

        /// <summary>
        /// Always writes the same 17 rows in a fixed order, whatever the measurement type. Values
        /// that do not apply are null, so the exported layout stays stable.
        /// </summary>
        private static List<string> GetWavelengths(OperationAttributes attributes)
        {
            var list = new List<string>();

            var measurementAttributes = attributes as MeasurementOperationDto;

            // The filter module comes from the shared measurement base type, so absorbance and
            // fluorescence use the same excitation and emission paths.
            var filter = measurementAttributes is MeasurementOperationDto
                ? measurementAttributes.FilterModule.Value
                : null;

            var monoChromator = attributes as AbsorbanceMonochromatorDto;
            var fluorescence = attributes as FluorescenceIntensityDto;

            // When HelperFunctions.IsDualFIMeasurement reports true, the single excitation and
            // emission rows are blanked, and the per-channel rows below carry the wavelengths.
            var TR_FI = HelperFunctions.IsDualFIMeasurement(fluorescence?.MeasurementType.Value);

            // ctrl1 means dual excitation, ctrl2 dual emission and ctrl3 both. For example,
            // DUAL_EMISSION_SEQUENTIAL sets only ctrl2. The emission channel rows then use
            // Emission and Emission2, the shared excitation row is filled, and the excitation
            // channel rows stay null.
            var ctrl1 = fluorescence?.MeasurementType.Value is MeasurementType.DUAL_EXCITATION_SEQUENTIAL or MeasurementType.DUAL_EXCITATION_SIMULTANEOUS;
            var ctrl2 = fluorescence?.MeasurementType.Value is MeasurementType.DUAL_EMISSION_SEQUENTIAL or MeasurementType.DUAL_EMISSION_SIMULTANEOUS;
            var ctrl3 = fluorescence?.MeasurementType.Value is MeasurementType.DUAL_ALL_SEQUENTIAL or MeasurementType.DUAL_ALL_SIMULTANEOUS;

            // The first label depends on the DTO. Absorbance uses the "spec_wavelength" key and
            // everything else uses "excitation_wavelength".
            list.AddRow(_reader.Get($"export.operation_info.{(monoChromator != null ? "spec_wavelength" : "excitation_wavelength")}"), [(TR_FI) ? null : filter?.Excitation.Value?.CentralWavelength.Value]);

            list.AddRow(_reader.Get("export.operation_info.emission_wavelength"), [(TR_FI) ? null : filter?.Emission.Value?.CentralWavelength.Value]);

            list.AddRow(_reader.Get("export.operation_info.ext_start"), [fluorescence?.MinimumExcitationSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.ext_end"), [fluorescence?.MaximumExcitationSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.step"), [fluorescence?.ExcitationSpectrumStep.Value]);
            list.AddRow(_reader.Get("export.operation_info.spec_start"), [monoChromator?.MinimumSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.spec_end"), [monoChromator?.MaximumSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.spec_step"), [monoChromator?.SpectrumStep.Value]);
            list.AddRow(_reader.Get("export.operation_info.ems_start"), [fluorescence?.MinimumEmissionSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.ems_end"), [fluorescence?.MaximumEmissionSpectrum.Value]);
            list.AddRow(_reader.Get("export.operation_info.step"), [fluorescence?.EmissionSpectrumStep.Value]);
            // Channel 1 excitation reuses the primary Excitation filter, and channel 2 reads
            // Excitation2.
            list.AddRow(_reader.Get("export.operation_info.exc_wv_ch1"), [(!ctrl1 && !ctrl3) ? null : filter?.Excitation.Value?.CentralWavelength.Value]);
            list.AddRow(_reader.Get("export.operation_info.exc_wv_ch2"), [(!ctrl1 && !ctrl3) ? null : filter?.Excitation2.Value?.CentralWavelength.Value]);
            // The shared emission wavelength is shown only for dual excitation, not for dual-all,
            // where each channel has its own emission row.
            list.AddRow(_reader.Get("export.operation_info.ems_wv_both_channels"), [(!ctrl1) ? null : filter?.Emission.Value?.CentralWavelength.Value]);
            list.AddRow(_reader.Get("export.operation_info.ems_wv_ch1"), [(!ctrl2 && !ctrl3) ? null : filter?.Emission.Value?.CentralWavelength.Value]);
            list.AddRow(_reader.Get("export.operation_info.ems_wv_ch2"), [(!ctrl2 && !ctrl3) ? null : filter?.Emission2.Value?.CentralWavelength.Value]);
            list.AddRow(_reader.Get("export.operation_info.exc_wv_both_channels"), [(!ctrl2) ? null : filter?.Excitation.Value?.CentralWavelength.Value]);

            return list;
        }

        /// <summary>
        /// The four well-scan rows are written even when the mode is null, with null values. The
        /// scan pattern value is a translation key built from RoundMode.
        /// </summary>
        private static List<string> GetWellScanDetails(MeasurementMode? measurementMode)
        {
            var list = new List<string>();

            list.AddRow(_reader.Get("export.operation_info.distance_between_points"), [measurementMode?.DistanceBetweenPoints.Value]);
            list.AddRow(_reader.Get("export.operation_info.no_of_y_positions"), [measurementMode?.NumberOfRows.Value]);
            list.AddRow(_reader.Get("export.operation_info.no_of_x_positions"), [measurementMode?.NumberOfColumns.Value]);
            list.AddRow(_reader.Get("export.operation_info.scan_pattern"), [_reader.Get($"export.operation_info.scan_pattern_round_{measurementMode?.RoundMode.Value}")]);

            return list;
        }
    }
}
