/*
 * Bundles optional delegates for the command and process stages; each one may be null and has an
 * internal setter, so outside code can read it but not assign it.
 */
namespace BRITELIX.ControlService.Control;

public class RunCmdCallbacks
{
    public OnRunCmdStarting? OnRunCmdStarting { get; internal set; }
    public OnRunCmdStarted? OnRunCmdStarted { get; internal set; }
    public OnRunCmdFinished? OnRunCmdFinished { get; internal set; }

    public OnProcessStarting? OnProcessStarting { get; internal set; }
    public OnProcessStarted? OnProcessStarted { get; internal set; }
    public OnProcessExited? OnProcessExited { get; internal set; }
}
