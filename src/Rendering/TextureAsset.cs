using System;
using Core;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Geometry;
using System.IO;

namespace Rendering
{
	/// <summary>
	/// テクスチャを保持し描画する。
	/// </summary>
	public class TextureAsset : TextureBase
	{
		/// <summary>
		/// 描画に使用するテクスチャを取得する
		/// </summary>
		public Microsoft.DirectX.Direct3D.Texture Texture
		{
			get
			{
				return imgData;
			}
			private set
			{
				imgData = value;
			}
		}

		/// <summary>
		/// 要素の標準サイズを取得する
		/// </summary>
		public override IntPoint Size
		{
			get { return tSize; }
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="n">この要素の標準ディレクトリ</param>
		public TextureAsset(string n)
			: base(n)
		{
		}

		/// <summary>
		/// テクスチャの画素が当たりかどうかを調べる
		/// </summary>
		/// <param name="pixel">調べる画素</param>
		/// <returns>調べた結果</returns>
		public override bool HitTest(IntPoint pixel)
		{
			// The texture keeps no per-pixel mask, so every pixel counts as a hit.
			return true;
		}

		/// <summary>
		/// リソースを読み込ませる
		/// </summary>
		/// <param name="bin">画像データ</param>
		/// <returns>読み込みの開始状態</returns>
		public override ResultKind Parse(byte[] bin)
		{

			MemoryStream io = new MemoryStream(bin);

			try
			{
				//  テクスチャのサイズを取得する
				ImageInformation info = TextureLoader.ImageInformationFromStream(io);
				// Reading the image header advanced the stream; it must be rewound or the loader
				// sees truncated data.
				io.Position = 0;

				//	テクスチャを作成する
						Texture = TextureLoader.FromStream(
			RenderingPlatform.Direct3DDevice, io, info.Width, info.Height, 0,
			Usage.None, info.Format, Pool.Managed,
			Microsoft.DirectX.Direct3D.Filter.None, Microsoft.DirectX.Direct3D.Filter.None, 0);

				//	テクスチャのサイズを返す
				tSize = new IntPoint(info.Width, info.Height);
			}
			catch (Exception)
			{
				//	一端Bitmapクラスにロードし、それから変換
				io.Position = 0;
				// Fallback for formats the Direct3DX loader rejects; if Bitmap also fails, the
				// exception escapes to the caller.
				Bitmap bitmap = new Bitmap(io);
				Texture = new Microsoft.DirectX.Direct3D.Texture(RenderingPlatform.Direct3DDevice, bitmap, Usage.None, Pool.Managed);

				//	テクスチャのサイズを返す
				tSize = new IntPoint(bitmap.Size.Width, bitmap.Size.Height);
				// Only the bitmap is disposed here; the MemoryStream is never disposed on either
				// path.
				bitmap.Dispose();
			}

			// Always Success: failures surface as exceptions, never as a result code.
			return ResultKind.Success;
		}

		/// <summary>
		/// 確保したメモリを開放する。
		/// </summary>
		public override void Dispose()
		{
			if (Texture != null)
			{
				Texture.Dispose();
				// Cleared so a second Dispose is a no-op.
				Texture = null;
			}
		}

		#region フィールド

		IntPoint tSize;
		Microsoft.DirectX.Direct3D.Texture imgData;

		#endregion
	}
}
