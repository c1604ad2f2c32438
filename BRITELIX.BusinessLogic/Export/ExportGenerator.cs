/*
 * Builds a measurement run export as a flat list of text lines, one per row, with cells joined by
 * the ListExtensions helpers and labels looked up from a shared translation file. Export drives
 * AddExportData. For CSV, Text or PDF it either writes only the results section (data-only
 * layout), or writes header, results, body sections and the run comment footer in that order.
 * Every section method appends to the one instance field data, so call order is row order; the
 * measurement and calculation sections also insert summary lines back above their details. Dates
 * are shown in the time zone given to the constructor.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.Entities.Comparators;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.PyReaderResponses;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using System.ComponentModel;
using static BRITELIX.BusinessLogic.Export.Utilities.ListExtensions;

namespace BRITELIX.BusinessLogic.Export
{
    public class ExportGenerator
    {
        /// <summary>
        /// Shared by every instance and loaded once from Resources/translation.json beside the
        /// application. Get turns keys such as export.header.title into the printed labels. Several
        /// keys below are built from enum values, so each value needs its own entry in that file.
        /// </summary>
        private static readonly JsonReader _reader = JsonReader.GetInstance(Path.Combine(AppContext.BaseDirectory, "Resources", "translation.json"));
        /// <summary>
        /// Output lines filled by the section methods. Export returns this list itself, and nothing
        /// clears it after construction, so a second Export call on the same instance appends after
        /// the first export's rows.
        /// </summary>
        private List<string> data = new List<string>();
        /// <summary>
        /// Time zone id passed to HelperFunctions.ConvertToLocalTime for every date printed.
        /// </summary>
        private string _timeZoneId = string.Empty;

        public ExportGenerator(string timeZoneId)
        {
            data = new List<string>();
            _timeZoneId = timeZoneId;
        }

        /// <summary>
        /// Format, layout, type and delimiter come from request.Options, and instrument details
        /// from request.Context.DeviceInfo. The returned list holds one string per exported row.
        /// </summary>
        public List<string> Export(ExportRequestDto request, ScreenDto screen, List<DataSet> calculationResults)
        {
            AddExportData(request.Options, request.Context.DeviceInfo, screen, calculationResults);

            return data;
        }

        private void AddExportData(ExportOptions options, InstrumentInfo deviceInfo, ScreenDto screen, List<DataSet> calculationResults)
        {
            ListExtensions.Delimiter = options.Delimiter;
            // The data-only layout writes just the results block, with no header, metadata
            // sections or footer.
            var isDataOnly = options.Layout == ExportLayoutType.DATAONLY;
            // Only these three formats produce rows; any other format leaves data empty.
            switch (options.Format)
            {
                case ExportFormat.CSV:
                case ExportFormat.Text:
                case ExportFormat.PDF:
                    if (isDataOnly)
                    {
                        AddResults(options, screen, calculationResults, isDataOnly);
                        break;
                    }

                    AddHeader(screen);
                    AddResults(options, screen, calculationResults, isDataOnly);
                    AddBody(screen, deviceInfo, calculationResults);
                    AddFooter(screen);
                    break;
            }
        }

        #region HEADER
        private void AddHeader(ScreenDto screen)
        {
            ListExtensions.AddRow(data, _reader.Get("export.header.title"));
            ListExtensions.AddRow(data,_reader.Get("export.header.protocol_name"), screen.Protocol?.Name.Value);
            // Two separator entries close the header block.
            ListExtensions.AddNull(ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.header.run_date"), HelperFunctions.ConvertToLocalTime(screen.StartedAt, _timeZoneId))));
        }
        #endregion

        #region RESULTS
        /// <summary>
        /// The plate type writes results as plate grids and the list type as list rows; any other
        /// type adds nothing here. Both exporters receive isDataOnly.
        /// </summary>
        private void AddResults(ExportOptions options, ScreenDto screen, List<DataSet> calculationResults, bool isDataOnly)
        {
            switch (options.Type)
            {
                case ExportType.PLATE:
                    data.AddRange(PlateLayoutResultsExporter.Export(screen, calculationResults, isDataOnly));
                    break;

                case ExportType.LIST:
                    data.AddRange(ListLayoutResultsExporter.Export(screen, calculationResults, isDataOnly));
                    break;
            }
        }
        #endregion

        #region BODY
        /// <summary>
        /// Sections are written in this fixed order. Plate map, outliers, sample concentrations,
        /// measurements, calculations, exports and FI saturation each return without adding a line
        /// when they have nothing to show.
        /// </summary>
        private void AddBody(ScreenDto screen, InstrumentInfo deviceInfo, List<DataSet> calculationResults)
        {
            AddMeasurementTimeStamps(screen);
            AddInstrumentInformation(deviceInfo);
            AddProtocolInformation(screen);
            AddPlateTypeInformation(screen);
            AddPlateMapInformation(screen);
            AddStandardCurveOutliersInformation(calculationResults);
            AddSampleConcentrationInformation(screen);
            AddMeasurementsInformation(screen);
            AddCalculationsInformation(screen);
            AddExportsInformation(screen);
            AddFISignalSaturationInformation(screen);
        }

        private void AddMeasurementTimeStamps(ScreenDto screen)
        {
            ListExtensions.AddRow(data, _reader.Get("export.measurement_info.title"));
            // Start and end of the run, both converted to the constructor's time zone.
            ListExtensions.AddRow(data,_reader.Get("export.measurement_info.started_at"), HelperFunctions.ConvertToLocalTime(screen.StartedAt, _timeZoneId));
            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.measurement_info.ended_at"), HelperFunctions.ConvertToLocalTime(screen.EndedAt, _timeZoneId)));
        }

        private void AddInstrumentInformation(InstrumentInfo deviceInfo)
        {
            ListExtensions.AddRow(data, _reader.Get("export.instrument_info.title"));
            ListExtensions.AddRow(data, _reader.Get("export.instrument_info.serial_number"), deviceInfo?.InstrumentSerialNumber);
            // The software version cell is prefixed with the translated instrument name and a
            // space.
            ListExtensions.AddRow(data, _reader.Get("export.instrument_info.software_version"), $"{_reader.Get("export.instrument_info.instrument_name")} {deviceInfo?.SoftwareVersion}");
            ListExtensions.AddRow(data, _reader.Get("export.instrument_info.firmware_version"), deviceInfo?.FirmwareVersion);
            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.instrument_info.py_runner_version"), deviceInfo?.PyRunnerVersion));
        }

        private void AddProtocolInformation(ScreenDto screen)
        {
            var protocol = screen.Protocol;
            ListExtensions.AddRow(data, _reader.Get("export.protocol_info.title"));
            ListExtensions.AddRow(data, _reader.Get("export.protocol_info.name"), protocol?.Name.Value);
            ListExtensions.AddRow(data, _reader.Get("export.protocol_info.description"));
            // The description goes on its own row under its label, with newlines stripped so it
            // stays a single line. A null description gives an empty row.
            ListExtensions.AddRow(data, protocol?.Description.Value?.Replace("\n", string.Empty));
            ListExtensions.AddRow(data, _reader.Get("export.protocol_info.created_at"), HelperFunctions.ConvertToLocalTime(protocol?.CreatedAt.Value, _timeZoneId));
            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.protocol_info.created_by"), protocol?.CreatedBy.Value));
        }

        private void AddPlateTypeInformation(ScreenDto screen)
        {
            var plateType = screen?.Protocol?.PlateType!.Value;

            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.title"));
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.name"), plateType?.Name.Value);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.created_at"), HelperFunctions.ConvertToLocalTime(plateType?.CreatedAt.Value, _timeZoneId));
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.created_by"), plateType?.CreatedBy.Value);
            // The well count is WellsX times WellsY; for example, 12 by 8 gives "96" followed by
            // the translated word for wells.
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.format"), $"{plateType?.WellsX.Value * plateType?.WellsY.Value} {_reader.Get("export.plate_type_info.wells")}" );
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.height"), plateType?.Height.Value);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.diameter_top"), plateType?.WellDiameterTop.Value);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.diameter_bottom"), plateType?.WellDiameterBottom.Value);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.depth"), plateType?.WellDepth.Value);
            // Shape and color labels come from keys built from the enum values. The top shape key
            // uses the shape_top_ prefix and the bottom shape key uses the shape_ prefix.
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.shape_top"), _reader.Get($"export.plate_type_info.shape_top_{plateType?.WellShapeTop.Value}"));
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.shape_bottom"), _reader.Get($"export.plate_type_info.shape_{plateType?.WellShapeBottom.Value}"));
            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.color"), _reader.Get($"export.plate_type_info.color_{plateType?.PlateColor.Value}")));
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.coordinates"));
            // Column header row: an empty first cell, then the X and Y labels, so they sit above
            // the corner coordinates that follow.
            ListExtensions.AddRow(data, string.Empty, [_reader.Get("export.plate_type_info.row_x"), _reader.Get("export.plate_type_info.column_y")]);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.upper_left"), [plateType?.CornerWell1X.Value, plateType?.CornerWell1Y.Value]);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.upper_right"), [plateType?.CornerWell2X.Value, plateType?.CornerWell2Y.Value]);
            ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.lower_left"), [plateType?.CornerWell3X.Value, plateType?.CornerWell3Y.Value]);
            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.plate_type_info.lower_right"), [plateType?.CornerWell4X.Value, plateType?.CornerWell4Y.Value]));
        }

        private void AddPlateMapInformation(ScreenDto screen)
        {
            var map = screen.Protocol?.PlateMap.Value?.Map.Value;
            // Nothing is written when the protocol has no plate map or the map has no entries.
            if (map == null || map.Count == 0)
            {
                return;
            }

            // A missing plate type gives 0 by 0, so only the header row with its empty corner cell
            // is written.
            int wellsX = screen?.Protocol?.PlateType.Value?.WellsX.Value ?? 0;
            int wellsY = screen?.Protocol?.PlateType.Value?.WellsY.Value ?? 0;

            ListExtensions.AddRow(data, _reader.Get("export.plate_map_info.title"));
            // Grid of cells. Row 0 is the column header: an empty corner cell, then column numbers
            // 1 to wellsX, filled while the first grid row is built.
            var wellsNumbers = new List<List<string>>() { new() { string.Empty } };
            for (int i = 0; i < wellsY; i++)
            {
                // Each grid row starts with the text HelperFunctions.GetLetter gives for the
                // 0-based row index.
                var wellsRow = new List<string> { HelperFunctions.GetLetter(i) };

                for (int j = 0; j < wellsX; j++)
                {
                    if (i == 0) {
                        wellsNumbers[0].Add((j+1).ToString());
                    }

                    // A well label is the row letter plus the 1-based column; column index 2 gives
                    // the letter followed by 3.
                    var label = $"{HelperFunctions.GetLetter(i)}{j + 1}";
                    var matchingGroup = map.Find(p => p.Key == label).Value;
                    // An assigned well shows its group prefix followed by its sample index. A well
                    // with no matching group gets a null cell, which AddItems writes as empty.
                    wellsRow.Add(matchingGroup != null
                        ? $"{matchingGroup.Prefix.Value}{matchingGroup.SampleIndex.Value}"
                        : null);
                }

                wellsNumbers.Add(wellsRow);
            }
            // Each grid row becomes one delimited line, and two separator entries follow the grid.
            wellsNumbers.ForEach(row => ListExtensions.AddItems(data, row.ToArray()));
            ListExtensions.AddNull(ListExtensions.AddNull(data));
        }


        private void AddStandardCurveOutliersInformation(List<DataSet> calculationResults)
        {
            // Only linear regression and cubic 4PL/5PL results carry an input data table; other
            // result types map to null and OfType drops them. Excluded data points from all tables
            // are collected by their coordinates text, with duplicates across results removed.
            var outliers = calculationResults
                .Select(r =>
                {
                    return r.Data switch
                    {
                        ResponseLinearRegressionResult lrResult => lrResult.inputDataTable,
                        Cubic4PL5PLResponseResultToUI cubicResult => cubicResult.inputDataTable,
                        _ => null
                    };
                })
                .OfType<List<StandardCurveDataElement>>()
                .SelectMany(table => table.SelectMany(el => el.dataPoints))
                .Where(dataPoint => dataPoint.isExcluded)
                .Select(dataPoint => dataPoint.coordinates)
                .Distinct()
                .ToList();

            if (outliers.Count == 0)
            {
                return;
            }

            ListExtensions.AddRow(data, _reader.Get("export.calculation_results.title_outliers"));
            // Each coordinate string is added as its own line as is, without passing through the
            // row helpers.
            outliers.ForEach(outlier => { data.Add(outlier); });
            ListExtensions.AddNull(data);
        }

        private void AddSampleConcentrationInformation(ScreenDto screen)
        {
            // Sample groups are sorted by prefix-plus-index text using SampleOrWellComparator. The
            // section is skipped unless at least one group is a standard or an unknown.
            var samples = screen.Protocol?.PlateMap.Value?.DefinedSampleGroups.Value?.OrderBy(group => group.Prefix.Value + group.SampleIndex.Value.ToString(), new SampleOrWellComparator()).ToList();
            if (!(samples?.Any(g => g.Type.Value == SampleType.STANDARD || g.Type.Value == SampleType.UNKNOWN) == true))
            {
                return;
            }

            ListExtensions.AddRow(data, _reader.Get("export.sample_concentration_info.title"));
            foreach (var sample in samples)
            {
                // Other sample types are left out. Each printed row holds name, formatted
                // concentration and translated unit.
                if (sample.Type.Value == SampleType.STANDARD || sample.Type.Value == SampleType.UNKNOWN)
                {
                    ListExtensions.AddItems(data,
                    [
                        $"{sample.Prefix.Value}{sample.SampleIndex.Value}",
                        HelperFunctions.FormatConcentration(sample.Concentration.Value),
                        _reader.Get($"export.sample_concentration_info.{sample.ConcentrationUnits.Value}"),
                    ]);
                }
            }

            ListExtensions.AddNull(data);
        }

        private void AddMeasurementsInformation(ScreenDto screen)
        {
            var operations = screen.Protocol?.MeasurementSequenceDtos.Value;
            if(operations == null || operations.Count == 0)
            {
                return;
            }

            ListExtensions.AddRow(data, _reader.Get("export.operation_info.sequence_title"));
            
            // This is the index of the sequence title line. Operation summary lines are inserted
            // right after it, so the list of operation names sits between the title and the
            // details heading added next, while each operation's details go to the end.
            int lastHeadLineIndex = data.Count - 1;
            ListExtensions.AddNull(ListExtensions.AddRow(ListExtensions.AddNull(data), _reader.Get("export.operation_info.sequence_details")));
            foreach (OperationDto op in operations)
            {
                var headerData = AddOperationHeaders(op);
                // Inserts after the previous operation's lines, then moves the index to the last
                // inserted line. With the title at index 10, a one-line operation goes to 11 and
                // the index stays 11. A three-line kinetic operation then fills 12 to 14, and the
                // index ends at 14.
                data.InsertRange(lastHeadLineIndex += 1 ,headerData);
                lastHeadLineIndex += headerData.Count - 1;
                // Details from MeasurementDetailsExporter are appended at the end of data, below
                // the details heading.
                data.AddRange(MeasurementDetailsExporter.GetMeasurementSpecificData(op));
            }
        }

        /// <summary>
        /// Returns the summary lines for one operation without touching data. A kinetic operation
        /// gives a start line, one line per child (translated child name and display name) and an
        /// end line. Any other operation gives one line with its translated name, adding the
        /// display name only when it is non-empty.
        /// </summary>
        private List<string> AddOperationHeaders(OperationDto operation)
        {
            List<string> headerData = new();

            if(operation.Type.Value == OperationType.PLATE_KINETIC || operation.Type.Value == OperationType.WELL_KINETIC)
            {
                ListExtensions.AddRow(headerData, 
                    $"{_reader.Get($"export.operation_info.{operation.Type.Value}_start")} - {operation.DisplayName.Value}");

                operation.Children.Value?.ForEach(child =>
                {
                    ListExtensions.AddItems(headerData, [$"{_reader.Get(child.Name.Value)} - {child.DisplayName.Value}"]);
                });

                ListExtensions.AddRow(headerData, 
                    $"{_reader.Get($"export.operation_info.{operation.Type.Value}_end")} - {operation.DisplayName.Value}");
            }
            else
            {
                ListExtensions.AddRow(headerData, 
                    _reader.Get(operation.Name.Value) + (string.IsNullOrEmpty(operation.DisplayName.Value) ? 
                    string.Empty : 
                    $" - {operation.DisplayName.Value}")
                );
            }

            return headerData;
        }

        private void AddCalculationsInformation(ScreenDto screen)
        {
            var calculationSteps = screen.Protocol?.EvaluationSequenceDtos.Value;
            if (calculationSteps == null || calculationSteps.Count == 0)
            {
                return;
            }

            ListExtensions.AddRow(data, _reader.Get("export.calculation_info.sequence_title"));
            
            // Same insertion scheme as the measurement section, but each step adds exactly one
            // summary line, so the index moves by one per step while the details are appended at
            // the end.
            int lastHeadLineIndex = data.Count - 1;
            ListExtensions.AddNull(ListExtensions.AddRow(ListExtensions.AddNull(data), _reader.Get("export.calculation_info.sequence_details")));
            foreach (CalculationDto c in calculationSteps)
            {
                // The summary line is the translated step type, a dash, then the step's display
                // name.
                data.Insert(lastHeadLineIndex += 1 ,_reader.Get($"export.calculation_info.{c.Type.Value}") + " - " + c.DisplayName.Value);
                data.AddRange(CalculationsDetailExporter.GetCalculationSpecificData(screen, c));
            }
        }

        private void AddExportsInformation(ScreenDto screen)
        {
            var exports = screen.Protocol?.AutoExports.Value;
            if(exports == null || exports.Count == 0)
            {
                return;
            }

            ListExtensions.AddNull(ListExtensions.AddRow(data, _reader.Get("export.exports_info.sequence_title")));
            foreach (AutoExportDto e in exports)
            {
                // Exports are numbered from 1 by their list position.
                ListExtensions.AddRow(data, $"Export {exports.IndexOf(e) + 1}");

                ListExtensions.AddRow(data, _reader.Get("export.exports_info.format_title"), _reader.Get($"export.exports_info.format_{e.Format.Value}"));
                ListExtensions.AddRow(data, _reader.Get("export.exports_info.type_title"), _reader.Get($"export.exports_info.type_{e.Type.Value}"));
                ListExtensions.AddRow(data, _reader.Get("export.exports_info.layout_title"), _reader.Get($"export.exports_info.layout_{e.LayoutType.Value}"));
                // The delimiter cell is filled only for data-only layouts; for other layouts it is
                // empty.
                ListExtensions.AddRow(data, _reader.Get("export.exports_info.delimiter_title"), e.LayoutType.Value == ExportLayoutType.DATAONLY ? _reader.Get($"export.exports_info.delimiter_{e.Delimiter.Value}") : null);
                ListExtensions.AddRow(data, _reader.Get("export.exports_info.param_filename"), e.FileName.Value);
                
                // One row per FileParameters value. The cell shows True or False for whether the
                // export's filename uses that parameter, and is empty when the export has no
                // parameter list.
                foreach (FileParameters parameter in Enum.GetValues(typeof(FileParameters)))
                {
                    ListExtensions.AddRow(data, _reader.Get($"export.exports_info.param_{parameter}"), e.FilenameParameters.Value?.Contains(parameter));
                }
                
                ListExtensions.AddNull(data);   
            }
        }

        private void AddFISignalSaturationInformation(ScreenDto screen)
        {
            var operations = LayoutExporter.GetFlatDistinctOperations(screen.Protocol?.MeasurementSequenceDtos.Value, false);
            // Rows are built in a separate list first. Title, info line, separator and column
            // header make four entries, so more than four means at least one saturated value was
            // found.
            var fiLimitData = new List<string>();
            ListExtensions.AddRow(fiLimitData, _reader.Get("export.result_notifications.title"));
            ListExtensions.AddNull(ListExtensions.AddRow(fiLimitData, _reader.Get("export.result_notifications.info")));
            ListExtensions.AddRow(fiLimitData, 
                _reader.Get("export.result_notifications.output_name"),
                _reader.Get("export.result_notifications.well"),
                _reader.Get("export.result_notifications.kinetic_cycle"),
                _reader.Get("export.result_notifications.excitation_wavelength"),
                _reader.Get("export.result_notifications.emission_wavelength"),
                _reader.Get("export.result_notifications.excitation_wavelength2"),
                _reader.Get("export.result_notifications.emission_wavelength2"),
                _reader.Get("export.result_notifications.point_x"),
                _reader.Get("export.result_notifications.point_y")
            );
            operations.Where(o => o.Type is OperationType.FI or OperationType.FI_MONO).ToList().ForEach(operation =>
            {
                // The limit is looked up by measurement type with a null second part. A missing
                // entry or a zero limit skips the operation.
                var limit = Constants.FI_MEASUREMENT_LIMITS.TryGetValue(new(operation.MeasurementType, null), out int value) ? value : 0;
                if(limit != 0)
                {
                    // A result counts when it belongs to this operation and matches its iteration
                    // (1 when the operation has none). Its Disc W value must also equal
                    // CurrentSpectrum, and its value must be at or above the limit.
                    var valuesAboveLimit = screen.Results.Where(result => result.OperationId == operation.Id && result.Iteration == (operation.Iteration ?? 1) && result.Disc?.W == operation.CurrentSpectrum && result.Result >= limit).ToList();
                    var outputName = $"{operation.Type} - {operation.DisplayName}";
                    // The kinetic cycle cell is empty for operations without an iteration, even
                    // though the filter above treats them as iteration 1.
                    var kiniticCycle = operation.Iteration?.ToString() ?? string.Empty;

                    valuesAboveLimit.ForEach(item =>
                    {
                        // The well label uses WellY - 1 because GetLetter takes a 0-based row, as
                        // in the plate map. Scan coordinates of 0 are printed as empty cells.
                        ListExtensions.AddItems(fiLimitData, [
                            outputName,
                            $"{HelperFunctions.GetLetter(item.WellY - 1)}{item.WellX}",
                            kiniticCycle,
                            operation.Channel1Wavelengths.Item1,
                            operation.Channel1Wavelengths.Item2,
                            operation.Channel2Wavelengths.Item1,
                            operation.Channel2Wavelengths.Item2,
                            item.ScanX == 0 ? string.Empty : item.ScanX,
                            item.ScanY == 0 ? string.Empty : item.ScanY,
                        ]);
                    });
                }
            });
            
            // The block is appended only when at least one data row follows the four fixed
            // entries.
            if (fiLimitData.Count > 4)
            {
                data.AddRange(fiLimitData);
                ListExtensions.AddNull(data);
            }
        }
        #endregion
        #region FOOTER
        private void AddFooter(ScreenDto screen)
        {
            ListExtensions.AddRow(data, _reader.Get("export.run_comment"));
            // The run comment is written on one line with newlines removed; a null comment gives
            // an empty row.
            ListExtensions.AddNull(ListExtensions.AddRow(data,screen.Comments?.Replace("\n", string.Empty)));
        }
        #endregion
    }
}
