/*
 * Takes a JSON text message from the device link, picks out well measurement results and screen
 * start and end events, and stores them through web-bridge services resolved from a fresh DI
 * scope. SaveOperationResultsList parses the message and routes each inner payload to
 * SendOperationResults. That method either collects result objects into a list or updates the
 * screen record directly. CallSaveData then maps the collected list and saves it in one call
 * through SaveData. State lives in static fields shared by all callers: the last save status is
 * returned for messages with nothing to save, and failed saves are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using BRITELIX.BusinessLogic.IWebBridge;
using System.Text.RegularExpressions;
using BRITELIX.Entities.Dtos;
using BRITELIX.Entities.HelperClasses;
using BRITELIX.Utilities.WebSocketClient;
using BRITELIX.Entities.EnumTypes;
using BRITELIX.ErrorLogger;

namespace BRITELIX.DeviceProviderPyRunner.Dto
{
    /// <summary>
    /// WellResults processing class
    /// </summary>
    public class WellResults
    {

        private static readonly ILoggingProvider _logger = LoggingProvider.Instance;
        public static string apiBaseAddress { get; set; } = null;

        /// <summary>
        /// Shared across all calls. Each save attempt sets it, and so does a message that yields no
        /// results (to true). Skipped messages return it unchanged.
        /// </summary>
        public static bool operationResultSaveStatus = true;

        /// <summary>
        /// Counts failed saves only; nothing in this class ever resets it.
        /// </summary>
        public static int failureCount = 0;

        /// <summary>
        /// Returns the save outcome for one message. Any parse error or missing property is logged
        /// and reported as false, without changing operationResultSaveStatus.
        /// </summary>
        public static async Task<bool> SaveOperationResultsList(string message, IServiceScopeFactory _serviceScopeFactory)
        {
            try
            {

                // Matches only a non-empty run of digits, so negative or decimal ids fail the
                // test.
                Regex rg = new Regex(@"^\d+$");
                //Remove Perkin Elmer Message
                message = message.Replace(":#PerkinElmer.Mmd", "");
                using JsonDocument doc = JsonDocument.Parse(message);
                JsonElement elemenetId;
                var root = doc.RootElement;
                root.TryGetProperty("id", out elemenetId);
                // Messages whose id is not all digits return early with the previous status and
                // save nothing.
                if (!rg.IsMatch(elemenetId.ToString()))
                {
                    //PyCore Notification
                    return operationResultSaveStatus;
                }
                // int.Parse throws for digit strings beyond int range, for example eleven nines,
                // and the catch then returns false.
                int messageId = int.Parse(elemenetId.ToString());

                root = doc.RootElement;
                JsonElement jElemenetField;
                // A message without a method, or with a method outside the two branches below,
                // saves nothing and returns the previous status.
                if (root.TryGetProperty("method", out jElemenetField))
                {

                    // Methods whose params[0] is one inner message element rather than an array of
                    // them.
                    List<string> noramlMessgage = new List<string>() { "operation_result", "ClientReceive", "ScreenStartedMessage", "ScreenEndedMessage" };
                    if (jElemenetField.ToString() == "BatchReceive")
                    {
                        root = doc.RootElement;
                        root = root.GetProperty("params");
                        var parms = root[0];
                        // A batch carries its inner messages as an array in params[0]; if
                        // params[0] is any other kind, the batch is skipped and the previous
                        // status returned.
                        if (parms.ValueKind == JsonValueKind.Array)
                        {
                           
                            var resultList = new List<WellResultsSemaphore>();
                            foreach (var el in parms.EnumerateArray())
                            {
                                // Every element appends to the same resultList, so the whole batch
                                // is saved in one CallSaveData call after the loop.
                                await SendOperationResults(resultList, el, _serviceScopeFactory);
                            }
                            // If no element produced a result, for example a batch of only screen
                            // events, CallSaveData returns true and this resets the shared status
                            // to true.
                            operationResultSaveStatus = await CallSaveData(resultList, _serviceScopeFactory);
                        }
                    }
                    else if (noramlMessgage.Contains(jElemenetField.ToString()))
                    {
                        root = doc.RootElement;
                        root = root.GetProperty("params");
                        // root[0] throws when params is not an array or is empty, which lands in
                        // the catch below.
                        var parms = root[0];
                        var resultList = new List<WellResultsSemaphore>();
                        await SendOperationResults(resultList, parms, _serviceScopeFactory);
                        operationResultSaveStatus = await CallSaveData(resultList, _serviceScopeFactory);
                    }
                }
                return operationResultSaveStatus;
            }
            catch (Exception ex)
            {

                _logger.LogWithCallerDetails("", Serilog.Events.LogEventLevel.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Handles one inner message. An element with a method adds at most one result to
        /// resultList; an element whose __type is a screen start or end updates the screen record
        /// instead and adds nothing. Exceptions from missing properties or unparsable values
        /// propagate to the caller.
        /// </summary>
        public static async Task SendOperationResults(List<WellResultsSemaphore> resultList, JsonElement el, IServiceScopeFactory? _serviceScopeFactory)
        {
            JsonElement comandMethod;
            if (el.TryGetProperty("method", out comandMethod))
            {
                // GetProperty throws if params is absent, even for methods that are then ignored.
                JsonElement parms = el.GetProperty("params")[0];

                if (comandMethod.ToString() == "operation_result" || comandMethod.ToString() == "ClientReceive")
                {
                    bool status = parms.TryGetProperty("opId", out JsonElement opIdEle);
                    // Both opId and scrId must be present, and opId must parse as a non-negative
                    // int: opId 5 is kept, while -1 or "abc" is skipped.
                    if (parms.TryGetProperty("scrId", out JsonElement scrIdEle) && status && int.TryParse(opIdEle.ToString(), out int opId) && opId >= 0)
                    {
                        // Deserializes the whole parameter object into a result, not only the
                        // checked ids.
                        WellResultsSemaphore result = System.Text.Json.JsonSerializer.Deserialize<WellResultsSemaphore>(parms);
                        if (result != null)
                            resultList.Add(result);
                    }

                }
            }
            else
            {
                JsonElement elementType;
                if (el.TryGetProperty("__type",out elementType))
                {
                    if((elementType.ToString()== "ScreenStartedMessage"|| elementType.ToString() == "ScreenEndedMessage"))
                    {
                        bool screenSettingStatus = el.TryGetProperty("ScreenID", out JsonElement screenIdElem);
                        // Convert.ToInt64 throws on a non-numeric ScreenID. An id of 0 or below,
                        // or a null factory, skips the event.
                        if (_serviceScopeFactory != null && screenSettingStatus && Convert.ToInt64(screenIdElem.ToString()) > 0)
                        {
                            using (var scope = _serviceScopeFactory.CreateScope())
                            {
                                SharedConnectionState? sharedConnectionState = scope.ServiceProvider.GetService<SharedConnectionState>();
                                // ClearAll gets 0 for a started screen and 10 for an ended one.
                                sharedConnectionState?.ClearAll(elementType.ToString() == "ScreenStartedMessage" ? 0 : 10);
                                IScreenWebBridge? _screenWebBridge = scope.ServiceProvider.GetService<IScreenWebBridge>();
                                if (_screenWebBridge != null)
                                {
                                    // FetchScreen takes an int, so an id above int range passes
                                    // the check above but throws here.
                                    var screen = (await _screenWebBridge.FetchScreen(Convert.ToInt32(screenIdElem.ToString()), false, CancellationToken.None)).Value;
                                    if (elementType.ToString() == "ScreenStartedMessage" && screen != null)
                                    {
                                        el.TryGetProperty("SessionStartTime", out JsonElement sessionStartTime);

                                        // When the text has no offset, ToUniversalTime treats the
                                        // parsed time as local before ISO formatting.
                                        screen.StartedAt = HelperFunctions.ConvertToISO(DateTime.Parse(sessionStartTime.ToString()).ToUniversalTime());
                                        // The same start time is also appended to StartTimes,
                                        // unless that list is null.
                                        screen.StartTimes?.Add(HelperFunctions.ConvertToISO(DateTime.Parse(sessionStartTime.ToString()).ToUniversalTime()));

                                        await _screenWebBridge.UpdateScreen(screen, CancellationToken.None);
                                        return;
                                    }
                                    else if (elementType.ToString() == "ScreenEndedMessage" && screen != null)
                                    {
                                        el.TryGetProperty("SessionFinishTime", out JsonElement sessionFinishTime);
                                        el.TryGetProperty("SessionAborted", out JsonElement sessionAborted);

                                        screen.EndedAt = HelperFunctions.ConvertToISO(DateTime.Parse(sessionFinishTime.ToString()).ToUniversalTime());
                                        // A null LastStep counts as 0, so the first ended session
                                        // gives step 1.
                                        screen.LastStep = (screen.LastStep ?? 0) + 1;

                                        // Without a protocol, none of the end-of-screen changes
                                        // above is stored.
                                        if (screen.Protocol != null)
                                        {
                                            // An aborted session is marked cancelled regardless of
                                            // how many steps ran.
                                            if (Convert.ToBoolean(sessionAborted.ToString()))
                                            {
                                                screen.ScreenState = ScreenState.CANCELLED;
                                            }
                                            else
                                            {
                                                // Total steps are the STOP operations plus one. With
                                                // 2 STOPs the total is 3, so LastStep 3 gives
                                                // FINISHED and 2 gives NOT_FINISHED. A null sequence
                                                // list makes the total null, the comparison false
                                                // and the state NOT_FINISHED.
                                                int? totalProtocolSteps = screen.Protocol.MeasurementSequenceDtos.Value?.Count(e => e.Type.Value == OperationType.STOP) + 1;
                                                if (screen.LastStep >= totalProtocolSteps)
                                                {
                                                    screen.ScreenState = ScreenState.FINISHED;
                                                }
                                                else
                                                {
                                                    screen.ScreenState = ScreenState.NOT_FINISHED;
                                                }
                                            }

                                            await _screenWebBridge.UpdateScreen(screen, CancellationToken.None);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save Data
        /// </summary>
        /// <param name="resultList"></param>
        /// <param name="_serviceScopeFactory"></param>
        /// <returns>True/False based on save call response</returns>
        private static async Task<bool> SaveData(List<WellResultsSemaphore> resultList, IServiceScopeFactory _serviceScopeFactory)
        {
            try
            {
                // Without a factory, or when the web bridge or mapper is not registered, nothing
                // is saved and false is returned.
                if (_serviceScopeFactory != null)
                {
                    using (var scope = _serviceScopeFactory.CreateScope())
                    {
                        IOperationResultWebBridge? _webBridge = scope.ServiceProvider.GetService<IOperationResultWebBridge>();
                        IMapper? _mapper = scope.ServiceProvider.GetService<IMapper>();

                        if (_webBridge != null && _mapper != null)
                        {
                            List<OperationResultDto> operationResultDtos = _mapper.Map<List<OperationResultDto>>(resultList);
                            // The Value of the web bridge's result becomes the save status.
                            return (await _webBridge.SaveWellResult(operationResultDtos, CancellationToken.None)).Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions during mapping or saving are logged and turned into false.
                _logger.LogWithCallerDetails("", Serilog.Events.LogEventLevel.Error, ex);
            }
            return false;
        }

        /// <summary>
        /// This function will call SaveData for saving operation results in DB
        /// </summary>
        /// <param name="resultList"></param>
        /// <param name="_serviceScopeFactory"></param>
        /// <returns></returns>
        private static async Task<bool> CallSaveData(List<WellResultsSemaphore> resultList, IServiceScopeFactory _serviceScopeFactory)
        {
            // A null or empty list counts as success and is not sent, so failureCount stays
            // unchanged.
            if (resultList != null && resultList.Count > 0)
            {
                // Also writes the shared status, which the caller then assigns again with the same
                // value.
                operationResultSaveStatus = await SaveData(resultList, _serviceScopeFactory);
                if (!operationResultSaveStatus)
                {
                    failureCount++;
                }
                return operationResultSaveStatus;
            }
            return true;
        }
    }
}
