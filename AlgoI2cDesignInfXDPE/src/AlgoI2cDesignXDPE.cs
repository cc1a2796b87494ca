/*
 * Runs I2C operations through a firmware program by way of a shared word-wide mailbox reached
 * through _api. Each public operation writes its arguments to fixed register offsets, writes a
 * command code to the command word last, and then calls WaitCommandExecution. That method polls
 * until the firmware clears the command word and the status word settles. Results are read back
 * from MB_DATA or MB_DATA_TWO after the wait. Every operation uses the same registers, so calls
 * must not overlap, or one call's parameters would overwrite another's.
 */
using System.Threading;
using AlgoBase;
using AlgoPhy;
using DataIO.Logger;

namespace AlgoI2cDesignInfXDPE {
    public class AlgoI2cDesignXDPE : IMicroBlaze {
        /// <summary>
        ///     The MB register struct.
        /// </summary>
        public class MbRegister {
            // *****************************************************************************
            // Defines
            //
            public const uint MB_STATUS_WORD       = 0x00u;
            /// <summary>
            /// Offsets go up by 4, so each register is one 32-bit word of the mailbox, starting at
            /// the status word at 0.
            /// </summary>
            public const uint MB_COMMAND_WORD      = 0x04u;
            public const uint MB_I2C_REGISTER      = 0x08u;
            public const uint MB_DATA_LENGTH       = 0x0Cu;
            public const uint MB_ADDRESS           = 0x10u;
            public const uint MB_DATA              = 0x14u;
            public const uint MB_PARAM_A           = 0x18u;
            public const uint MB_PARAM_B           = 0x1Cu;
            public const uint MB_PARAM_C           = 0x20u;
            public const uint MB_PARAM_D           = 0x24u;
            public const uint MB_PARAM_E           = 0x28u;
            public const uint MB_PARAM_F           = 0x2Cu;
            public const uint MB_DATA_ONE          = 0x30u;
            public const uint MB_DATA_TWO          = 0x34u;
            public const uint MB_DATA_THREE        = 0x38u;
            public const uint MB_DATA_FOUR         = 0x3Cu;
            public const uint MB_LINE_COUNT        = 0x40u;
            public const uint MB_L_COUNTER         = 0x44u;
            public const uint HS_CODE1           = 0x120055AAu;
            public const uint HS_CODE2           = 0x6700AA55u;

            public const uint MB_FILE_DRAM_BUFF_ADDR = 0x3E100000u;
        }

        /// <summary>
        /// Only STATUS_OK (0) is compared in the shown code; any other word counts as failure.
        /// </summary>
        public enum MbStatusCodes : uint {
            STATUS_OK = 0x00000000,
            STATUS_INVALID = 0xEE000000u,
            STATUS_BUFFER_SIZE_ERROR = 0xEF000000u,
            STATUS_INIT_ERROR = 0xFF000000u,
            STATUS_UNKNOWN_CMD_ERROR = 0xDEADBEEF,
        }

        /// <summary>
        ///     The MB commands.
        /// </summary>
        class MbCommands {
            /// <summary>
            /// These codes go into MB_COMMAND_WORD. None is 0, because 0 in that word is the
            /// firmware's sign that the command is finished.
            /// </summary>
            public const uint INIT  = 1;
            public const uint SET_ADDR  = 2;
            public const uint READ_BYTES  = 3;
            public const uint READ_ID  = 4;
            public const uint WRITE_BYTES  = 5;
            public const uint CHECK_ERRORS  = 8;
            public const uint DELAY_MS  = 9;
        }

        public const uint MB_DRAM_BUFFER_OFFSET = 0x00100000;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        readonly VhdlMB3_V03Api _api;

        /// <summary>
        /// Every mailbox read and write in this class goes through this api object. Writes pass the
        /// value first and the register offset second.
        /// </summary>
        public AlgoI2cDesignXDPE(VhdlMB3_V03Api api) {
            _api = api;
        }

        public byte[] GetByteCode() {
            return Properties.Resources.VitisI2cDesignXDPE;
        }

        /// <summary>
        /// This wait has two phases. With the default timeout of 100, it reads the command word up
        /// to 100 times, sleeping 1 ms between reads, until the word is 0. It then reads the status
        /// word up to 1000 times until it is 0 or 1. A status that never settles, such as
        /// 0xEF000000, is returned as the last value read.
        /// </summary>
        uint WaitCommandExecution(int timeout = 100) {
            var word = 1u;
            for (var i = 0; i < timeout; i++) {
                word = _api.MBReadMemory(MbRegister.MB_COMMAND_WORD);
                if (word == 0) {
                    break;
                }
                Thread.Sleep(1);
            }
            // If the command word never cleared, the pending command code is returned, for example
            // 5 after WRITE_BYTES. Callers see this nonzero value as failure.
            if (word != 0u)
                return word;
            for (var i = 0; i < 1000; i++) {
                word = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (word == 0u ||
                    word == 1u)
                    break;
                Thread.Sleep(1);
            }
            return word;
        }

        public bool SetupInterface() {
            _api.MBWriteMemory(MbCommands.INIT, MbRegister.MB_COMMAND_WORD);
            // Returns true only when the final word is the OK status 0; a command that never
            // cleared or any other status code gives false.
            return WaitCommandExecution() == 0;
        }

        /// <summary>
        /// The wait result is ignored here. Whatever MB_DATA holds afterwards is returned, even if
        /// the command timed out.
        /// </summary>
        public uint ReadBytes(uint address, uint length) {
            _api.MBWriteMemory(address,    MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(length,     MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.READ_BYTES, MbRegister.MB_COMMAND_WORD);
            WaitCommandExecution();
            return _api.MBReadMemory(MbRegister.MB_DATA);
        }

        /// <summary>
        /// The wait already accepts status 1. This second loop accepts only 0 and gives the delay
        /// up to 5000 more 1 ms polls. A nonzero return means the status never reached 0.
        /// </summary>
        public uint DelayMs(uint delayms) {
            _api.MBWriteMemory(delayms, MbRegister.MB_PARAM_A);
            _api.MBWriteMemory(MbCommands.DELAY_MS, MbRegister.MB_COMMAND_WORD);
            uint status = WaitCommandExecution();
            for (int i = 0; i < 5000; i++) {
                status = _api.MBReadMemory(MbRegister.MB_STATUS_WORD);
                if (0 == status) {
                    break;
                }
                Thread.Sleep(1);
            }
            return status;
        }

        /// <summary>
        /// The bytes travel packed in one 32-bit word. The return value is the wait result, so 0
        /// means the command finished with OK status.
        /// </summary>
        public uint WriteBytes(uint address, uint data, uint length) {
            _api.MBWriteMemory(address,    MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(data, MbRegister.MB_DATA);
            _api.MBWriteMemory(length,     MbRegister.MB_DATA_LENGTH);
            _api.MBWriteMemory(MbCommands.WRITE_BYTES, MbRegister.MB_COMMAND_WORD);
            return WaitCommandExecution();
        }

        /// <summary>
        /// Posts SET_ADDR with only the address argument and returns the raw wait result.
        /// </summary>
        public uint SendByte(uint address) {
            _api.MBWriteMemory(address, MbRegister.MB_ADDRESS);
            _api.MBWriteMemory(MbCommands.SET_ADDR, MbRegister.MB_COMMAND_WORD);
            return WaitCommandExecution();
        }

        public bool ReadId(out uint chipValue, uint register) {
            _api.MBWriteMemory(register, MbRegister.MB_I2C_REGISTER);
            _api.MBWriteMemory(MbCommands.READ_ID, MbRegister.MB_COMMAND_WORD);
            uint status = WaitCommandExecution();
            // The identity value comes back in MB_DATA_TWO and is read whatever the status was.
            // The method returns true when that status is the OK status 0.
            chipValue = _api.MBReadMemory(MbRegister.MB_DATA_TWO);
            return status == 0;
        }
    }
}
