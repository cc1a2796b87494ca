// Stand-in of the host SDK's AlgoBase types: the programmer's software can't be had here, so this
// holds only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using AlgoPhy;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoBase {
    public enum ManufacturerList { Infineon }

    public enum VoltageLevels { VIO_2_3__3_6_VOLTS }

    public class AlgoVersioning {
        public AlgoVersioning(string fpgaDesign) { }
    }

    /// <summary>
    ///     A MicroBlaze design whose byte code the FPGA runs.
    /// </summary>
    public interface IMicroBlaze {
        byte[] GetByteCode();
    }

    public static class MicroBlazeHandler {
        public static void LoadByteCode(IMicroBlaze design, VhdlMB3_V03Api api) {
            api.LoadMicroBlaze(design.GetByteCode());
        }
    }

    /// <summary>
    ///     The base of every algo: the device's description, the FPGA API that the host hands in,
    ///     and the steps and memory regions that the algo builds in Init.
    /// </summary>
    public abstract class BaseAlgo {
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public string MemorySize { get; set; }
        public int DeviceId { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public byte[] ChipId { get; set; }
        public uint DriverId { get; set; }
        public string FootNotes { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public List<int> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        public object FpgaApi { get; set; }
        public VhdlMB3_V03Api FpgaApiMb3V03 { get; set; }
        public int DutId { get; set; }
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IMemoryRegion> MemoryRegions { get; } = new List<IMemoryRegion>();

        public abstract void Init();
        public abstract bool DoContinuityTest();
        public abstract bool DoEmptySocketTest();
        public abstract string CollectDeviceInfo();

        /// <summary>
        ///     Packs the 16-bit device ID, the version and the type and flavor nibbles into one ID.
        /// </summary>
        public uint CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor) {
            return (uint)(deviceId & 0xFFFF) << 16 | (uint)(version & 0xFF) << 8 | (uint)(algoTypeVersion & 0xF) << 4 | (uint)(algoFlavor & 0xF);
        }

        public List<int> CreateAdapterListFromAdapterString(string adapters) {
            return SplitList(adapters).Select(int.Parse).ToList();
        }

        public List<string> CreatePartNamesListFromPartNamesString(string partNames) {
            return SplitList(partNames).ToList();
        }

        static string[] SplitList(string list) {
            return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
