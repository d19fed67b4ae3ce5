using System;
using System.IO;

using Core;
using Graphics;
using Geometry;

using Rendering;


using Microsoft.DirectX.Direct3D;

using Microsoft.DirectX.DirectSound;

namespace Rendering
{
	/// <summary>
	/// グラフィックシステム。
	/// </summary>
	public class RenderingPlatform : IAudioEngine
	{
		internal RenderingPlatform(Microsoft.DirectX.Direct3D.Device device, System.Windows.Forms.Control control)
		{
			needsClear = false;
			// Device is stored in a static, so the latest constructed platform replaces it for
			// every TextureAsset.
			Direct3DDevice = device;
			//	サウンドの作成
			SoundDevice = new Microsoft.DirectX.DirectSound.Device(sID);
			// Priority level needs a window handle, so the control must already exist.
			SoundDevice.SetCooperativeLevel(control, Microsoft.DirectX.DirectSound.CooperativeLevel.Priority);
		}


		/// <summary>
		/// 変換行列を作成する。
		/// </summary>
		/// <returns>作成した変換</returns>
		public ITransform GetTransform()
		{
			return new TransformMatrix();
		}

		/// <summary>
		/// テクスチャを作成する。
		/// </summary>
		/// <param name="theOwner">テクスチャを使用するオブジェクト</param>
		/// <param name="n">テクスチャが使われるディレクトリ</param>
		/// <param name="theSize">テクスチャのサイズ</param>
		/// <returns>作成した描画要素</returns>
		public TextureBase OpenFile(Project theOwner, String n, IntPoint theSize)
		{
			return new TextureAsset(n);
		}

		/// <summary>
		/// テキストを作成する
		/// </summary>
		/// <param name="theOwner">テクスチャを使用するオブジェクト</param>
		/// <param name="n">テクスチャが使われるディレクトリ</param>
		/// <returns>作成した描画要素</returns>
		public ReadOnlyResource ReadText(Project theOwner, String n)
		{
			return new NullResource(n);
		}

		public IEffectPass CreateEffectPass(int n)
		{
			return new QuadRenderer();
		}

		public IBatch CreateBatch(int n)
		{
			return new SpriteQuad();
		}

		public IAudioCursor CreateCursor(int n, ReadOnlyResource image)
		{
			return new TimelineController(image);
		}

		public IEffectHost CreateSource(int n)
		{
			return new FontRenderer();
		}

		public IBufferWriter CreateWriter(int n, FlagKind p, int line, int dis)
		{
			return new VertexBatch(p, line, dis);
		}

		/// <summary>
		/// 描画の終了処理
		/// </summary>
		/// <param name="renderer">使用する変換</param>
		public void EndScene(ITransform renderer, Vector2 c)
		{
			// Clearing happens only if the previous frame set the flag, so the first EndScene does
			// not clear the depth buffer.
			ClearDepth();
			// Arms the depth clear for the next call to ClearDepth.
			needsClear = true;
		}

		/// <summary>
		/// 表示デバイスのクリア
		/// </summary>
		public void ClearDepth()
		{
			if (needsClear)
			{
				Direct3DDevice.Clear(ClearFlags.ZBuffer, System.Drawing.Color.Black, 1.0f, 0);
				needsClear = false;
			}
		}

		public void Shutdown()
		{
		}

		public IBlob OpenBlob(Project owner, string path)
		{
			bool b = File.Exists(path);
			// Missing file yields null rather than an exception; callers must check.
			if (!b) return null;
			return new FileChunkReader(path);
		}

		public void SetName(string name)
		{
		}

		#region フィールド

		bool needsClear;    //!<クリアが必要か？

		private Guid sID = System.Guid.Empty;

		internal static Microsoft.DirectX.Direct3D.Device Direct3DDevice { get { return device; } private set { device = value; } }
		internal static Microsoft.DirectX.DirectSound.Device SoundDevice { get { return soundDevice; } private set { soundDevice = value; } }

		#region プライベート

		private static Microsoft.DirectX.Direct3D.Device device;							//!<デバイス。
		private static Microsoft.DirectX.DirectSound.Device soundDevice;								//!<サウンドデバイス
		#endregion

		#endregion
	}
}
