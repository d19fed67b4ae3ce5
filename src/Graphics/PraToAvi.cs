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
		private static Microsoft.DirectX.Direct3D.PresentParameters presentParameters = new Microsoft.DirectX.Direct3D.PresentParameters();
		private Microsoft.DirectX.Direct3D.SwapChain swapChain;
		private static int referenceCount = 0;
		// フォーム
		private System.Windows.Forms.Control target;
		private const int SrcCopy = 13369376;
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		public static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int rop);
		/// <summary>
		/// Direct3Dデバイスを作成する
		/// </summary>
		/// <param name="control">描画先のコントロール</param>
		/// <returns>作成したデバイス</returns>
		private static Microsoft.DirectX.Direct3D.Device CreateDevice(System.Windows.Forms.Control control) {
			Microsoft.DirectX.Direct3D.PresentParameters pp = presentParameters;
			pp.Windowed = true;
			pp.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.LockableBackBuffer;
			pp.BackBufferCount = 1;
			pp.BackBufferFormat = Microsoft.DirectX.Direct3D.Format.Unknown;
			pp.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
			pp.EnableAutoDepthStencil = true;
			pp.AutoDepthStencilFormat = Microsoft.DirectX.Direct3D.DepthFormat.D16;
			pp.PresentationInterval = Microsoft.DirectX.Direct3D.PresentInterval.One;
			DeviceSettings[] candidates = {
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Hardware, 
					Microsoft.DirectX.Direct3D.CreateFlags.HardwareVertexProcessing),
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Hardware, 
					Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing),
				new DeviceSettings(Microsoft.DirectX.Direct3D.DeviceType.Reference,
					Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing) };

			// Candidates are tried from fastest to slowest, ending with the reference device; the
			// first one that constructs wins.
			foreach (DeviceSettings settings in candidates)
			{
				try {
					device = new Microsoft.DirectX.Direct3D.Device(
						0, settings.DeviceType, control, settings.CreateFlags, pp);

				} catch (Microsoft.DirectX.DirectXException) {
					continue;
				}
				// Reached only when construction succeeded, so later candidates are skipped.
				break;
			}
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
			device.Transform.View = Microsoft.DirectX.Matrix.LookAtLH(
				new Microsoft.DirectX.Vector3(0, 0, 0),
				new Microsoft.DirectX.Vector3(0, 0, 1),	// zが前
				new Microsoft.DirectX.Vector3(0, 1, 0));	// y上向き

			device.RenderState.Lighting = false;

			// サイズ変更中に描画しない
			device.DeviceResizing += new System.ComponentModel.CancelEventHandler(OnDeviceResizing);

			return device;
		}
		/// <summary>
		/// デバイスのリサイズを許可するかどうか
		/// </summary>
		private static void OnDeviceResizing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Cancelling keeps the device from resetting itself when the window resizes;
			// ResizeTarget and the swap chain handle size changes instead.
			e.Cancel = true;
		}
		/// <summary>
		/// デバイスを復元する
		/// </summary>
		private static void RecoverDevice() {
			Microsoft.DirectX.Direct3D.Device current = device;
			int result;

			// A failed check means the device is lost or needs a reset; other result codes are
			// left alone.
			if (!current.CheckCooperativeLevel(out result))
			{
				switch ((Microsoft.DirectX.Direct3D.ResultCode)result)
				{
					case Microsoft.DirectX.Direct3D.ResultCode.DeviceLost:
						break;

					// Reset uses the shared present parameters, so all renderers sharing the
					// static device are affected.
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
			// The device is static and shared by all renderers; only the first constructor creates
			// it, and the reference count decides when it is disposed.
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
			// Surfaces are released first so Render rebuilds the swap chain and depth surface at
			// the new size.
			ReleaseSurfaces();

			target.ClientSize = size;
			device.Transform.Projection = Microsoft.DirectX.Matrix.OrthoOffCenterLH(
				0, size.Width, size.Height, 0, 0, 10);
		}
		/// <summary>
		/// リソースを破棄する
		/// </summary>
		internal void ReleaseSurfaces() {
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
			// The previous render target is saved and restored at the end so drawing to this swap
			// chain does not leave the shared device pointing at it.
			Microsoft.DirectX.Direct3D.Surface previousTarget = current.GetRenderTarget(0);
			/*
			 * RenderTargetを変更
			 * 成果物がbackBufferにレンダリング
			 */
			current.SetRenderTarget(0, backBuffer);

			// クリア
			current.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer,
				System.Drawing.Color.FromArgb(backColor), 1.0f, 0);
			current.BeginScene();

			// なんか設定してるみたい
			Microsoft.DirectX.Direct3D.RenderStateManager states = current.RenderState;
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
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorOperation, (int)Microsoft.DirectX.Direct3D.TextureOperation.Modulate);
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorArgument1, (int)Microsoft.DirectX.Direct3D.TextureArgument.TextureColor);
			current.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.ColorArgument2, (int)Microsoft.DirectX.Direct3D.TextureArgument.Diffuse);
			current.SetSamplerState(0, Microsoft.DirectX.Direct3D.SamplerStageStates.MinFilter, (int)Microsoft.DirectX.Direct3D.TextureFilter.Linear);
			current.SetSamplerState(0, Microsoft.DirectX.Direct3D.SamplerStageStates.MagFilter, (int)Microsoft.DirectX.Direct3D.TextureFilter.Linear);
			current.TextureState[0].TextureTransform = Microsoft.DirectX.Direct3D.TextureTransform.Count2;
			current.TextureState[0].TextureCoordinateIndex = 0;

			// Lighting is on but every light is off, so colour comes from the white ambient term
			// and the vertex colours.
			foreach (Microsoft.DirectX.Direct3D.Light light in current.Lights) {
				light.Enabled = false;
			}

			/*      描画     */
			draw();
			// 下絵の更新
			if (writer != null && writer.VideoStream != null) {
				// render target は backBuffer にセットしています
				System.Drawing.Graphics surfaceGraphics = backBuffer.GetGraphics();
				Bitmap frame = writer.VideoStream.Bitmap;
				System.Drawing.Graphics frameGraphics = System.Drawing.Graphics.FromImage(frame);
				IntPtr surfaceDc = surfaceGraphics.GetHdc();
				IntPtr frameDc = frameGraphics.GetHdc();
				// The destination height is negative and its origin is the bottom row, so the copy
				// flips the picture vertically while it goes into the video frame; source and
				// destination are the same size, so nothing is scaled.
				StretchBlt(frameDc, 0, frame.Height, frame.Width, -frame.Height, surfaceDc, 0, 0, frame.Width, frame.Height, 13369376);
				frameGraphics.ReleaseHdc(frameDc);
				surfaceGraphics.ReleaseHdc(surfaceDc);
				backBuffer.ReleaseGraphics();
				surfaceGraphics.Dispose();
				frameGraphics.Dispose();
				// The frame is added only once the device contexts are released, because the copied
				// pixels reach the bitmap on release and the bitmap is in use until then.
				writer.VideoStream.WriteFrame();
			}
			
			current.EndScene();
			
			try {
				// A lost device is only recovered here; the frame already written to the video is
				// unaffected.
				swapChain.Present(target);
			} catch (Microsoft.DirectX.Direct3D.DeviceLostException) {
				RecoverDevice();
			}
			current.SetRenderTarget(0, previousTarget);
			// The reference from GetRenderTarget is disposed after it is set back.
			previousTarget.Dispose();
		}
		public void Dispose() {
			ReleaseSurfaces();
			referenceCount --;
			// The shared device is disposed when the last renderer goes away.
			if (referenceCount <= 0 && device != null) {
				device.Dispose();
				device = null;
			}
		}
	}
}

namespace Rendering
{
	internal class AudioMixer
	{
		private int position;
		private List<AudioPlayer> channels = new List<AudioPlayer>();
		public AudioPlayer AddChannel() {
			AudioPlayer channel = new AudioPlayer();
			channels.Add(channel);
			return channel;
		}
		// 出力するデータ
		private byte[] buffer = new byte[4096];
		// 音声の出力先
		private AudioRecorder output;
		public AudioRecorder OutputSink {
			get { return output; }
			set { output = value;}
		}

		public AudioMixer() {
			OutputSink = null;
			position = 0;
		}
		public void Mix(int milliseconds) {
			if (OutputSink == null)
				return;

			// Sample count for the span, e.g. 40 ms at 44100 Hz gives 1764 stereo samples; integer
			// division drops any remainder, so short calls lose the fraction of a sample each
			// time.
			int count = milliseconds * OutputSink.SampleRate / 1000;
			for (int i = 0; i < count; i ++) {
				// 合成する
				long left = 0;
				long right = 0;
				// Every channel is pumped once per output sample, and the callback adds its left
				// and right 16-bit values into the long sums, so many loud channels can go far
				// past the 16-bit range before clamping.
				channels.ForEach(channel => channel.PumpBuffer(sample => {
					left += ByteCodec.ReadShort(sample, 0);
					right += ByteCodec.ReadShort(sample, 2);
				}));
				// Clamp to the 16-bit range so the sum saturates instead of wrapping when cast to
				// short.
				left = System.Math.Min(left, 32767);
				left = System.Math.Max(left, -32768);
				right = System.Math.Min(right, 32767);
				right = System.Math.Max(right, -32768);
				ByteCodec.WriteShort(buffer, position, (short)left);
				ByteCodec.WriteShort(buffer, position + 2, (short)right);
				// Four bytes per stereo sample: two for left, two for right; 4096 bytes hold 1024
				// samples.
				position += 4;
				// The buffer is written out only when full; whatever remains stays in position
				// until the next Mix or Flush.
				if (position >= buffer.Length) {
					OutputSink.WriteSamples(buffer, buffer.Length);
					position = 0;
				}
			}
		}
		public void Flush() {
			if (OutputSink != null) {
				// Writes only the bytes filled so far; with position at zero this writes a
				// zero-length block.
				OutputSink.WriteSamples(buffer, position);
			}
			// Reset even without a sink, so a later sink never receives stale data.
			position = 0;
		}
		public void ReleaseChannels() {
			channels.ForEach(channel => channel.Close());
			channels.Clear();
		}
	}
}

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
			AlphaReference = 255;
		}
		/// <summary>
		/// 描画属性を反映させる
		/// </summary>
		public void Apply() {
			Microsoft.DirectX.Direct3D.RenderStateManager states = RenderingPlatform.Direct3DDevice.RenderState;
			switch (AlphaTestMode) {
				case ChannelMode.On:
					states.AlphaTestEnable = true;
					states.AlphaFunction = Microsoft.DirectX.Direct3D.Compare.Greater;
					// The reference is inverted, so AlphaReference 255 gives 0 and passes every
					// pixel with any alpha.
					states.ReferenceAlpha = 255 - AlphaReference;
					states.AlphaBlendEnable = true;
					states.BlendOperation = Microsoft.DirectX.Direct3D.BlendOperation.Add;
					// Source factor zero and destination one draw nothing to colour, so this mode
					// only writes depth for pixels passing the alpha test.
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.Zero;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.One;
					states.ZBufferEnable = true;
					states.ZBufferWriteEnable = true;
					// Depth always passes here, so the mask writes regardless of what was drawn
					// before.
					states.ZBufferFunction = Microsoft.DirectX.Direct3D.Compare.Always;
					break;
				case ChannelMode.ReadOnly:
					states.AlphaTestEnable = false;
					states.ZBufferEnable = true;
					states.ZBufferWriteEnable = false;
					// ReadOnly draws only where the stored depth allows it without changing the
					// depth buffer.
					states.ZBufferFunction = Microsoft.DirectX.Direct3D.Compare.GreaterEqual;
					ApplyBlend();
					break;
				case ChannelMode.Off:
					states.ZBufferEnable = false;
					states.AlphaTestEnable = false;
					ApplyBlend();
					break;
				default:
					ApplyBlend();
					break;
			}
		}
		private void ApplyBlend() {
			Microsoft.DirectX.Direct3D.RenderStateManager states = RenderingPlatform.Direct3DDevice.RenderState;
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
					// Source times inverted destination with a zero destination term gives the
					// inverted background colour.
					states.SourceBlend = Microsoft.DirectX.Direct3D.Blend.InvDestinationColor;
					states.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.Zero;
					break;
			}
		}
	}
}

namespace Core
{
	/// <summary>
	/// レイヤ上のオブジェクトを管理する
	/// </summary>
	public class SceneLayer : KeyedStore<SceneNode>
	{
		private Project project;		// アニメーションデータ

		private float startSeconds = 0.0f;	///< 開始位置（秒）
		private int startFrame = 0;		///< 開始位置（フレーム）
		private int currentFrame;			///< 選択中のクリップ

		// オブジェクト再構築処理
		private static BinaryFunction<int, Element, bool> rebuildObjects;

		#region get/set
		internal int CurrentFrame {
			get { return this.currentFrame; }
			private set { this.currentFrame = value; }
		}
		public SceneNode RootNode {
			get { return this.root; }
			set {
				root = value;
				// Setting the root clears its slots and installs an owner branch pointing at this
				// project, so any slot data on the new node is lost.
				root.Slots.ClearExtraSlots();
				BranchNode branch = (BranchNode)NodeFactory.Instance.Create(EffectType.Owner);
				branch.Owner = project;
				root.Slots.SetSlot(EffectType.Owner, branch);
			}
		}
		#endregion
		
		private SceneNode first = null;
		private SceneNode last = null;
		//表示上のオブジェクト<レイヤ, オブジェクト>
		private System.Collections.Generic.SortedDictionary<int, SceneLayer.NodeChain> layers =
			new System.Collections.Generic.SortedDictionary<int, SceneLayer.NodeChain>();

		private SceneNode root = null;						///< ルートのオブジェクト

		public SceneLayer(Project owner) {
			this.project = owner;
			this.CurrentFrame = -1;
		}

		/// <summary>
		/// すべてのオブジェクトをたどります
		/// </summary>
		/// <param name="predicate">オブジェクトごとに呼ばれます</param>
		/// <returns></returns>
		public bool AllNodesMatch(Projection<SceneNode, bool> predicate) {
			for (SceneNode node = this.first; null != node; node = node.NextSibling)
				if (false == predicate(node))
					return false;
			return true;
		}
		/// <summary>
		/// 表示順更新関数
		/// </summary>
		private void RebuildOrder() {
			// The layers are rebuilt from scratch each time; the sorted dictionary keys make lower
			// layer numbers come first in the sibling chain.
			SortedDictionary<int, SceneLayer.NodeChain> chains = layers;
			SceneLayer.NodeCollector visitor = new SceneLayer.NodeCollector();
			visitor.owner = this;
			visitor.collector = null;
			Consumer<SceneNode> collect = (node) => {
				// A culled node is skipped along with its whole subtree, while a disabled one is
				// left out but its children are still visited.
				if (true == node.IsCulled)
					return;
				if (true == node.IsEnabled) {
					int layer = node.Slots.Depth;
					SceneLayer.NodeChain chain;
					if (false == visitor.owner.layers.TryGetValue(layer, out chain)) {
						chain = new SceneLayer.NodeChain();
						visitor.owner.layers.Add(layer, chain);
					}
					chain.Append(node);
				}
				foreach (SceneNode child in node.Children)
					visitor.collector(child);
			};
			visitor.collector = collect;
			chains.Clear();
			first = null;
			last = null;
			if (root != null) {
				collect(root);
				SceneLayer.NodeChain previous = null;
				// Chains are joined in layer order into one doubly linked list from first to last,
				// which HitTest walks backwards.
				foreach (NodeChain current in chains.Values) {
					if (previous != null) {
						previous.tail.NextSibling = current.head;
						current.head.PrevSibling = previous.tail;
					} else {
						first = current.head;
						first.PrevSibling = null;
					}
					last = current.tail;
					previous = current;
				}
			}
		}

		/// <summary>
		/// 背景の色
		/// </summary>
		public Color32 TintColor {
			get {
				if (this.RootNode == null)
					return Color32.White;
				return RootNode.Slots.Blend;
			}
			set {
				if (this.RootNode == null)
					return;
				RootNode.Slots.Blend = value;
			}
		}
		/// <summary>
		/// 開始位置
		/// </summary>
		public float Position {
			get { return this.startSeconds; }
			set {
				this.startSeconds = value;
				float frameDuration = this.project.Song.FrameDuration;
				// Truncates to a whole frame, e.g. 1.05 s at 0.04 s per frame gives frame 26;
				// FrameIndex sets the seconds back exactly to a frame boundary.
				this.startFrame = (int)(this.startSeconds / frameDuration);
			}
		}
		/// <summary>
		/// 開始位置（フレーム）
		/// </summary>
		public int FrameIndex {
			get { return this.startFrame; }
			set {
				this.startFrame = value;
				float frameDuration = this.project.Song.FrameDuration;
				this.startSeconds = frameDuration * this.startFrame;
			}
		}
		/// <summary>
		/// 内部保持データ初期化
		/// </summary>
		internal void Reset() {
			this.Clear();
			this.root = null;
			this.startSeconds = 0.0f;
			this.startFrame = 0;
		}
		/// <summary>
		/// 全オブジェクトを対象に関数を実行
		/// </summary>
		/// <param name="predicate">関数ポインタ</param>
		/// <returns></returns>
		public bool VisitRoot(Projection<SceneNode, bool> predicate) {
			if (null == this.root)
				return false;
			return this.root.AllDescendants(predicate);
		}
		/// <summary>
		/// 指定したクリップにすべての追加アイテムを合わせる
		/// </summary>
		/// <param name="clipIndex">新しいクリップ番号</param>
		public void SelectClip(int clipIndex) {
			this.CurrentFrame = clipIndex;
			/// データを取得
			this.root.Slots.GetSlot(EffectType.Owner).Play(null);
			/// すべての要素の描画位置を更新
			SessionController session = SessionController.Instance;
			Projection<SceneNode, bool> apply = (SceneNode node) => {
				if (session.AutoPlay)
					node.Slots.Detach();
				/// 描画中データだけ行う
				AnimationClip clip = node.Animations.Get(this.CurrentFrame);
				if (null == clip)
					return true;
				clip.ForEachState((Track track) => {
					Sequencer player = node.Slots.GetSlot(track.EasingCurve);
					player.Play(track);
				});
				return true;
			};
			this.VisitRoot(apply);
			if (session.Observer != null) {
				// The instrument list must have an entry at the current frame index, or entry is
				// null here.
				PageEntry entry = session.CurrentProject.Instruments.Get(this.CurrentFrame);
				session.Observer.Log(entry.Name);
			}
		}
		/// <summary>
		/// 全アイテム情報更新
		/// </summary>
		public void Advance() {
			if (this.RootNode == null)
				return;
			float frameDuration = this.project.Song.FrameDuration;
			this.Advance(this.FrameIndex * frameDuration, frameDuration, SessionController.Instance.Renderer);
		}
		/// <summary>
		/// 全アイテム情報更新
		/// </summary>
		/// <param name="position">開始位置（秒）</param>
		/// <param name="frameDuration">1フレームの長さ（秒）</param>
		/// <param name="transform">動画再生時だけ必要</param>
		public void Advance(float position, float frameDuration, ITransform transform) {
			Projection<SceneNode, bool> apply = (SceneNode node) => {
				node.Advance(transform, frameDuration, position);
				return true;
			};
			this.VisitRoot(apply);
			this.RebuildOrder();
		}
		/// <summary>
		/// 描画設定を既定に戻してすべてのオブジェクトに反映
		/// </summary>
		public void ApplyDefaultStyle() {
			IBufferSettings settings = SessionController.Instance.Clock;
			settings.BlendStage = SampleFormat.Normal;
			settings.AlphaTestMode = ChannelMode.Off;
			settings.AlphaReference = 255;
			settings.Apply();
			Projection<SceneNode, bool> apply = (node) => {
				node.UpdateState(settings);
				return true;
			};
			this.AllNodesMatch(apply);
			SessionController.Instance.Factory.ClearDepth();
		}
		/// <summary>
		/// 再生位置を進める
		/// </summary>
		/// <param name="seek">動かす分</param>
		internal void Shift(float seek) {
			Shift(SessionController.Instance.Renderer, seek);
		}
		/// <summary>
		/// dev指定版
		/// </summary>
		/// <param name="transform"></param>
		/// <param name="seek">動かす分</param>
		internal void Shift(ITransform transform, float seek) {
			SceneLayer.ShiftVisitor visitor;
			SceneLayer.OffsetParams args = new OffsetParams();
			args.Offset = transform;
			args.Distance = seek;
			if (RootNode != null) {
				visitor = new ShiftVisitor();
				visitor.Params = args;
				// The start position moves even if no node advances.
				this.Position += args.Distance;
				visitor.Scale = project.Song.FrameDuration;
				Consumer<SceneNode> shift = visitor.ShiftNode;
				// The visitor refers to its own method through childCollector so it can recurse
				// into children.
				visitor.childCollector = null;
				visitor.childCollector = shift;
				visitor.childCollector(RootNode);
			}
			RebuildOrder();
		}
		/// <summary>
		/// すべてのオブジェクトに親の変換を反映させます
		/// </summary>
		/// <param name="transform">変換</param>
		public void ApplyOffset(ITransform transform) {
			PlacementVisitor visitor = new PlacementVisitor();
			visitor.offset = transform;
			VisitRoot(visitor.ApplyPlacement);
		}

		/// <summary>
		/// 指定した要素を参照しているオブジェクトの要素を置き換えます
		/// </summary>
		/// <param name="replacement">置き換え後の要素</param>
		/// <param name="current">置き換え対象の要素</param>
		public void ReplaceItem(Element replacement, Element current) {
			ItemSwapper swapper = new ItemSwapper();
			swapper.replacement = replacement;
			swapper.newItem = current;
			this.VisitRoot(swapper.SwapItem);
		}
		/// <summary>
		/// ファイルドロップ判定・宛先登録
		/// </summary>
		/// <param name="point">マウス位置</param>
		/// <param name="accept">受付可能かどうか</param>
		/// <returns></returns>
		public bool HitTest(Vector2 point, bool accept) {
			bool accepting = accept;
			SceneNode node = this.last;
			// Walks from the last drawn node backwards, so the topmost node takes the drop and all
			// nodes below are marked Reject.
			for (; null != node; node = node.PrevSibling) {
				node.Mode = LayerKind.None;
				/// 再帰分
				ImageView view = node.Instance as ImageView;
				if (null != view) {
					Project child = view.CurrentProject;
					if (null != child) {
						accepting = child.Timeline.HitTest(point, accepting);
					}
					// Nodes holding a sub-project pass the test into that project's layers and are
					// never hit themselves.
					continue;
				}
				if (false == node.ContainsPoint(point))
					continue;
				bool hit = true;
				DataNode data = (DataNode)node.Slots[EffectType.Hit];
				if (null != data && data.Position == InterpolationMode.Pixel)
					hit = node.TestDrop(point);
				if (false == hit)
					continue;
				node.Mode = accepting ? LayerKind.Accept : LayerKind.Reject;
				// After the first hit, the rest are rejected.
				accepting = false;
			}
			return accepting;
		}

		/// <summary>
		/// 全オブジェクトの参照を更新する
		/// </summary>
		public void UpdateAll() {
			if (null == this.root)
				return;
			this.root.AllDescendants((node) => {
				if (node.Effect != null)
					node.Effect.SetRoot(project);
				ImageView view = node.Instance as ImageView;
				if (view != null)
					view.Sync();
				return true;
			});
		}

		/// <summary>
		/// Keeps every node under its id, for the scripts that name a node.
		/// </summary>
		internal void RegisterNodes() {
			this.RootNode.AllDescendants((node) => { this.SetAt(node.ElementId, node); return true; });
		}
		/// <summary>
		/// 初期化
		/// </summary>
		internal void Initialize(IValueReader reader, Project owner) {
			this.RootNode = new SceneNode(string.Empty, null, -1);
			this.RootNode.Load(reader, owner);
			this.RegisterNodes();
			ObjectList objects = owner.Sequencer;
			BinaryFunction<int, Element, bool> rebuild = (index, element) => {
				if (element.Kind == BufferKind.Object) {
					ObjectNode objectNode = (ObjectNode)element;
					objectNode.Rebuild();
					objectNode.VisitAll();
				}
				return true;
			};
			// The static rebuild delegate is set once and reused by every layer.
			if (null == SceneLayer.rebuildObjects)
				SceneLayer.rebuildObjects = rebuild;
			objects.AllMatch(SceneLayer.rebuildObjects);
		}

		/// <summary>
		/// オブジェクトのレイヤ別一時保管クラス
		/// </summary>
		private class NodeChain
		{
			internal SceneNode tail = null;
			internal SceneNode head = null;

			internal void Clear() {
				this.head = this.tail = null;
			}
			internal void Append(SceneNode node) {
				if (null == this.head) {
					this.head = node;
					this.tail = node;
					this.head.PrevSibling = null;
				} else {
					this.tail.NextSibling = node;
					node.PrevSibling = this.tail;
					this.tail = node;
				}
				// The tail's next link is always cleared so the chain ends cleanly even if the
				// node was linked before.
				this.tail.NextSibling = null;
			}
		}

		private class NodeCollector
		{
			internal Consumer<SceneNode> collector;
			internal SceneLayer owner;
		}

		private class OffsetParams
		{
			internal ITransform Offset;
			internal float Distance;
		}

		private class ShiftVisitor
		{
			internal SceneLayer.OffsetParams Params;
			internal float Scale;
			internal Consumer<SceneNode> childCollector;

			internal void ShiftNode(SceneNode node) {
				if (!node.TryAdvance(Params.Offset, Scale, Params.Distance))
					return;
				foreach (SceneNode child in node.Children)
					childCollector(child);
			}
		}

		private class PlacementVisitor
		{
			internal ITransform offset;

			internal bool ApplyPlacement(SceneNode node) {
				node.ApplyParentTransform(offset);
				return true;
			}
		}

		private class ItemSwapper
		{
			internal Element replacement;
			internal Element newItem;

			internal bool SwapItem(SceneNode node) {
				if (node.Instance == null)
					return true;
				if ((object)node.Instance.Element == (object)newItem)
					node.Instance = replacement == null ? null : replacement.CreateInstance(node);
				return true;
			}
		}
	}
}
