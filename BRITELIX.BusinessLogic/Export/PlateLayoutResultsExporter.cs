/*
 * Builds the text lines of a plate-layout export, which holds per-operation measurement tables
 * followed by per-calculation result sections. Export first asks GetMeasurementResults for one
 * block per flattened protocol operation. AddResultBlock filters the screen's raw results for that
 * operation and reshapes them into a well lookup. GetResultTable renders the lookup as a lettered
 * row by numbered column grid. Calculation sections come from ProcessCalculation, which matches
 * each evaluation to its result set by id and picks a renderer by calculation type. The parallel
 * queries keep protocol order through AsOrdered, so block order in the output matches the sequence
 * order.
 */
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Utilities;
using static BRITELIX.Entities.HelperClasses.HelperFunctions;

namespace BRITELIX.BusinessLogic.Export
{
    internal class PlateLayoutResultsExporter : LayoutExporter
    {
        public static List<string> Export(
            ScreenDto screen, List<DataSet> calculationResults, bool isDataOnly)
        {
            var result = new List<string>();

            // Measurement blocks always come first. In data-only mode the calculation sections are
            // skipped entirely, so only bare measurement grids remain.
            result.AddRange(GetMeasurementResults(screen, isDataOnly));
            result.AddRange(
                isDataOnly ? [] : GetCalculationResults(screen, calculationResults));

            return result;
        }

        private static List<string> GetMeasurementResults(ScreenDto screen, bool isDataOnly)
        {
            // A missing protocol leaves measurements null, and GetFlatDistinctOperations receives
            // that null as is.
            var measurements = screen.Protocol?.MeasurementSequenceDtos.Value;

            return [.. GetFlatDistinctOperations(measurements, false)
                .AsParallel()
                .AsOrdered()
                .Select(op => AddResultBlock(screen, op, isDataOnly))
                .SelectMany(block => block)];
        }
        /// <summary>
        /// Produces one measurement block: an optional title and settings header, then a grid or
        /// well-scan table for the operation's results.
        /// </summary>
        private static List<string> AddResultBlock(ScreenDto screen,
            OperationParameters operationParams,
            bool isDataOnly)
        {
            var data = new List<string>();

            // Only the fields used below are named. The discards skip tuple members that this
            // block does not need.
            var (opId,
                _,
                measurementType,
                name,
                channel,
                iteration,
                pathLength,
                isRaw,
                currentSpectrum,
                operationType,
                _,
                mode,
                existentAxisValues,
                (excitation, emission),
                (_, _),
                (_, _, _)) = operationParams;

            // The correction label is shown only when the operation has a path length, and that
            // same value drives the result correction below.
            var pl = pathLength != null ? LayoutExporter._reader.Get("export.measurement_results.pathlength") : string.Empty;

            // Flattens the sequence to roots plus their direct children, so an operation nested
            // deeper than one level is not found and is passed on as null.
            var operations = screen.Protocol?.MeasurementSequenceDtos.Value?.SelectMany(root => new[] { root }
                .Concat(root.Children.Value ?? Enumerable.Empty<OperationDto>())).ToList();

            var operation = operations?.Find(op => op.Id.Value == opId);

            if (!isDataOnly)
            {
                // The header is a title line, a row of four labels, a row of their values and a
                // blank line. A missing iteration shows as an empty cell.
                data.AddItems($"{LayoutExporter._reader.Get(isRaw ? "export.measurement_results.raw_title" : "export.measurement_results.title")} {LayoutExporter._reader.Get(measurementType)} - {name}");

                data.AddItems(
                    LayoutExporter._reader.Get("export.measurement_results.kinetic_cycle"),
                    LayoutExporter._reader.Get("export.measurement_results.excitation_wavelength"),
                    LayoutExporter._reader.Get("export.measurement_results.emission_wavelength"),
                    LayoutExporter._reader.Get("export.measurement_results.correction"))
                    .AddItems(
                        iteration?.ToString() ?? string.Empty,
                        excitation,
                        emission,
                        pl)
                    .AddNull();
            }

            // Keeps only results for this operation, cycle, spectrum and channel. An operation
            // without an iteration is matched against iteration 1.
            var results = screen?.Results
                .Where(result => result.OperationId == opId &&
                                 result.Iteration == (iteration ?? 1) &&
                                 result.Disc?.W == currentSpectrum &&
                                 result.Disc?.Channel == channel)
                .ToList();

            // Maps (WellX, WellY) to a map of (ScanX, ScanY) to the corrected value. A repeated
            // scan position within one well makes the inner ToDictionary throw.
            var resultsLookup = results?
                .OrderBy(m => m.WellY)
                .ThenBy(m => m.WellX)
                .GroupBy(m => (m.WellX, m.WellY))
                .ToDictionary(g => g.Key, g => g.ToDictionary(
                    m => (m.ScanX, m.ScanY), m => BRITELIX.Entities.HelperClasses.HelperFunctions.GetCorrectedMeasurementResult(m.Result, pathLength, operation)));

            // Standard mode reduces each well to its first scan value. Modes other than standard
            // and well scan add no table.
            data.AddRange(mode switch
            {
                MeasurementModeType.STANDARD => GetResultTable(
                    resultsLookup?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Values.FirstOrDefault()),
                    screen,
                    isDataOnly,
                    opType: operationType),

                MeasurementModeType.WELL_SCAN => GetWellScanResultTable(resultsLookup, existentAxisValues, isDataOnly, operationType),
                _ => []
            });

            return data;
        }

        /// <summary>
        /// Renders a plate grid. The key is (column, row), both 1-based. A null opType selects
        /// evaluation formatting, which the calculation sections use.
        /// </summary>
        private static List<string> GetResultTable(
            Dictionary<(int, int), double?>? resultsLookup,
            ScreenDto  screen,
            bool isDataOnly,
            OperationType? opType)
        {
            var data = new List<string>();

            // If the plate type is missing, both counts are 0. The grid then holds only the corner
            // cell, or nothing in data-only mode.
            var wellsX = screen?.Protocol?.PlateType.Value?.WellsX.Value ?? 0; // columns
            var wellsY = screen?.Protocol?.PlateType.Value?.WellsY.Value ?? 0; // rows

            // In full mode the first row starts with an empty corner cell, and column numbers are
            // appended to it while row 0 is filled.
            List<List<string>> excelData = isDataOnly ? [] :
                [[string.Empty]];

            // iterate through rows and columns
            for (int rowIdx = 0; rowIdx < wellsY; rowIdx++)
            {
                // Row labels come from GetLetter, so a 96-well plate (12 by 8) yields a header row
                // plus 8 rows of 13 cells.
                List<string> row = isDataOnly ? [] :
                    [GetLetter(rowIdx)];

                // iterate through columns
                for (int colIdx = 0; colIdx < wellsX; colIdx++)
                {
                    var r = rowIdx + 1;
                    var c = colIdx + 1;

                    // column header
                    if (rowIdx == 0 && !isDataOnly)
                    {
                        excelData[0].Add(c.ToString());
                    }

                    // A well that is absent from the lookup, or a lookup that is null, prints "-"
                    // instead of a value.
                    row.Add(resultsLookup != null && resultsLookup.TryGetValue(
                        (c, r), out var value)
                        ? opType.HasValue ? HelperFunctions.FormatMeasurementResult(value, opType) : HelperFunctions.FormatEvaluationResult(value)
                        : "-");
                }

                excelData.Add(row);
            }

            excelData.ForEach(row => data.AddItems(row.ToArray()));

            // Two blank lines separate this table from the next block.
            data.AddNull().AddNull();

            return data;
        }

        private static List<string> GetCalculationResults(ScreenDto screen, List<DataSet> calculationResults)
        {
            var calculations = screen.Protocol?.EvaluationSequenceDtos.Value;

            // With no evaluations or no result sets there is nothing to match, so no calculation
            // section is written.
            if (calculations == null || calculations.Count == 0 || calculationResults.Count == 0)
            {
                return [];
            }

            return [.. calculations
                .AsParallel()
                .AsOrdered()
                .Select(calc => ProcessCalculation(calc, screen, calculationResults))
                .SelectMany(result => result)];
        }

        /// <summary>
        /// Writes one calculation section: a title naming the type and display name, followed by
        /// the rendering for that type.
        /// </summary>
        private static List<string> ProcessCalculation(CalculationDto calculation, ScreenDto screen, List<DataSet> calculationResults)
        {
            List<string> data = [];

            // Result sets are matched by comparing their string Id with the calculation's id. When
            // no set matches, responseResult is null and each renderer gets null.
            var resultCanditates = calculationResults.Find(result => result.Id == calculation.Id.Value.ToString());
            var responseResult = resultCanditates?.Data;

            data.AddRow($"{LayoutExporter._reader.Get("export.calculation_results.title")} {_reader.Get($"export.calculation_results.{calculation.Type.Value}")} - {calculation.DisplayName.Value}").AddNull();

            switch (calculation.Type.Value)
            {
                case CalculationType.Basic:
                    // A user-defined basic calculation yields a single value, taken as the first
                    // entry of a List<double?>.
                    if (HelperFunctions.IsUserDefinedCalculation(calculation, screen))
                    {
                        var resultTr = responseResult as List<double?>;
                        var valueTr = responseResult is List<double?> ? resultTr?.FirstOrDefault() : default;

                        data.AddRange(GetUserDefinedCalculationResult(valueTr, calculation, screen));
                    }
                    else
                    {
                        var resultTr = responseResult as List<DataElement>;
                        // Other basic results are per-well elements reduced to their first Y
                        // value. A repeated well in the list makes ToDictionary throw.
                        Dictionary<(int, int), double?>? resultsLookupTr = responseResult is List<DataElement> ? resultTr?.ToDictionary(result => (result.WellX, result.WellY), result => result.Y.FirstOrDefault()) : default;

                        // A data shape that does not match leaves the lookup null, and the grid
                        // then shows "-" in every well.
                        data.AddRange(GetResultTable(resultsLookupTr, screen, false, null));
                    }
                    break;

                case CalculationType.Blank:
                    var resultA = responseResult as List<DataElement>;
                    Dictionary<(int, int), double?>? resultsLookupA = responseResult is List<DataElement> ? resultA?.ToDictionary(result => (result.WellX, result.WellY), result => result.Y.FirstOrDefault()) : default;

                    data.AddRange(GetResultTable(resultsLookupA, screen, false, null));
                    break;
                // Both statistic types share one renderer, which receives the metrics and the
                // calculation's attributes.
                case CalculationType.Statistic:
                case CalculationType.Kinetic_Statistics:
                    data.AddRange(GetStatisticResult(responseResult as StatisticalMetricsDto, calculation.Attributes.Value));
                    break;

                case CalculationType.Standard_Curve:
                    var attributes = calculation.Attributes.Value as StandardCurveDto;

                    // The fit method picks the standard-curve renderer. Cubic spline, 4PL and 5PL
                    // share one renderer that also needs the attributes. A missing or unknown
                    // method adds nothing after the title.
                    data.AddRange(attributes?.FitMethod.Value switch
                    {
                        FitMethod.LINEAR_REGRESSION => GetStandardLRResult(responseResult as ResponseLinearRegressionResult),
                        FitMethod.CUBIC_SPLINE or FitMethod.FOUR_PARAM_LOGISTIC or FitMethod.FIVE_PARAM_LOGISTIC => GetStandardCubic4pl5plResult(responseResult as Cubic4PL5PLResponseResultToUI, attributes),
                        _ => []
                    });
                    // Calculation types without a case here produce only the title row and the
                    // blank line after it.
                    break;
            }

            return data;
        }
    }
}
