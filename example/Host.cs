// The host's part, which the programmer's software does for real: load the algo on the stand-in
// FPGA API (stubs/) and run its jobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace ExampleHost {
    /// <summary>
    ///     The host's slice: all the data in one slice.
    /// </summary>
    public class MultiSlice : IMultiSlice {
        /// <summary>
        /// The array is held as given, not copied, so the caller's buffer is the one operations
        /// read from or fill.
        /// </summary>
        public MultiSlice(byte[] data) {
            Data = data;
        }

        public byte[] Data { get; }
        public long Length => Data.Length;
        /// <summary>
        /// A single slice at offset 0, so every operation sees the whole buffer at once.
        /// </summary>
        public int NumberOfSlices => 1;
        public long SliceOffset => 0;
    }

    public static class Host {
        /// <summary>
        /// A first argument that is none of these names is taken as an image file.
        /// </summary>
        static readonly string[] Steps = { "info", "empty-socket", "program", "verify", "read" };

        /// <summary>
        /// Maps each non-precondition queue entry to the name of the region operation that carries
        /// it out; a type missing here throws at the lookup in RunJob.
        /// </summary>
        static readonly Dictionary<DriverOperationType, string> RegionOperations = new Dictionary<DriverOperationType, string> {
            { DriverOperationType.RunBlankCheck, "BlankCheck" },
            { DriverOperationType.RunProgram, "Program" },
            { DriverOperationType.RunVerify, "Verify" },
        };

        public static AlgoXDPE1x2xx Load(VhdlMB3_V03Api api) {
            var algo = new AlgoXDPE1x2xx { FpgaApi = api, DutId = 1 };
            // Init runs here so every caller gets an algo ready for queue building, detection and
            // translation.
            algo.Init();
            return algo;
        }

        public static byte[] Translate(AlgoXDPE1x2xx algo, string file) {
            var translated = Path.GetTempFileName();
            using (var stream = new FileStream(translated, FileMode.Create))
                algo.TranslateImage(file, stream);
            // Read only after the using block has closed the stream, so everything TranslateImage
            // wrote has been flushed to the file.
            return File.ReadAllBytes(translated);
        }

        /// <summary>
        ///     Runs the queue of a Program or Verify job on region 0 between power-up and power-down.
        /// </summary>
        public static void RunJob(AlgoXDPE1x2xx algo, ExecutionFlowType type, byte[] image) {
            algo.PowerUp.Run();
            foreach (var step in algo.ConstructOperationQueue(type, new[] { 0 })) {
                var operation = step.Operation;
                // Preconditions run on their own; every other entry is replaced by the matching
                // operation of its region, fed through a slice.
                if (step.OperationType == DriverOperationType.RunPrecondition) {
                    ((IRun)operation).Run();
                } else {
                    var region = algo.MemoryRegions[step.Regions[0]];
                    // First throws if the region has no operation of that name.
                    var consumer = (IConsumeDataV3)region.Operations.First(o => o.Name == RegionOperations[step.OperationType]);
                    // An operation with its own repeat data is fed that instead of the image, so a
                    // blank check never reads the job image.
                    var slice = new MultiSlice(consumer is IRepeatDataV3 repeat ? repeat.RepeatData : image);
                    // The range must be opened before the write and closed after it, in this
                    // order.
                    consumer.BeginRange(region, 0);
                    consumer.BeginWrite(slice);
                    consumer.EndWrite(slice);
                    consumer.EndRange();
                    // So the line printed below names the region operation that actually ran.
                    operation = consumer;
                }
                Console.WriteLine($"{operation.Name} passed");
            }
            algo.PowerDown.Run();
        }

        /// <summary>
        ///     Reads region 0 into a slice of its size between power-up and power-down.
        /// </summary>
        public static byte[] ReadBack(AlgoXDPE1x2xx algo) {
            var region = algo.MemoryRegions[0];
            var read = region.Operations.OfType<IProduceDataV3>().First();
            // Zero-filled and sized to the whole region, so bytes the read leaves untouched stay
            // 0.
            var slice = new MultiSlice(new byte[region.Size]);
            algo.PowerUp.Run();
            read.BeginRange(region, 0);
            read.Read(slice);
            read.EndRange();
            algo.PowerDown.Run();
            return slice.Data;
        }

        public static int Main(string[] args) {
            var api = new VhdlMB3_V03Api();
            var steps = args.ToList();
            // Only honoured as the very first argument, and parsed as hex; it is set on the api
            // before Load hands the api to the algo.
            if (steps.Count > 1 && steps[0] == "--chip-id") {
                api.ChipDeviceId = Convert.ToUInt32(steps[1], 16);
                steps.RemoveRange(0, 2);
            }
            if (steps.Count == 0) {
                Console.Error.WriteLine("usage: [--chip-id HEX] [FILE] STEP... (steps: {0})", string.Join(", ", Steps));
                // Exit code 2 means a usage error, 1 a failed detection or a device error, and 0
                // success.
                return 2;
            }
            try {
                var algo = Load(api);
                byte[] image = null;
                if (!Steps.Contains(steps[0])) {
                    var detected = algo.DetectTranslatedImage(steps[0]);
                    Console.WriteLine($"Detect {steps[0]}: {detected.Item1}, {detected.Item2}");
                    // Detection runs first so that an unrecognised file stops the run before
                    // translation.
                    if (!detected.Item1)
                        return 1;
                    image = Translate(algo, steps[0]);
                    Console.WriteLine($"Job checksum: {algo.CalculateJobChecksum()}");
                    steps.RemoveAt(0);
                }
                // Steps run in the order given; an unknown step stops the run after earlier steps
                // have already run.
                foreach (var step in steps) {
                    switch (step) {
                        case "info":
                            Console.WriteLine($"Device info: {algo.CollectDeviceInfo()}");
                            Console.WriteLine($"Continuity test: {algo.DoContinuityTest()}");
                            Console.WriteLine($"File extensions: {string.Join(" ", algo.GetFileExtensions())}");
                            Console.WriteLine($"Job checksum mode: {algo.JobChecksumModeName}");
                            break;
                        case "empty-socket":
                            Console.WriteLine($"Empty socket: {algo.DoEmptySocketTest()}");
                            break;
                        case "program":
                        case "verify":
                            RunJob(algo, step == "program" ? ExecutionFlowType.Program : ExecutionFlowType.Verify, image);
                            break;
                        case "read":
                            var data = ReadBack(algo);
                            // Trailing zero bytes are dropped; if every byte is zero,
                            // FindLastIndex gives -1 and an empty string is printed.
                            Console.WriteLine($"Read: {Convert.ToHexString(data, 0, Array.FindLastIndex(data, b => b != 0) + 1)}");
                            break;
                        default:
                            Console.Error.WriteLine($"Unknown step {step}");
                            return 2;
                    }
                }
                return 0;
            } catch (ViperException e) {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
