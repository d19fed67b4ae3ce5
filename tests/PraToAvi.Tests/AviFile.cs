/*
 * Loads an AVI file fully into memory and walks its RIFF chunks so tests can check what was
 * recorded. The constructor checks the RIFF and AVI header, then Read goes through the body and
 * calls itself for each LIST. Along the way it keeps the main header's width and height and adds
 * one Stream per strh chunk. Each strf chunk becomes the format of the most recent Stream, each
 * data chunk is filed under the stream its id names, and the idx1 chunk gives the number of index
 * entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PraToAvi.Tests
{
    /// <summary>Reads back what the tests check of a RIFF AVI: the stream headers and formats, the data chunks and the index.</summary>
    internal class AviFile
    {
        public class Stream
        {
            public string Type;
            public uint Scale, Rate, Length, SampleSize;
            public byte[] Format;
            public List<byte[]> Chunks = new List<byte[]>();
        }

        public readonly List<Stream> Streams = new List<Stream>();
        public int Width, Height, IndexEntries;

        public AviFile(string path)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(File.ReadAllBytes(path)));
            Expect(r, "RIFF"); uint size = r.ReadUInt32(); Expect(r, "AVI ");
            // The RIFF size counts the four bytes of "AVI " that were just read, so they are
            // subtracted to find where the body ends.
            Read(r, r.BaseStream.Position + size - 4);
        }

        private static void Expect(BinaryReader r, string id)
        {
            string got = Encoding.ASCII.GetString(r.ReadBytes(4));
            if (got != id) throw new InvalidDataException("expected " + id + ", found " + got);
        }

        private void Read(BinaryReader r, long end)
        {
            while (r.BaseStream.Position < end)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                uint size = r.ReadUInt32();
                // RIFF pads a chunk with an odd size to an even length, and the next position is
                // computed before any reading, so whatever part of a chunk is not parsed gets
                // skipped. For example, a 5-byte chunk advances by 6.
                long next = r.BaseStream.Position + size + (size & 1);
                // A LIST's size includes its 4-byte list type, which is skipped; the recursion
                // then reads the nested chunks up to the end of the list.
                if (id == "LIST") { r.ReadBytes(4); Read(r, r.BaseStream.Position + size - 4); }
                else if (id == "avih") { r.ReadBytes(32); Width = r.ReadInt32(); Height = r.ReadInt32(); }
                else if (id == "strh")
                {
                    Stream s = new Stream { Type = Encoding.ASCII.GetString(r.ReadBytes(4)) };
                    // The 16 skipped bytes are fccHandler, dwFlags, priority and language, and
                    // dwInitialFrames. Further on, dwStart and then dwSuggestedBufferSize plus
                    // dwQuality are skipped, so the fields read are scale, rate, length and sample
                    // size.
                    r.ReadBytes(16); s.Scale = r.ReadUInt32(); s.Rate = r.ReadUInt32();
                    r.ReadBytes(4); s.Length = r.ReadUInt32(); r.ReadBytes(8); s.SampleSize = r.ReadUInt32();
                    Streams.Add(s);
                }
                else if (id == "strf") Streams[Streams.Count - 1].Format = r.ReadBytes((int)size);
                else if (id == "idx1") IndexEntries = (int)size / 16;
                else if (id.EndsWith("db") || id.EndsWith("wb")) Streams[int.Parse(id.Substring(0, 2))].Chunks.Add(r.ReadBytes((int)size));
                r.BaseStream.Position = next;
            }
        }
    }
}
