// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX.Direct3D (with the Direct3DX
// TextureLoader): a renderer that draws nothing. Clear fills the render target's bitmap, so a
// surface's GetGraphics hands out a real picture of the background; the rest keeps state only.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1, Reference = 2 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
    [Flags] public enum PresentFlag { None = 0, LockableBackBuffer = 1 }
    public enum Format { Unknown = 0, X8R8G8B8 = 22 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    public enum PresentInterval { One = 1 }
    public enum ResultCode { DeviceLost = -2005530520, DeviceNotReset = -2005530519 }
    public enum BackBufferType { Mono = 0 }
    public enum MultiSampleType { None = 0 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum BlendOperation { Add = 1 }
    public enum Blend { Zero = 1, One = 2, SourceAlpha = 5, InvSourceAlpha = 6, InvDestinationColor = 10 }
    public enum Cull { None = 1 }
    public enum ColorSource { Material = 0, Color1 = 1 }
    public enum Compare { Greater = 5, GreaterEqual = 7, Always = 8 }
    public enum TextureStageStates { ColorOperation = 1, ColorArgument1 = 2, ColorArgument2 = 3 }
    public enum TextureOperation { Modulate = 4 }
    public enum TextureArgument { Diffuse = 0, TextureColor = 2 }
    public enum SamplerStageStates { MagFilter = 5, MinFilter = 6 }
    public enum TextureFilter { Linear = 2 }
    public enum TextureTransform { Count2 = 2 }
    [Flags] public enum Usage { None = 0 }
    public enum Pool { Managed = 1 }
    public enum Filter { None = 1 }
    [Flags] public enum VertexFormats { Position = 2, Texture1 = 0x100 }
    [Flags] public enum LockFlags { None = 0 }
    public enum PrimitiveType { TriangleList = 4, TriangleFan = 6 }

    public class DeviceLostException : DirectXException { }

    public class PresentParameters
    {
        public bool Windowed;
        public PresentFlag PresentFlag;
        public int BackBufferCount;
        public Format BackBufferFormat;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
        public PresentInterval PresentationInterval;
        public int BackBufferWidth;
        public int BackBufferHeight;

        public PresentParameters() { }
        public PresentParameters(PresentParameters other) { Copy(other); }
        private void Copy(PresentParameters o)
        {
            Windowed = o.Windowed; PresentFlag = o.PresentFlag; BackBufferCount = o.BackBufferCount;
            BackBufferFormat = o.BackBufferFormat; SwapEffect = o.SwapEffect; EnableAutoDepthStencil = o.EnableAutoDepthStencil;
            AutoDepthStencilFormat = o.AutoDepthStencilFormat; PresentationInterval = o.PresentationInterval;
            BackBufferWidth = o.BackBufferWidth; BackBufferHeight = o.BackBufferHeight;
        }
    }

    public class Transforms
    {
        public Matrix Projection, View, World, Texture0;
    }

    public class RenderStateManager
    {
        public bool Lighting, AlphaBlendEnable, SpecularEnable, ColorVertex, AlphaTestEnable, ZBufferEnable, ZBufferWriteEnable;
        public BlendOperation AlphaBlendOperation, BlendOperation;
        public Blend SourceBlend, DestinationBlend;
        public Cull CullMode;
        public ColorSource AmbientMaterialSource, DiffuseMaterialSource, EmissiveMaterialSource;
        public Color Ambient;
        public Compare AlphaFunction, ZBufferFunction;
        public int ReferenceAlpha;
    }

    public class TextureStateManager
    {
        public TextureTransform TextureTransform;
        public int TextureCoordinateIndex;
    }

    public class TextureStateManagerCollection
    {
        private readonly TextureStateManager[] stages = { new TextureStateManager(), new TextureStateManager() };
        public TextureStateManager this[int index] { get { return stages[index]; } }
    }

    public class Light
    {
        public bool Enabled;
    }

    public class LightsCollection : IEnumerable
    {
        private readonly Light[] lights = { new Light() };
        public IEnumerator GetEnumerator() { return lights.GetEnumerator(); }
    }

    public struct Material
    {
        public Color Diffuse, Ambient;
    }

    public class Resource : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class BaseTexture : Resource { }

    public class Texture : BaseTexture
    {
        /// <summary>
        /// The bitmap is ignored, so the texture holds no pixels, whereas Managed DirectX copies
        /// the bitmap into the texture.
        /// </summary>
        public Texture(Device device, Bitmap bitmap, Usage usage, Pool pool) { }
        internal Texture() { }
    }

    /// <summary>A surface backed by an opaque bitmap of its size.</summary>
    public class Surface : Resource
    {
        internal readonly Bitmap Bitmap;
        internal Surface(int width, int height) { Bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format24bppRgb); }
        public System.Drawing.Graphics GetGraphics() { return System.Drawing.Graphics.FromImage(Bitmap); }
        public void ReleaseGraphics() { }
        public override void Dispose() { Bitmap.Dispose(); }
    }

    public class SwapChain : Resource
    {
        private readonly Surface backBuffer;
        public SwapChain(Device device, PresentParameters parameters) { backBuffer = new Surface(parameters.BackBufferWidth, parameters.BackBufferHeight); }
        public Surface GetBackBuffer(int index, BackBufferType type) { return backBuffer; }
        /// <summary>
        /// Shows nothing, whereas Managed DirectX presents the back buffer on the control.
        /// </summary>
        public void Present(Control target) { }
    }

    public class VertexBuffer : Resource
    {
        private readonly Array vertices;
        public VertexBuffer(Type vertexType, int count, Device device, Usage usage, VertexFormats format, Pool pool)
        {
            vertices = Array.CreateInstance(vertexType, count);
        }
        /// <summary>
        /// Hands back the stored array itself, so writes stick without Unlock; Managed DirectX
        /// returns an array that Unlock copies into the buffer.
        /// </summary>
        public Array Lock(int offset, LockFlags flags) { return vertices; }
        public GraphicsStream Lock(int offset, int size, LockFlags flags) { return new GraphicsStream(); }
        public void Unlock() { }
    }

    public class IndexBuffer : Resource
    {
        public IndexBuffer(Device device, int size, Usage usage, Pool pool, bool sixteenBit) { }
        /// <summary>
        /// Drops the data, whereas Managed DirectX writes it into the index buffer.
        /// </summary>
        public void SetData(object data, int offset, LockFlags flags) { }
    }

    public static class CustomVertex
    {
        public struct PositionOnly
        {
            public float X, Y, Z;
            public PositionOnly(float x, float y, float z) { X = x; Y = y; Z = z; }
        }

        public struct PositionTextured
        {
            public float X, Y, Z, Tu, Tv;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public PositionTextured(float x, float y, float z, float u, float v) { X = x; Y = y; Z = z; Tu = u; Tv = v; }
        }
    }

    public struct ImageInformation
    {
        public int Width, Height;
        public Format Format;
    }

    /// <summary>Reads the picture's size; the texture itself holds no pixels.</summary>
    public static class TextureLoader
    {
        public static ImageInformation ImageInformationFromStream(Stream stream)
        {
            // The format is always X8R8G8B8 here, whereas Managed DirectX reports the file's own
            // format.
            using (Image image = Image.FromStream(stream))
                return new ImageInformation { Width = image.Width, Height = image.Height, Format = Format.X8R8G8B8 };
        }

        public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage,
            Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            // Ignores the stream and the sizes and returns an empty texture, whereas Managed
            // DirectX decodes the image into it.
            return new Texture();
        }
    }

    public class Device : IDisposable
    {
        private Surface renderTarget;
        public event CancelEventHandler DeviceResizing;
        public Transforms Transform { get; } = new Transforms();
        public RenderStateManager RenderState { get; } = new RenderStateManager();
        public TextureStateManagerCollection TextureState { get; } = new TextureStateManagerCollection();
        public LightsCollection Lights { get; } = new LightsCollection();
        public PresentParameters PresentationParameters { get; }
        public Surface DepthStencilSurface { get; set; }
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        public Device(int adapter, DeviceType type, Control window, CreateFlags flags, params PresentParameters[] parameters)
        {
            PresentationParameters = new PresentParameters(parameters[0]);
            Size size = window.ClientSize;
            renderTarget = new Surface(size.Width, size.Height);
        }

        /// <summary>
        /// Always reports the device as ready, whereas Managed DirectX returns false with a
        /// lost-device code when the device is lost.
        /// </summary>
        public bool CheckCooperativeLevel(out int result) { result = 0; return true; }
        /// <summary>
        /// Does nothing, so PresentationParameters keep their first values, whereas Managed DirectX
        /// resets the device with the new ones.
        /// </summary>
        public void Reset(params PresentParameters[] parameters) { }
        public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int quality, bool discard)
        {
            // Always 1 by 1, whatever size is asked for.
            return new Surface(1, 1);
        }
        public Surface GetRenderTarget(int index) { return renderTarget; }
        public void SetRenderTarget(int index, Surface target) { renderTarget = target; }

        public void Clear(ClearFlags flags, Color color, float z, int stencil)
        {
            // Depth and stencil are not cleared and alpha is forced to 255, unlike Direct3D, which
            // clears every buffer named in flags.
            if ((flags & ClearFlags.Target) != 0)
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(renderTarget.Bitmap))
                    g.Clear(Color.FromArgb(255, color));
        }

        public void BeginScene() { }
        public void EndScene() { }
        public void SetTextureStageState(int stage, TextureStageStates state, int value) { }
        public void SetSamplerState(int sampler, SamplerStageStates state, int value) { }
        public void SetTexture(int stage, BaseTexture texture) { }
        public void SetStreamSource(int stream, VertexBuffer buffer, int offset) { }
        public void DrawPrimitives(PrimitiveType type, int start, int count) { }
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minIndex, int vertices, int startIndex, int count) { }
        public void Dispose() { }
    }
}
