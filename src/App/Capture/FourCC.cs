namespace App.Capture
{
	/// <summary>
	/// Four-character codes of the AVI stream header, packed little-endian into a DWORD.
	/// </summary>
	internal static class FourCC
	{
		public const uint StreamVideo = 0x73646976;		// 'vids'
		public const uint StreamAudio = 0x73647561;		// 'auds'
		public const uint VideoHandler = 0x20424944;	// 'DIB ' : uncompressed frames
		public const uint AudioHandler = 0;
	}
}
