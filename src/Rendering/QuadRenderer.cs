/*
 * Draws solid-colour rectangles with Direct3D from a four-vertex, position-only buffer. The
 * constructor allocates the buffer on the shared device, Apply fills it with the corners of a quad
 * of the given size, and Render draws that quad with a world transform and a material colour.
 * Apply must run before the first Render, and Dispose releases the buffer.
 */
using System;
using Microsoft.DirectX;
using Vector2 = Geometry.Vector2;
using Microsoft.DirectX.Direct3D;
using Core;
using Geometry;

namespace Rendering
{
    ///////////////////////////////////////
    /// <summary>
    /// 描画のためのバーテックスバッファ格納
    /// </summary>
    public class QuadRenderer : IEffectPass, IDisposable
    {
        //四角を作るのに使う頂点バッファ
        private VertexBuffer vb;
        private Material material;
        private Vector2 size;

        public Vector2 Size { get { return size; } }

        public QuadRenderer()
        {
            this.vb = new VertexBuffer(typeof(CustomVertex.PositionOnly), 4, RenderingPlatform.Direct3DDevice, Usage.None, VertexFormats.Position, Pool.Managed);
        }

        public void Apply(Vector2 size)
        {
            this.size = size;

            //頂点
            Vector2 corner = new Vector2();

            CustomVertex.PositionOnly[] vertices = new CustomVertex.PositionOnly[4];

            // corner is reset from size on each pass, so the multiply does not build up across
            // corners.
            for (int i = 0; i < 4; i++)
            {
                // Each corner is the size scaled by the unit corner offset, with z = 0.
                corner.Set(size);
                corner.Multiply(QuadCorners.Corners[i]);
                vertices[i] = new CustomVertex.PositionOnly(
                    corner.X, corner.Y, 0
                    );
            }

            //デプスが0

            GraphicsStream stream = this.vb.Lock(0, 0, LockFlags.None);
            // Locking with offset 0 and size 0 covers the whole buffer in Direct3D, and Unlock
            // must follow before the buffer is drawn.
            stream.Write(vertices);
            this.vb.Unlock();

        }

        public void Render(int index, ITransform transform, Color32 color)
        {
            // Clears texture stage 0, sets the world matrix and the material, binds the buffer and
            // draws it as a triangle fan of two triangles, vertices 0-1-2 and 0-2-3.
            Device device = RenderingPlatform.Direct3DDevice;

            device.SetTexture(0, null);

            //座標を設定
            device.Transform.World = ((TransformMatrix)transform).Matrix;
            // The transform passed in must be a TransformMatrix, or the cast above throws
            // InvalidCastException. Diffuse and ambient both take the ARGB colour.
            material.Diffuse = (material.Ambient = System.Drawing.Color.FromArgb(color.ArgbValue));
            device.Material = this.material;

            //頂点バッファ登録
            device.SetStreamSource(0, this.vb, 0);

            //頂点モードを頂点座標モードにセット
            device.VertexFormat = VertexFormats.Position;

            //1パスしかないからここでレンダー
            device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

        }

        public void Dispose()
        {
            // 頂点バッファの解放
            if (this.vb != null)
            {
                // vb is set to null so that a second Dispose does nothing.
                this.vb.Dispose();
                this.vb = null;
            }
        }

    }
}
