/*
 * Removes power from the device. It drives EX1, EX8, EX7, EX3 and EX4 low, then switches off Vcc
 * and Vio, then blocks for 50 ms. The empty socket test runs it in a finally block. The interface
 * members return fixed values: validation always passes, and the data calls return null.
 */
using System;
using System.Threading;
using AlgoBase;
using AlgoFoundation;
using AlgoInfXDPE1x2xx;
using DataIO.LumenX.Utilities;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using AlgoPhy;
using DataIO.Logger;


namespace AlgoInfXDPE1x2xx {
    [Serializable]
    public class AlgoXDPE1x2xxPowerDown : IRun {
        private readonly VhdlMB3_V03Api _api;
        private bool _enabled;
        private AlgoXDPE1x2xxParameters _parameters;

        public bool DeviceProgrammingSuccessful { set; get; }

        public AlgoXDPE1x2xxPowerDown(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameter) {
            _api = api;
            _enabled = true;
            _parameters = parameter;
        }

        public void Run() {
            // The pins go low before either supply is removed.
            _api.SetPin("EX1", false);
            _api.SetPin("EX8", false);
            _api.SetPin("EX7", false);
            _api.SetPin("EX3", false);
            _api.SetPin("EX4", false);

            _api.VccPowerDown();
            _api.VioPowerDown();
            // Run blocks the calling thread for 50 ms after both supplies are switched off.
            Thread.Sleep(50);
        }

        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return true;
        }

        #region IOperation Members

        public bool Optional => false;

        public bool Enabled {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "Power Down";

        /// <summary>
        /// Reports that it does not modify the device, unlike the power-up step.
        /// </summary>
        public bool ModifiesDevice => false;

        public bool RunSerial => false;

        #endregion

        #region IPlugin Members

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors) {
            return false;
        }

        #endregion

        #region IDeviceInterface Members

        public byte[] GetData(byte[] dat) {
            return null;
        }

        public byte[] PutData(byte[] dat) {
            return null;
        }

        public string Get(string msg) {
            return null;
        }

        public string Put(string cmd) {
            return null;
        }

        #endregion
    }
}
