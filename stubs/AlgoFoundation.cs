// Stand-in of the host SDK's AlgoFoundation types: the attributes that describe an algo's members
// to the host, and the device-info record with its versioned JSON envelope.
using System;

namespace AlgoFoundation {
    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute {
        public MemoryRegionAttribute(string name) { }
    }

    public enum ConfigurationAccess { }

    public enum ConfigurationPresentation { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute {
        public ConfigurableAttribute(ConfigurationAccess access) { }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string description, ConfigurationPresentation presentation = 0) { }
    }

    public class DeviceInfoRecord { }

    public class JsonEnvelope<TVersion, TData> {
        public JsonEnvelope(TVersion version, TData data) {
            Version = version;
            Data = data;
        }

        public TVersion Version { get; }
        public TData Data { get; }
    }
}
