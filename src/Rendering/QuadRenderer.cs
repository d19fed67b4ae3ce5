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
        private Material ds_;
        private Vector2 target;

        public Vector2 Target { get { return target; } }

        public QuadRenderer()
        {
            // Four position-only vertices in the managed pool, enough for one quad drawn as a
            // triangle fan.
            this.vb = new VertexBuffer(typeof(CustomVertex.PositionOnly), 4, RenderingPlatform.Direct3DDevice, Usage.None, VertexFormats.Position, Pool.Managed);
        }

        public void Apply(Vector2 tm)
        {
            this.target = tm;

            //頂点
            Vector2 texSize = new Vector2();

            CustomVertex.PositionOnly[] p = new CustomVertex.PositionOnly[4];

            for (int i = 0; i < 4; i++)
            {
                // Each corner is the target size scaled by the unit corner offset, with z = 0.
                texSize.Set(tm);
                texSize.Multiply(QuadCorners.Corners[i]);
                p[i] = new CustomVertex.PositionOnly(
                    texSize.X, texSize.Y, 0
                    );
            }

            //デプスが0

            GraphicsStream stm = this.vb.Lock(0, 0, LockFlags.None);
            stm.Write(p);
            this.vb.Unlock();

        }

        public void Render(int p, ITransform tm, Color32 col)
        {
            Device g_d3dDev = RenderingPlatform.Direct3DDevice;

            // Clears the texture so the quad is coloured only by the material.
            g_d3dDev.SetTexture(0, null);

            //座標を設定
            g_d3dDev.Transform.World = ((TransformMatrix)tm).Matrix;
            // The same colour is used for diffuse and ambient so the quad shows that flat colour
            // under lighting.
            ds_.Diffuse = (ds_.Ambient = System.Drawing.Color.FromArgb((int)col.ArgbValue));
            g_d3dDev.Material = this.ds_;

            //頂点バッファ登録
            g_d3dDev.SetStreamSource(0, this.vb, 0);

            //頂点モードを頂点座標モードにセット
            g_d3dDev.VertexFormat = VertexFormats.Position;

            //1パスしかないからここでレンダー
            g_d3dDev.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            return;

        }

        public void Dispose()
        {
            // 頂点バッファの解放
            if (this.vb != null)
            {
                // Set to null after disposing, so calling Dispose again does nothing.
                this.vb.Dispose();
                this.vb = null;
            }
        }

    }
}
