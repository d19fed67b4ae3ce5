/*
 * Draws frames with Direct3D into a per-renderer swap chain, presents them to a Windows Forms
 * control, and can copy each drawn frame into an AVI video stream. Every renderer shares one
 * static device and its present parameters. The first constructor creates the device, and a
 * reference count lowered in Dispose frees it when the count falls to zero. Render creates each
 * renderer's swap chain, back buffer and depth-stencil surface lazily, and ReleaseSurfaces drops
 * them, so after ResizeTarget the next Render rebuilds them at the new size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Rendering;
using Graphics;
using System.Runtime.InteropServices;
using Geometry;
using App.Capture;
using Core;

// 画面の描画を行う
namespace Graphics
{
	internal class D3DRenderer : IDisposable
	{
		// 画像の入出力
		private Microsoft.DirectX.Direct3D.Surface depthStencil;
		private Microsoft.DirectX.Direct3D.Surface backBuffer;
		// Direct3D デバイス
		private static Microsoft.DirectX.Direct3D.Device device = null;
		/// <summary>
		/// Filled by CreateDevice, copied for each swap chain, and reused when RecoverDevice resets
		/// the device.
		/// </summary>
		private static Microsoft.DirectX.Direct3D.PresentParameters presentParameters = new Microsoft.DirectX.Direct3D.PresentParameters();
		private Microsoft.DirectX.Direct3D.SwapChain swapChain;
		/// <summary>
		/// Counts live renderers; the shared device is disposed only when this drops to zero.
		/// </summary>
		private static int referenceCount = 0;
		// フォーム
		private System.Windows.Forms.Control target;
		/// <summary>
		/// Raster-operation code passed to StretchBlt.
		/// </summary>
		private const int SrcCopy = 13369376;
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		public static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int rop);
		/// <summary>
		/// Direct3Dデバイスを作成する
		/// </summary>
		/// <param name="control">描画先のコントロール</param>
		/// <returns>作成したデバイス</returns>
		private static Microsoft.DirectX.Direct3D.Device CreateDevice(System.Windows.Forms.Control control) {
			// pp is the shared object itself, so these settings persist for later swap chains and
			// resets.
			Microsoft.DirectX.Direct3D.PresentParameters pp = presentParameters;
			pp.Windowed = true;
			pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.LockableBackBuffer;
			pp.BackBufferCount = 1;
			// In windowed mode an unknown back-buffer format takes the current display format.
			pp.BackBufferFormat = Microsoft.DirectX.Direct3D.Format.Unknown;
			pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
			pp.EnableAutoDepthStencil = true;
			pp.AutoDepthStencilFormat = Microsoft.DirectX.Direct3D.DepthFormat.D16;
			pp.PresentationInterval = Microsoft.DirectX.Direct3D.PresentInterval.One;
			// Tried in order; the first one that constructs without a DirectXException is kept in
			// the static device.
			DeviceSettings[] candidates = {
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Hardware, 
					Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing),
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Hardware, 
					Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing),
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Reference,
					Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing) };

			foreach (DeviceSettings settings in candidates)
			{
				try {
					device = new Microsoft.DirectX.Direct3D.Device(
						0, settings.DeviceType, control, settings.CreateFlags, pp);

				} catch (Microsoft.DirectX.DirectXException) {
					continue;
				}
				break;
			}
			// When all three fail, a message is shown and null is returned. The constructor
			// ignores the return value and relies on the static field.
			if (null == device)
			{
				// どうしようもないのでここで諦める
				System.Windows.Forms.MessageBox.Show(
					"デバイスの作成に失敗しました",					// エラー
					"エラー",											// エラー
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);		// エラー
				return null;
			}

			// Direct3Dデバイスの初期化
			device.Transform.Projection = Microsoft.DirectX.Matrix.OrthoOffCenterLH(
				0, control.ClientSize.Width, control.ClientSize.Height, 0, 0, 10);
			// With the projection above mapping x from 0 to width and y from 0 at the top to
			// height at the bottom, this view looking along +z makes vertex coordinates equal
			// client pixels.
			device.Transform.View = Microsoft.DirectX.Matrix.LookAtLH(
				new Microsoft.DirectX.Vector3(0, 0, 0),
				new Microsoft.DirectX.Vector3(0, 0, 1),	// zが前
				new Microsoft.DirectX.Vector3(0, 1, 0));	// y上向き

			// Lighting is off after creation; Render turns it on again for each frame.
			device.RenderState.Lighting = false;

			// サイズ変更中に描画しない
			device.DeviceResizing += new System.ComponentModel.CancelEventHandler(OnDeviceResizing);

			return device;
		}
		/// <summary>
		/// デバイスのリサイズを許可するかどうか
		/// </summary>
		private static void OnDeviceResizing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Automatic resizing is always cancelled; size changes go through ResizeTarget, which
			// rebuilds this renderer's surfaces instead.
			e.Cancel = true;
		}
		/// <summary>
		/// デバイスを復元する
		/// </summary>
		private static void RecoverDevice() {
			Microsoft.DirectX.Direct3D.Device current = device;
			int result;

			// A device that reports itself usable is left as it is.
			if (!current.CheckCooperativeLevel(out result))
			{
				switch ((Microsoft.DirectX.Direct3D.ResultCode)result)
				{
					case Microsoft.DirectX.Direct3D.ResultCode.DeviceLost:
						break;

					case Microsoft.DirectX.Direct3D.ResultCode.DeviceNotReset:
						// デバイスをリセットする
						current.Reset(presentParameters);
						return;

					// それ以外は何もしない
					default:
						return;
				}
				// デバイスがリセットされるまで待つ
				System.Threading.Thread.Sleep(20);
			}
		}
		public Microsoft.DirectX.Direct3D.Device GraphicsDevice {
			get { return device; }
		}
		// コンストラクタ
		public D3DRenderer(System.Windows.Forms.Control control) {
			// Only the first renderer creates the device, on its control; later renderers share
			// it.
			if (null == device) {
				CreateDevice(control);
			}
			referenceCount ++;
			target = control;
		}
		/// <summary>
		/// クライアント矩形を再設定する
		/// </summary>
		/// <param name="size">新しいクライアント矩形の情報</param>
		internal void ResizeTarget(System.Drawing.Size size) {
			// Releasing first makes the next Render create the swap chain and depth surface at the
			// new size. Example: 640×480 maps x from 0 to 640 and y from 0 to 480.
			ReleaseSurfaces();

			target.ClientSize = size;
			device.Transform.Projection = Microsoft.DirectX.Matrix.OrthoOffCenterLH(
				0, size.Width, size.Height, 0, 0, 10);
		}
		/// <summary>
		/// リソースを破棄する
		/// </summary>
		internal void ReleaseSurfaces() {
			// Setting each field to null is what lets Render recreate it.
			if (backBuffer != null) {
				backBuffer.Dispose();
				backBuffer = null;
			}
			if (swapChain != null) {
				swapChain.Dispose();
				swapChain = null;
			}
			if (depthStencil != null) {
				depthStencil.Dispose();
				depthStencil = null;
			}
		}
		internal delegate void RenderCallback();
		/// <summary>
		/// 画像を描画する
		/// </summary>
		/// <param name="backColor">背景の色</param>
		/// <param name="writer">描画するスレッド情報</param>
		/// <param name="draw">描画されるもの</param>
		internal void Render(int backColor, AviWriter writer, RenderCallback draw) {
			Microsoft.DirectX.Direct3D.Device current = device;
			
			/*既存というデバイスを使用*/
			if (swapChain == null) {
				// A copy of the shared parameters sized to this control's client area, so each
				// renderer's back buffer matches its own control.
				Microsoft.DirectX.Direct3D.PresentParameters chainParameters = new Microsoft.DirectX.Direct3D.PresentParameters(presentParameters);
				chainParameters.BackBufferWidth = target.ClientSize.Width;
				chainParameters.BackBufferHeight = target.ClientSize.Height;
				swapChain = new Microsoft.DirectX.Direct3D.SwapChain(current, chainParameters);
			}
			if (backBuffer == null) {
				backBuffer = swapChain.GetBackBuffer(0, Microsoft.DirectX.Direct3D.BackBufferType.Mono);
			}
			if (depthStencil == null) {
				depthStencil = current.CreateDepthStencilSurface(
					target.ClientSize.Width,
					target.ClientSize.Height,
					current.PresentationParameters.AutoDepthStencilFormat,
					Microsoft.DirectX.Direct3D.MultiSampleType.None,
					0,
					false);
			}
			/*
			 * DepthStencilSurfaceを変更
			 * ここでdepthStencilとdepthを関連付ける
			 */
			current.DepthStencilSurface = depthStencil;
			// The device's previous target is kept so that it can be restored after presenting.
			Microsoft.DirectX.Direct3D.Surface previousTarget = current.GetRenderTarget(0);
			/*
			 * RenderTargetを変更
			 * 成果物がbackBufferにレンダリング
			 */
			current.SetRenderTarget(0, backBuffer);

			// クリア
			current.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer,
				System.Drawing.Color.FromArgb(backColor), 1.0f, 0);
			// The following states are set on every frame.
			current.BeginScene();

			// なんか設定してるみたい
			Microsoft.DirectX.Direct3D.RenderStateManager states = current.RenderState;
			// Blending takes source alpha over inverse source alpha. Example: a pixel with alpha
			// 128 mixes about half the drawn colour with half of what is already there.
			states.Lighting = true;
			states.AlphaBlendEnable = true;
			states.AlphaBlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
			states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
			states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.InvSourceAlpha;
			states.CullMode = Microsoft.DirectX.Direct3D.Cull.None;
			states.SpecularEnable = false;
			states.AmbientMaterialSource = Microsoft.DirectX.Direct3D.ColorSource.Color1;
			states.DiffuseMaterialSource = Microsoft.DirectX.Direct3D.ColorSource.Color1;
			states.EmissiveMaterialSource = Microsoft.DirectX.Direct3D.ColorSource.Material;
			states.ColorVertex = false;
			states.Ambient = Color.FromArgb(255, 255, 255, 255);
			// Texture colour is multiplied by the diffuse colour and sampled with linear
			// filtering.
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorOperation, (int)Microsoft.DirectX.Direct3D.TextureOperation.Modulate);
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorArgument1, (int)Microsoft.DirectX.Direct3D.TextureArgument.TextureColor);
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorArgument2, (int)Microsoft.DirectX.Direct3D.TextureArgument.Diffuse);
			current.SetSamplerState(0, Microsoft.DirectX.Direct3D.SamplerStageStates.MinFilter, (int)Microsoft.DirectX.Direct3D.TextureFilter.Linear);
			current.SetSamplerState(0, Microsoft.DirectX.Direct3D.SamplerStageStates.MagFilter, (int)Microsoft.DirectX.Direct3D.TextureFilter.Linear);
			current.TextureState[0].TextureTransform = Microsoft.DirectX.Direct3D.TextureTransform.Count2;
			current.TextureState[0].TextureCoordinateIndex = 0;

			// With every light off and a white ambient, lighting contributes only the ambient
			// term.
			foreach (Microsoft.DirectX.Direct3D.Light light in current.Lights) {
				light.Enabled = false;
			}

			/*      描画     */
			draw();
			// 下絵の更新
			if (writer != null && writer.VideoStream != null) {
				// render target は backBuffer にセットしています
				System.Drawing.Graphics surfaceGraphics = backBuffer.GetGraphics();
				// The destination starts at frame.Height with a negative height, so the copy is
				// flipped vertically. Example: for a 320×240 frame, source row 0 lands at the
				// bottom. Only the frame-sized top-left part of the surface is taken.
				Bitmap frame = writer.VideoStream.Bitmap;
				System.Drawing.Graphics frameGraphics = System.Drawing.Graphics.FromImage(frame);
				IntPtr surfaceDc = surfaceGraphics.GetHdc();
				IntPtr frameDc = frameGraphics.GetHdc();
				StretchBlt(frameDc, 0, frame.Height, frame.Width, -frame.Height, surfaceDc, 0, 0, frame.Width, frame.Height, SrcCopy);
				frameGraphics.ReleaseHdc(frameDc);
				surfaceGraphics.ReleaseHdc(surfaceDc);
				backBuffer.ReleaseGraphics();
				surfaceGraphics.Dispose();
				frameGraphics.Dispose();
				// The frame is added only once the device contexts are released, because the copied
				// pixels reach the bitmap on release and the bitmap is in use until then.
				writer.VideoStream.WriteFrame();
			}
			
			// The scene ends only after the capture, while the back buffer still holds this frame.
			current.EndScene();
			
			// A lost device skips this frame's presentation and tries to recover.
			try {
				swapChain.Present(target);
			} catch (Microsoft.DirectX.Direct3D.DeviceLostException) {
				RecoverDevice();
			}
			// Restores the target saved before drawing and disposes the reference that
			// GetRenderTarget returned.
			current.SetRenderTarget(0, previousTarget);
			previousTarget.Dispose();
		}
		/// <summary>
		/// The surfaces are always released; the device is disposed only by the last renderer.
		/// </summary>
		public void Dispose() {
			ReleaseSurfaces();
			referenceCount --;
			if (referenceCount <= 0 && device != null) {
				device.Dispose();
				device = null;
			}
		}
	}
}
