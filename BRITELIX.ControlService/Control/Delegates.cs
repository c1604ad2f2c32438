/*
 * Declares six callback signatures, three for command-run stages and three for the process it
 * starts; each receives the RunCmd instance and returns nothing.
 */
namespace BRITELIX.ControlService.Control
{

    public delegate void OnRunCmdStarting(RunCmd runCmd);
    public delegate void OnRunCmdStarted(RunCmd runCmd);
    public delegate void OnRunCmdFinished(RunCmd runCmd);

    public delegate void OnProcessStarting(RunCmd runCmd);
    public delegate void OnProcessStarted(RunCmd runCmd);
    public delegate void OnProcessExited(RunCmd runCmd);
}
