/*
 * Creates and deletes automatic export definitions on a protocol, and turns screen data plus
 * calculation results into downloadable CSV, text, PDF or ZIP files. Creating or deleting a
 * definition goes through the export repository and then marks the protocol as modified. When the
 * repository reports a change, it starts a refresh of the cached protocol list without awaiting
 * it. A single export fetches the screen and evaluates its calculation sequence only when the
 * caller did not supply them, then passes the generated lines to a format-specific writer. A batch
 * export handles up to four screens at once, runs the single-export path once per configured auto
 * export, and packs every successful file into one ZIP.
 */
using AutoMapper;
using ErrorOr;
using Macross.Json.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using BRITELIX.BusinessLogic.Export;
using BRITELIX.BusinessLogic.Export.Utilities;
using BRITELIX.BusinessLogic.IWebBridge;
using BRITELIX.DatabaseService.IRepository;
using BRITELIX.Entities;
using BRITELIX.Entities.Common.Errors;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.Dtos.Calculations;
using BRITELIX.Entities.Dtos.Calculations.RequestResponse;
using BRITELIX.Entities.Dtos.Exports;
using BRITELIX.Entities.Dtos.PyReaderResponses.Cubic4PL5PL;
using BRITELIX.Entities.Dtos.PyReaderResponses.LinearRegression;
using BRITELIX.Entities.Dtos.PyReaderResponses.Statistics;
using BRITELIX.Entities.Dtos.Resources;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Entities.Interfaces;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;

namespace BRITELIX.BusinessLogic.WebBridge
{
    public class ExportWebBridge : IExportWebBridge
    {
        private readonly IExportRepository _exportRepository;
        private readonly IProtocolRepository _protocolRepository;
        private readonly IScreenWebBridge _screenWebBridge;
        private readonly IUserResolverService _userResolverService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IMapper _mapper;
        /// <summary>
        /// Set once in the constructor, so every call on this instance stamps the same user; it is
        /// an empty string when the resolver returns null.
        /// </summary>
        private readonly string _loggedInUserId;
        /// <summary>
        /// Key passed to UpdateCacheData whenever marking a protocol as modified reports a change.
        /// </summary>
        private const string _protocolListCacheKey = "getallprotocols";
        public ExportWebBridge(
            IExportRepository exportRepository,
            IProtocolRepository protocolRepository,
            IScreenWebBridge screenWebBridge,
            IUserResolverService userService,
            IServiceProvider serviceProvider,
            IMapper mapper)
        {
            _exportRepository = exportRepository;
            _protocolRepository = protocolRepository;
            _screenWebBridge = screenWebBridge;
            _userResolverService = userService;
            _serviceProvider = serviceProvider;
            _loggedInUserId = _userResolverService.GetUserId() ?? string.Empty;
            _mapper = mapper;
        }
        
        /// <summary>
        /// Any repository error is returned as-is and stops the later steps. A failure in
        /// MarkProtocolAsModified therefore comes back after the export has already been saved.
        /// Guid.Parse throws FormatException on a malformed protocolId.
        /// </summary>
        public async Task<ErrorOr<AutoExportDto>> CreateExport(string protocolId, AutoExportDto exportDto, CancellationToken cancellationToken)
        {
            var exportEntity = _mapper.Map<AutoExport>(exportDto);
            // Both timestamps share one UtcNow value, so a new export starts with CreatedAt equal
            // to LastModifiedAt.
            exportEntity.CreatedAt = exportEntity.LastModifiedAt = DateTime.UtcNow;
            exportEntity.CreatedBy = exportEntity.LastModifiedBy = _loggedInUserId;

            if (exportEntity != null)
            {
                var protocol = await _protocolRepository.GetProtocol(Guid.Parse(protocolId), true, cancellationToken, ProtocolStep.AUTO_EXPORT);

                if (protocol.IsError)
                {
                    return protocol.Errors;
                }

                exportEntity.ProtocolId = protocol.Value.Id;

                // Stores the version of the protocol loaded above alongside its id on the new
                // export.
                exportEntity.ProtocolVersion = protocol.Value.Version;

                ErrorOr<AutoExport> createResponse = await _exportRepository.CreateExport(exportEntity, cancellationToken);

                if (createResponse.IsError)
                {
                    return createResponse.Errors;
                }

                exportEntity = createResponse.Value;

                var protocolModifiedResult = await _protocolRepository.MarkProtocolAsModified(protocol.Value.Id, protocol.Value.Version, true, cancellationToken);

                if (protocolModifiedResult.IsError)
                {
                    return protocolModifiedResult.Errors;
                }

                if (protocolModifiedResult.Value)
                {
                    // The refresh task is discarded rather than awaited, so the response does not
                    // wait for the cache and any exception from the refresh is not observed here.
                    _ = _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
                }

                return _mapper.Map<AutoExportDto>(exportEntity);
            }
            
            return Errors.Common.Failure(ValidationErrorMessage.INVALID_DATA, ValidationErrorMessage.INVALID_DATA);
        }

        /// <summary>
        /// The export is looked up by both protocol id and export id, so an export id that belongs
        /// to another protocol returns the fetch error. Here the protocol is marked modified with a
        /// null version.
        /// </summary>
        public async Task<ErrorOr<bool>> DeleteExport(string protocolId, string exportId, CancellationToken cancellationToken)
        {
            ErrorOr<bool> response = false;

            var result = await _exportRepository.FetchExport(Guid.Parse(protocolId), Guid.Parse(exportId), cancellationToken);

            if (result.IsError)
            {
                return result.Errors;
            }

            var export = result.Value;

            response = await _exportRepository.DeleteExport(export, cancellationToken);

            if (response.IsError)
            {
                return response.Errors;
            }

            // From here on the method returns the result of marking the protocol, not the result
            // of the delete.
            response = await _protocolRepository.MarkProtocolAsModified(Guid.Parse(protocolId), null, true, cancellationToken);

            if (response.Value)
            {
                _ = _protocolRepository.UpdateCacheData(_protocolListCacheKey, cancellationToken);
            }

            return response;
        }

        /// <summary>
        /// The screen and the calculation results are both optional inputs. The batch path passes
        /// them preloaded, so each screen is fetched and evaluated once for all of its exports.
        /// </summary>
        public async Task<ErrorOr<FileContentResult>> PrepareProtocolExport(
            ExportRequestDto request,
            ScreenDto screen,
            List<DataSet> calculationResults,
            CancellationToken cancellationToken)
        {

            if (screen == null)
            {
                var screenResult = await _screenWebBridge.FetchScreen(request.Context.ScreenId, true, cancellationToken);

                if (screenResult.IsError)
                {
                    return screenResult.Errors;
                }

                screen = screenResult.Value;

                if (screen == null)
                {
                    return Errors.Common.NotFound(ValidationErrorMessage.SCREEN_NOTFOUND_CODE, ValidationErrorMessage.SCREEN_NOTFOUND);
                }
            }

            // Evaluation runs only when no results were passed in, the layout is not DATAONLY and
            // the protocol has at least one evaluation step. The null-conditional chain makes a
            // missing protocol or sequence compare as not greater than zero.
            if (calculationResults == null && request.Options.Layout != ExportLayoutType.DATAONLY && screen.Protocol?.EvaluationSequenceDtos.Value?.Count > 0)
            {
                calculationResults = await GetCalculationResults(screen.Protocol.EvaluationSequenceDtos.Value, screen);
            }

            if (calculationResults == null)
            { 
                // Gives the generator an empty list instead of null, for example for a DATAONLY
                // export.
                calculationResults = new List<DataSet>();
            }

            var result = new ExportGenerator(request.Context.TimeZone).Export(request, screen, calculationResults);

            // An unparsable StartedAt falls back to DateTime.MinValue, so the footer ends in
            // "_0001-01-01_00-00-00".
            var startedAt = DateTime.TryParse(screen.StartedAt, out var parsedTime) ? parsedTime : DateTime.MinValue;
            string footerContent = $"Export for {screen.Protocol?.Name.Value ?? string.Empty}_{startedAt:yyyy-MM-dd}_{startedAt:HH-mm-ss}";
            return GenerateFileResponse(request.Context.FileName, result, request.Options.Format, footerContent);
        }

        /// <summary>
        /// Screens that fail produce no file instead of an error. The final ZIP holds only the
        /// exports that succeeded.
        /// </summary>
        public async Task<ErrorOr<FileContentResult>> PrepareBatchProtocolExport(
            BatchExportRequestDto request, CancellationToken cancellationToken)
        {
            var exportResults = new ConcurrentBag<FileContentResult>();

            // Process each screen in parallel with a limit on concurrency
            await Parallel.ForEachAsync(request.ScreenIds, new ParallelOptions
            {
                MaxDegreeOfParallelism = 4,
                CancellationToken = cancellationToken
            },
            async (screenId, ct) =>
            {
                // Each iteration creates its own scope and resolves its own IScreenWebBridge for
                // the screen fetch, so scoped services are not shared between concurrently running
                // screens.
                using var scope = _serviceProvider.CreateScope();

                var screenResult = await scope.ServiceProvider.GetRequiredService<IScreenWebBridge>().FetchScreen(screenId, true, ct);
                
                // A screen that fails to load, or has no protocol, is skipped without any error
                // reported.
                if (screenResult.IsError || screenResult.Value?.Protocol == null)
                {
                    return;
                }

                var screen = screenResult.Value;
                // Null AutoExports are treated as an empty list, so the screen contributes
                // nothing.
                var exports = screen.Protocol.AutoExports.Value ?? Enumerable.Empty<AutoExportDto>();
                
                List<DataSet> calculationResults = new List<DataSet>();

                // Calculations are evaluated once per screen and the same list is shared by all of
                // that screen's exports.
                if (screen.Protocol.EvaluationSequenceDtos.Value?.Count > 0)
                {
                    calculationResults = await GetCalculationResults(screen.Protocol.EvaluationSequenceDtos.Value, screen);
                }

                // All exports of one screen run at the same time. Results go into a ConcurrentBag
                // because several screens and exports add to it concurrently, so files end up in
                // no fixed order. Exports that return an error are dropped.
                var exportTasks = exports.Select(async export =>
                {
                    var exportRequest = _mapper.Map<ExportRequestDto>(export);

                    exportRequest.Context.TimeZone = request.TimeZone;
                    exportRequest.Context.DeviceInfo = request.DeviceInfo;
                    exportRequest.Context.FileName = HelperFunctions.GenerateFileNameForExport(export.FileName.Value, export.FilenameParameters.Value, screen, request.TimeZone);
                    // For DATAONLY definitions, null is passed so the shared results are not
                    // reused. PrepareProtocolExport then skips evaluation if the mapped request
                    // also has the DATAONLY layout.
                    var results = export.LayoutType.Value == ExportLayoutType.DATAONLY ? null : calculationResults;
                    
                    var result = await PrepareProtocolExport(exportRequest, screen, results, ct);
                    
                    if (!result.IsError)
                    {
                        exportResults.Add(result.Value);
                    }
                });

                await Task.WhenAll(exportTasks);
            });

            // The current UTC time is converted to the request's time zone and formatted
            // month-first with a 12-hour "hh" hour and no AM/PM marker. The result is lower-cased
            // and "-export.zip" is appended.
            var zipFileName = HelperFunctions.ConvertToLocalTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), request.TimeZone, "MM-dd-yyyy-hh-mm-ss").ToLower() + "-export.zip";
            // If no export succeeded, the list is empty and GenerateZipFile throws
            // ArgumentException instead of returning an error.
            return GenerateZipFile(exportResults.ToList(), zipFileName);

        }

        /// <summary>
        /// CSV and text output use the same join, turning null lines into empty ones, and differ
        /// only in MIME type and extension. PDF resolves PDFReportGenerator from the root provider
        /// on each call. Any other format throws.
        /// </summary>
        private FileContentResult GenerateFileResponse(string fileName, List<string> csvContent, ExportFormat fileType, string footerContent)
        {
            switch (fileType)
            {
                case ExportFormat.CSV:
                    // Environment.NewLine makes the line endings depend on the server's operating
                    // system.
                    var csvContentString = string.Join(Environment.NewLine, csvContent.Select(l => l ?? string.Empty));
                    return new FileContentResult(Encoding.UTF8.GetBytes(csvContentString), "text/csv")
                    {
                        FileDownloadName = $"{fileName}.csv"
                    };
                case ExportFormat.Text:
                    var txtContentString = string.Join(Environment.NewLine, csvContent.Select(l => l ?? string.Empty));
                    return new FileContentResult(Encoding.UTF8.GetBytes(txtContentString), "text/plain")
                    {
                        FileDownloadName = $"{fileName}.txt"
                    };
                case ExportFormat.PDF:
                    var pdfContent = _serviceProvider.GetRequiredService<PDFReportGenerator>().GenerateReport(fileName, csvContent, footerContent);
                    return new FileContentResult(pdfContent, "application/pdf")
                    {
                        FileDownloadName = $"{fileName}.pdf"
                    };
                default:
                    throw new ArgumentException("Unsupported file type. Only 'csv', 'txt' or 'pdf', are allowed.", nameof(fileType));
            }
        }
        /// <summary>
        /// Each input file becomes one ZIP entry named after its FileDownloadName, and the whole
        /// archive is built in memory.
        /// </summary>
        private FileContentResult GenerateZipFile(List<FileContentResult> files, string fileName = "Export.Zip")
        {
            if (files == null || files.Count == 0)
            {
                throw new ArgumentException("No files to include in the ZIP.", nameof(files));
            }

            using (var memoryStream = new MemoryStream())
            {
                // Passing leaveOpen true keeps memoryStream usable after the archive is disposed.
                // Disposing the archive writes the central directory, so the bytes must be read
                // after this block closes.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // The comparison ignores case, so "A.csv" and "a.csv" count as the same name.
                    var fileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // Track file names

                    foreach (var file in files)
                    {
                        // Files without a download name get a random GUID-based name, so they
                        // never collide with each other.
                        var baseFileName = string.IsNullOrWhiteSpace(file.FileDownloadName) ? $"File_{Guid.NewGuid()}" : file.FileDownloadName;
                        var uniqueFileName = baseFileName;
                        int suffix = 1;

                        // Ensure filename uniqueness
                        while (!fileNames.Add(uniqueFileName))
                        {
                            var nameWithoutExtension = Path.GetFileNameWithoutExtension(uniqueFileName);
                            var extension = Path.GetExtension(uniqueFileName);
                            uniqueFileName = $"{nameWithoutExtension} ({suffix++}){extension}"; // Append " (1)", " (2)", etc.
                        }

                        var zipEntry = archive.CreateEntry(uniqueFileName, CompressionLevel.Optimal);

                        using (var entryStream = zipEntry.Open())
                        {
                            entryStream.Write(file.FileContents, 0, file.FileContents.Length);
                        }
                    }
                }

                memoryStream.Position = 0;
                return new FileContentResult(memoryStream.ToArray(), "application/zip")
                {
                    FileDownloadName = fileName
                };
            }
        }

        /// <summary>
        /// Starts one evaluation per configuration at once and waits for all of them. WhenAll keeps
        /// the input order, so the results follow evaluationSequence. Reading t.Result rethrows an
        /// evaluation failure as an AggregateException, which fails the whole call.
        /// </summary>
        private async Task<List<DataSet>> GetCalculationResults(List<CalculationDto> evaluationSequence, ScreenDto screen)
        {
            // Execute calculations in parallel
            var results = await Task.WhenAll(
                evaluationSequence.Select(config =>
                    _screenWebBridge.EvaluateCalculationAsync(screen, config)
                        .ContinueWith(t => ParseCalculationResult(config, t.Result))
                )
            );

            // OfType<DataSet> drops any null entries.
            return results.OfType<DataSet>().ToList();
        }

        /// <summary>
        /// Chooses how to wrap the raw result by calculation type. When the type or the result
        /// shape does not match, a DataSet with empty name and data is returned, so the list keeps
        /// a placeholder for that step. For example, a Statistic step whose result is not a
        /// StatisticalMetricsDto yields that placeholder.
        /// </summary>
        private DataSet ParseCalculationResult(CalculationDto config, object result)
        {
            var setName = config.Id.Value.ToString();

            return config.Type.Value switch
            {
                CalculationType.Basic => result is DataSet { Data: List<DataElement> elements }
                    ? new DataSet(setName, ProcessElements(elements))
                    : result is DataSet { Data: List<double?> flatValues }
                    ? new DataSet(setName, flatValues)
                    : new DataSet(string.Empty, string.Empty),

                CalculationType.Blank => result is DataSet { Data: List<DataElement> elements }
                    ? new DataSet(setName, ProcessElements(elements))
                    : new DataSet(string.Empty, string.Empty),

                CalculationType.Statistic or CalculationType.Kinetic_Statistics =>
                    result is StatisticalMetricsDto stats ? new DataSet(setName, stats)
                    : new DataSet(string.Empty, string.Empty),

                CalculationType.Standard_Curve => result switch
                {
                    ResponseLinearRegressionResult linearRegression => new DataSet(setName, linearRegression),
                    Cubic4PL5PLResponseResultToUI cubicCurveFit => new DataSet(setName, cubicCurveFit),
                    _ => new DataSet(string.Empty, string.Empty)
                },

                _ => new DataSet(string.Empty, string.Empty)
            };
        }
        /// <summary>
        /// Changes the elements in place and returns the same list. WellX and WellY are filled from
        /// each element's Coordinates through GetWellCoordinates.
        /// </summary>
        private static List<DataElement> ProcessElements(List<DataElement> elements)
        {
            elements.ForEach(ele =>
            {
                (ele.WellX, ele.WellY) = HelperFunctions.GetWellCoordinates(ele.Coordinates);
            });

            return elements;
        }
    }
}
