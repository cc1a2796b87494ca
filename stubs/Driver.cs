// Stand-in of the host SDK's driver interfaces: the operations, memory regions, slices and
// operation queue through which the host runs an algo's jobs, and the data-file loader hooks.
using System;
using System.Collections.Generic;
using System.IO;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverInterface.Driver {
    public class DriverValidationError { }

    public interface IOperation {
        string Name { get; }
    }

    public interface IMemoryRegion {
        long Size { get; }
        List<IOperation> Operations { get; }
    }

    /// <summary>
    ///     The data that the host hands to an operation: Length bytes of Data.
    /// </summary>
    public interface IMultiSlice {
        byte[] Data { get; }
        long Length { get; }
        int NumberOfSlices { get; }
        long SliceOffset { get; }
    }

    public interface IConsumeDataV3 : IOperation {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange();
    }

    /// <summary>
    ///     A consumer that the host feeds with RepeatData instead of the image.
    /// </summary>
    public interface IRepeatDataV3 : IConsumeDataV3 {
        byte[] RepeatData { get; }
    }

    public interface IProduceDataV3 : IOperation {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange();
    }

    public enum ExecutionFlowType { Program, Verify }

    public enum DriverOperationType { RunPrecondition, RunBlankCheck, RunProgram, RunVerify }

    /// <summary>
    ///     One step of a job: a precondition's operation, or the region indexes that a region
    ///     operation runs on.
    /// </summary>
    public class DriverOperation {
        public DriverOperation(DriverOperationType operationType, IOperation operation, int[] regions) {
            OperationType = operationType;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType OperationType { get; }
        public IOperation Operation { get; }
        public int[] Regions { get; }
    }

    public interface IDriverOperationQueue {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public interface IDriverJobChecksumOverride {
        string CalculateJobChecksum();
        string JobChecksumModeName { get; }
    }

    public interface IFileLoader {
        string[] GetFileExtensions();
        Tuple<bool, string> DetectTranslatedImage(string filePath);
        void TranslateImage(string filePath, FileStream translatedImage);
    }
}

namespace DataIO.Viper.DriverInterface {
    public interface IRun : IOperation {
        void Run();
    }
}

namespace DataIO.Viper.DriverBase.Driver {
    /// <summary>
    ///     A memory region of Size bytes and the operations registered on it.
    /// </summary>
    public class MemoryRegionV4 : IMemoryRegion {
        public MemoryRegionV4(string name, long size, int wordSize, long startAddress, byte blankValue, int sliceCount, bool readable, long offset, IDictionary<string, string> features) {
            Size = size;
        }

        public long Size { get; }
        public List<IOperation> Operations { get; } = new List<IOperation>();
    }
}

namespace DataIO.LumenX.Utilities {
    public class MemoryRange {
        public int MemoryRegionIndex { get; set; }
        public long StartByteOffset { get; set; }
        public long ByteLength { get; set; }
        public Stream UserDataStream { get; set; }
        public IList<MemoryRange> SubRangeIndexes { get; set; } = new List<MemoryRange>();
    }
}
