// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX.DirectSound: a sound device that
// plays nothing; WaveFormat carries the fields read from a WAV file.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Normal = 1, Priority = 2 }
    public enum WaveFormatTag : short { Pcm = 1 }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlign;
        public short BitsPerSample;
    }

    public class Device
    {
        public Device(Guid device) { }
        public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }
    }

    public class Buffer { }

    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public class Notify
    {
        public Notify(Buffer buffer) { }
        public void SetNotificationPositions(BufferPositionNotify[] positions) { }
    }
}
