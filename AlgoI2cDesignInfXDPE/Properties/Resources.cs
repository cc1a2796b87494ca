using System.IO;

namespace AlgoI2cDesignInfXDPE.Properties {
    /// <summary>
    ///     The embedded resources. VitisI2cDesignXDPE is the MicroBlaze byte code of the I2C design;
    ///     the file shipped here is a blank placeholder.
    /// </summary>
    internal static class Resources {
        internal static byte[] VitisI2cDesignXDPE {
            get {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("VitisI2cDesignXDPE"))
                using (var bytes = new MemoryStream()) {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
