/*
 * Translates IPyRunnerService calls into RpcHandler.SendRequestAsync requests, one per method,
 * passing the method name first and then the arguments in order. Initialize, Connect and the other
 * fixed commands use literal names, while the plate, button and temperature methods receive the
 * name from the caller. Each returns the request task unchanged, so waiting and error handling
 * stay with the caller.
 */
using System;
using System.Threading.Tasks;
using BRITELIX.DeviceProviderPyRunner.Dto;
using BRITELIX.DeviceProviderPyRunner.HelperClasses;
using BRITELIX.Entities.Dtos;

namespace BRITELIX.DeviceProviderPyRunner
{
    internal class PyRunnerProxy : IPyRunnerService
    {
        private readonly RpcHandler client;

        public PyRunnerProxy(RpcHandler client)
        {
            this.client = client;
        }

        public Task Initialize()
        {
            return this.client.SendRequestAsync("Initialize");
        }
        public Task Connect(string timeZone, DateTime utcTime)
        {
            return this.client.SendRequestAsync("Connect", timeZone, utcTime);
        }

        public Task StartStopFastCooling(bool start) 
        {
            return this.client.SendRequestAsync("StartStopFastCooling", start);
        }

        public Task SetSoftPlateMovement(bool isOn) 
        {
            return this.client.SendRequestAsync("SetSoftPlateMovement", isOn);
        }

        public Task SetAutomaticPlateLoadTimer(int seconds) 
        {
            return this.client.SendRequestAsync("SetAutomaticPlateLoadTimer", seconds);
        }

        public Task UnlockStacks()
        {
            return this.client.SendRequestAsync("UnlockStacks");
        }
        public Task SetTemperatureControl(string method, int chamberTemperatureSetting, double targetTemperature, double temperatureDifference, bool turnOffAfterProtocol)
        {
            return this.client.SendRequestAsync(method, chamberTemperatureSetting, targetTemperature, temperatureDifference, turnOffAfterProtocol);
        }

        public Task LoadPlate(string method, BarcodeOrder barcodeOrder, PlateDimensions plateDimensions = null)
        {
            // Plate dimensions go as a single JSON string, or null when absent. The barcode order
            // is split into its four priorities as separate arguments, so barcodeOrder must not be
            // null.
            string plateDimension = plateDimensions != null ? System.Text.Json.JsonSerializer.Serialize(plateDimensions) : null;
            return this.client.SendRequestAsync(method, barcodeOrder.FirstPriority, barcodeOrder.LastPriority, barcodeOrder.LeftPriority, barcodeOrder.RightPriority, plateDimension);
        }

        public Task UnloadPlate(string method, bool loadNextPlate = false)
        {
            // A null placeholder precedes the loadNextPlate flag in the argument list.
            return this.client.SendRequestAsync(method, null, loadNextPlate);
        }

        public Task EnableButton(string method, PyRunnerEnumTypes.DeviceButton deviceButton, bool onOrOff)
        {
            // The button enum is sent as its integer value.
            return this.client.SendRequestAsync(method, (int)deviceButton, onOrOff);
        }
    }
}
