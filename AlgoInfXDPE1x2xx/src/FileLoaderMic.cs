using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlgoInfXDPE1x2xx {
    /// <summary>
    /// Loads MIC data files. Header lines, among them "Checksum : 0x...", come before the data,
    /// which stands between [Configuration Data] and [End Configuration Data]. Each data line holds
    /// a hex offset within its section and up to four 32-bit hex words; offset 000 starts a new
    /// section, whose code is the low byte of its first word. A section of n words holds its header,
    /// its length in bytes twice in word 1, the CRC-32 of words 0-1, its data and the CRC-32 of the
    /// data. The Checksum is the sum of all these CRCs.
    /// </summary>
    public class FileLoaderMic {
        private const uint TRIM_SECTION = 0x02;
        private readonly uint _configSize;
        private readonly uint _pmBusLoopASize;
        private readonly uint _pmBusLoopBSize;
        private uint? _checkSum;

        public FileLoaderMic(uint configSize, uint pmBusLoopASize, uint pmBusLoopBSize) {
            _configSize = configSize;
            _pmBusLoopASize = pmBusLoopASize;
            _pmBusLoopBSize = pmBusLoopBSize;
        }

        /// <summary>
        /// The Checksum of the file loaded last, as 0x and eight hex digits.
        /// </summary>
        public string MicCheckSum => _checkSum == null ? null : $"0x{_checkSum:X8}";

        public void Init() {
            _checkSum = null;
        }

        public (bool StatusFlag, string ResponseText) DetectMicFile(string filePath) {
            if (!File.Exists(filePath))
                return (false, $"File {filePath} not found.");
            List<List<uint>> sections;
            try {
                sections = ReadSections(filePath);
            } catch (FormatException) {
                return (false, "Configuration data holds a line that is not hex words.");
            }
            if (sections == null || _checkSum == null || sections.Count == 0)
                return (false, "Not a MIC file: configuration data tags, Checksum or sections missing.");
            foreach (var section in sections) {
                var code = section[0] & 0xFF;
                var length = (uint)section.Count * 4;
                if (section.Count < 2 || section[1] != (length << 16 | length))
                    return (false, $"Section 0x{code:X2}: length field does not match its {length} bytes.");
                var expected = code == (uint)ConfigSections.CONFIG_SECTION ? _configSize
                    : code == (uint)ConfigSections.PMBUSLOOPA_SECTION ? _pmBusLoopASize
                    : code == (uint)ConfigSections.PMBUSLOOPB_SECTION ? _pmBusLoopBSize : length;
                if (length != expected)
                    return (false, $"Section 0x{code:X2} holds {length} bytes, expected {expected}.");
            }
            return (true, "MIC file found.");
        }

        /// <summary>
        /// The sections in file order, each word little-endian, then the Checksum as 4 bytes.
        /// </summary>
        public byte[] TranslateMicFile(string filePath) {
            var words = ReadSections(filePath).SelectMany(section => section).Append(_checkSum.Value);
            return words.SelectMany(word => new[] { (byte)word, (byte)(word >> 8), (byte)(word >> 16), (byte)(word >> 24) }).ToArray();
        }

        /// <summary>
        /// Reads the Checksum and the sections but the trim sections; null without the data tags.
        /// </summary>
        private List<List<uint>> ReadSections(string filePath) {
            Init();
            List<List<uint>> sections = null;
            var section = new List<uint>();
            foreach (var line in File.ReadLines(filePath).Select(text => text.Trim())) {
                if (line.Length == 0 || line.StartsWith("//"))
                    continue;
                if (line == "[Configuration Data]") {
                    sections = new List<List<uint>>();
                } else if (line == "[End Configuration Data]") {
                    return sections;
                } else if (sections == null) {
                    var field = line.Split(':', 2);
                    if (field.Length == 2 && field[0].Trim() == "Checksum")
                        _checkSum = Convert.ToUInt32(field[1].Trim(), 16);
                } else {
                    var items = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var words = items.Skip(1).Select(item => Convert.ToUInt32(item, 16)).ToList();
                    if (Convert.ToUInt32(items[0], 16) == 0) {
                        section = new List<uint>();
                        if (words.Count > 0 && (words[0] & 0xFF) != TRIM_SECTION)
                            sections.Add(section);
                    }
                    section.AddRange(words);
                }
            }
            return null;
        }
    }
}
