/*
 * Reads little-endian values from a file or a byte array through one BinaryReader, which Open
 * creates and Close releases and clears. Open must run before any read, and a second Open replaces
 * the reader without closing the earlier one. Floats reuse the 32-bit integer read, strings reuse
 * the 16-bit read for their length, and Read<T> picks one of the three integer widths from the
 * enum's largest value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Core
{
	public class BinaryDataReader : IValueReader
	{
		private BinaryReader binaryReader;
		internal BinaryReader Reader
		{
			get { return binaryReader; }
			private set { binaryReader = value; }
		}

		public void Open(string file)
		{
			this.Reader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
		}
		public void Open(byte[] data)
		{
			this.Reader = new BinaryReader(new MemoryStream(data));
		}
		public void Close()
		{
			if (this.Reader != null)
			{
				this.Reader.Close();
				this.Reader = null;
			}
		}

		public bool ReadBool()
		{
			return this.Reader.ReadByte() == 1;
		}

		public byte ReadByte()
		{
			return this.Reader.ReadByte();
		}

		public short ReadShort()
		{
			// Bytes arrive low first, so 0x34 then 0x12 gives 0x1234. The short cast wraps sums
			// above 32767, so 0xFF, 0xFF gives -1.
			ushort low = this.Reader.ReadByte();
			ushort high = this.Reader.ReadByte();
			high *= (256);
			return (short)(low + high);
		}

		public int ReadInt()
		{
			// Four bytes, lowest first, are summed as unsigned and then cast, so 0xFF four times
			// gives -1.
			uint low = (uint)this.Reader.ReadByte();
			uint mid = (uint)this.Reader.ReadByte() * (256);
			uint hi = (uint)this.Reader.ReadByte() * (256) * (256);
			uint hihi = (uint)this.Reader.ReadByte() * (256) * (256) * (256);
			return (int)(low + mid + hi + hihi);
		}

		public float ReadFloat()
		{
			// Both fields share offset 0, so the integer's bits are read back unchanged as an IEEE
			// single-precision float.
			IntFloatOverlay b = new IntFloatOverlay();
			b.FloatValue = 0;

			b.IntValue = ReadInt();
			return b.FloatValue;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct IntFloatOverlay
		{
			[FieldOffset(0)]
			public int IntValue;
			[FieldOffset(0)]
			public float FloatValue;
		};

		public string ReadString()
		{
			int size = this.ReadShort();
			// A zero or negative length returns at once, without reading the encoding byte or any
			// text bytes.
			if (size <= 0)
			{
				return string.Empty;
			}

			// The encoding byte follows the length, and the length counts bytes, not characters:
			// six Unicode (UTF-16) bytes give three characters.
			TextEncodingKind type = (TextEncodingKind)this.ReadByte();
			byte[] ar = this.Reader.ReadBytes(size);

			System.Text.Encoding enc = null;

			switch (type)
			{
				case TextEncodingKind.Unicode:
					enc = System.Text.Encoding.Unicode;
					break;
				case TextEncodingKind.ShiftJis:
					enc = System.Text.Encoding.GetEncoding("Shift_JIS");
					break;
			}

			return enc.GetString(ar, 0, ar.Length);
		}

		public T Read<T>() where T : struct
		{
			// ConditionType's largest value is 15, so it takes one byte. An enum whose largest
			// value is 300 takes two bytes, and one above 32767 takes four.
			int size = ReaderExtensions.MaxEnumValue<T>();
			if (size <= 255)
			{
				return (T)Enum.ToObject(typeof(T), this.ReadByte());
			}
			else if (size <= 32767)
			{
				return (T)Enum.ToObject(typeof(T), this.ReadShort());
			}
			else
			{
				return (T)Enum.ToObject(typeof(T), this.ReadInt());
			}
		}
	}
}
