/*
 * Supplies the engine's graphics and sound objects: each factory method returns a fixed concrete
 * type whatever its index, sounds open as empty resources and blobs are read from files. The
 * constructor stores the Direct3D device and creates a DirectSound device in static properties, so
 * every instance and classes such as TextureAsset share the last ones set. EndScene and ClearDepth
 * work together through needsClear to clear the depth buffer between scenes.
 */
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
			Direct3DDevice = device;
			//	サウンドの作成
			SoundDevice = new Microsoft.DirectX.DirectSound.Device(sID);
			// Priority level is bound to the given control's window, which is the recording dialog
			// when it creates this platform.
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
		/// <param name="project">テクスチャを使用するプロジェクト</param>
		/// <param name="name">テクスチャのファイル名</param>
		/// <param name="cellSize">テクスチャのセルのサイズ</param>
		/// <returns>作成した描画要素</returns>
		public TextureBase OpenTexture(Project project, String name, IntPoint cellSize)
		{
			return new TextureAsset(name);
		}

		/// <summary>
		/// サウンドを作成する
		/// </summary>
		/// <param name="project">サウンドを使用するプロジェクト</param>
		/// <param name="name">サウンドのファイル名</param>
		/// <returns>作成したサウンド</returns>
		public ReadOnlyResource OpenSound(Project project, String name)
		{
			return new NullResource(name);
		}

		public IEffectPass CreateEffectPass(int index)
		{
			return new QuadRenderer();
		}

		public IBatch CreateBatch(int index)
		{
			return new SpriteQuad();
		}

		public IAudioCursor CreateCursor(int index, ReadOnlyResource sound)
		{
			return new TimelineController(sound);
		}

		public IEffectHost CreateSource(int index)
		{
			return new FontRenderer();
		}

		public IBufferWriter CreateWriter(int index, FlagKind usage, int vertexCount, int indexCount)
		{
			return new VertexBatch(usage, vertexCount, indexCount);
		}

		/// <summary>
		/// 描画の終了処理
		/// </summary>
		/// <param name="transform">使用する変換</param>
		/// <param name="size">大きさ</param>
		public void EndScene(ITransform transform, Vector2 size)
		{
			ClearDepth();
			// The first EndScene finds needsClear false and clears nothing; each later one clears
			// the Z buffer and then sets the flag again for the next call.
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

		public IBlob OpenBlob(Project project, string path)
		{
			// A missing file gives null rather than a reader.
			if (!File.Exists(path)) return null;
			return new FileChunkReader(path);
		}

		public void Print(string text)
		{
		}

		#region フィールド

		bool needsClear;    //!<クリアが必要か？

		private Guid sID = System.Guid.Empty;

		/// <summary>
		/// Static, so code such as TextureAsset reaches the device without holding a platform
		/// instance.
		/// </summary>
		internal static Microsoft.DirectX.Direct3D.Device Direct3DDevice { get { return device; } private set { device = value; } }
		internal static Microsoft.DirectX.DirectSound.Device SoundDevice { get { return soundDevice; } private set { soundDevice = value; } }

		#region プライベート

		private static Microsoft.DirectX.Direct3D.Device device;							//!<デバイス。
		private static Microsoft.DirectX.DirectSound.Device soundDevice;								//!<サウンドデバイス
		#endregion

		#endregion
	}
}
