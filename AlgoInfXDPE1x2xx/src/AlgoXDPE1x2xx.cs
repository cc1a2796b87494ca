/*
 * Implements the programming algorithm for one XDPE1x2xx part. The constructor sets fixed device
 * settings and creates the data helper and the MIC file loader. Init must run before any
 * operation: it builds the shared parameters object and passes that same object to the power-up
 * step, the power-down step, the ID-check precondition and the program memory region. The empty
 * socket test powers up, loads the MicroBlaze bytecode, handshakes, compares the device ID and
 * powers down. ConstructOperationQueue orders the ID check before blank check, program or verify.
 * The job checksum comes from the MIC loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlgoBase;
using AlgoFoundation;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.LumenX.Utilities;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using ViperExceptions;
using Convert = System.Convert;

namespace AlgoInfXDPE1x2xx {
    public class AlgoXDPE1x2xx : BaseAlgo, IDriverOperationQueue, IDriverJobChecksumOverride, IFileLoader {
        /// <summary>
        /// Returns false without touching the hardware.
        /// </summary>
        public override bool DoContinuityTest() {
            return false;
        }

        /// <summary>
        /// Returns true when the ID read does not match, which marks the socket as empty. Returns
        /// false when it matches. Exceptions from the load, handshake or read still pass through
        /// after power-down.
        /// </summary>
        public override bool DoEmptySocketTest() {
            var result = false;

            PowerUp.Run();
            try {

            #region load microblaze

            // load micro bytecode firmware for I2C
            MicroBlazeHandler.LoadByteCode(Xdpe1X2XxParameters.AlgoI2CDesignXdpe, FpgaApiMb3V03);
            // The handshake must follow the bytecode load and come before the interface setup. It
            // throws if the MicroBlaze does not answer, and the power-down below still runs.
            AlgoXdpe1X2XxData.HandshakeWithMbCodeAtStartup();
            Xdpe1X2XxParameters.AlgoI2CDesignXdpe.SetupInterface();

            #endregion

            #region id check
            Xdpe1X2XxParameters.AlgoI2CDesignXdpe.ReadId(out var deviceId, XDPE1x2xxRegisters.IC_DEVICE_ID);
            // Only the low 16 bits are compared, against the value Init builds from ChipId. For
            // example, a read of 0x12349E01 masks to 0x9E01, which matches, so result stays false.
            if ((deviceId & 0xFFFF) != Xdpe1X2XxParameters.DeviceId)
            {
                System.Console.WriteLine("Empty Socket Test: Device ID read 0x{0:X4} does not match expected 0x{1:X4}",
                    (deviceId & 0xFFFF), Xdpe1X2XxParameters.DeviceId);
                result = true;
            }
            #endregion

            } finally {
                // The finally block removes power even when the load, handshake or ID read throws.
                PowerDown.Run();
            }

            return result;
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        public AlgoXDPE1x2xx() {
            Name = "XDPE1x2xx support";
            DriverFeature = "INF XDPE1x2xx support";
            Keywords = "XDPE1x2xx Algo";

            // These values, together with DeviceId below, feed CalculateDriverId, so they must be
            // set before that call.
            AlgoTypeVersion = 1;
            Version = 1;
            AlgoFlavor = 0;
            Manufacturer = ManufacturerList.Infineon;
            IoVoltageLevels = VoltageLevels.VIO_2_3__3_6_VOLTS;
            MemorySize = "Configuration";
            DeviceId = 0xF627;
            DeviceMenuName = "XDPE1A2G5B0000";
            PartNamesString = "XDPE1A2G5B0000";
            DevicePackage = "QFN56";
            AdapterListString = "120137";
            // Init combines these bytes low-first into the expected ID: 0x9E << 8 | 0x01 = 0x9E01.
            ChipId = new byte[] { 0x01, 0x9E };
            McuFlashSize = 0x10000;

            SCPADAddr = 0x2005E000;
            // The sizes are uints passed by value to the MIC loader, so changing these properties
            // after construction does not reach the existing loader.
            ConfigSize = 676;
            PMBusLoopASize = 288;
            PMBusLoopBSize = 288;

            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            FootNotes =
                "This device is OTP memory. It support multiple times of reprogramming task. \n"
              + "Does not support single Erase/Blank task. The remaining Partition size is recorded to the log.\n"
              + "This algo only supports *.mic format datafile, file could also be named *.txt. \n"
              + "The mic file contains Config, PMBus LoopA, PMBus LoopB, FW SVID LoopA, FW SVID LoopB, FW SVID LoopD and Partial PMBus section has been validated. \n"
              + "In case your data file contains more data types, please notice that it has not been validated yet.";
            PinResourceFilter = new[] { "EX3&SKIP", "EX4&SKIP", "EX7", "EX8", "EX1" };
            AlgoVersioning = new AlgoVersioning("MB_3_V03");
            // The helper gets a back-reference here, but it has no FPGA API or parameters until
            // Init calls its Init.
            AlgoXdpe1X2XxData = new AlgoXDPE1x2xxData(this);

            FileLoaderMic = new FileLoaderMic(ConfigSize,
                PMBusLoopASize,
                PMBusLoopBSize);
            JobChecksumModeName = "MIC File CheckSum";
        }

        /// <summary>
        /// ConstructOperationQueue converts this value to int. Zero, which is also the result for
        /// null, adds a blank check before programming.
        /// </summary>
        public Enum JobBceProcessEnum { get; set; }

        public AlgoXDPE1x2xxData AlgoXdpe1X2XxData { get; set; }

        public AlgoXDPE1x2xxParameters Xdpe1X2XxParameters { get; set; }

        [MemoryRegion("XDPE1x2xx")]
        public MemoryRegionV4 ProgramMemory { get; set; }

        /// <summary>
        ///     1. Associate Algo with Viper
        ///     </br>
        ///     2. Create parameters.
        /// </summary>
        public override void Init() {
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // The as cast yields null when the API is another type. The bytecode load below is
            // then skipped, but the power steps and the region still receive the null API.
            FpgaApiMb3V03 = FpgaApi as VhdlMB3_V03Api;

            // One parameters instance is shared by every object created below, so a change made by
            // one of them is seen by all.
            Xdpe1X2XxParameters = new AlgoXDPE1x2xxParameters
            {
                AlgoRef = this,
                DutId = DutId,
                AlgoI2CDesignXdpe = new AlgoI2cDesignInfXDPE.AlgoI2cDesignXDPE(FpgaApiMb3V03),
                DeviceId = (uint)ChipId[1] << 8 | ChipId[0],
                SCPADAddr = SCPADAddr,
            };
            // This must come before the handshake at the end of Init, because the handshake reads
            // through the API stored here.
            AlgoXdpe1X2XxData.Init(FpgaApiMb3V03, Xdpe1X2XxParameters);

            PowerUp = new AlgoXDPE1x2xxPowerUp(FpgaApiMb3V03, Xdpe1X2XxParameters);
            PowerDown = new AlgoXDPE1x2xxPowerDown(FpgaApiMb3V03, Xdpe1X2XxParameters);
            /* Items that run before the main operations. */
            PreRegionOperations.Add(new AlgoXdpe1X2XxIdCheck(FpgaApiMb3V03, Xdpe1X2XxParameters, AlgoXdpe1X2XxData));

            /* Map the memory regions. */
            var enableExtended = new Dictionary<string, string> {
                {"IsDataAlgoBound", "true"}
            };
            // The region size is McuFlashSize, 0x10000 as set in the constructor.
            ProgramMemory = new AlgoXDPE1x2xxProgChip("Program Memory", McuFlashSize, enableExtended, FpgaApiMb3V03, Xdpe1X2XxParameters);
            MemoryRegions.Add(ProgramMemory);

            // load micro bytecode firmware for I2C
            if (FpgaApiMb3V03 != null) {
                // This is the same order as in the empty socket test: load the bytecode,
                // handshake, then set up the interface.
                MicroBlazeHandler.LoadByteCode(Xdpe1X2XxParameters.AlgoI2CDesignXdpe, FpgaApiMb3V03);
                AlgoXdpe1X2XxData.HandshakeWithMbCodeAtStartup();
                Xdpe1X2XxParameters.AlgoI2CDesignXdpe.SetupInterface();
            }
        }

        /// <summary>
        /// Wraps a default DeviceInfoRecord with the integer 1 in the envelope. No device is read.
        /// </summary>
        public override string CollectDeviceInfo() {
            DeviceInfoRecord dv = new DeviceInfoRecord();
            return JsonConvert.SerializeObject(new JsonEnvelope<int, DeviceInfoRecord>(1, dv));
        }
        
        #region JobChecksumValues
        /// <summary>
        /// Construct a queue for a project type of Programming or Verify
        /// </summary>
        /// <param name="type">Type of queue to create</param>
        /// <param name="enabledRegions">Current enabled regions</param>
        /// <returns></returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions) {
            // The ID check is always queued first. Other flow types return a queue holding only
            // that check.
            var ops = new Queue<DriverOperation>();
            var jobProcessValue = Convert.ToInt32(JobBceProcessEnum);
            #region PreRegionOperation
            System.Console.WriteLine(" ***  ConstructOperationQueue - {0}  *** ", type);


            /*               IDCheck               */
            System.Console.WriteLine("  *** Programming/Verify: Add Operation to the Queue: {0} ",
                ((IOperation)PreRegionOperations[0]).Name);
            // Index 0 relies on Init having added the ID check as the first pre-region operation.
            ops.Enqueue(new DriverOperation(DriverOperationType.RunPrecondition, (IOperation)PreRegionOperations[0], null));

            #endregion

            // Programming is queued only when region 0 is listed. For example, enabledRegions {1}
            // yields just the ID check.
            if (type == ExecutionFlowType.Program) {
                //// If all regions are not enabled, skip this region. MB command is used to Program all regions at one time.
                if (enabledRegions != null && enabledRegions.Contains(0)) {
                    // A non-zero process value programs without a blank check.
                    if (jobProcessValue == 0) {
                        //// if program, Blank Check first
                        ops.Enqueue(new DriverOperation(DriverOperationType.RunBlankCheck, null, new int[1]));
                        ops.Enqueue(new DriverOperation(DriverOperationType.RunProgram, null, new int[1]));
                    } else {
                        ops.Enqueue(new DriverOperation(DriverOperationType.RunProgram, null, new int[1]));
                    }
                }
            } else if (type == ExecutionFlowType.Verify) {
                //// If all regions are not enabled, skip this region. V3 general path will pass an array of 0s to indicate that all regions are enabled.
                if ((enabledRegions != null) && (enabledRegions.Length != 0)) {
                    ops.Enqueue(new DriverOperation(DriverOperationType.RunVerify, null, new int[1]));
                } else {
                    throw new ViperException(ErrorCodes.InvalidResponse, "ConstructOperationQueue has been called without a region enabled.");
                }
            }
            return ops;
        }

        /// <summary>
        /// Returns the loader's MicCheckSum string unchanged.
        /// </summary>
        public virtual string CalculateJobChecksum() {
            return FileLoaderMic.MicCheckSum;
        }

        public string JobChecksumModeName { get; set; }

        #endregion

        #region MicFileLoad

        [Configurable("MCU Flash Size", (ConfigurationAccess)110, "", (ConfigurationPresentation)6)]
        public uint McuFlashSize { get; set; }

        [Configurable("CrcFileValue", (ConfigurationAccess)310, "CRC value from file")]
        public uint CrcFileValue { get; set; }

        [Configurable((ConfigurationAccess)100)]
        public uint SCPADAddr { get; set; }

        [Configurable((ConfigurationAccess)100)]
        public uint ConfigSize { get; set; }

        [Configurable((ConfigurationAccess)100)]
        public uint PMBusLoopASize { get; set; }

        [Configurable((ConfigurationAccess)100)]
        public uint PMBusLoopBSize { get; set; }

        public FileLoaderMic FileLoaderMic { get; set; }

        public string[] GetFileExtensions() {
            return new[] { "*.mic", "*.txt" };
        }

        /// <summary>
        /// The loader is re-initialised before each detection. The detection status flag selects
        /// between the fixed success text and the loader's response text.
        /// </summary>
        public Tuple<bool, string> DetectTranslatedImage(string filePath) {
            FileLoaderMic.Init();

            var detectMicFile = FileLoaderMic.DetectMicFile(filePath);
            return detectMicFile.StatusFlag
                ? new Tuple<bool, string>(true, "MIC file found.")
                : new Tuple<bool, string>(false, detectMicFile.ResponseText);
        }

        /// <summary>
        /// The whole translated image is written at the stream's current position in one call. The
        /// stream is not closed here.
        /// </summary>
        public void TranslateImage(string filePath, FileStream translatedImage) {
            var img = FileLoaderMic.TranslateMicFile(filePath);
            translatedImage.Write(img, 0, img.Length);
        }

        #endregion
    }
}
