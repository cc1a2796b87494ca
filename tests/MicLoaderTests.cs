using System;
using System.IO;
using AlgoInfXDPE1x2xx;
using ExampleHost;
using Xunit;

namespace Tests {
    public class MicLoaderTests {
        static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample.mic");
        /// <summary>
        /// Not loaded with an api; detection and translation are used without one here.
        /// </summary>
        readonly AlgoXDPE1x2xx _algo = new AlgoXDPE1x2xx();

        static string WriteTemp(string text) {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DetectsMicDataOnly() {
            Assert.Equal(Tuple.Create(true, "MIC file found."), _algo.DetectTranslatedImage(Sample));
            Assert.False(_algo.DetectTranslatedImage(WriteTemp("Checksum : 0x00000000\nnot configuration data\n")).Item1);
            // A missing file is reported as not detected rather than thrown.
            Assert.False(_algo.DetectTranslatedImage(Sample + ".missing").Item1);
        }

        [Fact]
        public void RejectsSectionsOfTheWrongSize() {
            const string loopA = "Checksum : 0x00000000\n[Configuration Data]\n000 00000007 {0} 00000000 00000000\n010 00000000\n[End Configuration Data]\n";
            var detected = _algo.DetectTranslatedImage(WriteTemp(string.Format(loopA, "00140014")));
            Assert.False(detected.Item1);
            // This section is far shorter than the 288 bytes a loop A section needs.
            Assert.Contains("expected 288", detected.Item2);
            detected = _algo.DetectTranslatedImage(WriteTemp(string.Format(loopA, "00140010")));
            // Changing the third field turns the complaint to the length field.
            Assert.Contains("length field", detected.Item2);
        }

        [Fact]
        public void TranslatesSectionsWithChecksumTrailer() {
            Assert.True(_algo.DetectTranslatedImage(Sample).Item1);
            var image = Host.Translate(_algo, Sample);
            // Loop A, loop B and two partial PMBus sections; the trim section is left out.
            Assert.Equal(288 + 288 + 32 + 32 + 4, image.Length);
            Assert.Equal(new byte[] { 0x07, 0, 0, 0, 0x20, 0x01, 0x20, 0x01 }, image[..8]);
            Assert.Equal(0x09, image[288]);
            Assert.Equal(new byte[] { 0x0B, 0, 0, 0, 0x20, 0x00 }, image[608..614]);
            Assert.Equal(new byte[] { 0x57, 0x66, 0x65, 0x89 }, image[^4..]);
            // The trailer bytes read little-endian are the job checksum 0x89656657.
            Assert.Equal("0x89656657", _algo.CalculateJobChecksum());
        }
    }
}
