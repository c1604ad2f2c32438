using BRITELIX.Utilities.Services;
using BRITELIX.Utilities.WebSocketClient;
using System.Net.WebSockets;
using System.Text;

namespace BRITELIX.Utilities;

public class ExceptionThrower(): IExceptionThrower
{
    public void Throw(BRITELIXException source, WebSocket? clientId = null)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        var context = new ExceptionThrowerContext(source);

        var notify = ServiceCache.GetClassNotify<Notify>();

        notify?.NotifyException(context.Result!, clientId);
    }
}

/// <summary>
/// Contains contextual data for handling an exception.
/// Allows customization of the final <see cref="BRITELIXException"/> within handlers.
/// </summary>
public class ExceptionThrowerContext(BRITELIXException source)
{
    // Read-only property to access the source exception.
    public BRITELIXException Source { get; } = source;

    // Gets or sets the processed exception result to be shown to the client.
    public BRITELIXException? Result { get; set; } = source;
}
/// <summary>
/// Represents an exception with structured error information. It also contains very specific fields to support communication with client applications.
/// </summary>
public class BRITELIXException : Exception
{
    private object? _content;

    /// <summary>
    /// Gets all fields that can be serialized on the wire and shown to the end user.
    /// </summary>
    /// <remarks>
    /// This is unstructured data that can be further refined by setting higher-level typed properties like <see cref="Kind" />.
    /// </remarks>
    public Dictionary<string, string> StringData { get; } = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="BRITELIXException" /> class with a standardized error message and error code. Optional additional data can be supplied and shown to the end user.
    /// </summary>
    /// <param name="errorMessage">Standardized error message to be shown to the client.</param>
    /// <param name="errorCode">Error code used to describe the error.</param>
    /// <param name="data">Optionally extra data to be shown to the end user.</param>
    public BRITELIXException(string errorMessage, string errorCode, params (string Name, string Value)[] data)
    : this()
    {
        Kind = ErrorKind.CustomError;
        SetValue(BRITELIXException.StandardKeys.Message, errorMessage);
        ErrorCode = errorCode;

        foreach ((string Name, string Value) in data)
            SetValue(Name, Value);
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="BRITELIXException" /> class from an original exception.
    /// </summary>
    /// <param name="originalException">The original exception to be converted. <see cref="BRITELIXException.OriginalExceptionTypeName" /> is recorded.</param>
    /// <param name="errorMessage">An optional message describing the context of the exception. The original message is still preserved.</param>
    public BRITELIXException(Exception originalException, string? errorMessage = null)
    : base(null, originalException)
    {
        Kind = ErrorKind.UnhandledException;
        OriginalExceptionTypeName = originalException.GetType().FullName;
        SetValue(BRITELIXException.StandardKeys.Message, originalException.Message); // keeping the original message
        SetOrExtendExceptionMessage(errorMessage);
    }

    protected internal BRITELIXException(IEnumerable<(string Name, string Value)> stringData)
    : this()
    {
        foreach ((string Name, string Value) in stringData)
            StringData.Add(Name, Value);

        if (Kind == ErrorKind.Unknown)
            Kind = ErrorKind.ServerUnhandledException; // default kind if the server didn't specify anything
    }
    protected internal BRITELIXException(string? errorMessage = null)
    {
        SetOrExtendExceptionMessage(errorMessage);
    }

    // SUMMARY:
    //     Error category
    public ErrorKind Kind
    {
        get => this.StringData.TryGetValue(BRITELIXException.StandardKeys.Kind, out var value) && Enum.TryParse(value, out ErrorKind result) ? result : ErrorKind.UnhandledException;
        set => this.StringData[BRITELIXException.StandardKeys.Kind] = value.ToString();
    }

    /// <summary>
    /// Gets or sets the error code describing the error.
    /// </summary>
    public string? ErrorCode
    {
        get => this.GetValue(BRITELIXException.StandardKeys.ErrorCode);
        set => this.SetValue(BRITELIXException.StandardKeys.ErrorCode, value);
    }

    /// <summary>
    /// Gets or sets the full type name of the original exception.
    /// </summary>
    public string? OriginalExceptionTypeName
    {
        get => this.GetValue(BRITELIXException.StandardKeys.OriginalExceptionType);
        set => this.SetValue(BRITELIXException.StandardKeys.OriginalExceptionType, value);
    }

    /// <summary>
    /// Gets or sets the tracking identifier of the related server log entry.
    /// </summary>
    public string? ServerLogTrackingId
    {
        get => this.GetValue(BRITELIXException.StandardKeys.LogTrackingId);
        set => this.SetValue(BRITELIXException.StandardKeys.LogTrackingId, value);
    }

    /// <summary>
    /// Gets or sets the flag indicating whether the failed operation (if known) can be retried, i.e., the exception is not semantic in nature.
    /// </summary>
    public bool CanRetry
    {
        get => GetValue(BRITELIXException.StandardKeys.CanRetry) != null;
        set => SetValue(BRITELIXException.StandardKeys.CanRetry, value ? "1" : null);
    }


    /// <summary>
    /// Gets the value indicating whether the exception is storing a serialized value.
    /// </summary>
    public bool HasContent => GetValue(BRITELIXException.StandardKeys.SerializedValue) != null;

    /// <inheritdoc cref="P:System.Exception.Message"/>
    /// <remarks>
    /// Composed of the original message (if any) and additional properties of the exception.
    /// </remarks>
    public override string Message
    {
        get
        {
            StringBuilder builder = new StringBuilder();
            bool needsNewLine = false;

            string? standardMessage = GetValue(BRITELIXException.StandardKeys.Message);
            if (standardMessage != null)
            {
                needsNewLine = true;
                builder.Append(standardMessage);
            }

            string? errorCode = ErrorCode;
            if (errorCode != null)
            {
                AppendNewLine(builder, ref needsNewLine);
                builder.Append("ErrorCode: ");
                builder.Append(errorCode);
            }

            string? serverLogTrackingId = ServerLogTrackingId;
            if (serverLogTrackingId != null)
            {
                AppendNewLine(builder, ref needsNewLine);
                builder.Append("ServerLogID: ");
                builder.Append(serverLogTrackingId);
            }

            string? originalExceptionTypeName = OriginalExceptionTypeName;
            if (originalExceptionTypeName != null)
            {
                AppendNewLine(builder, ref needsNewLine);
                builder.Append("OriginalExceptionType: ");
                builder.Append(originalExceptionTypeName);
            }

            return builder.ToString();
        }
    }

    /// <inheritdoc cref="P:System.Exception.StackTrace"/>
    /// <remarks>
    /// The stack trace is sanitized to hide irrelevant details.
    /// </remarks>
    public override string? StackTrace => GetCleanedStackTrace(base.StackTrace);


    /// <summary>
    /// Determines whether the exception has a particular error code.
    /// </summary>
    public bool HasErrorCode(Enum errorCode) => Equals(ErrorCode, errorCode.ToString());


    public void SetValue(string key, string? value)
    {
        if (value == null)
            StringData.Remove(key);
        else
            StringData[key] = value;
    }


    public string? GetValue(string key) => StringData.TryGetValue(key, out string? value) ? value : null;


    /// <inheritdoc cref="M:System.Exception.ToString"/> 
    /// <remarks>
    /// The stack trace is sanitized to hide irrelevant details <see cref="P:BRITELIX.Utilities.BRITELIXException.StackTrace"/> 
    /// </remarks>
    public override string ToString() => GetCleanedStackTrace(base.ToString())!;

    #region Internal methods

    internal void SetOrExtendExceptionMessage(string? message)
    {
        if (message == null)
            return;

        string? originalMessage = GetValue(BRITELIXException.StandardKeys.Message);
        if (originalMessage == null)
            SetValue(BRITELIXException.StandardKeys.Message, message);
        else
            SetValue(BRITELIXException.StandardKeys.Message, message + Environment.NewLine + originalMessage);
    }

    #endregion

    #region Private methods

    private static string? GetCleanedStackTrace(string? originalStackTrace)
    {
        if (originalStackTrace == null)
            return null;

        var lines = originalStackTrace.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

        StringBuilder cleanedStackTrace = new StringBuilder();
        foreach (var line in lines)
            if (!line.StartsWith("--- ") && !line.Contains("System.Runtime.CompilerServices.TaskAwaiter") && !line.Contains("System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw"))
                cleanedStackTrace.AppendLine(line);

        return cleanedStackTrace.ToString();
    }

    private static void AppendNewLine(StringBuilder builder, ref bool needsNewLine)
    {
        if (needsNewLine)
            builder.AppendLine();
        else
            needsNewLine = true;
    }

    internal static class StandardKeys
    {
        public const string Kind = "standard-kind";
        public const string ErrorCode = "standard-error-code";
        public const string OriginalExceptionType = "standard-original-exception-type";
        public const string LogTrackingId = "standard-log-tracking-id";
        public const string Message = "standard-message";
        public const string CanRetry = "standard-can-retry";

        public const string SerializedValue = "standard-serialized-value";
    }

    #endregion
}
