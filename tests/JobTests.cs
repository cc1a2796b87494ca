using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.LumenX.Utilities;
using DataIO.Viper.DriverInterface.Driver;
using ExampleHost;
using ViperExceptions;
using Xunit;

namespace Tests {
    public class JobTests {
        /// <summary>
        /// Assigning ProgramOnly to the job setting drops the blank check from the program queue.
        /// </summary>
        enum BceProcess { BlankCheck, ProgramOnly }

        static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.mic");

        static byte[] SampleImage(AlgoXDPE1x2xx algo) {
            Assert.True(algo.DetectTranslatedImage(Sample).Item1);
            return Host.Translate(algo, Sample);
        }

        static ViperException Fails(Action job) {
            // Assert.Throws requires exactly this type, so a derived exception fails the test.
            return Assert.Throws<ViperException>(job);
        }

        [Fact]
        public void EmptySocketTestFindsOnlyTheExpectedChip() {
            // The default stub reports the expected chip, so only an empty socket or a different
            // device id counts as empty.
            Assert.False(Host.Load(new VhdlMB3_V03Api()).DoEmptySocketTest());
            Assert.True(Host.Load(new VhdlMB3_V03Api { SocketEmpty = true }).DoEmptySocketTest());
            Assert.True(Host.Load(new VhdlMB3_V03Api { ChipDeviceId = 0x9E02 }).DoEmptySocketTest());
        }

        [Fact]
        public void OperationQueueFollowsTheFlowAndTheBlankCheckChoice() {
            var algo = Host.Load(new VhdlMB3_V03Api());
            IEnumerable<DriverOperationType> Queue(ExecutionFlowType type, params int[] regions) =>
                algo.ConstructOperationQueue(type, regions).Select(o => o.OperationType);
            Assert.Equal(new[] { DriverOperationType.RunPrecondition, DriverOperationType.RunBlankCheck, DriverOperationType.RunProgram }, Queue(ExecutionFlowType.Program, 0));
            algo.JobBceProcessEnum = BceProcess.ProgramOnly;
            Assert.Equal(new[] { DriverOperationType.RunPrecondition, DriverOperationType.RunProgram }, Queue(ExecutionFlowType.Program, 0));
            Assert.Equal(new[] { DriverOperationType.RunPrecondition, DriverOperationType.RunVerify }, Queue(ExecutionFlowType.Verify, 0));
            // ToList makes the queue be built inside the lambda; an empty region list must throw.
            Assert.Equal(ErrorCodes.InvalidResponse, Fails(() => Queue(ExecutionFlowType.Verify).ToList()).ErrorCode);
        }

        [Fact]
        public void ProgramVerifyAndReadRoundTripTheSample() {
            var algo = Host.Load(new VhdlMB3_V03Api());
            var image = SampleImage(algo);
            Host.RunJob(algo, ExecutionFlowType.Program, image);
            Host.RunJob(algo, ExecutionFlowType.Verify, image);
            var read = Host.ReadBack(algo);
            // The read-back holds the image minus its 4-byte checksum trailer, followed by zeros.
            Assert.Equal(image[..^4], read[..(image.Length - 4)]);
            Assert.All(read[(image.Length - 4)..], b => Assert.Equal(0, b));
            image[0x40] ^= 0x01;
            // A single flipped bit must make Verify fail.
            Assert.Equal(ErrorCodes.VuDevice, Fails(() => Host.RunJob(algo, ExecutionFlowType.Verify, image)).ErrorCode);
        }

        [Fact]
        public void ProgramFailsWhenTheStoreDoesNotFitOrTheCrcDiffers() {
            // A 256-byte store is smaller than the 644-byte sample image.
            var algo = Host.Load(new VhdlMB3_V03Api { OtpSize = 0x100 });
            var image = SampleImage(algo);
            Assert.Contains("Check Errors failed", Fails(() => Host.RunJob(algo, ExecutionFlowType.Program, image)).Message);
            // A fresh algo, so the earlier failure leaves no state behind.
            algo = Host.Load(new VhdlMB3_V03Api());
            image[^1] ^= 0x01;
            Assert.Contains("Check CRC failed", Fails(() => Host.RunJob(algo, ExecutionFlowType.Program, image)).Message);
        }

        [Fact]
        public void DeviceInfoIsTheVersionOneEnvelope() {
            Assert.Equal("{\"Version\":1,\"Data\":{}}", Host.Load(new VhdlMB3_V03Api()).CollectDeviceInfo());
        }

        [Fact]
        public void HandshakeBeforeTheByteCodeIsLoadedThrows() {
            var data = new AlgoXDPE1x2xxData();
            data.Init(new VhdlMB3_V03Api(), new AlgoXDPE1x2xxParameters());
            Assert.Equal(ErrorCodes.InvalidResponse, Fails(data.HandshakeWithMbCodeAtStartup).ErrorCode);
        }

        [Fact]
        public void DataHelpersFollowTheirRules() {
            var data = new AlgoXDPE1x2xxData();
            var response = new byte[] { 0, 0, 0, 0, 0x78, 0x56, 0x34, 0x12, 0 };
            // Bytes 4 to 7 are read little-endian, giving 0x12345678; the config id is byte 4
            // alone, 0x78.
            Assert.Equal(0x12345678, data.ExtractCrcValue(response));
            Assert.Equal(0x78, data.ExtractConfigId(response));
            // Responses of 8 and 10 bytes give the fallbacks 0xDEAD and 0xFF.
            Assert.Equal(0xDEAD, data.ExtractCrcValue(new byte[8]));
            Assert.Equal(0xFF, data.ExtractConfigId(new byte[10]));

            Assert.Equal("Programming failed, bit4, pre CRC error, ", data.ReturnStatus(0x10));
            // 0x141 is bits 8, 6 and 0; with bit 0 set there is no "Programming failed" prefix,
            // while 0x10 gets one.
            Assert.Equal("bit6, post CRC error, bit8, more configs in file ", data.ReturnStatus(0x141));

            var records = new List<byte[]>();
            // One record per CRLF-ended line, each line read as hex bytes.
            var range = new MemoryRange { UserDataStream = new MemoryStream(Encoding.ASCII.GetBytes("1A2B\r\n0C\r\nFF0001\r\n")) };
            data.GetDataBuffers(ref records, new List<MemoryRange> { range });
            Assert.Equal(new[] { new byte[] { 0x1A, 0x2B }, new byte[] { 0x0C }, new byte[] { 0xFF, 0x00, 0x01 } }, records);

            // Word 1 sums the low 14 bits of 1024 words, word 2 packs the low nibbles of 4 words.
            var words = new List<ushort[]> { Enumerable.Repeat((ushort)0x4001, 1024).ToArray(), new ushort[] { 1, 2, 3, 0x1F } };
            // Word 1 is 1024 × 1 = 0x400 and word 2 packs 1, 2, 3, F into 0x123F; their sum is
            // 0x163F.
            Assert.Equal("0000163F", data.CalculateChecksum(ref words, false));
        }
    }
}
