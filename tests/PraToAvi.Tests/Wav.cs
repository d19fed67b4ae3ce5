/*
 * Builds a minimal PCM WAVE file in memory: a RIFF header, a 16-byte format chunk and one data
 * chunk.
 */
using System.IO;

namespace PraToAvi.Tests
{
    /// <summary>Writes a RIFF WAVE PCM file.</summary>
    internal static class Wav
    {
        public static byte[] Pcm16(int rate, int channels, short[] samples)
        {
            byte[] data = new byte[samples.Length * 2];
            System.Buffer.BlockCopy(samples, 0, data, 0, data.Length);
            return Pcm(rate, channels, 16, data);
        }

        public static byte[] Pcm(int rate, int channels, int bits, byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // Bytes per sample frame, e.g. 2 channels of 16 bits give 4. The byte rate written
            // below is rate times this.
            int block = channels * bits / 8;
            // The RIFF size of 36 + data length counts the form type (4), the format chunk (24)
            // and the data chunk's header (8).
            w.Write(0x46464952); w.Write(36 + data.Length); w.Write(0x45564157);
            w.Write(0x20746d66); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(rate); w.Write(rate * block); w.Write((short)block); w.Write((short)bits);
            w.Write(0x61746164); w.Write(data.Length);
            w.Write(data);
            return stream.ToArray();
        }
    }
}
