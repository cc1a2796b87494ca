/*
 * Programs, reads back and verifies an XDPE1x2xx one-time-programmable configuration image over
 * I2C, through the AlgoI2CDesignXdpe object in the parameters shared by every operation. The image
 * is a run of sections. Each section holds a header byte at its offset 0 and a 16-bit
 * little-endian block length at offsets 4–5; that length counts the whole section. A 4-byte CRC
 * trailer follows the last section. For Program, BeginRange must run first to invalidate the
 * stored sections; BeginWrite then streams each section to the scratchpad, stores it and checks
 * the CRC. Read and Verify walk the stored sections from a fixed base address, moving RPTR section
 * by section.
 */
using AlgoInfXDPE1x2xx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoFoundation;
using AlgoPhy;
using ViperExceptions;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Logger;
using AlgoI2cDesignInfXDPE;

namespace AlgoInfXDPE1x2xx
{
    /// <summary>
    /// Section type codes found in the low byte of a section header. The entries without explicit
    /// values continue from the one before: SVIxLOOPB is 0x0E, SVIDLOOPD 0x0F, PARTIAL_PMBUS 0x0B
    /// and PARTIAL_SVIx 0x11. Read and Verify copy a stored section only when its header byte
    /// matches one of these codes.
    /// </summary>
    public enum ConfigSections
    {
        CONFIG_SECTION = 0x04,
        PMBUSLOOPA_SECTION = 0x07,
        PMBUSLOOPB_SECTION = 0x09,
        SVIxLOOPA_SECTION = 0x0D,
        SVIxLOOPB_SECTION,
        SVIDLOOPD_SECTION,
        PARTIAL_CONFIG_SECTION = 0x0A,
        PARTIAL_PMBUS_SECTION,
        PATCH_SECTION = 0x10,
        PARTIAL_SVIx_SECTION,
    };
    /// <summary>
    /// Memory region for the one-time-programmable store. It registers Program, Read, Verify and
    /// BlankCheck in that order. Each operation shares the same API and parameter objects.
    /// </summary>
    public class AlgoXDPE1x2xxProgChip : MemoryRegionV4
    {
        public AlgoXDPE1x2xxProgChip(string name, long size, IDictionary<string, string> regionFeature, VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameters)
                : base(name, size, 1, 0x0, 0xFF, 1, true, 0x0, regionFeature)
        {
            Operations.Add(new AlgoXDPE1x2xxWriteMemory(api, parameters, size));
            Operations.Add(new AlgoXDPE1x2xxReadMemory(api, parameters, size));
            Operations.Add(new AlgoXDPE1x2xxVerifyMemory(api, parameters, size));
            // BlankCheck takes no size, so its SliceSize stays 0 unless something sets it later.
            Operations.Add(new AlgoXDPE1x2xxBlankCheckMemory(api, parameters));
        }

        [Serializable]
        public class AlgoXDPE1x2xxWriteMemory : IConsumeDataV3
        {
            /// <summary>
            /// Shared with the other operations; AlgoI2CDesignXdpe, SCPADAddr and DutId are all
            /// read from here.
            /// </summary>
            private AlgoXDPE1x2xxParameters _params;
            private VhdlMB3_V03Api _api;
            private uint _startOffset;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            public long SliceSize { get; set; }

            private bool _enabled = true;

            public AlgoXDPE1x2xxWriteMemory(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameters, long size)
            {
                _params = parameters;
                _api = api;
                SliceSize = size;
            }

            /// <summary>
            /// Consumes the whole image in one call. Each section, or each run of consecutive
            /// partial sections, is loaded word by word into the scratchpad and stored with one OTP
            /// store command. The status is checked after every store. Once every section is
            /// stored, the device is reset and its CRC is compared with the image trailer.
            /// </summary>
            public void BeginWrite(IMultiSlice slice)
            {
                Logger.Info("DUT{0}  Length:0x{1:X}, NumOfSlice:0x{2:X}, SliceOffset:{3:X} ", _params.DutId, slice.Length, slice.NumberOfSlices, slice.SliceOffset);
                uint burstLen;
                uint consumedLength = 0x00;
                uint fwDataCrc = 0x00;
                uint blockLength;
                uint readBackCrc;
                uint i = 0;
                uint status = 0;
                // Stops before the last four bytes, which hold the CRC trailer.
                while (i  <  slice.Length - sizeof(int))
                {
                    uint dataLength;
                    uint j;
                    uint mergedLength = 0x00;
                    byte header = slice.Data[i];
                    // Little-endian length from bytes 4 and 5. For example, 0x34 at offset 4 and
                    // 0x12 at offset 5 give 0x1234. The length includes the header, so adding it
                    // to i lands on the next section.
                    blockLength = (uint)((slice.Data[i + 5] << 8) | (slice.Data[i + 4]));
                    // A merged run of sections must fit in 0x8000 bytes, or Array.Copy throws.
                    // Bytes past dataLength stay zero, so a length that is not a multiple of 4
                    // sends zero padding in its last word.
                    byte[] data = new byte[0x8000];
                    // A zero length ends the walk early. consumedLength then falls short of the
                    // trailer, and the check after the loop throws.
                    if (blockLength == 0)
                        break;                  
                    // Append continuous partial section blocks into one buffer
                    if (header == (byte)ConfigSections.PARTIAL_CONFIG_SECTION || header == (byte)ConfigSections.PARTIAL_PMBUS_SECTION
                            || header == (byte)ConfigSections.PARTIAL_SVIx_SECTION)
                    {
                        Array.Copy(slice.Data, i, data, 0, blockLength);
                        i += blockLength;
                        // mergedLength is the offset where the next block is copied.
                        mergedLength += blockLength;
                        // t scans ahead from the end of the first partial block. Each further
                        // partial block is appended at mergedLength, and i moves with it so the
                        // outer loop resumes after the whole run. For example, partial blocks of
                        // 0x20 and 0x30 followed by a config section give dataLength 0x50, and the
                        // outer loop resumes at the config section.
                        uint t = i;
                        while (t < slice.Length - sizeof(int))
                        {
                            byte nextHeader = slice.Data[t];
                            blockLength = (uint)((slice.Data[t + 5] << 8) | (slice.Data[t + 4]));
                            // The run ends at a zero length or at any header that is not one of
                            // the three partial types. That block is left for the outer loop to
                            // handle.
                            if (blockLength == 0 || !(nextHeader== (byte)ConfigSections.PARTIAL_CONFIG_SECTION
                                    || nextHeader== (byte)ConfigSections.PARTIAL_PMBUS_SECTION ||nextHeader == (byte)ConfigSections.PARTIAL_SVIx_SECTION))
                                break;
                            Array.Copy(slice.Data, t, data, mergedLength, blockLength);
                            i += blockLength;
                            mergedLength += blockLength;
                            t += blockLength;
                        }
                        dataLength = mergedLength;
                    }
                    else
                    {
                        Array.Copy(slice.Data, i, data, 0, blockLength);
                        i += blockLength;
                        dataLength = blockLength;
                    }

                    // Wait time in milliseconds for the store command: twice the byte count. A
                    // 0x100-byte section waits 512 ms before the status is read.
                    burstLen=dataLength * 2;

                    // Program the scratchpad address into RPTR
                    _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.RPTR, _params.SCPADAddr, 0x04);
                    // Perform the burst write of the section data.
                    for (j = 0; j < dataLength; j += 4)
                    {
                        // Packs four data bytes little-endian into one 32-bit word, so bytes 0x01
                        // 0x02 0x03 0x04 are written as 0x04030201.
                        uint d = (uint)((data[j + 3] << 24) | (data[j + 2] << 16) | (data[j + 1] << 8) | data[j]);
                        _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_REG_WRITE, d, 0x04);
                    }
                    // At the end, consumedLength must point at the trailer.
                    consumedLength = consumedLength + dataLength;

                    // These raw register writes and send-byte commands run between the scratchpad
                    // load and the store command for every section; keep them in this order.
                    _params.AlgoI2CDesignXdpe.WriteBytes(0x00, 0x00, 0x01);
                    _params.AlgoI2CDesignXdpe.SendByte(0x03);
                    _params.AlgoI2CDesignXdpe.WriteBytes(0x00, 0x01, 0x01);
                    _params.AlgoI2CDesignXdpe.SendByte(0x03);

                    // Mention the MFR_FW_CMD_DATA and MFR_FW_CMD register value as blocklength and CMD_OTP_CONFIG_STORE respectively.
                    _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, dataLength, 0x04);
                    // The store command runs on the dataLength bytes just loaded, which may be a
                    // merged run of partial sections.
                    _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_OTP_CONFIG_STORE, 0x01);

                    _params.AlgoI2CDesignXdpe.WriteBytes(0x00, 0x00, 0x01);
                    _params.AlgoI2CDesignXdpe.DelayMs(burstLen);
                    // Bit 0 of the status byte marks a failed store. The exception reports the
                    // header byte of the first section in the group and the raw status.
                    status = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.STATUS_CML_REG, 0x01);
                    if ((status & 0x01) != 0x00)
                        throw new ViperExceptions.ViperException(ErrorCodes.VuDut, String.Format(" Check Errors failed, headcode 0x{0:X2}, resultvalue 0x{1:X2}", header, status));
                }
                // send reset command.
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_FW_RESET, 0x01);
                _params.AlgoI2CDesignXdpe.DelayMs(500);

                // Send get_crc command
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x00, 0x04);
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_GET_CRC, 0x01);
                _params.AlgoI2CDesignXdpe.DelayMs(20);

                // reading the result of command get_crc.
                readBackCrc = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x04);

                // The section lengths must add up exactly to the image length minus the trailer.
                // For example, a 0x104-byte slice holding one 0x100-byte section passes. This
                // check runs only after every section has been stored and the device reset.
                if (consumedLength != (slice.Length - sizeof(int)))
                {
                    throw new ViperExceptions.ViperException(ErrorCodes.VuDut, String.Format("crc locate is not correct:  cal: 0x{0:X8}, exp: 0x{1:X8}", consumedLength, slice.Data.Length-4));
                }     
                // End CRC, Extract CRC from resultant bitstream
                fwDataCrc = (uint)((slice.Data[consumedLength + 3] << 24) | (slice.Data[consumedLength + 2] << 16) | (slice.Data[consumedLength + 1] << 8) | slice.Data[consumedLength]);

                // Compares the device CRC with the trailer word; a mismatch throws with both
                // values.
                if (readBackCrc != fwDataCrc)
                {
                    throw new ViperExceptions.ViperException(ErrorCodes.VuDut, String.Format("Check CRC failed,CRC in Mic file:  0x{0:X8}, read back: 0x{1:X8}", fwDataCrc, readBackCrc));
                }
            }

            public void EndWrite(IMultiSlice slice)
            {
            }

            /// <summary>
            /// Invalidates the sections already stored before any section is written, then reads
            /// the CRC. A value of zero is taken as proof that no valid sections remain; anything
            /// else throws, so BeginWrite never runs on top of old content.
            /// </summary>
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                // Invalidate all existing  data before Write
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0xFEFE, 0x04);
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_OTP_SECTION_INVALIDATE, 0x01);
                // The 150 ms wait lets the invalidate command finish before the CRC command is
                // sent.
                _params.AlgoI2CDesignXdpe.DelayMs(150);
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x00, 0x04);
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.MFR_FW_CMD, XDPE1x2xxRegisters.CMD_GET_CRC, 0x01);
                _params.AlgoI2CDesignXdpe.DelayMs(20);
                // reading the result of command get_crc.
                uint crcValue = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_FW_CMD_DATA, 0x04);

                if (crcValue != 0)
                {
                    throw new ViperExceptions.ViperException(ErrorCodes.VuDut, String.Format(" invalidate all existing data failed, get crcValue 0x{0:X2}", crcValue));
                }


            }
            public void EndRange(int[] rangeCrc) { }
            public void EndRange()
            {
            }
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            /// <summary>
            /// All four operations report themselves as optional.
            /// </summary>
            public bool Optional
            {
                get { return true; }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            public string Name
            {
                get { return "Program"; }
            }
            /// <summary>
            /// Program is the only one of the four operations that reports it changes the device.
            /// </summary>
            public bool ModifiesDevice
            {
                get { return true; }
            }
            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }
        }

        [Serializable]
        public class AlgoXDPE1x2xxVerifyMemory : IConsumeDataV3
        {
            private AlgoXDPE1x2xxParameters _params;
            private VhdlMB3_V03Api _api;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            private bool _enabled = true;
            public long SliceSize { get; set; }

            public AlgoXDPE1x2xxVerifyMemory(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameters, long size)
            {
                _params = parameters;
                _api = api;
                SliceSize = size;
            }

            /// <summary>
            /// Rebuilds the stored image in a 0x8000-byte buffer and compares it byte for byte with
            /// the slice, leaving out the 4-byte CRC trailer. The walk matches Read but fills a
            /// private buffer instead of the slice.
            /// </summary>
            public void BeginWrite(IMultiSlice slice)
            { 
                // The dump buffer must hold every copied section. A device image larger than
                // 0x8000 bytes would index past its end and throw.
                byte[] dump = new byte[0x8000];
                int dumpIndex = 0;

                // Write address of the RPTR register.
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.RPTR, 0x10020000, 0x04);

                for (uint i = 0; i < 0x8000; ) 
                {
                    // Each MFR_REG_READ returns the next 32-bit word from the RPTR address. The
                    // first two words of a section are its header and its length word, and only
                    // the low 16 bits of the length are kept.
                    uint sectionHeader = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04);
                    uint blockLength = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04) & 0xFFFF;

                    if (blockLength == 0)
                        break;

                    // Only sections whose low header byte is a known ConfigSections code are
                    // copied. Other sections are skipped, but i still moves past them, so they
                    // leave no gap in the dump.
                    if (Enum.IsDefined(typeof(ConfigSections), (int)(sectionHeader & 0xFF)))
                    {
                        // Read the header section to compare with the bin file 
                        dump[dumpIndex++] = (byte)(sectionHeader & 0xFF);
                        dump[dumpIndex++] = (byte)((sectionHeader >> 8) & 0xFF);
                        dump[dumpIndex++] = (byte)((sectionHeader >> 16) & 0xFF);
                        dump[dumpIndex++] = (byte)((sectionHeader >> 24) & 0xFF);

                        dump[dumpIndex++] = (byte)(blockLength & 0xFF);
                        dump[dumpIndex++] = (byte)((blockLength >> 8) & 0xFF);
                        dump[dumpIndex++] = (byte)(blockLength & 0xFF);
                        dump[dumpIndex++] = (byte)((blockLength >> 8) & 0xFF);

                        // Read the data section.
                        for (var j = 0x08; j < blockLength && j < slice.Length - sizeof(int); j += 0x04)
                        {
                            uint temp = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04);
                            dump[dumpIndex++] = (byte)(temp & 0xFF);
                            dump[dumpIndex++] = (byte)((temp >> 8) & 0xFF);
                            dump[dumpIndex++] = (byte)((temp >> 16) & 0xFF);
                            dump[dumpIndex++] = (byte)((temp >> 24) & 0xFF);
                        }
                    }

                    // RPTR is reset to the start of the next section after each one, because a
                    // skipped section was never read word by word. For example, a first section of
                    // 0x40 bytes moves the next read to 0x10020040.
                    i += blockLength;
                    // Write the address of the RPTR.
                    _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.RPTR, (uint)(0x10020000 + i), 0x04);
                }

                // Compare the slice data with the data read from the DUT.
                for (int i = 0; i < (slice.Length - sizeof(int)); i++)
                {
                    // The first differing byte throws with its offset, the value read back and the
                    // value expected.
                    if (dump[i] != slice.Data[i])
                    {
                        throw new ViperExceptions.ViperException(ErrorCodes.VuDevice, String.Format(" Verify failed @ 0x{0:X}, read: 0x{1:X}, expect: 0x{2:X}", i, dump[i], slice.Data[i]));
                    }
                }
            }

            public void EndWrite(IMultiSlice slice)
            { }

            public void BeginRange(IMemoryRegion region, long startSliceIndex) { }
            public void EndRange(int[] rangeCrc) { }
            public void EndRange()
            {
            }
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public bool Optional
            {
                get { return true; }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            public string Name
            {
                get { return "Verify";}
            }
            public bool ModifiesDevice 
            {
                get { return false; }
            }
            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }

        }
        
        [Serializable]
        public class AlgoXDPE1x2xxReadMemory : IProduceDataV3
        {
            private AlgoXDPE1x2xxParameters _params;
            private VhdlMB3_V03Api _api;
            private uint _startOffset;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
            public void EndRange()
            {
            }
            public long SliceSize { get; set; }

            private bool _enabled = true;

            public AlgoXDPE1x2xxReadMemory(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameters, long size)
            {
                _api = api;
                _params = parameters;
                SliceSize = size;
            }

            // Read back the section headers and data from the device
            public void Read(IMultiSlice dataSlice)
            {
                // Read starts at the same fixed base address as Verify and follows the same
                // section walk.
                _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.RPTR, 0x10020000, 0x04);
                int temp = 0;
                // Each copied section is written straight into dataSlice.Data from offset 0. The
                // slice must be large enough for every section copied, and the trailer bytes are
                // never written here.
                for (uint i = 0; i < 0x8000;)
                {
                    uint sectionHeader = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04);
                    uint blockLength = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04) & 0xFFFF;
                    if (blockLength == 0)
                        break;
                    // Only sections with a known ConfigSections code are written to the slice, so
                    // unknown sections are left out of the data read back.
                    if (Enum.IsDefined(typeof(ConfigSections), (int)(sectionHeader & 0xFF)))
                    {
                        dataSlice.Data[temp++] = (byte)(sectionHeader & 0xFF);
                        dataSlice.Data[temp++] = (byte)((sectionHeader >> 8) & 0xFF);
                        dataSlice.Data[temp++] = (byte)((sectionHeader >> 16) & 0xFF);
                        dataSlice.Data[temp++] = (byte)((sectionHeader >> 24) & 0xFF);
                        dataSlice.Data[temp++] = (byte)(blockLength & 0xFF);
                        dataSlice.Data[temp++] = (byte)((blockLength >> 8) & 0xFF);
                        dataSlice.Data[temp++] = (byte)(blockLength & 0xFF);
                        dataSlice.Data[temp++] = (byte)((blockLength >> 8) & 0xFF);
                        // Data words start at offset 8 inside the block, after the header word and
                        // length word. The loop also stops once j reaches the slice length minus
                        // the trailer.
                        for (var j = 0x08; j < blockLength && j < dataSlice.Length - sizeof(int); j += 0x04)
                        {
                            uint t = _params.AlgoI2CDesignXdpe.ReadBytes(XDPE1x2xxRegisters.MFR_REG_READ, 0x04);
                            dataSlice.Data[temp++] = (byte)(t & 0xFF);
                            dataSlice.Data[temp++] = (byte)((t >> 8) & 0xFF);
                            dataSlice.Data[temp++] = (byte)((t >> 16) & 0xFF);
                            dataSlice.Data[temp++] = (byte)((t >> 24) & 0xFF);
                        }
                    }
                    // Moves to base plus the total length of the sections seen so far. The outer
                    // loop ends there once i reaches 0x8000, or earlier when a block length reads
                    // as zero.
                    i += blockLength;
                    _params.AlgoI2CDesignXdpe.WriteBytes(XDPE1x2xxRegisters.RPTR, (uint)(0x10020000 + i), 0x04);
                }

            }

            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                Logger.Info("   DUT{0}  ****   Read **** - BeginRange ", _params.DutId);
            }
            public void EndRange(int[] rangeCrc)
            { }

            public bool Optional
            {
                get { return true; }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            public string Name
            {
                get { return "Read";}
            }
            public bool ModifiesDevice
            {
                get { return false; }
            }

            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }


        }

        [Serializable]
        public class AlgoXDPE1x2xxBlankCheckMemory : IRepeatDataV3
        {
            private AlgoXDPE1x2xxParameters _params;
            private VhdlMB3_V03Api _api;
            private bool _enabled;
            private readonly byte[] _buffer;
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            public AlgoXDPE1x2xxBlankCheckMemory(VhdlMB3_V03Api api, AlgoXDPE1x2xxParameters parameters)
            {
                _params = parameters;
                _api = api;
                _enabled = true;
                _buffer = new byte[1];
            }

            public bool Optional
            {
                get { return true; }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            public string Name
            {
                get { return "BlankCheck";}
            }
            public bool ModifiesDevice
            {
                get { return false; }
            }
            public long SliceSize { get; set; }
            /// <summary>
            /// Reports two bytes, and the setter ignores any assigned value.
            /// </summary>
            public long RepeatLength 
            {
                get { return sizeof(short); }
                set { }
            }      
            /// <summary>
            /// Returns the one-byte buffer, which keeps its zero contents because nothing ever
            /// writes to it. The setter ignores any assigned value.
            /// </summary>
            public byte[] RepeatData
            {
                get { return _buffer; }
                set { }
            }

            /// <summary>
            /// Every BlankCheck callback returns without touching the device, so this operation
            /// exchanges no data with the chip.
            /// </summary>
            public void BeginWrite(IMultiSlice slice)
            { }
            public void EndWrite(IMultiSlice slice)
            { }
            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            { }
            public void EndRange(int[] rangeCrc)
            { }
            public void EndRange()
            {
            }
            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }
            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public string Get(string msg)
            {
                return null;
            }

            public string Put(string cmd)
            {
                return null;
            }

        }
    }
}
