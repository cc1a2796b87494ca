/*
 * Helps the XDPE algo. Init stores the FPGA API and the shared parameters, which the MicroBlaze
 * startup handshake then uses. The other members do not touch hardware. They format and log byte
 * or word buffers, pull a CRC or config ID out of 9-byte responses, decode status bits into text,
 * parse ASCII-hex records from the first memory range, and compute a checksum over word buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlgoBase;
using AlgoFoundation;
using AlgoI2cDesignInfXDPE;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.LumenX.Utilities;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using DataIO.Viper.DriverInterface;
using ViperExceptions;


namespace AlgoInfXDPE1x2xx {
    public class AlgoXDPE1x2xxData {
        /// <summary>Daio logger.</summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are the values the handshake expects in the MicroBlaze status word: first the
        /// device code, then the acknowledgement.
        /// </summary>
        private const uint MB_DEVICE_CODE = AlgoI2cDesignXDPE.MbRegister.HS_CODE1;
        private const uint MB_MFW_ACK = AlgoI2cDesignXDPE.MbRegister.HS_CODE2;

        /// <summary>Reference to the main algo class.</summary>
        public AlgoXDPE1x2xx Ref;
        private VhdlMB3_V03Api _api;
        private AlgoXDPE1x2xxParameters _params;

        public AlgoXDPE1x2xxData() {
        }

        /// <summary>
        /// The API and parameters stay null until Init is called.
        /// </summary>
        public AlgoXDPE1x2xxData(AlgoXDPE1x2xx classRef) {
            Ref = classRef;
        }

        public void Init(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameter) {
            _api = api;
            _params = parameter;
        }

        /// <summary>
        /// Polls the status word up to 10 times, with no delay, for the device code. It then writes
        /// command 15 and polls up to 10 times for the acknowledgement. It throws if either value
        /// is not seen.
        /// </summary>
        public void HandshakeWithMbCodeAtStartup() {
            uint mbData = _api.MBReadMemory(AlgoI2cDesignXDPE.MbRegister.MB_DATA, false);
            for (int k = 0; k < 10; k++) {
                mbData = _api.MBReadMemory(AlgoI2cDesignXDPE.MbRegister.MB_STATUS_WORD, false);
                if (mbData == MB_DEVICE_CODE) {
                    break;
                }
            }
            // After ten misses, mbData holds the last status read, so this test catches a timeout.
            if (mbData != MB_DEVICE_CODE) {
                throw new ViperException(ErrorCodes.InvalidResponse, " MB - ByteCode did not start up. ");
            }

            /* If the response is good then pass MFW_ACK to the MicroBlaze. */
            _api.MBWriteMemory(15, AlgoI2cDesignXDPE.MbRegister.MB_COMMAND_WORD, false);
            // Each poll reads the status word, so this loop ends as soon as the acknowledgement
            // appears.
            for (int k = 0; k < 10; k++) {
                mbData = _api.MBReadMemory(AlgoI2cDesignXDPE.MbRegister.MB_STATUS_WORD, false);
                if (mbData == MB_MFW_ACK) {
                    break;
                }
            }

            if (mbData != MB_MFW_ACK) {
                throw new ViperException(ErrorCodes.InvalidResponse, " MB - ByteCode did not react to first initial handshake. ");
            }
        }

        /// <summary>
        /// Each byte is preceded by a space: {0x1A, 0x02} gives " 1A 02".
        /// </summary>
        public string ConvertByteToString(byte[] buffer) {
            var str = new StringBuilder();
            foreach (var b in buffer)
                str.Append($" {b:X2}");
            return str.ToString();
        }

        /// <summary>
        /// For example, LowByte(0x1234) gives 0x34 and SecondByte(0x1234) gives 0x12.
        /// </summary>
        public byte LowByte(long value) {
            return (byte)(value & 0xff);
        }

        public byte SecondByte(long value) {
            return (byte)((value >> 8) & 0xff);
        }

        /// <summary>
        /// A null buffer logs only the start text. Otherwise each byte is followed by a space.
        /// </summary>
        public void WriteBufferToLogFile(string startText, byte[] buffer) {
            var strContent = new StringBuilder();
            strContent.Append(startText);
            if (buffer != null) {
                foreach (var b in buffer)
                    strContent.AppendFormat("{0:X2} ", b);
            }

            Logger.Info(strContent.ToString());
        }

        /// <summary>
        /// Bytes 4 to 7 are read low-first. For example, 78 56 34 12 gives 0x12345678. A byte 7 of
        /// 0x80 or more gives a negative int. Any length other than 9 returns 0xDEAD.
        /// </summary>
        public int ExtractCrcValue(byte[] buffer) {
            if (buffer.Length == 9)
            return buffer[4] + (buffer[5] << 8) + (buffer[6] << 16) + (buffer[7] << 24);
            return 0xDEAD;
        }

        /// <summary>
        /// Any length other than 9 returns 0xFF.
        /// </summary>
        public int ExtractConfigId(byte[] buffer) {
            if (buffer.Length == 9)
                return buffer[4];
            return 0xFF;
        }

        /// <summary>
        /// Bit 0 clear reports failure. For example, 0x0050 gives "Programming failed, bit4, pre
        /// CRC error, bit6, post CRC error, ", and 0x0001 gives an empty string.
        /// </summary>
        public string ReturnStatus(uint value) {
            var status = "";
            if ((value & 0x01) == 0x00) status += "Programming failed, ";
            if ((value & 0x10) == 0x10) status += "bit4, pre CRC error, ";
            if ((value & 0x40) == 0x40) status += "bit6, post CRC error, ";
            if ((value & 0x0100) == 0x0100) status += "bit8, more configs in file ";
            return status;
        }

        /// <summary>
        /// Words print as four hex digits, each followed by a space.
        /// </summary>
        public void WriteBufferToLogFile(string startText, ushort[] buffer) {
            var strContent = new StringBuilder();
            strContent.Append(startText);
            if (buffer != null) {
                foreach (var b in buffer) {
                    strContent.AppendFormat("{0:X4} ", b);
                }
            }

            Logger.Info(strContent.ToString());
        }

        /// <summary>
        /// The first range's stream is parsed as ASCII hex, two characters per byte, with CR LF
        /// ending each record. For example, "1A" becomes 0x1A. The record buffer grows past 32 bytes
        /// when a record needs it, and a last odd character is left out. The logging at the end
        /// shows the first three records found.
        /// </summary>
        public void GetDataBuffers(ref List<byte[]> dataRecords, IList<MemoryRange> memoryRanges) {
            // This loop only logs the ranges and sub-ranges. Only the first range is parsed below.
            foreach (var item in memoryRanges) {
                Logger.Info($"Range: Region:{item.MemoryRegionIndex}, StartAddress:0x{item.StartByteOffset:X}, Length:0x{item.ByteLength:X} ");
                Logger.Info($"UserDataStream: Length:0x{item.UserDataStream.Length:X} ");
                foreach (var subOne in item.SubRangeIndexes) {
                    Logger.Info($"SubRange: Region:{subOne.MemoryRegionIndex}, StartAddress:0x{subOne.StartByteOffset:X}, Length:0x{subOne.ByteLength:X} ");

                }
            }

            Logger.Info($"Range Info: Range Count:{memoryRanges.Count} ");
            if (memoryRanges.Count > 0) {

                // The stream is rewound first so the whole stream is read. Disposing the
                // BinaryReader also closes this stream.
                memoryRanges[0].UserDataStream.Position = 0;
                byte[] bArray;

                using (var reader = new BinaryReader(memoryRanges[0].UserDataStream)) {
                    bArray = reader.ReadBytes((int)memoryRanges[0].UserDataStream.Length);
                }

                Logger.Info($"bArray: Length:0x{bArray.Length:X} ");
                var byteBuffer = new byte[32];
                var byteCount = 0;

                // CR LF is found only at an even offset. Characters after the last CR LF never
                // form a record. For example, "1A02\r\n" adds {0x1A, 0x02}.
                for (var index = 0; index + 1 < bArray.Length; index += 2) {
                    var leftValue = bArray[index];
                    var rightValue = bArray[index + 1];
                    if (leftValue == 0x0D && rightValue == 0x0A) {
                        // Consecutive CR LF pairs add no empty record.
                        if (byteCount != 0) {
                            dataRecords.Add(new byte[byteCount]);
                            Array.Copy(byteBuffer, 0, dataRecords[dataRecords.Count - 1], 0, byteCount);
                        }
                        byteCount = 0;
                    } else {
                        if (byteCount == byteBuffer.Length) Array.Resize(ref byteBuffer, byteCount * 2);
                        byteBuffer[byteCount] = (byte)(TranslateByte(leftValue) << 4);
                        byteBuffer[byteCount] += TranslateByte(rightValue);
                        byteCount++;
                    }
                }
            }
            // Records are appended to the caller's list, and entries already in it are kept and
            // logged too.
            if (dataRecords.Count > 0) WriteBufferToLogFile("0: ", dataRecords[0]);
            if (dataRecords.Count > 1) WriteBufferToLogFile("1: ", dataRecords[1]);
            if (dataRecords.Count > 2) WriteBufferToLogFile("2: ", dataRecords[2]);
        }

        /// <summary>
        /// Sums the low 14 bits of the first 1024 words of dataWords[0]. It then packs the low
        /// nibbles of the first four words of dataWords[1], first word highest; for example, 1, 2,
        /// 3, 4 give 0x1234. The result is the sum as eight hex digits. Shorter buffers throw.
        /// </summary>
        public string CalculateChecksum(ref List<ushort[]> dataWords, bool hasTwoConfigRegisters) {
            var checkSumOverall = 0;
            var checkSumWord1 = 0;
            for (var i = 0; i < 1024; i++) {
                checkSumWord1 += (dataWords[0][i] & 0x3FFF);
            }

            var checkSumWord2 = 0;
            for (var i = 0; i < 4; i++) {
                checkSumWord2 += (dataWords[1][i] & 0xF);

                if (i < 3) checkSumWord2 <<= 4;
            }
            checkSumOverall = checkSumWord1 + checkSumWord2;
            Logger.Info("Overall CS: 0x{0:X} ", checkSumOverall);
            return String.Format("{0:X8}", checkSumOverall);
        }

        /// <summary>
        /// Only digits and uppercase A to F map to 0 to 15. For example, 'A' (0x41) gives 0x0A and
        /// '7' (0x37) gives 7.
        /// </summary>
        private byte TranslateByte(byte value) {
            return (byte)(value >= 0x40 ? (value - 0x37) : (value - 0x30));
        }
    }
}
