/*
 * Builds the flat string lists that make up the calculation-result and measurement-result sections
 * of an export, with every header and label looked up through one shared translation reader. Each
 * protected builder (user-defined equation, statistics, linear-regression or cubic/4PL/5PL
 * standard curve, well-scan grid) starts a fresh list, appends sections made by the private
 * helpers in a fixed order, and ends with two AddNull calls. GetFlatDistinctOperations separately
 * flattens a measurement sequence into one OperationParameters entry per exported measurement. It
 * expands kinetic iterations, wavelength scans, dual-channel fluorescence and absorbance
 * path-length variants. Small helpers split sample identifiers into a prefix and trailing digits
 * and turn column indexes into letters.
 */
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities.Comparators;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.MeasurementSequence;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.Extensions;
using BRITELIX.Entities.HelperClasses;
using System.Collections.Concurrent;
using System.Text.Json;
using Constants = BRITELIX.BusinessLogic.Export.Utilities.Constants;

namespace BRITELIX.BusinessLogic.Export
{
    /// <summary>
    /// Holds only static members; the protected builders are reachable from subclasses and
    /// GetFlatDistinctOperations is public.
    /// </summary>
    internal class LayoutExporter
    {
        /// <summary>
        /// Obtained once when the type initializes and shared by every call, so all translated text
        /// in this class comes from the translation.json under the application's Resources folder.
        /// </summary>
        protected static readonly JsonReader _reader = JsonReader.GetInstance(Path.Combine(AppContext.BaseDirectory, "Resources", "translation.json"));

        /// <summary>
        /// Emits an equation row built by GetEquation, which is empty for anything other than basic
        /// arithmetic, followed by a result row formatted by FormatEvaluationResult.
        /// </summary>
        protected static List<string> GetUserDefinedCalculationResult(double? result, CalculationDto calculation, ScreenDto screen)
        {
            var data = new List<string>();

            data.AddRow(_reader.Get("export.calculation_results.equation"), GetEquation(calculation, screen));
            data.AddRow(_reader.Get("export.calculation_results.result"), HelperFunctions.FormatEvaluationResult(result)).AddNull().AddNull();

            return data;
        }

        /// <summary>
        /// The attributes type picks both the operator list and the label style. StatisticsDto
        /// gives sample-type labels and KineticStatisticsDto gives well labels. Any other type
        /// leaves operators null and so yields an empty list.
        /// </summary>
        protected static List<string> GetStatisticResult(StatisticalMetricsDto statisticResult, CalculationAttributes attributes)
        {
            (var isStatistics, var operators) = attributes switch
            {
                StatisticsDto            stat => (true, stat.operators.Value!),
                KineticStatisticsDto kinStat => (false, kinStat.operators.Value!),
                _                   => (false, null!)
            };

            // Returning early here also skips the trailing AddNull pair, so an unsupported or
            // missing result contributes nothing at all.
            if (operators is null || statisticResult is null)
                return new List<string>();

            // One column header per operator, in the operator order used again for the values in
            // each row below.
            var operatorHeaders = operators.Select(op => _reader.Get($"export.calculation_results.param_{op}")).ToList();

            // Null items and items without a label are dropped before ordering. Duplicate labels
            // collapse to the first item in comparator order, because OrderBy is stable and
            // GroupBy keeps element order inside a group.
            var groupedResults = statisticResult.Metrics!
                .Where(item => item != null && item.Label != null)
                .Cast<StatisticalMetricDto>()
                .OrderBy(item => item.Label, new SampleOrWellComparator())
                .GroupBy(item => item.Label!)
                .ToDictionary(group => group.Key, group => group.First());

            var data = new List<string>();

            // The first header cell names the row axis: sample type for plain statistics, well for
            // kinetic statistics.
            var titleKey = isStatistics ? "sample_type" : "title_well";
            var title = _reader.Get($"export.calculation_results.{titleKey}");
            data.AddRow(title, operatorHeaders.ToArray());
            foreach (var (key, result) in groupedResults)
            {
                // Splits off trailing digits, e.g. "X12" gives prefix "X" and suffix "12", while
                // "AB" gives prefix "AB" and an empty suffix.
                var (prefix, suffix) = ParseSampleType(key);

                // A prefix missing from SAMPLE_TYPE_PREFIX_MAPPER falls back to an empty key
                // before translation.
                var translatedPrefix = _reader.Get(Constants.SAMPLE_TYPE_PREFIX_MAPPER.GetValueOrDefault(prefix, string.Empty));
                // With no trailing digits the row is labelled by the translated prefix alone. With
                // digits, statistics rows read "translated prefix: key" (e.g. "<label for X>:
                // X12") and kinetic rows keep the raw key.
                var translationKey = string.IsNullOrEmpty(suffix) ? translatedPrefix : isStatistics ? $"{translatedPrefix}: {key}" : key;

                // A null result for an operator becomes an empty cell, so every row keeps as many
                // cells as there are headers.
                data.AddRow(translationKey, operators.Select(op => HelperFunctions.FormatEvaluationResult(op.GetAssociatedResult(result)) ?? "").ToArray());
            }

            data.AddNull().AddNull();
            return data;
        }

        /// <summary>
        /// Section order is fixed: method and function parameters, then fit-quality metrics when
        /// present, then the input table. A null result yields an empty list.
        /// </summary>
        protected static List<string> GetStandardLRResult(ResponseLinearRegressionResult linearRegressionResult)
        {
            var data = new List<string>();

            if (linearRegressionResult is null)
                return data;

            data.AddRange(GetLinearRegression(linearRegressionResult));
            data.AddRange(GetLinearRegressionMetrics(linearRegressionResult.metrics));
            data.AddRange(GetStandardTableData(linearRegressionResult, null));

            return data.AddNull().AddNull();
        }

        /// <summary>
        /// Only the three fit methods handled below write content. Any other FitMethod value still
        /// returns the list with its two AddNull calls appended, not an empty list.
        /// </summary>
        protected static List<string> GetStandardCubic4pl5plResult(Cubic4PL5PLResponseResultToUI cubic4pl5plResult, StandardCurveDto calculation)
        {
            var data = new List<string>();

            if (cubic4pl5plResult is null || calculation is null)
                return data;

            // All three branches share the metrics and input-table sections and differ only in the
            // method/parameter block.
            switch (calculation.FitMethod.Value)
            {
                case FitMethod.CUBIC_SPLINE:
                    data.AddRange(GetCubicSpline(cubic4pl5plResult));
                    data.AddRange(GetCubic4pl5plMetrics(cubic4pl5plResult.metrics));
                    data.AddRange(GetStandardTableData(null, cubic4pl5plResult));
                    break;

                case FitMethod.FOUR_PARAM_LOGISTIC:
                    data.AddRange(Get4pl(cubic4pl5plResult));
                    data.AddRange(GetCubic4pl5plMetrics(cubic4pl5plResult.metrics));
                    data.AddRange(GetStandardTableData(null, cubic4pl5plResult));
                    break;

                case FitMethod.FIVE_PARAM_LOGISTIC:
                    data.AddRange(Get5pl(cubic4pl5plResult));
                    data.AddRange(GetCubic4pl5plMetrics(cubic4pl5plResult.metrics));
                    data.AddRange(GetStandardTableData(null, cubic4pl5plResult));
                    break;
            }

            return data.AddNull().AddNull();
        }

        /// <summary>
        /// Writes the method name, the translated function text and the a and b coefficients. A
        /// null function leaves those coefficients to FormatEvaluationResult as null.
        /// </summary>
        private static List<string> GetLinearRegression(ResponseLinearRegressionResult linearRegressionResult)
        {
            var data = new List<string>();

            data.AddRow(_reader.Get("export.calculation_results.title_method"), _reader.Get("export.calculation_results.linear_regression"));
            data.AddRow(_reader.Get("export.calculation_results.title_func"), $"{_reader.Get("export.calculation_results.lin_reg_func")}");
            data.AddRow(_reader.Get("export.calculation_results.tile_func_params"));
            data.AddRow(_reader.Get("export.calculation_results.lin_reg_param_a"), HelperFunctions.FormatEvaluationResult(linearRegressionResult.function?.a));
            data.AddRow(_reader.Get("export.calculation_results.lin_reg_param_b"), HelperFunctions.FormatEvaluationResult(linearRegressionResult.function?.b)).AddNull();

            return data;
        }

        /// <summary>
        /// For basic arithmetic, each operand is either a previous basic calculation or a literal
        /// value. A linked operand is rendered as the translated "result from" text, the "basic"
        /// text and that calculation's display name. A literal operand is rendered as ValueX or
        /// ValueY via ToString. The operator text comes from the "op_" translation key plus the
        /// operator value. All other calculation kinds give an empty string.
        /// </summary>
        private static string GetEquation(CalculationDto calculation, ScreenDto screen)
        {
            if (calculation.Attributes.Value is BasicArithmeticDto basicArithmetic)
            {
                var prevCalculationOne = GetPreviousCalculation(basicArithmetic.OperationX.Value, screen);
                var prevCalculationTwo = GetPreviousCalculation(basicArithmetic.OperationY.Value, screen);

                // A literal operand whose value is null becomes null here and shows as empty text
                // in the interpolated string.
                var resultOne = prevCalculationOne is not null ? _reader.Get("export.calculation_results.basic") + " " + prevCalculationOne.DisplayName.Value : basicArithmetic.ValueX.Value?.ToString();
                var resultTwo = prevCalculationTwo is not null ? _reader.Get("export.calculation_results.basic") + " " + prevCalculationTwo.DisplayName.Value : basicArithmetic.ValueY.Value?.ToString();

                var op = _reader.Get("export.calculation_info.op_" + basicArithmetic.@operator.Value);

                var opPart = prevCalculationOne is not null ? _reader.Get("export.calculation_results.result_from") + " " + resultOne : resultOne;
                var oppPart = prevCalculationTwo is not null ? _reader.Get("export.calculation_results.result_from") + " " + resultTwo : resultTwo;

                return $"{opPart} {op} {oppPart}";
            }

            return string.Empty;
        }

        /// <summary>
        /// Null metrics add nothing. Otherwise a title row is followed by R², adjusted R², RSS and
        /// the lld value, in that order.
        /// </summary>
        private static List<string> GetLinearRegressionMetrics(ResponseLinearRegressionMetrics metrics)
        {
            var data = new List<string>();

            if (metrics is null)
                return data;

            data.AddRow(_reader.Get("export.calculation_results.title_fit_quality"));
            data.AddRow(_reader.Get("export.calculation_results.param_rs"), HelperFunctions.FormatEvaluationResult(metrics.rSquared));
            data.AddRow(_reader.Get("export.calculation_results.param_ars"), HelperFunctions.FormatEvaluationResult(metrics.adjustedRSquared));
            data.AddRow(_reader.Get("export.calculation_results.param_rss"), HelperFunctions.FormatEvaluationResult(metrics.rss));
            data.AddRow(_reader.Get("export.calculation_results.param_lld"), HelperFunctions.FormatEvaluationResult(metrics.lld)).AddNull();

            return data;
        }

        /// <summary>
        /// The spline has no fixed parameter names. Coefficients arrive as objects, and each
        /// numeric property is written as a name/value pair.
        /// </summary>
        private static List<string> GetCubicSpline(Cubic4PL5PLResponseResultToUI cubicSplineResult)
        {
            var data = new List<string>();

            data.AddItems(_reader.Get("export.calculation_results.title_method"), _reader.Get("export.calculation_results.cubic_spline"));
            data.AddItems(_reader.Get("export.calculation_results.title_func"), _reader.Get("export.calculation_results.cubic_spline_func"));
            data.AddItems(_reader.Get("export.calculation_results.tile_func_params"));

            var coefficients = cubicSplineResult.coefficients;
            // With no coefficients only the method, function and parameter-title lines are
            // written.
            if (coefficients == null || coefficients.Count == 0)
                return data;

            // Items that are not JsonElement are skipped; AddNull after each element separates one
            // coefficient set from the next.
            foreach (var element in coefficients.OfType<JsonElement>())
            {
                foreach (var prop in element.EnumerateObject())
                {
                    // The identifier property labels the set rather than holding a coefficient, so
                    // it is left out whatever its case.
                    if (prop.Name.Equals("identifier", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (prop.Value.TryGetDouble(out var d))
                        data.AddItems(prop.Name, HelperFunctions.FormatEvaluationResult(d));
                }
                
                data.AddNull();
            }

            return data;
        }

        /// <summary>
        /// Same layout as the linear-regression metrics, but with MSE, R², RSS and Syx.
        /// </summary>
        private static List<string> GetCubic4pl5plMetrics(Cubic4PL5PLMetricsToUI metrics)
        {
            var data = new List<string>();

            if (metrics is null)
                return data;

            data.AddRow(_reader.Get("export.calculation_results.title_fit_quality"));
            data.AddRow(_reader.Get("export.calculation_results.param_mse"), HelperFunctions.FormatEvaluationResult(metrics.mse));
            data.AddRow(_reader.Get("export.calculation_results.param_rs"), HelperFunctions.FormatEvaluationResult(metrics.rSquared));
            data.AddRow(_reader.Get("export.calculation_results.param_rss"), HelperFunctions.FormatEvaluationResult(metrics.rss));
            data.AddRow(_reader.Get("export.calculation_results.param_syx"), HelperFunctions.FormatEvaluationResult(metrics.syx)).AddNull();

            return data;
        }

        /// <summary>
        /// Writes the four coefficients a to d of the four-parameter logistic fit under its method
        /// and function lines.
        /// </summary>
        private static List<string> Get4pl(Cubic4PL5PLResponseResultToUI _4plResult)
        {
            var data = new List<string>();

            data.AddRow(_reader.Get("export.calculation_results.title_method"), _reader.Get("export.calculation_results.4pl"));
            data.AddRow(_reader.Get("export.calculation_results.title_func"), _reader.Get("export.calculation_results.4pl_func"));
            data.AddRow(_reader.Get("export.calculation_results.tile_func_params"));
            data.AddRow(_reader.Get("export.calculation_results.4pl_param_a"), HelperFunctions.FormatEvaluationResult(_4plResult.function?.a));
            data.AddRow(_reader.Get("export.calculation_results.4pl_param_b"), HelperFunctions.FormatEvaluationResult(_4plResult.function?.b));
            data.AddRow(_reader.Get("export.calculation_results.4pl_param_c"), HelperFunctions.FormatEvaluationResult(_4plResult.function?.c));
            data.AddRow(_reader.Get("export.calculation_results.4pl_param_d"), HelperFunctions.FormatEvaluationResult(_4plResult.function?.d)).AddNull();
            
            return data;
        }

        /// <summary>
        /// Same layout as Get4pl plus the fifth coefficient g.
        /// </summary>
        private static List<string> Get5pl(Cubic4PL5PLResponseResultToUI _5plResult)
        {
            var data = new List<string>();

            data.AddItems(_reader.Get("export.calculation_results.title_method"), _reader.Get("export.calculation_results.5pl"));
            data.AddItems(_reader.Get("export.calculation_results.title_func"), _reader.Get("export.calculation_results.5pl_func"));
            data.AddItems(_reader.Get("export.calculation_results.tile_func_params"));
            data.AddItems(_reader.Get("export.calculation_results.5pl_param_a"), HelperFunctions.FormatEvaluationResult(_5plResult.function?.a));
            data.AddItems(_reader.Get("export.calculation_results.5pl_param_b"), HelperFunctions.FormatEvaluationResult(_5plResult.function?.b));
            data.AddItems(_reader.Get("export.calculation_results.5pl_param_c"), HelperFunctions.FormatEvaluationResult(_5plResult.function?.c));
            data.AddItems(_reader.Get("export.calculation_results.5pl_param_d"), HelperFunctions.FormatEvaluationResult(_5plResult.function?.d));
            data.AddItems(_reader.Get("export.calculation_results.5pl_param_g"), HelperFunctions.FormatEvaluationResult(_5plResult.function?.g)).AddNull();

            return data;
        }

        /// <summary>
        /// Prefers the linear-regression input table and falls back to the cubic/4PL/5PL one. When
        /// neither is present, no title or header is written.
        /// </summary>
        private static List<string> GetStandardTableData(ResponseLinearRegressionResult? linearRegressionResult, Cubic4PL5PLResponseResultToUI? cubic4pl5plResult)
        {
            var rows = linearRegressionResult?.inputDataTable?.GetStandardTableParameters(_reader) ??
                       cubic4pl5plResult?.inputDataTable?.GetStandardTableParameters(_reader);

            var data = new List<string>();

            if (rows is not null)
            {
                data.AddItems(_reader.Get("export.calculation_results.title_list"));
                // Six columns, matched in order by the six values added for each row below.
                data.AddItems(
                    _reader.Get("export.calculation_results.sample_type"),
                    _reader.Get("export.calculation_results.title_well"),
                    _reader.Get("export.calculation_results.title_raw"),
                    _reader.Get("export.calculation_results.title_concentration"),
                    _reader.Get("export.calculation_results.title_pred_conc"),
                    _reader.Get("export.calculation_results.title_conc_diff")
                );

                rows.ForEach(row =>
                {
                    // Each row is labelled through GetSampleTypeLabel, so a bare mapped prefix is
                    // translated and a numbered identifier is kept as is.
                    var type = GetSampleTypeLabel(row.Identifier) ?? string.Empty;
                    data.AddItems(type, row.Coordinates, row.YValue, row.XValue, row.XPredicted, row.XDifference);
                });
            }

            return data;
        }

        /// <summary>
        /// resultsLookup maps a well (row, column) to its scan results keyed by (scan row, scan
        /// column). A null Rows or Cols counts as 0, so a grid with no rows contributes only
        /// headers and the trailing AddNull pair.
        /// </summary>
        protected static List<string> GetWellScanResultTable(
            Dictionary<(int, int), Dictionary<(int, int), double?>>? resultsLookup,
            (int? Rows, int? Cols) wellScanParameters,
            bool isDataOnly,
            OperationType? opType)
        {
            var data = new List<string>();
            var rows = wellScanParameters.Rows ?? 0;
            var cols = wellScanParameters.Cols ?? 0;

            // Header: well, scan position, then one numbered column per scan column, e.g. Cols = 3
            // gives 1, 2, 3.
            if (!isDataOnly)
            {
                var headers = new List<string>
                {
                    _reader.Get("export.measurement_results.well"),
                    _reader.Get("export.measurement_results.xy_scan_position")
                }
                .Concat(Enumerable.Range(1, cols).Select(c => c.ToString()))
                .ToArray();

                data.AddItems(headers);
            }

            // Wells are built in parallel into a concurrent map keyed by well, and the output is
            // ordered afterwards, so thread scheduling does not change the result.
            var concurrentResults = new ConcurrentDictionary<(int, int), List<List<string>>>();

            Parallel.ForEach(resultsLookup ?? new Dictionary<(int, int), Dictionary<(int, int), double?>>(), kv =>
            {
                var ((wellRow, wellCol), wellResults) = kv;
                // The letter comes from the well column (1-based, shifted to 0 for GetLetter) and
                // the number from the well row, e.g. (row 3, column 2) gives "B3".
                var wellLetter = $"{GetLetter(wellCol - 1)}{wellRow}";

                var groupRows = new List<List<string>>();

                // Each well yields one line per scan row. Only the first line carries the well
                // label, and each line starts with its scan-row number.
                for (var scanRow = 1; scanRow <= rows; scanRow++)
                {
                    var rowData = new List<string>
                    {
                        scanRow == 1 ? wellLetter : string.Empty,
                        scanRow.ToString()
                    };

                    // A missing well entry, a missing scan position or a null value shows as "-";
                    // other values are formatted by FormatMeasurementResult for the operation
                    // type.
                    for (var scanCol = 1; scanCol <= cols; scanCol++)
                        rowData.Add(wellResults != null && wellResults.TryGetValue((scanRow, scanCol), out var scanResult) && scanResult.HasValue
                            ? HelperFunctions.FormatMeasurementResult(scanResult, opType)
                            : "-");

                    groupRows.Add(rowData);
                }

                concurrentResults[(wellRow, wellCol)] = groupRows;
            });

            // Wells are ordered by column, then by row, and each well's lines stay together in
            // scan-row order.
            concurrentResults
                .OrderBy(kv => kv.Key.Item2)
                .ThenBy(kv => kv.Key.Item1)
                .SelectMany(kv => kv.Value)
                .ToList()
                .ForEach(row => data.AddItems(row.ToArray()));

            data.AddNull().AddNull();
            return data;
        }

        /// <summary>
        /// A null or empty sequence gives an empty list. Otherwise operations are expanded in four
        /// stages: kinetic iterations, scan steps or dual channels, removal of non-measurement
        /// types, and absorbance path-length pairs.
        /// </summary>
        public static List<OperationParameters> GetFlatDistinctOperations(List<OperationDto> measurementSequence, bool isListExport = false)
        {
            if (measurementSequence == null || measurementSequence.Count == 0)
                return [];

            // Returns one or more copies of a single operation; an operation that is neither a
            // scan with parameters nor a dual measurement passes through unchanged.
            IEnumerable<OperationParameters> ExpandScansAndDuals(OperationParameters op)
            {
                // One copy per wavelength step, counted as (int)((max − min) / step) + 1. For
                // example, 400 to 410 in steps of 5 gives copies at 400, 405 and 410. An
                // excitation scan writes the step into the excitation slot, and an emission scan
                // writes it into the emission slot. A scan without parameters falls through to the
                // checks below.
                if (op.MeasurementType is MeasurementType.EXCITATION_SCAN or MeasurementType.EMISSION_SCAN)
                    if (op.WavelengthScanParameters is (double min, double max, double step))
                        return Enumerable.Range(0, (int)((max - min) / step) + 1)
                                         .Select(i => op with
                                         {
                                             CurrentSpectrum = min + i * step,
                                             Channel1Wavelengths = op.MeasurementType == MeasurementType.EXCITATION_SCAN
                                                ? ((min + i * step).ToString(), op.Channel1Wavelengths.Item2)
                                                : (op.Channel1Wavelengths.Item1, (min + i * step).ToString())
                                         });

                // Produces channel 1 and channel 2 copies, each carrying its own pair in
                // Channel1Wavelengths.
                if (op.MeasurementType.IsDualFIMeasurement())
                {
                    var excitationWavelengths = new[] { op.Channel1Wavelengths.Item1, op.Channel2Wavelengths.Item1 };
                    var emissionWavelengths = new[] { op.Channel1Wavelengths.Item2, op.Channel2Wavelengths.Item2 };

                    return Enumerable.Range(0, 2).Select(i =>
                    {
                        // An empty channel-2 wavelength falls back to the channel-1 value, so both
                        // copies always have an excitation and an emission entry when channel 1
                        // does.
                        var ex = !string.IsNullOrEmpty(excitationWavelengths.ElementAt(i)) ? excitationWavelengths.ElementAt(i) : excitationWavelengths.First();
                        var em = !string.IsNullOrEmpty(emissionWavelengths.ElementAt(i)) ? emissionWavelengths.ElementAt(i) : emissionWavelengths.First();

                        // CurrentSpectrum takes the emission wavelength when it parses as a
                        // number, and otherwise stays null.
                        var opCopy = op with
                        {
                            Channel = i + 1,
                            Channel1Wavelengths = (ex, em),
                            CurrentSpectrum = double.TryParse(em, out var d) ?
                                d :
                                null
                        };

                        return opCopy;
                    });
                }

                return Enumerable.Repeat(op, 1);
            }

            var operations = measurementSequence
                .SelectMany(operation =>
                {
                    // A kinetic operation with children and KineticDto attributes is replaced by
                    // its children repeated for every iteration. A kinetic operation lacking
                    // either is treated like any other single operation.
                    if (operation.Type.Value is OperationType.PLATE_KINETIC or OperationType.WELL_KINETIC)
                    {
                        if (operation.Children.Value is not null && operation.Attributes.Value is KineticDto kineticOperation)
                        {
                            // List export is child-major: children A and B over 2 iterations give
                            // A1, A2, B1, B2.
                            if (isListExport)
                                return operation.Children.Value
                                                .SelectMany(child =>
                                                    Enumerable.Range(1, kineticOperation.NumberOfIterations!.Value)
                                                        .Select(iteration => child.GetOperationParameters() with { Iteration = iteration }));

                            // Other exports are iteration-major: A1, B1, A2, B2.
                            return Enumerable.Range(1, kineticOperation.NumberOfIterations!.Value)
                                .SelectMany(iteration =>
                                    operation.Children.Value
                                        .Select(child => child.GetOperationParameters() with { Iteration = iteration }));
                        }
                    }

                    // A non-kinetic operation contributes its own parameters once.
                    return Enumerable.Repeat(operation.GetOperationParameters(), 1);
                })
                .SelectMany(op => ExpandScansAndDuals(op))
                .Where(operation => !Constants.NON_MEASUREMENT_OPERATIONS.Contains(operation.Type))
                .SelectMany(operation =>
                {
                    // A mono absorbance with a path length appears twice: first as measured with
                    // the path length, then as a raw-absorbance copy without it.
                    if (operation.Type == OperationType.ABS_MONO && operation.PathLength.HasValue)
                        return new[] { operation, operation with { PathLength = null, IsRawAbsorbance = true } };

                    return Enumerable.Repeat(operation, 1);
                });

            // For list export, entries are grouped by Id in first-seen order. Within each group,
            // ordering by IsRawAbsorbance puts corrected entries before raw ones, and OrderBy is
            // stable so equal entries keep their order.
            return (isListExport
                    ? operations.GroupBy(m => m.Id).SelectMany(g => g.OrderBy(m => m.IsRawAbsorbance))
                    : operations)
                .ToList();
        }

        /// <summary>
        /// Expects a value of the form "&lt;Basic type value&gt;||&lt;ordinal&gt;" and returns the
        /// first evaluation in the protocol with that ordinal. Any other prefix, a value without
        /// "||", a non-numeric ordinal or a missing protocol gives null.
        /// </summary>
        private static CalculationDto? GetPreviousCalculation(string? value, ScreenDto screen)
        {
            var parts = value?.Split("||");
            if (parts is { Length: > 1 } && parts[0] == CalculationType.Basic.ToEnumMemberAttrValue())
            {
                var ordinal = parts[1];
                return screen?.Protocol?.EvaluationSequenceDtos.Value?.Find(e => int.TryParse(ordinal, out var result) && e.Ordinal.Value == result);
            }

            return null;
        }

        /// <summary>
        /// The lazy first group leaves all trailing digits to the second. The second group can
        /// match an empty string, so for a non-empty identifier Suffix is empty rather than null
        /// when there are no digits. An empty identifier returns default.
        /// </summary>
        private static (string Prefix, string? Suffix) ParseSampleType(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return default;

            var match = System.Text.RegularExpressions.Regex.Match(identifier, @"^(.*?)(\d*)$");
            var prefix = match.Groups[1].Value;
            var suffix = match.Groups[2].Success ? match.Groups[2].Value : null;
            return (prefix, suffix);
        }

        /// <summary>
        /// Trailing digits are stripped only to test for them: a bare prefix found in
        /// SAMPLE_TYPE_PREFIX_MAPPER is translated, while an identifier with digits or an unmapped
        /// prefix is returned unchanged.
        /// </summary>
        private static string GetSampleTypeLabel(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                return string.Empty;

            var prefix = System.Text.RegularExpressions.Regex.Replace(identifier, @"\d+$", string.Empty);

            return prefix.Length == identifier.Length && Constants.SAMPLE_TYPE_PREFIX_MAPPER.TryGetValue(prefix, out var labelKey) ?
                    _reader.Get(labelKey) :
                    identifier;
        }

        /// <summary>
        /// Zero-based index to a column letter: 0 gives "A" and 25 gives "Z". From 26 on, an "A" is
        /// prefixed, so 26 gives "AA" and 27 gives "AB".
        /// </summary>
        protected static string GetLetter(int number)
        {
            if (number < 26)
                return ((char)('A' + number)).ToString();

            return $"A{(char)('A' + number - 26)}";
        }
    }
}
