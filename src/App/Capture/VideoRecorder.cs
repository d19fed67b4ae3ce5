using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace App.Capture
{
	internal class VideoRecorder
	{
		public VideoRecorder(int fileHandle, int width, int height, uint rate)
		{
			Bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

			// Locks once only to learn the row stride, which GDI+ pads to a multiple of 4 bytes.
			var data = Bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			Stride = (uint)data.Stride;
			Bitmap.UnlockBits(data);

			DataSize = rate;

			var info = new StreamFormat();
			info.Initialize();
			info.Type = FourCC.StreamVideo;
			info.Handler = FourCC.VideoHandler;
			info.Scale = 1;
			info.Rate = rate;
			// Buffer size uses padded stride, e.g. width 201 gives 603 bytes rounded up to stride
			// 604.
			info.SuggestedBufferSize = (uint)height*Stride;
			info.Quality = uint.MaxValue;
			info.FrameBottom = (uint)height;
			info.FrameRight = (uint)width;
			info.Name = "ビデオストリーム";

			Stream = new MediaStream(fileHandle, ref info);
		}

		public MediaStream Stream
		{
			get;
			private set;
		}

		public Bitmap Bitmap
		{
			get;
			private set;
		}

		public uint Stride
		{
			get;
			private set;
		}

		public uint DataSize
		{
			get;
			private set;
		}

		public int Width
		{
			get
			{
				return Bitmap.Width;
			}
		}

		public int Height
		{
			get
			{
				return Bitmap.Height;
			}
		}

		private int _frameIndex;

		MediaStream _writeStream
		{
			get
			{
				if(write == null)
				{
					return Stream;
				}
				return write;
			}
		}

		public void SetStream(MediaStream stream)
		{
			write = stream;
		}

		MediaStream write;


		public void WriteHeader()
		{
			var bitmapHeader = new PackedRecord();

			bitmapHeader.Id = 40;
			bitmapHeader.X = Width;
			bitmapHeader.Y = Height;
			bitmapHeader.Left = 1;
			bitmapHeader.Top = 24;
			bitmapHeader.Right = 0;
			// Image size in bytes includes row padding: stride times height.
			bitmapHeader.Bottom = Stride*(uint)Height;
			bitmapHeader.Stride = 0;
			bitmapHeader.Pitch = 0;
			bitmapHeader.Size = 0;
			bitmapHeader.Checksum = 0;

			var bitmapHeaderSize = Marshal.SizeOf((object)bitmapHeader);

			_writeStream.SetFormat(0, ref bitmapHeader, bitmapHeaderSize);
		}

		public virtual void WriteFrame()
		{
			// The bitmap is locked for the whole write and unlocked before the index moves on.
			var data = Bitmap.LockBits(new Rectangle(new Point(), Bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			// Each frame occupies one index; the index advances only after a write, so frames stay
			// consecutive.
			_writeStream.Write(_frameIndex, 1, data.Scan0, (int)((long)Stride*Bitmap.Height), 0, 0, 0);

			Bitmap.UnlockBits(data);

			_frameIndex++;
		}

		public virtual void Dispose()
		{
			Stream.Dispose();
			Stream = null;
			Bitmap.Dispose();
		}

	}
}
