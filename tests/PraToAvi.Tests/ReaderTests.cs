/*
 * Tests BinaryDataReader and Project.Load on bytes built by PraWriter or read from a file on disk.
 * Open turns a PraWriter's bytes into an open reader. The tests cover string encodings, booleans,
 * enum widths, reading a file that another handle holds open, an unknown key type, and a bad magic
 * number.
 */
using System.IO;
using Core;
using Xunit;

namespace PraToAvi.Tests
{
    public class ReaderTests
    {
        internal static BinaryDataReader Open(PraWriter bytes)
        {
            BinaryDataReader reader = new BinaryDataReader();
            reader.Open(bytes.Bytes);
            return reader;
        }

        [Fact]
        public void StringsAreReadInBothEncodingsAndAnEmptyOneHasNoEncodingByte()
        {
            // The trailing byte 7 shows that the empty string used only its two length bytes and
            // had no encoding byte.
            BinaryDataReader reader = Open(new PraWriter().Str("ラン").Str("歩く", TextEncodingKind.ShiftJis).Str("").U8(7));
            Assert.Equal("ラン", reader.ReadString());
            Assert.Equal("歩く", reader.ReadString());
            Assert.Equal("", reader.ReadString());
            Assert.Equal(7, reader.ReadByte());
        }

        [Fact]
        public void OnlyTheByteOneIsTrue()
        {
            // Only 1 is true: the byte 2 reads as false.
            BinaryDataReader reader = Open(new PraWriter().U8(1).U8(0).U8(2));
            Assert.True(reader.ReadBool());
            Assert.False(reader.ReadBool());
            Assert.False(reader.ReadBool());
        }

        [Fact]
        public void AnEnumTakesTheWidthOfItsLargestValue()
        {
            // The three enums are written 1, 2 and 4 bytes wide. The final 9 shows that each read
            // took exactly its width.
            BinaryDataReader reader = Open(new PraWriter().U8((int)EffectType.Emitter).I16((int)ResultCode.Timeout).I32((int)ChannelFlags.Bit30).U8(9));
            Assert.Equal(EffectType.Emitter, reader.Read<EffectType>());
            Assert.Equal(ResultCode.Timeout, reader.Read<ResultCode>());
            Assert.Equal(ChannelFlags.Bit30, reader.Read<ChannelFlags>());
            Assert.Equal(9, reader.ReadByte());
        }

        [Fact]
        public void AFileAnotherReaderHoldsOpenIsReadWithoutAskingToWrite()
        {
            string path = LoadTests.WriteProject(Path.Combine(Path.GetTempPath(), "pra-load"));
            // Another handle holds the file open for reading and only shares read access, so
            // opening it for writing would fail.
            using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryDataReader reader = new BinaryDataReader();
                reader.Open(path);
                Assert.Equal(FileFormat.HeaderMagic, reader.ReadInt());
                reader.Close();
            }
        }

        [Fact]
        public void AKeyOfATypeWithNoValueClassIsBadData()
        {
            // Asking the factory for a key of type Stream, which has no value class, throws
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => NodeFactory.Instance.Create(EffectType.Stream));
        }

        [Fact]
        public void AWrongMagicLeavesTheProjectEmpty()
        {
            PraWriter bytes = new PraWriter().Start(64, 48, 40).I16(0).I16(0).I16(1).I16(0).Str("walk");
            byte[] data = bytes.Bytes;
            // Flipping the lowest bit of the first byte spoils the magic number and leaves the
            // rest of the valid project intact.
            data[0] ^= 1;
            Project project = new Project("bad");
            BinaryDataReader reader = new BinaryDataReader();
            reader.Open(data);
            project.Load(reader);
            // A project whose magic does not match loads no instruments.
            Assert.Equal(0, project.Instruments.Count);
        }
    }
}
