/*
 * Holds an immutable pair: a Direct3D device type and the flags used to create it.
 */
using Microsoft.DirectX.Direct3D;

namespace Graphics {
	internal struct DeviceSettings {
		public readonly DeviceType DeviceType;
		public readonly CreateFlags CreateFlags;
		public DeviceSettings( DeviceType preferredDevice, CreateFlags preferredFlags ) {
			this.DeviceType = preferredDevice;
			this.CreateFlags = preferredFlags;
		}
	}
}
