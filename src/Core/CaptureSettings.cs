/*
 * Holds capture and playback options, which are set to fixed defaults on construction and
 * overwritten field by field by ReadFrom.
 */
using Geometry;

namespace Core
{
	public class CaptureSettings
	{
		internal CaptureSettings()
		{
			ResetDefaults();

		}

		internal void ResetDefaults()
		{
			Layer = 0;
			// Defaults are opaque black, a 200x200 frame and 100 for FrameDuration.
			BackColor = new Color32(0x00, 0x00, 0x00, 0xff);
			FrameSize = new Vector2(200, 200);
			FrameDuration = 100;
			ScaleMode = ResourceKind.NearestNeighbor;

			ShowFrame = true;
			Loop = false;
			Muted = false;
			Enabled = true;
			Paused = false;

			StartAction = TextEncodingKind.None;
			EndAction = TextEncodingKind.LightEffect_1;

		}

		public void ReadFrom(IValueReader reader)
		{
			// Values are read in stream order, which differs from the property order, and
			// reordering any read shifts every later field. Defaults are not reset first, but
			// every property is assigned.
			BackColor = ReaderExtensions.ReadColor(reader);
			FrameSize = ReaderExtensions.ReadVector2(reader);
			Layer = reader.ReadInt();
			FrameDuration = reader.ReadFloat();
			ScaleMode = reader.Read<ResourceKind>();
			// Each flag is one ReadBool call, read in this exact sequence after ScaleMode.
			ShowFrame = reader.ReadBool();
			Loop = reader.ReadBool();
			Muted = reader.ReadBool();
			Enabled = reader.ReadBool();
			Paused = reader.ReadBool();
			StartAction = reader.Read<TextEncodingKind>();
			EndAction = reader.Read<TextEncodingKind>();
		}


		public Color32 BackColor { get; set; }

		public int Layer { get; set; }
		public Vector2 FrameSize { get; set; }
		public float FrameDuration { get; set; }
		public ResourceKind ScaleMode { get; set; }
		public bool ShowFrame { get; set; }
		public bool Paused { get; set; }
		public bool Loop { get; set; }
		public bool Muted { get; set; }
		public bool Enabled { get; set; }
		public TextEncodingKind StartAction { get; set; }
		public TextEncodingKind EndAction { get; set; }

	}
}
