/*
 * Run is the only working member: it loads the MicroBlaze bytecode, runs the startup handshake
 * through the shared data object, sets up the I2C interface, checks the device ID and then logs
 * three OTP partition-size queries. A missing handshake response or a wrong ID ends the step with
 * a ViperException before any partition query is sent. Apart from Enabled, the other interface
 * members return fixed values.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using AlgoBase;
using AlgoFoundation;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.LumenX.Utilities;
using DataIO.Logger;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;


namespace AlgoInfXDPE1x2xx {
    /// <summary>
    /// Precondition step: reloads the I2C bytecode, checks the device ID, then logs the remaining
    /// size of OTP partitions 0, 1 and 2.
    /// </summary>
    [Serializable]
    public class AlgoXdpe1X2XxIdCheck : IRun {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used here only to load the bytecode. The handshake reads through the api that _data
        /// received in its Init, so Init must have been called before Run.
        /// </summary>
        private readonly VhdlMB3_V03Api _api;
        private bool _enabled;
        private AlgoXDPE1x2xxParameters _params;
        private AlgoXDPE1x2xxData _data;

        public AlgoXdpe1X2XxIdCheck(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters param, AlgoXDPE1x2xxData data) {
            _enabled = true;
            _api = api;
            _params = param;
            _data = data;
        }

        public void Run() {
            // The bytecode must be running before the handshake. The handshake polls the status
            // word up to ten times and throws if the device code or the acknowledge never appears.
            MicroBlazeHandler.LoadByteCode(_params.AlgoI2CDesignXdpe, _api);
            _data.HandshakeWithMbCodeAtStartup();
            _params.AlgoI2CDesignXdpe.SetupInterface();

            _params.AlgoI2CDesignXdpe.ReadId(out var deviceId, XDPE1x2xxRegisters.IC_DEVICE_ID);
            // As in the empty-socket test, only the low 16 bits of the ID are compared.
            if ((deviceId & 0xFFFF) != _params.DeviceId) {
                // X2 only sets a minimum width, so a wider ID such as 0x12345 is printed in full.
                throw new ViperException(ErrorCodes.UnexpectedDeviceID,
                    $" ID Check failed - From Chip: 0x{deviceId:X2} - Expected ID: 0x{_params.DeviceId:X2} ");
            }
            // Writes the partition index into the top byte of the command data register (0xFD),
            // then issues command 0x10 (OTP partition size remaining) to register 0xFE. The result
            // is read back from 0xFD after a 1 ms wait.
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x00000000, 4);
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_OTP_PARTITION_SIZE_REMAINING, 1);
            Thread.Sleep(1);
            var maxPartSize = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 4);
            Logger.Info($"DUT{_params.DutId} - Partition0 size: 0x{maxPartSize:X8}");
            // 0x01000000 puts partition index 1 in the top byte, and the next query uses 2 in the
            // same way.
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x01000000, 4);
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_OTP_PARTITION_SIZE_REMAINING, 1);
            Thread.Sleep(1);
            maxPartSize = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 4);
            Logger.Info($"DUT{_params.DutId} - Partition1 size: 0x{maxPartSize:X8}");
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x02000000, 4);
            _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_OTP_PARTITION_SIZE_REMAINING, 1);
            Thread.Sleep(1);
            maxPartSize = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 4);
            Logger.Info($"DUT{_params.DutId} - Partition2 size: 0x{maxPartSize:X8}");
        }

        /// <summary>
        /// No parameter checks are made, so validation never adds errors and always passes.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors) {
            return true;
        }

        public bool Optional => false;

        public bool Enabled {
            get => _enabled;
            set => _enabled = value;
        }

        public string Name => "ID Check";

        public bool ModifiesDevice => false;

        public bool RunSerial => false;

        /// <summary>
        /// Returns false without touching the device or the error list.
        /// </summary>
        public virtual bool Test(Collection<DriverValidationError> errors) {
            return false;
        }

        /// <summary>
        /// This step does not use the data and message channels, so they return null.
        /// </summary>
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
    }
}
