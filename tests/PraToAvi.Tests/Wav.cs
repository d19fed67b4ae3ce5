using System.IO;

namespace PraToAvi.Tests
{
    /// <summary>Writes a RIFF WAVE PCM file.</summary>
    internal static class Wav
    {
        public static byte[] Pcm16(int rate, int channels, short[] samples)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(0x46464952); w.Write(36 + samples.Length * 2); w.Write(0x45564157);
            w.Write(0x20746d66); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(rate); w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write(0x61746164); w.Write(samples.Length * 2);
            foreach (short s in samples) w.Write(s);
            return stream.ToArray();
        }
    }
}
