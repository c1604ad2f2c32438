/*
 * Declares the wire strings for a device runner's buttons, device states, instrument message
 * kinds, result methods and websocket request names. Each enum member is tied to its text by an
 * EnumMember attribute. The enums are nested in one container class and hold no logic. Serializers
 * that honor EnumMember read and write the Value string instead of the member name.
 */
using System.Runtime.Serialization;

namespace BRITELIX.DeviceProviderPyRunner.HelperClasses
{
    public class PyRunnerEnumTypes
    {
        /// <summary>
        /// Button names go out in lowercase, and LOAD_EJECT maps to the snake_case "load_eject".
        /// </summary>
        public enum DeviceButton
        {
            [EnumMember(Value = "on")]
            ON,

            [EnumMember(Value = "start")]
            START,

            [EnumMember(Value = "load_eject")]
            LOAD_EJECT,
        }

        /// <summary>
        /// Every status string carries the "DeviceStatus" prefix, so a member name alone never
        /// matches the text on the wire. Numeric values follow declaration order, so inserting a
        /// member shifts the integer of each later one.
        /// </summary>
        public enum DeviceStatusType
        {
            [EnumMember(Value = "DeviceStatusBusy")]
            BUSY,

            [EnumMember(Value = "DeviceStatusCancelling")]
            CANCELLING,

            [EnumMember(Value = "DeviceStatusDisconnected")]
            DISCONNECTED,

            [EnumMember(Value = "DeviceStatusError")]
            ERROR,

            [EnumMember(Value = "DeviceStatusExecutingServiceTask")]
            EXECUTING_SERVICE_TASK,

            [EnumMember(Value = "DeviceStatusIdle")]
            IDLE,

            [EnumMember(Value = "DeviceStatusInServiceMode")]
            IN_SERVICE_MODE,

            [EnumMember(Value = "DeviceStatusManualUserAction")]
            MANUAL_USER_ACTION,

            [EnumMember(Value = "DeviceStatusNotReady")]
            NOT_READY,

            [EnumMember(Value = "DeviceStatusPlateCarrierMoving")]
            PLATE_CARRIER_MOVING,

            [EnumMember(Value = "DeviceStatusPrepareForTransport")]
            PREPARE_FOR_TRANSPORT,

            [EnumMember(Value = "DeviceStatusPrepareForTransportPhase1")]
            PREPARE_FOR_TRANSPORT_PHASE_1,

            [EnumMember(Value = "DeviceStatusPreparingHardware")]
            PREPARING_HARDWARE,

            [EnumMember(Value = "DeviceStatusRequestForUserAction")]
            REQUEST_FOR_USER_ACTION,

            [EnumMember(Value = "DeviceStatusRunningProtocol")]
            RUNNING_PROTOCOL,

            [EnumMember(Value = "DeviceStatusServiceModeIdle")]
            SERVICE_MODE_IDLE,

            [EnumMember(Value = "DeviceStatusUninitialized")]
            UNINITIALIZED,

            /// <summary>
            /// UNKNOWN sits near the end of this enum, so it is not the default value 0. A zeroed
            /// DeviceStatusType reads as BUSY.
            /// </summary>
            [EnumMember(Value = "DeviceStatusUnknown")]
            UNKNOWN,

            [EnumMember(Value = "DeviceStatusWaitingForUserAction")]
            WAITING_FOR_USER_ACTION,
        }

        /// <summary>
        /// Every message kind ends in "Message". ITERATION_DATA shares its string with
        /// WebSocketRequest.ITERATION_DATA_MESSAGE, so the same text parses into either enum.
        /// </summary>
        public enum InstrumentDataMessageType
        {
            [EnumMember(Value = "DeviceStatusChangedMessage")]
            DEVICE_STATUS_CHANGED,

            [EnumMember(Value = "DiagnosticInfoMessage")]
            DIAGNOSTICS_INFO,

            [EnumMember(Value = "IterationDataMessage")]
            ITERATION_DATA,

            [EnumMember(Value = "OperationStartedMessage")]
            OPERATION_STARTED,

            [EnumMember(Value = "PlateIterationEndedMessage")]
            PLATE_ITERATION_ENDED,

            [EnumMember(Value = "PlateIterationStartedMessage")]
            PLATE_ITERATION_STARTED,

            [EnumMember(Value = "ScreenEndedMessage")]
            SCREEN_ENDED,

            [EnumMember(Value = "ScreenStartedMessage")]
            SCREEN_STARTED,
        }

        /// <summary>
        /// "operation_result" also appears on WebSocketRequest.OPERATION_RESULT, but the integers
        /// differ: 0 here is OPERATION_RESULT, while 0 there is UNKNOWN. Converting between the two
        /// enums must therefore go through the string.
        /// </summary>
        public enum Methods
        {
            [EnumMember(Value = "operation_result")]
            OPERATION_RESULT,

            [EnumMember(Value = "plate_operation_resutls")]
            PLATE_OPERATION_RESTULS,
        }

        /// <summary>
        /// Request names mix PascalCase, snake_case and kebab-case strings, so each must be matched
        /// exactly as written.
        /// </summary>
        public enum WebSocketRequest
        {
            /// <summary>
            /// UNKNOWN comes first, which gives it value 0, the enum's default. It has no
            /// EnumMember attribute, so it has no string of its own.
            /// </summary>
            UNKNOWN,

            [EnumMember(Value = "BatchReceive")]
            BATCH_RECEIVE,

            [EnumMember(Value = "ClientReceive")]
            CLIENT_RECEIVE,

            [EnumMember(Value = "Connect")]
            CONNECT,

            [EnumMember(Value = "EnableButton")]
            ENABLE_BUTTON,

            [EnumMember(Value = "Initialize")]
            INITIALIZE,

            [EnumMember(Value = "OnInstrumentConfigurationChanged")]
            INSTRUMENT_CONFIG_CHANGED,

            [EnumMember(Value = "IterationDataMessage")]
            ITERATION_DATA_MESSAGE,

            [EnumMember(Value = "LoadPlate")]
            LOAD_PLATE,

            [EnumMember(Value = "PrepareForTransport")]
            PREPARE_FOR_TRANSPORT,

            [EnumMember(Value = "OnTemperatureValueRead")]
            READ_TEMPERATURE,

            [EnumMember(Value = "Restack")]
            RESTACK,

            [EnumMember(Value = "SetAutomaticPlateLoadTimer")]
            SET_AUTOMATIC_PLATE_LOAD_TIMER,

            [EnumMember(Value = "SetSoftPlateMovement")]
            SET_SOFT_PLATE_MOVEMENT,

            [EnumMember(Value = "SetTemperatureControl")]
            SET_TEMPERATURE_CONTROL,

            [EnumMember(Value = "StartScreen")]
            START_SCREEN,

            [EnumMember(Value = "StartStopFastCooling")]
            START_STOP_FAST_COOLING,

            [EnumMember(Value = "StopScreen")]
            STOP_SCREEN,

            [EnumMember(Value = "UnloadPlate")]
            UNLOAD_PLATE,

            [EnumMember(Value = "UnlockStacks")]
            UNLOCK_STACKS,

            [EnumMember(Value = "operation_result")]
            OPERATION_RESULT,

            [EnumMember(Value = "plate_operation_results")]
            PLATE_OPERATION_RESULTS,

            [EnumMember(Value = "get-instrument-status")]
            INSTRUMENT_STATUS,

            [EnumMember(Value = "temperature-changed")]
            TEMPERATURE_CHANGED,

            [EnumMember(Value = "Authorization")]
            AUTHORIZATION,

            /// <summary>
            /// FIRMWARE_SEARCH also lacks an EnumMember value, so a serializer that falls back to
            /// member names writes it as FIRMWARE_SEARCH.
            /// </summary>
            FIRMWARE_SEARCH,
        }
    }
}
