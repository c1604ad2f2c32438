/*
 * Declares callbacks for measurement start with screen and time, disconnection, running a
 * protocol, and connecting.
 */
using System;

namespace BRITELIX.DeviceProviderPyRunner
{
    internal interface IPyRunnerServiceCallback
    {
        void OnPlateStackMeasurementStarted(string screenID, DateTime timePoint);

        void PyCoreDisconnected(string message);

        void RunProtocol();

        void PyConnect();
    }
}
