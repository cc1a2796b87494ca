// Stand-in of the programmer's FPGA API. The FPGA, the MicroBlaze that runs the I2C design and the
// XDPE1x2xx in the socket can't be had here, so this class simulates them: the pins and rails, the
// mailbox words of the I2C design, and the chip's PMBus registers and OTP commands.
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Linq;
using System.Threading;

namespace AlgoPhy {
    public interface IAlgoFpgaMB3_V03 {
        void SetPin(string pin, bool high);
        void VccPowerUp(float volts);
        void VioPowerUp(float volts);
    }

    public class VhdlMB3_V03Api : IAlgoFpgaMB3_V03 {
        // Mailbox byte offsets and handshake codes of the I2C design.
        const uint STATUS = 0x00, COMMAND = 0x04, I2C_REGISTER = 0x08, DATA_LENGTH = 0x0C, ADDRESS = 0x10, DATA = 0x14, PARAM_A = 0x18, DATA_TWO = 0x34;
        const uint HS_CODE1 = 0x120055AA, HS_CODE2 = 0x6700AA55, UNKNOWN_COMMAND = 0xDEADBEEF;
        const uint SCRATCHPAD = 0x2005E000, OTP_SECTIONS = 0x10020000;

        readonly Dictionary<string, bool> _pins = new Dictionary<string, bool>();
        readonly uint[] _mailbox = new uint[32];
        readonly uint[] _scratchpad = new uint[0x2000];
        readonly List<uint> _otp = new List<uint>();
        bool _loaded;
        uint _page, _statusCml, _rptr, _fwCmdData;

        /// <summary>The chip's IC_DEVICE_ID; 0x9E01 is an XDPE1A2G5B.</summary>
        public uint ChipDeviceId { get; set; } = 0x9E01;

        /// <summary>True leaves the socket empty.</summary>
        public bool SocketEmpty { get; set; }

        /// <summary>Size in bytes of OTP partition 0, the only one.</summary>
        public int OtpSize { get; set; } = 0x4000;

        public float Vcc { get; private set; }
        public float Vio { get; private set; }

        bool ChipAnswers => !SocketEmpty && Vcc > 0 && _pins.TryGetValue("EX7", out var reset) && reset;

        public void SetPin(string pin, bool high) { _pins[pin] = high; }
        public void VccPowerUp(float volts) { Vcc = volts; }
        public void VioPowerUp(float volts) { Vio = volts; }
        public void VccPowerDown() { Vcc = 0; }
        public void VioPowerDown() { Vio = 0; }

        /// <summary>
        ///     Loads the byte code and restarts the MicroBlaze, which clears the mailbox and shows
        ///     HS_CODE1 in the status word.
        /// </summary>
        public void LoadMicroBlaze(byte[] byteCode) {
            Array.Clear(_mailbox);
            _mailbox[STATUS / 4] = HS_CODE1;
            _loaded = true;
        }

        public uint MBReadMemory(uint offset, bool log = true) {
            return _mailbox[offset / 4];
        }

        /// <summary>
        ///     Writing the command word runs the command at once, once the byte code is loaded:
        ///     15 answers the handshake, any other command sets the status word (0 when done).
        /// </summary>
        public void MBWriteMemory(uint value, uint offset, bool log = true) {
            _mailbox[offset / 4] = value;
            if (offset != COMMAND || !_loaded || value == 0)
                return;
            _mailbox[STATUS / 4] = value == 15 ? HS_CODE2 : RunCommand(value);
            _mailbox[COMMAND / 4] = 0;
        }

        uint Mailbox(uint offset) => _mailbox[offset / 4];

        static uint Mask(uint length) => length >= 4 ? uint.MaxValue : (1u << (int)(8 * length)) - 1;

        uint RunCommand(uint command) {
            switch (command) {
                case 1: // INIT
                    return 0;
                case 2: // SET_ADDR: send byte; CLEAR_FAULTS is 0x03
                    if (ChipAnswers && Mailbox(ADDRESS) == 0x03)
                        _statusCml = 0;
                    return 0;
                case 3: // READ_BYTES
                    _mailbox[DATA / 4] = ReadRegister(Mailbox(ADDRESS)) & Mask(Mailbox(DATA_LENGTH));
                    return 0;
                case 4: // READ_ID
                    _mailbox[DATA_TWO / 4] = ReadRegister(Mailbox(I2C_REGISTER));
                    return 0;
                case 5: // WRITE_BYTES
                    if (ChipAnswers)
                        WriteRegister(Mailbox(ADDRESS), Mailbox(DATA) & Mask(Mailbox(DATA_LENGTH)));
                    return 0;
                case 9: // DELAY_MS
                    Thread.Sleep((int)Mailbox(PARAM_A));
                    return 0;
                default:
                    return UNKNOWN_COMMAND;
            }
        }

        /// <summary>A register of the chip, or all ones when the chip doesn't answer.</summary>
        uint ReadRegister(uint register) {
            if (!ChipAnswers)
                return uint.MaxValue;
            switch (register) {
                case 0x00: // PAGE
                    return _page;
                case 0x7E: // STATUS_CML
                    return _statusCml;
                case 0xAD: // IC_DEVICE_ID
                    return ChipDeviceId;
                case 0xDF: // MFR_REG_READ: a word of the OTP section area, 0 past the stored data
                    var word = (_rptr - OTP_SECTIONS) / 4;
                    _rptr += 4;
                    return word < _otp.Count ? _otp[(int)word] : 0;
                case 0xFD: // MFR_FW_CMD_DATA
                    return _fwCmdData;
                default:
                    return 0;
            }
        }

        void WriteRegister(uint register, uint value) {
            switch (register) {
                case 0x00: // PAGE
                    _page = value;
                    break;
                case 0xCE: // RPTR
                    _rptr = value;
                    break;
                case 0xDE: // MFR_REG_WRITE: a word into the scratchpad
                    _scratchpad[(_rptr - SCRATCHPAD) / 4] = value;
                    _rptr += 4;
                    break;
                case 0xFD: // MFR_FW_CMD_DATA
                    _fwCmdData = value;
                    break;
                case 0xFE: // MFR_FW_CMD
                    RunFirmwareCommand(value);
                    break;
            }
        }

        void RunFirmwareCommand(uint command) {
            switch (command) {
                case 0x0E: // FW reset
                    _page = 0;
                    _rptr = 0;
                    break;
                case 0x10: // OTP partition size remaining, partition in the top byte
                    _fwCmdData = _fwCmdData >> 24 == 0 ? (uint)(OtpSize - _otp.Count * 4) : 0;
                    break;
                case 0x11: // OTP config store of the first (command data) scratchpad bytes
                    var words = (int)(_fwCmdData / 4);
                    if ((_otp.Count + words) * 4 > OtpSize)
                        _statusCml |= 1;
                    else
                        _otp.AddRange(_scratchpad.Take(words));
                    break;
                case 0x12: // OTP section invalidate: the type byte of every section becomes 0
                    foreach (var section in Sections())
                        _otp[section] &= 0xFFFFFF00;
                    break;
                case 0x2D: // GET_CRC: summed over the valid sections
                    uint sum = 0;
                    foreach (var section in Sections().Where(s => (_otp[s] & 0xFF) != 0)) {
                        var length = (int)(_otp[section + 1] & 0xFFFF) / 4;
                        sum += Crc32(section, 2) + Crc32(section + 3, length - 4);
                    }
                    _fwCmdData = sum;
                    break;
            }
        }

        /// <summary>The first word of each stored section; word 1 holds its length in bytes.</summary>
        IEnumerable<int> Sections() {
            for (var i = 0; i + 1 < _otp.Count && (_otp[i + 1] & 0xFFFF) >= 4; i += (int)(_otp[i + 1] & 0xFFFF) / 4)
                yield return i;
        }

        uint Crc32(int start, int count) {
            return System.IO.Hashing.Crc32.HashToUInt32(_otp.Skip(start).Take(count).SelectMany(BitConverter.GetBytes).ToArray());
        }
    }
}
