/*
 * Builds the calculation-specific block of an export as a flat list of strings.
 * GetCalculationSpecificData picks one builder by calculation type. Each builder casts the
 * calculation's attributes to its own DTO, looks up translated labels through the shared reader,
 * and appends label/value rows with AddRow. Operand references are turned into readable text by
 * GetCalculationDataSource, using the screen protocol's measurements and evaluations. Each builder
 * ends with the output-name row followed by AddNull.
 */
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.BusinessLogic.Export.Utilities;

namespace BRITELIX.BusinessLogic.Export
{
    public static class CalculationsDetailExporter
    {
        /// <summary>
        /// One reader is loaded from Resources/translation.json under the application base
        /// directory and shared by every method. Most keys are built by appending enum or attribute
        /// values to a fixed prefix.
        /// </summary>
        private static readonly JsonReader _reader = JsonReader.GetInstance(Path.Combine(AppContext.BaseDirectory, "Resources", "translation.json"));

        public static List<string> GetCalculationSpecificData(ScreenDto screen, CalculationDto calculation)
        {
            // Statistic and Kinetic_Statistics share one builder. Any other type gets a new empty
            // list, so the caller adds no rows for it.
            return calculation.Type.Value switch
            {
                CalculationType.Basic => GetBasic(calculation, screen),
                CalculationType.Blank => GetBlank(calculation, screen),
                CalculationType.Statistic or CalculationType.Kinetic_Statistics => GetStatistic(calculation, screen),
                CalculationType.Standard_Curve => GetStandardCurve(calculation, screen),
                _ => Enumerable.Empty<string>().ToList()
            };
        }

        private static List<string> GetBasic(CalculationDto calculation, ScreenDto screen)
        {
            List<string> data = [];
            // The as cast yields null when the attributes are of another type. The
            // null-conditional reads below then pass null into the rows instead of throwing.
            var attribute = calculation.Attributes.Value as BasicArithmeticDto;

            data.AddRow(_reader.Get("export.calculation_info.title"),
                $"{_reader.Get("export.calculation_info.basic")} - {calculation.DisplayName.Value}");
            data.AddRow(_reader.Get("export.calculation_info.op_x"), GetCalculationDataSource(screen, attribute?.OperationX.Value, attribute?.ValueX.Value));
            data.AddRow(_reader.Get("export.calculation_info.op_y"), GetCalculationDataSource(screen, attribute?.OperationY.Value, attribute?.ValueY.Value));
            // The operator value's string form completes the op_ key. With a null attribute the
            // key ends in plain op_.
            data.AddRow(_reader.Get("export.calculation_info.operator"), _reader.Get($"export.calculation_info.op_{attribute?.@operator.Value}"));
            // This row shows the formula symbolically: the translated X label, operator label and
            // Y label joined by spaces, not the operand values themselves.
            data.AddRow(_reader.Get("export.calculation_info.output"), $"{_reader.Get("export.calculation_info.op_x")} {_reader.Get($"export.calculation_info.op_{attribute?.@operator.Value}")} {_reader.Get("export.calculation_info.op_y")}");
            data.AddRow(_reader.Get("export.calculation_info.output_name"), calculation.DisplayName.Value).AddNull();

            return data;
        }

        private static List<string> GetBlank(CalculationDto calculation, ScreenDto screen)
        {
            List<string> data = [];
            var attribute = calculation.Attributes.Value as BlankCorrectionDto;

            data.AddRow(_reader.Get("export.calculation_info.title"), $"{_reader.Get("export.calculation_info.blank")} - {calculation.DisplayName.Value}");
            data.AddRow(_reader.Get("export.calculation_info.op_x"), GetCalculationDataSource(screen, attribute?.OperationX.Value));
            data.AddRow(_reader.Get("export.calculation_info.output"), $"{_reader.Get("export.calculation_info.op_x")} - {_reader.Get("export.calculation_info.blank_output")}");
            data.AddRow(_reader.Get("export.calculation_info.output_name"), calculation.DisplayName.Value).AddNull();

            return data;
        }

        private static List<string> GetStatistic(CalculationDto calculation, ScreenDto screen)
        {
            List<string> data = [];

            // Kinetic statistics carry no sample type, so it is null for them. An unrecognised
            // attribute type leaves all three values null.
            var (operationX, sampleType, operators) = calculation.Attributes.Value switch
            {
                StatisticsDto attr => (attr.OperationX.Value, attr.valueX.Value, attr.operators.Value),
                KineticStatisticsDto attr => (attr.OperationX.Value, null, attr.operators.Value),
                _ => ((string?)null, (string?)null, (List<Statistic>?)null),
            };

            // Each Statistic is translated through a param_ key. Null operators give an empty
            // sequence, so the parameters row is an empty string.
            var parameters = operators?.Select(op => _reader.Get($"export.calculation_info.param_{op}")) ?? Enumerable.Empty<string>();

            // The title key uses the calculation type itself, so Statistic and Kinetic_Statistics
            // get different titles.
            data.AddRow(_reader.Get("export.calculation_info.title"), $"{_reader.Get($"export.calculation_info.{calculation.Type.Value}")} - {calculation.DisplayName.Value}");
            data.AddRow(_reader.Get("export.calculation_info.op_x"), GetCalculationDataSource(screen, operationX));
            // When sampleType is null the concatenation gives the bare sample_type_ key.
            data.AddRow(_reader.Get("export.calculation_info.sample_type"), _reader.Get("export.calculation_info.sample_type_" + sampleType));
            data.AddRow(_reader.Get("export.calculation_info.parameters"), string.Join(Delimiter.SEMICOLON.GetSymbol(), parameters.ToList()));
            data.AddRow(_reader.Get("export.calculation_info.output_name"), calculation.DisplayName.Value).AddNull();

            return data;
        }

        private static List<string> GetStandardCurve(CalculationDto calculation, ScreenDto screen)
        {
            List<string> data = [];
            var attribute = calculation.Attributes.Value as StandardCurveDto;

            data.AddRow(_reader.Get("export.calculation_info.title"), $"{_reader.Get("export.calculation_info.standard_curve")} - {calculation.DisplayName.Value}");
            data.AddRow(_reader.Get("export.calculation_info.data"), GetCalculationDataSource(screen, attribute?.OperationX.Value));
            data.AddRow(_reader.Get("export.calculation_info.fit_method_title"), _reader.Get($"export.calculation_info.{attribute?.FitMethod.Value}"));
            data.AddRow(_reader.Get("export.calculation_info.weighting_title"), _reader.Get($"export.calculation_info.{attribute?.Weighting.Value}"));
            data.AddRow(_reader.Get("export.calculation_info.x_axis"), attribute?.TitleX.Value);
            data.AddRow(_reader.Get("export.calculation_info.auto_scale_axis"), attribute?.AutoScaleX.Value);

            // The min and max rows appear only when auto-scaling is off. A null attribute skips
            // them.
            if (attribute != null && !attribute.AutoScaleX.Value)
            {
                data.AddRow(_reader.Get("export.calculation_info.scale_min"), attribute?.MinScaleX.Value);
                data.AddRow(_reader.Get("export.calculation_info.scale_max"), attribute?.MaxScaleX.Value);
            }

            data.AddRow(_reader.Get("export.calculation_info.scaling"), attribute?.ScalingTypeX.Value);

            data.AddRow(_reader.Get("export.calculation_info.y_axis"), attribute?.TitleY.Value);
            data.AddRow(_reader.Get("export.calculation_info.auto_scale_axis"), attribute?.AutoScaleY.Value);

            if (attribute != null && !attribute.AutoScaleY.Value)
            {
                data.AddRow(_reader.Get("export.calculation_info.scale_min"), attribute?.MinScaleY.Value);
                data.AddRow(_reader.Get("export.calculation_info.scale_max"), attribute?.MaxScaleY.Value);
            }

            data.AddRow(_reader.Get("export.calculation_info.scaling"), attribute?.ScalingTypeY.Value);

            data.AddRow(_reader.Get("export.calculation_info.output_name"), calculation.DisplayName.Value).AddNull();

            return data;
        }

        /// <summary>
        /// The operand is either a reference in the form entity||ordinal||displayName or a plain
        /// value. operandValue is used only for the user-defined text.
        /// </summary>
        private static string GetCalculationDataSource(ScreenDto screen, string? operand, string? operandValue = null)
        {
            // A null or empty operand is returned as it is, so the caller may receive null.
            if (string.IsNullOrEmpty(operand)) return operand!;

            var measurements = HelperFunctions.GetFlattenedMeasurements(screen.Protocol?.MeasurementSequenceDtos.Value);
            var evaluationset = screen.Protocol?.EvaluationSequenceDtos.Value;


            string[] splits = operand.Split("||");

            // This is the default text: the translated user-defined label and operandValue joined
            // by the list delimiter. It stays in place when the operand has no || or its entity
            // matches neither enum.
            string text = string.Join(ListExtensions.Delimiter.GetSymbol(),
                _reader.Get("export.calculation_info.user_defined_value"),
                operandValue ?? string.Empty);

            if (splits.Length > 1)
            {
                // An operand containing || must have at least three parts, and the ordinal must be
                // numeric for Convert.ToInt32 below.
                string entity = splits[0], ordinal = splits[1], displayName = splits[2];

                // A measurement must match on type, ordinal and display name. The text becomes its
                // translated name, a dash, and the display name; if none matches, the name lookup
                // gets null.
                if (entity.ToEnumValue<OperationType>() is OperationType opType && measurements != null)
                {
                    var measurement = measurements.Find(o => o.Type.Value == opType && o.Ordinal.Value == Convert.ToInt32(ordinal) && o.DisplayName.Value == displayName);
                    text = _reader.Get(measurement?.Name.Value) + " - " + displayName;
                }
                

                // Evaluations match on type and ordinal only. If the entity parses as both enums,
                // this assignment overrides the measurement text. For example, an entity naming a
                // calculation type with ordinal 2 finds that evaluation, and the text is its
                // translated type followed by its display name.
                if (entity.ToEnumValue<CalculationType>() is CalculationType calcType && evaluationset != null)
                {
                    var evaluation = evaluationset.Find(o => o.Type.Value == calcType && o.Ordinal.Value == Convert.ToInt32(ordinal));
                    text = $"{_reader.Get($"export.calculation_info.{evaluation?.Type.Value}")} {evaluation?.DisplayName.Value}";
                }
            }


            return text;

        }
    }
}
