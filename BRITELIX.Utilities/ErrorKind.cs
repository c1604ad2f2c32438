namespace BRITELIX.Utilities
{
    public enum ErrorKind
    {
        UnhandledException,

        /// <summary>
        /// Server side unhandled exception
        /// </summary>
        ServerUnhandledException,

        /// <summary>
        /// server-client invocation error, contains error message
        /// </summary>
        CustomError,
        Canceled,
        Unknown
    }
}
