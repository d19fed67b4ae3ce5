/*
 * Holds a 24-bit RGB bitmap that callers draw into and writes its pixels as uncompressed frames of
 * a video stream on the file handle. The constructor reads the bitmap's row stride once and sizes
 * the stream format and header from it. WriteHeader sets the bitmap format, and each WriteFrame
 * appends the current bitmap contents at the next frame index.
 */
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

			var data = Bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			// Rows are padded to four bytes, so a 101-pixel-wide image has stride 304 rather than
			// 303; every size below uses this stride.
			Stride = (uint)data.Stride;
			Bitmap.UnlockBits(data);

			Rate = rate;

			var info = new StreamFormat();
			info.Initialize();
			info.Type = FourCC.StreamVideo;
			info.Handler = FourCC.VideoHandler;
			// Scale 1 makes Rate the number of frames per second.
			info.Scale = 1;
			info.Rate = rate;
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

		public uint Rate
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
			var bitmapHeader = new BitmapInfoHeader();

			// 40 is the size of BITMAPINFOHEADER; BitCount 24 with Compression 0 means
			// uncompressed RGB.
			bitmapHeader.Size = 40;
			bitmapHeader.Width = Width;
			bitmapHeader.Height = Height;
			bitmapHeader.Planes = 1;
			bitmapHeader.BitCount = 24;
			bitmapHeader.Compression = 0;
			bitmapHeader.SizeImage = Stride*(uint)Height;
			bitmapHeader.XPelsPerMeter = 0;
			bitmapHeader.YPelsPerMeter = 0;
			bitmapHeader.ColorsUsed = 0;
			bitmapHeader.ColorsImportant = 0;

			var bitmapHeaderSize = Marshal.SizeOf(bitmapHeader);

			_writeStream.SetFormat(0, ref bitmapHeader, bitmapHeaderSize);
		}

		public virtual void WriteFrame()
		{
			var data = Bitmap.LockBits(new Rectangle(new Point(), Bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			// Writes exactly one frame of Stride*Height bytes, computed in long before narrowing
			// to int.
			_writeStream.Write(_frameIndex, 1, data.Scan0, (int)((long)Stride*Bitmap.Height), 0, 0, 0);

			Bitmap.UnlockBits(data);

			_frameIndex++;
		}

		/// <summary>
		/// Stream is set to null and the bitmap is disposed, so the recorder cannot be used
		/// afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			Stream.Dispose();
			Stream = null;
			Bitmap.Dispose();
		}

	}
}
