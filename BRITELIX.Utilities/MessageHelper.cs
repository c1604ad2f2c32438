namespace BRITELIX.Utilities;

/// <summary>
/// Provides helper methods for constructing error messages with various delimiters.
/// </summary>
public static class MessageHelper
{
    /// <summary>
    /// Combines a first error message and a last message using the specified delimiter.
    /// </summary>
    /// <param name="FirstMessage">The primary error message.</param>
    /// <param name="delimiter">The string used to separate the two messages.</param>
    /// <param name="LastMessage">Additional error details to append to the first message.</param>
    /// <returns>A single string composed of <paramref name="FirstMessage"/>, <paramref name="delimiter"/>, and <paramref name="LastMessage"/>.</returns>
    public static string GetErrorMessage(string FirstMessage, string delimiter, string LastMessage)
    {
        return FirstMessage + delimiter + LastMessage;
    }

    /// <summary>
    /// Gets the delimiter string made of a colon surrounded by spaces.
    /// </summary>
    public static string ColonDelimitor = " : ";
    /// <summary>
    /// Gets the delimiter string made of a single space.
    /// </summary>
    public static string SpaceDelimitor = " ";
    /// <summary>
    /// Gets the delimiter string made of a pipe surrounded by spaces.
    /// </summary>
    public static string PipeDelimitor = " | ";
    /// <summary>
    /// Gets the delimiter string made of a comma followed by a space.
    /// </summary>
    public static string CommaDelimitor = ", ";
}
