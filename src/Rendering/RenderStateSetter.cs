/*
 * Sets the shared device's alpha-test, depth and blend states from three properties. Apply picks
 * depth and alpha-test settings by AlphaTestMode and, in every mode but On, calls ApplyBlend to
 * set blending by BlendStage. States that a case does not touch keep whatever the device held
 * before, so results depend on earlier calls.
 */
using Core;

namespace Rendering
{
	/// <summary>
	/// Direct3Dの描画設定を追加で設定する
	/// </summary>
	internal class RenderStateSetter : IBufferSettings {
		int alphaReference;
		ChannelMode alphaTestMode;
		SampleFormat blendStage;
		
		public int AlphaReference {
			get { return alphaReference; }
			set { alphaReference = value; }
		}
		public ChannelMode AlphaTestMode {
			get { return alphaTestMode; }
			set { alphaTestMode = value; }
		}
		public SampleFormat BlendStage {
			get { return blendStage; }
			set { blendStage = value; }
		}

		public RenderStateSetter() {
			// With the default of 255, On mode sets ReferenceAlpha to 0, so any pixel with alpha
			// above 0 passes.
			AlphaReference = 255;
		}
		/// <summary>
		/// 描画属性を反映させる
		/// </summary>
		public void Apply() {
			Microsoft.DirectX.Direct3D.RenderStateManager states = RenderingPlatform.Direct3DDevice.RenderState;
			switch (AlphaTestMode) {
				// Colour stays as it was (source times zero plus destination times one), while
				// depth is written for every pixel that passes the alpha test, since the depth
				// compare is Always.
				case ChannelMode.On:
					states.AlphaTestEnable = true;
					states.AlphaFunction = Microsoft.DirectX.Direct3D.Compare.Greater;
					// AlphaReference 200 gives ReferenceAlpha 55, so pixels with alpha above 55
					// pass.
					states.ReferenceAlpha = 255 - AlphaReference;
					states.AlphaBlendEnable = true;
					states.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.Zero;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.One;
					states.ZBufferEnable = true;
					states.ZBufferWriteEnable = true;
					states.ZBufferFunction = Microsoft.DirectX.Direct3D.Compare.Always;
					break;
				case ChannelMode.ReadOnly:
					states.AlphaTestEnable = false;
					states.ZBufferEnable = true;
					states.ZBufferWriteEnable = false;
					states.ZBufferFunction = Microsoft.DirectX.Direct3D.Compare.GreaterEqual;
					ApplyBlend();
					break;
				case ChannelMode.Off:
					states.ZBufferEnable = false;
					states.AlphaTestEnable = false;
					ApplyBlend();
					break;
				// Any other mode leaves the alpha-test and depth states as they were.
				default:
					ApplyBlend();
					break;
			}
		}
		private void ApplyBlend() {
			Microsoft.DirectX.Direct3D.RenderStateManager states = RenderingPlatform.Direct3DDevice.RenderState;
			// A BlendStage with no case here changes no blend state.
			switch (BlendStage) {
				case SampleFormat.Additive:
					states.AlphaBlendEnable = true;
					states.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.One;
					break;
				case SampleFormat.Opaque:
					states.AlphaBlendEnable = false;
					break;
				case SampleFormat.Normal:
					states.AlphaBlendEnable = true;
					states.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.InvSourceAlpha;
					break;
				case SampleFormat.Invert:
					states.AlphaBlendEnable = true;
					states.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
					// The result is source times one minus destination colour, so a white source
					// inverts what is already drawn.
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.InvDestinationColor;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.Zero;
					break;
			}
		}
	}
}
