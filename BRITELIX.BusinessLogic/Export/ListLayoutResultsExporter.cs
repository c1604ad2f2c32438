/*
 * Builds the CSV lines for a screen's results in list layout: measurement results first, then
 * calculation results unless the export is data-only. Non-well-scan operations are merged into one
 * table keyed by well (row, column), where each operation appends its columns of values to every
 * well, followed by the basic and blank calculation columns. Each well-scan operation becomes its
 * own block instead. User-defined, statistic, kinetic statistic and standard-curve calculations
 * are then written one block per calculation. Parallel queries use AsOrdered, so blocks appear in
 * operation and calculation order.
 */
using BRITELIX.Entities.Dtos;
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;

namespace BRITELIX.BusinessLogic.Export
{
    /// <summary>
    /// Stateless exporter whose methods are all static; it uses _reader and GetLetter, which are
    /// not declared in this class and so come from LayoutExporter.
    /// </summary>
    internal class ListLayoutResultsExporter : LayoutExporter
    {
        /// <summary>
        /// With isDataOnly the calculation section is skipped entirely, and the measurement section
        /// drops well-scan headings and the basic and blank calculation columns.
        /// </summary>
        public static List<string> Export(ScreenDto screen, List<DataSet> calculationResults, bool isDataOnly)
        {
            var csvContent = new List<string>();

            // Export measurement results
            csvContent.AddRange(GetMeasurementResults(screen, calculationResults, isDataOnly));

            // Export calculation results
            csvContent.AddRange(isDataOnly ? Enumerable.Empty<string>() : GetCalculationResults(screen, calculationResults));

            return csvContent;
        }

        private static List<string> GetMeasurementResults(ScreenDto screen, List<DataSet> calculationResults, bool isDataOnly)
        {
            var csvContent = new List<string>();

            var operations = GetFlatDistinctOperations(screen.Protocol?.MeasurementSequenceDtos.Value, true);

            // The operations are split so that non-well-scan operations can share one well-keyed
            // table while each well scan is written as a separate block.
            var otherOperations = operations.Where(x => x.MeasurementModeType != MeasurementModeType.WELL_SCAN).ToList();
            var wellScanOperations = operations.Where(x => x.MeasurementModeType == MeasurementModeType.WELL_SCAN).ToList();

            // Add non-well-scan operations together with the basic calculations
            csvContent.AddRange(ProcessOtherOperationsAndCalculations(screen, otherOperations, calculationResults, isDataOnly));


            // Each well scan gets a throwaway grid because AddResultBlock returns its lines
            // directly in the WELL_SCAN branch and never writes to the grid. ToList runs before
            // ForEach, so csvContent is only appended to on this thread.
            wellScanOperations
                .AsParallel().AsOrdered()
                .Select(op => {
                    var resultsGrid = new Dictionary<(int Row, int Column), List<string>>();
                    return AddResultBlock(screen, op, isDataOnly, ref resultsGrid);
                })
                .ToList()
                .ForEach(csvContent.AddRange);

            return csvContent;
        }

        /// <summary>
        /// Produces a header row and a label row, then one line per well. The first three cells are
        /// well id, row and column, which is why the header row starts with three empty strings.
        /// Each operation then adds its label columns, and basic and blank calculations add theirs
        /// after that.
        /// </summary>
        private static List<string> ProcessOtherOperationsAndCalculations(ScreenDto screen, List<OperationParameters> otherOperations, List<DataSet> calculationResults, bool isDataOnly)
        {
            var resultsGrid = new Dictionary<(int Row, int Column), List<string>>();
            var resultHeaders = Enumerable.Repeat(string.Empty, 3).ToList();
            var resultLabels = new List<string> { _reader.Get("export.measurement_results.well_id"), _reader.Get("export.measurement_results.row"), _reader.Get("export.measurement_results.column") };

            foreach (var (headers, labels, entry) in otherOperations
                .AsParallel().AsOrdered()
                .Select(op => {
                    // Positional deconstruction: the order of the discards must match the
                    // deconstructor of OperationParameters, and spectrumRange.Item1 is compared
                    // below as the first wavelength of a scan.
                    var (_, _, measurementText, opLabel, channel, iteration, _, isRaw, currentSpectrum, _, measurementType, _, _, _, _, spectrumRange) = op;
                    var operationGrid = new Dictionary<(int Row, int Column), List<string>>();
                    var operationHeaders = new List<string>();
                    var operationLabels = new List<string>();
                    // A null iteration is treated like the first one. The title is written only on
                    // the first iteration, so kinetic iterations 1, 2 and 3 produce headers
                    // "title", "", "" over the labels "1", "2", "3".
                    var isFirstIteration = iteration == null || iteration == 1;
                    var rawPrefix = isRaw ? _reader.Get("export.measurement_results.raw") ?? "" : string.Empty;

                    switch (measurementType)
                    {
                        case MeasurementType.SINGLE:
                            operationHeaders.Add(isFirstIteration ? $"{rawPrefix}{_reader.Get(measurementText)} - {opLabel}" : string.Empty);
                            operationLabels.Add(iteration.HasValue ? $"{iteration}" : _reader.Get("export.measurement_results.result") ?? "");
                            break;
                        case MeasurementType.EXCITATION_SCAN:
                        case MeasurementType.EMISSION_SCAN:
                            // For scans the title appears only above the first wavelength of the
                            // first iteration. The label combines both values, so iteration 2 at
                            // wavelength 500 gives "2_500", and a scan with no iteration gives
                            // just "500".
                            operationHeaders.Add(currentSpectrum == spectrumRange.Item1 && isFirstIteration ? $"{rawPrefix}{_reader.Get(measurementText)} - {opLabel}" : string.Empty);
                            operationLabels.Add(iteration.HasValue ? $"{iteration}_{currentSpectrum}" : $"{currentSpectrum}");
                            break;
                        default:
                            // For dual measurements only channel 1 carries the title. The label
                            // comes from Channel1Wavelengths: the first item, the second item, or
                            // both joined with "_", depending on the measurement type.
                            if (HelperFunctions.IsDualFIMeasurement(measurementType))
                            {
                                operationHeaders.Add(channel == 1 ? $"{rawPrefix}{_reader.Get(measurementText)} - {opLabel}" : string.Empty);
                                operationLabels.Add(measurementType switch
                                {
                                    MeasurementType.DUAL_EXCITATION_SEQUENTIAL or MeasurementType.DUAL_EXCITATION_SIMULTANEOUS => op.Channel1Wavelengths.Item1,
                                    MeasurementType.DUAL_EMISSION_SEQUENTIAL or MeasurementType.DUAL_EMISSION_SIMULTANEOUS => op.Channel1Wavelengths.Item2,
                                    MeasurementType.DUAL_ALL_SEQUENTIAL or MeasurementType.DUAL_ALL_SIMULTANEOUS => string.Join("_", op.Channel1Wavelengths.Item1, op.Channel1Wavelengths.Item2),
                                    _ => string.Empty
                                });
                            }
                            break;
                    }

                    // The operation's values go into its own grid, and the returned list is
                    // ignored. For non-well-scan modes AddResultBlock always returns an empty
                    // list.
                    AddResultBlock(screen, op, isDataOnly, ref operationGrid);
                    return (operationHeaders, operationLabels, operationGrid);
                })) {
                resultHeaders.AddRange(headers);
                resultLabels.AddRange(labels);

                foreach (var kvp in entry)
                {
                    // Appends this operation's values to the well's accumulated list, starting
                    // from an empty list if the well is new. Each well's cells therefore line up
                    // with the header columns in operation order.
                    resultsGrid[kvp.Key] = [.. (resultsGrid.GetValueOrDefault(kvp.Key) ?? []).Concat(kvp.Value)];
                }
            }

            // This returns default, with both lists null, when there is nothing to add; the casts
            // with ?? turn that into an empty append.
            var (basicHeaders, basicLabels) = GetBasicAndBlankCalculationResults(screen, calculationResults, isDataOnly, ref resultsGrid);
            resultHeaders.AddRange((IEnumerable<string>?)basicHeaders ?? Enumerable.Empty<string>());
            resultLabels.AddRange((IEnumerable<string>?)basicLabels ?? Enumerable.Empty<string>());

            var gridDataSection = new List<string>();

            // The grid is empty when the plate has zero rows or columns, or when no operation or
            // calculation added values. In that case only the two AddNull entries are returned.
            if (resultsGrid.Count > 0)
            {
                gridDataSection
                    .AddItems(resultHeaders.ToArray())
                    .AddItems(resultLabels.ToArray());

                // Wells where every cell is "-" (no result in any column) are left out. All
                // returns true for an empty list, so wells with no cells are also skipped.
                foreach (var row in resultsGrid.Where(entry => !entry.Value.All(item => item == "-")))
                {
                    // The well id is GetLetter of the zero-based row followed by the column padded
                    // to two digits, so row 2 and column 5 give GetLetter(1) followed by "05".
                    var (rowIndex, columnIndex) = row.Key;
                    var rowData = row.Value;
                    var rowHeaders = new List<string>
                    {
                        $"{GetLetter(rowIndex - 1)}{columnIndex:D2}",
                        rowIndex.ToString(),
                        columnIndex.ToString()
                    };
                    gridDataSection.AddItems(rowHeaders.Concat(rowData).ToArray());
                }
            }

            return gridDataSection
                .AddNull()
                .AddNull();
        }

        /// <summary>
        /// For well scans this returns the finished block. For every other mode it returns an empty
        /// list and writes one cell per plate well into resultsGrid.
        /// </summary>
        private static List<string> AddResultBlock(ScreenDto screen, OperationParameters? operationParams, bool isDataOnly, ref Dictionary<(int Row, int Column), List<string>> resultsGrid)
        {
            string measurementText, opLabel;
            bool isRaw;
            OperationType opType;
            MeasurementModeType? measurementMode;
            (int? Num, int? Denom) filterset;
            (string filterNum, string filterDenom) wavelengths;
            int opId;
            int? channel, iteration;
            double? pathLength;
            double? currentSpectrum;
            if (operationParams == null) return new List<string>();
            (opId, _, measurementText, opLabel, channel, iteration, pathLength, isRaw, currentSpectrum, opType, _, measurementMode, filterset, wavelengths, _, _) = operationParams;

            // Looks for the operation among the root sequences and their direct children only;
            // operation stays null if the id is not found at that depth.
            var operation = screen.Protocol?.MeasurementSequenceDtos.Value?
                .SelectMany(root => new[] { root }.Concat(root.Children.Value ?? Enumerable.Empty<OperationDto>()))
                .ToList()
                ?.Find(op => op.Id.Value == opId);

            // A null currentSpectrum or channel disables that filter, and a null iteration matches
            // results stored as iteration 1.
            var opResults = screen.Results
                .Where(result => result.OperationId == opId && result.Iteration == iteration.GetValueOrDefault(1) &&
                                 (result.Disc?.W == currentSpectrum || currentSpectrum == null) &&
                                 (result.Disc?.Channel.GetValueOrDefault() == channel || channel == null))
                .ToList();

            // Outer keys are (WellX, WellY), meaning (column, row), which is the order AddResults
            // looks them up in. The inner ToDictionary throws on two results with the same scan
            // position in one well.
            Dictionary<(int, int), Dictionary<(int, int), double?>>? result = opResults?
                .OrderBy(m => m.WellY)
                .ThenBy(m => m.WellX)
                .GroupBy(m => (m.WellX,m.WellY))
                .ToDictionary(g => g.Key, g => g.ToDictionary(m => (m.ScanX, m.ScanY), m => HelperFunctions.GetCorrectedMeasurementResult(m.Result, pathLength, operation)));

            // Unless data-only, the block begins with a title line and a label row of kinetic
            // cycle, excitation, emission and correction, followed by their values. The table
            // itself comes from GetWellScanResultTable.
            if (measurementMode == MeasurementModeType.WELL_SCAN) {
                var sb = new List<string>();

                if (!isDataOnly) {
                    var pathLengthHeader = pathLength != null ? _reader.Get("export.measurement_results.pathlength") : string.Empty;
                    sb.AddItems($"{_reader.Get($"export.measurement_results.{(isRaw ? "raw_title" : "title")}")} {_reader.Get(measurementText)} - {opLabel}");
                    sb
                        .AddItems(_reader.Get("export.measurement_results.kinetic_cycle"), _reader.Get("export.measurement_results.excitation_wavelength"),
                                  _reader.Get("export.measurement_results.emission_wavelength"), _reader.Get("export.measurement_results.correction"))
                        .AddItems(iteration?.ToString() ?? string.Empty, wavelengths.filterNum, wavelengths.filterDenom, pathLengthHeader)
                        .AddNull();
                }

                sb.AddRange(GetWellScanResultTable(result, filterset, isDataOnly, opType));
                return sb;
            }

            // Non-scan modes keep only the first scan-point value per well.
            AddResults(screen, result?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Values.FirstOrDefault()), ref resultsGrid, opType);
            return new List<string>();
        }

        /// <summary>
        /// Visits every well row by row with 1-based indices and appends exactly one cell to each:
        /// the formatted value, or "-" when there is no lookup or no entry. Every call therefore
        /// adds one column to all wells. Plate dimensions default to 0, so a missing plate type
        /// adds nothing.
        /// </summary>
        private static void AddResults(ScreenDto screen, Dictionary<(int Column, int Row), double?>? resultsLookup, ref Dictionary<(int Row, int Column), List<string>> resultsGrid, OperationType? opType)
        {
            int numColumns = screen?.Protocol?.PlateType.Value?.WellsX.Value ?? 0;
            int numRows = screen?.Protocol?.PlateType.Value?.WellsY.Value ?? 0;

            for (int row = 0; row < numRows; row++)
            {
                for (int column = 0; column < numColumns; column++)
                {
                    var rowIndex = row + 1;
                    var columnIndex = column + 1;
                    
                    var coordinate = (Row: rowIndex, Column: columnIndex);

                    if (!resultsGrid.TryGetValue(coordinate, out var value))
                    {
                        value = new List<string>();
                        resultsGrid[coordinate] = value;
                    }

                    // The lookup is keyed (column, row) while the grid is keyed (row, column). A
                    // null opType selects evaluation formatting, which is how the calculation
                    // columns are formatted.
                    value.Add(
                        resultsLookup != null && resultsLookup.TryGetValue((columnIndex, rowIndex), out var formattedResult)
                            ? opType.HasValue
                                ? HelperFunctions.FormatMeasurementResult(formattedResult, opType)
                                : HelperFunctions.FormatEvaluationResult(formattedResult)
                            : "-"
                    );
                }
            }
        }

        /// <summary>
        /// Covers basic and blank calculations that are not user-defined; user-defined ones are
        /// written later by GetCalculationResults. Returns default (null lists) when there are no
        /// such calculations, no results, or the export is data-only.
        /// </summary>
        private static (List<string> rawGridDataHeader, List<string> rawGridDataLabel) GetBasicAndBlankCalculationResults(ScreenDto screen, List<DataSet> calculationResults, bool isDataOnly, ref Dictionary<(int Row, int Column), List<string>> resultsGrid)
        {
            var calculations = screen.Protocol?.EvaluationSequenceDtos.Value
                ?.Where(cal => (cal.Type.Value == CalculationType.Basic || cal.Type.Value == CalculationType.Blank)
                                && !HelperFunctions.IsUserDefinedCalculation(cal, screen))
                ?.ToList();

            if (calculations == null || calculations.Count == 0 || calculationResults.Count == 0 || isDataOnly) {
                return default;
            }

            var resultsHeader = new List<string>();
            var resultsLabel = new List<string>();

            foreach (var calculation in calculations)
            {
                resultsHeader.Add($"{_reader.Get($"export.calculation_results.{calculation.Type.Value}")} - {calculation.DisplayName.Value}");
                resultsLabel.Add(_reader.Get("export.calculation_results.result"));

                // Results are matched by calculation id as a string. If none matches, or Data is
                // not a List<DataElement>, the lookup is null and every well gets "-".
                var result = calculationResults.Find(result => result.Id == calculation.Id.Value.ToString());
                var data = result?.Data as List<DataElement>;

                // Takes the first Y value for each well; ToDictionary throws if the data holds two
                // elements for the same well.
                var formattedResult = data?.ToDictionary(result => (Column: result.WellX, Row: result.WellY), result => result.Y?.FirstOrDefault());

                AddResults(screen, formattedResult, ref resultsGrid, null);
            }

            return (resultsHeader, resultsLabel);
        }

        /// <summary>
        /// Selects the calculations the measurement table does not show: user-defined ones plus
        /// statistic, kinetic statistic and standard-curve types. Results are combined in
        /// calculation order.
        /// </summary>
        private static List<string> GetCalculationResults(ScreenDto screen, List<DataSet> calculationResults)
        {
            var calculations = screen.Protocol?.EvaluationSequenceDtos.Value?
                .Where(cal => HelperFunctions.IsUserDefinedCalculation(cal, screen) || cal.Type.Value is CalculationType.Statistic or CalculationType.Kinetic_Statistics or CalculationType.Standard_Curve)
                .ToList();

            if (calculations == null || calculations.Count == 0 || calculationResults.Count == 0)
            {
                // Returns an empty list.
                return Enumerable.Empty<List<string>>().SelectMany(s => s).ToList();
            }

            return calculations
                .AsParallel().AsOrdered()
                .Select(calc => ProcessCalculation(calc, screen, calculationResults))
                .SelectMany(result => result)
                .ToList();
        }

        /// <summary>
        /// Writes a title row and then the content for the calculation's type. A Basic calculation
        /// that is not user-defined, or any other type not listed, produces only the title. The
        /// as-casts pass null to the helpers when Data or Attributes has a different type.
        /// </summary>
        private static List<string> ProcessCalculation(CalculationDto calculation, ScreenDto screen, List<DataSet> calculationResults)
        {
            var calculationContent = new List<string>();
            var result = calculationResults.Find(result => result.Id == calculation.Id.Value.ToString());
            var data = result?.Data;

            calculationContent.AddRow($"{_reader.Get("export.calculation_results.title")} {_reader.Get($"export.calculation_results.{calculation.Type.Value}")} - {calculation.DisplayName.Value}").AddNull();

            switch (calculation.Type.Value)
            {
                case CalculationType.Basic:
                    if (!HelperFunctions.IsUserDefinedCalculation(calculation, screen)) break;
                    // A user-defined basic result is expected as a List<double?>, and only its
                    // first value is used; any other data shape passes null.
                    var cPM = data is List<double?> dataList ? dataList.FirstOrDefault() : null;
                    calculationContent.AddRange(GetUserDefinedCalculationResult(cPM, calculation, screen));
                    break;
                case CalculationType.Statistic:
                case CalculationType.Kinetic_Statistics:
                    calculationContent.AddRange(GetStatisticResult(data as StatisticalMetricsDto, calculation.Attributes.Value));
                    break;
                case CalculationType.Standard_Curve:
                    var attributes = calculation.Attributes.Value as StandardCurveDto;
                    calculationContent.AddRange(attributes?.FitMethod.Value switch
                    {
                        FitMethod.LINEAR_REGRESSION => GetStandardLRResult(data as ResponseLinearRegressionResult),
                        FitMethod.CUBIC_SPLINE or FitMethod.FOUR_PARAM_LOGISTIC or FitMethod.FIVE_PARAM_LOGISTIC => GetStandardCubic4pl5plResult(data as Cubic4PL5PLResponseResultToUI, attributes),
                        _ => Enumerable.Empty<string>()
                    });
                    // For standard curves the helper is chosen by fit method, and an unknown or
                    // missing fit method adds nothing after the title.
                    break;
            }

            return calculationContent;
        }
    }
}
