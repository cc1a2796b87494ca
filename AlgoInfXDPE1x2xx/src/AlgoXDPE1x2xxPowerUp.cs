/*
 * Powers up the device. It holds EX7 low, raises Vcc and Vio, waits 100 ms, then raises EX7. It
 * then waits 1500 ms for boot, raises EX3 and EX4, and waits 50 ms, about 1.65 s in all. The
 * delays run through the I2C design object in the shared parameters, so Init must have set it
 * before Run.
 */
using System;
using AlgoBase;
using AlgoFoundation;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.LumenX.Utilities;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using DataIO.Logger;

namespace AlgoInfXDPE1x2xx {
    [Serializable]
    public class AlgoXDPE1x2xxPowerUp : IRun {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        private const uint REQUIRED_VCC_POWER_UP_DELAY = 100;
        private const uint REQUIRED_RESET_TO_BOOT_DELAY = 1500;
        private readonly IAlgoFpgaMB3_V03 _api;
        private bool _enabled = true;
        private AlgoXDPE1x2xxParameters _parameters;

        /// <summary>
        /// Both supplies default to 3.3 V. They are read on each Run, so a change takes effect at
        /// the next power-up.
        /// </summary>
        public float VccVoltage { get; set; }
        public float VioVoltage { get; set; }

        public AlgoXDPE1x2xxPowerUp(IAlgoFpgaMB3_V03 api, AlgoXDPE1x2xxParameters parameter) {
            VccVoltage = 3.3f;
            VioVoltage = 3.3f;
            _api = api;
            _parameters = parameter;
        }

        public void Run() {
            #region power up

            //-------------------Power up pins
            _api.SetPin("EX7", false);

            _api.VccPowerUp(VccVoltage);
            _api.VioPowerUp(VioVoltage);
            _parameters.AlgoI2CDesignXdpe.DelayMs(REQUIRED_VCC_POWER_UP_DELAY);
            // EX7 is released only after both supplies have had the 100 ms delay.
            _api.SetPin("EX7", true);

            /* Required reset delay from device to cover boot time. */
            _parameters.AlgoI2CDesignXdpe.DelayMs(REQUIRED_RESET_TO_BOOT_DELAY);

            _api.SetPin("EX3", true);
            _api.SetPin("EX4", true);

            // The final 50 ms delay follows the raising of EX3 and EX4, before Run returns.
            _parameters.AlgoI2CDesignXdpe.DelayMs(50);

            #endregion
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

        public string Name => "Power Up";

        public bool ModifiesDevice => true;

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
