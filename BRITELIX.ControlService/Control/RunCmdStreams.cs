/*
 * Carries an optional stdin reader and its encoding, an optional stdout writer, and three logging
 * switches that default to true, all with internal setters.
 */
using System.Text;

namespace BRITELIX.ControlService.Control;

public class RunCmdStreams
{
    public StreamReader? StdInStreamReader { get; internal set; }
    public Encoding? StandardInEncoding { get; internal set; }
    public StreamWriter? StdOutStreamWriter { get; internal set; }
    public bool StdOutLog { get; internal set; } = true;
    public bool StdOutLogToConsole { get; internal set; } = true;
    public bool StdErrLog { get; internal set; } = true;
}
