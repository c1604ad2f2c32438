/*
 * Declares the asynchronous device operations a runner service offers: initialize, connect with a
 * time zone and UTC time, unlock stacks, set temperature control, load and unload plates, and
 * switch device buttons.
 */
using BRITELIX.DeviceProviderPyRunner.Dto;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.DeviceProviderPyRunner;

internal interface IPyRunnerService
{
    Task Initialize();

    Task Connect(string timeZone, DateTime utcTime);

    Task UnlockStacks();

    Task SetTemperatureControl(string method, int chamberTemperatureSetting, double targetTemperature, double temperatureDifference, bool turnOffAfterProtocol);

    Task LoadPlate(string method, BarcodeOrder barcodeOrder, PlateDimensions plateDimensions = default);

    Task UnloadPlate(string method, bool loadNextPlate);

    Task EnableButton(string method, HelperClasses.PyRunnerEnumTypes.DeviceButton deviceButton, bool onOrOff);
}
