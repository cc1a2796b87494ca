using System.Linq;
using AlgoInfXDPE1x2xx;
using AlgoPhy;
using ExampleHost;
using ViperExceptions;
using Xunit;

namespace Tests {
    public class PluginTests {
        [Fact]
        public void InitPutsIdCheckRegionAndHandshakeInPlace() {
            var api = new VhdlMB3_V03Api();
            // Init throws InvalidResponse when the MicroBlaze does not answer the handshake.
            var algo = Host.Load(api);
            Assert.IsType<AlgoXdpe1X2XxIdCheck>(Assert.Single(algo.PreRegionOperations));
            Assert.Same(algo.ProgramMemory, Assert.Single(algo.MemoryRegions));
            Assert.Equal(new[] { "Program", "Read", "Verify", "BlankCheck" }, algo.ProgramMemory.Operations.Select(o => o.Name));
            // The interface setup ran after the handshake and left the status OK.
            Assert.Equal(0u, api.MBReadMemory(0));
            // The interface setup and the ID read report the OK status as success.
            var design = algo.Xdpe1X2XxParameters.AlgoI2CDesignXdpe;
            Assert.True(design.SetupInterface());
            Assert.True(design.ReadId(out _, XDPE1x2xxRegisters.IC_DEVICE_ID));
        }

        [Fact]
        public void IdCheckPassesOnTheChipAndRejectsAnotherId() {
            var api = new VhdlMB3_V03Api();
            var algo = Host.Load(api);
            algo.PowerUp.Run();
            algo.PreRegionOperations[0].Run();
            api.ChipDeviceId = 0x9E02;
            var error = Assert.Throws<ViperException>(() => algo.PreRegionOperations[0].Run());
            Assert.Equal(ErrorCodes.UnexpectedDeviceID, error.ErrorCode);
        }
    }
}
