/*
 * Declares the shared vocabulary of a rendering and audio layer: enums for flags, modes, kinds and
 * result codes, and the interfaces that a back end implements. The code declares types only, with
 * no behavior. IAudioEngine is the factory: it hands out writers, cursors, effect passes and
 * resources. IValueReader is passed into the Apply and Connect methods of other interfaces, so
 * those objects fill themselves in from one shared reader. Many enums give a second name to a
 * value, so two names can compare equal.
 */
namespace Core
{
    [System.Flags]
    public enum ChannelFlags
    {
        /// <summary>
        /// There is no zero member, so an empty set has no name and its ToString gives "0".
        /// </summary>
        Bit0 = 0x1,
        Bit1 = 0x2,
        Bit2 = 0x4,
        Bit3 = 0x8,
        Bit4 = 0x10,
        Bit5 = 0x20,
        Bit6 = 0x40,
        Bit7 = 0x80,
        Bit8 = 0x100,
        Bit9 = 0x200,
        Bit10 = 0x400,
        Bit11 = 0x800,
        Bit12 = 0x1000,
        Bit13 = 0x2000,
        Bit14 = 0x4000,
        Bit15 = 0x8000,
        Bit16 = 0x10000,
        Bit17 = 0x20000,
        Bit18 = 0x40000,
        Bit19 = 0x80000,
        Bit20 = 0x100000,
        Bit21 = 0x200000,
        Bit22 = 0x400000,
        Bit23 = 0x800000,
        Bit24 = 0x1000000,
        Bit25 = 0x2000000,
        Bit26 = 0x4000000,
        Bit27 = 0x8000000,
        Bit28 = 0x10000000,
        Bit29 = 0x20000000,
        Bit30 = 0x40000000,
        /// <summary>
        /// 0x80000000 is larger than int.MaxValue, so it needs the unchecked cast. Bit31 is
        /// therefore int.MinValue, a negative number. Test it with a mask or HasFlag, not by
        /// checking that the value is greater than zero.
        /// </summary>
        Bit31 = unchecked((int)0x80000000),
    }
    /// <summary>
    /// All three properties are get-only, so a caller can read the state and call Refresh but
    /// cannot set anything.
    /// </summary>
    public interface IChannelState
    {
        void Refresh();
        ChannelFlags Flags { get; }
        Geometry.Vector2 Position { get; }
        bool IsActive { get; }
    }
    internal enum PlaybackState
    {
        List,
        /// <summary>
        /// List stays 0, so a default-initialized field reads as List. The values after Reference
        /// continue from 2: None is 3, Stopping 4 and Faded 5, and nothing uses 1.
        /// </summary>
        Reference = 0x2,
        None,
        Stopping,
        Faded,
    }
    /// <summary>
    /// None is the last value (11), not 0, so a default BufferKind reads as Line.
    /// </summary>
    public enum BufferKind
    {
        Line,
        Control,
        Image,
        Symbol,
        Group,
        SlotTable,
        GridTile,
        Object,
        Tree,
        GridTile2,
        Particle,
        None,
    }
    public enum SampleFormat
    {
        Additive,
        Opaque,
        Normal,
        Invert,
        /// <summary>
        /// Point shares the value 2 with Normal, and Linear shares 0 with Additive, so
        /// default(SampleFormat) is also Linear. A switch cannot have one case for an alias and
        /// another for its twin, because the labels would repeat a constant.
        /// </summary>
        Point = Normal,
        Linear = Additive,
    }
    public enum ChannelMode
    {
        None,
        Marker,
        Overlay,
        /// <summary>
        /// Off, On and ReadOnly equal 0, 1 and 2, so a default ChannelMode is both None and Off.
        /// </summary>
        Off = None,
        On = Marker,
        ReadOnly = Overlay,
    }
    public interface IBufferSettings
    {
        int AlphaReference { get; set; }
        ChannelMode AlphaTestMode { get; set; }
        SampleFormat BlendStage { get; set; }
        void Apply();
    }
    public interface IBufferWriter
    {
        void SetTexture(TextureBase texture);
        void Lock(int index);
        void Unlock();
        void SetPosition(int index, Geometry.Vector2 position);
        void SetTextureCoordinate(int index, Geometry.Vector2 uv);
        void SetIndices(short[] indices);
        void Draw(int index, Geometry.ITransform transform, Geometry.Color32 color, Geometry.ITransform uv);
        void Dispose();
    }
    public interface IValueReader
    {
        bool ReadBool();
        byte ReadByte();
        short ReadShort();
        int ReadInt();
        float ReadFloat();
        string ReadString();
        /// <summary>
        /// The struct constraint allows only value types here, so a string has to go through
        /// ReadString.
        /// </summary>
        T0 Read<T0>() where T0 : struct;
    }
    /// <summary>
    /// The 27 main names run from Priority (0) to Stream (26). The names after them are aliases,
    /// and some values carry several of them: Counter (10) is also Pattern and Cost; Data (11) is
    /// also Hit, PatternData and StartTime; Flip (12) is also Mirror and Tiling.
    /// </summary>
    public enum EffectType
    {
        Priority,
        Status,
        Metrics,
        Speed,
        AnchorX,
        AnchorY,
        Repeat,
        Motion,
        Branch,
        Offset,
        Counter,
        Data,
        Flip,
        Reference,
        Duration,
        ClipName,
        PlayState,
        Index,
        Order,
        Composite,
        Mode,
        Anchor,
        Skew,
        Pivot,
        Extent,
        Emitter,
        Stream,
        /// <summary>
        /// Integer is 0, so a default EffectType is both Priority and Integer.
        /// </summary>
        Integer = Priority,
        Triple = Status,
        Playback = Speed,
        Scale = AnchorX,
        Curve = Metrics,
        Position = AnchorY,
        Color = Motion,
        Opacity = Repeat,
        Owner = Branch,
        Hit = Data,
        Mirror = Flip,
        Pattern = Counter,
        Cost = Counter,
        PatternData = Data,
        StartTime = Data,
        Tiling = Flip,
        Segment = Reference,
        NumberValue = Order,
        NumberStyle = Composite,
        Volume = Duration,
        Pan = Index,
        DrawMode = Mode,
        Progress = Offset,
        /// <summary>
        /// PathPoint0 to PathPoint3 map to Anchor to Extent, which are 21 to 24 in a row. So
        /// PathPoint0 + n is point n for n from 0 to 3.
        /// </summary>
        PathPoint0 = Anchor,
        PathPoint1 = Skew,
        PathPoint2 = Pivot,
        PathPoint3 = Extent,
    }
    public interface IBlob
    {
        bool IsLoaded { get; }
        byte[] Data { get; }
        void Release();
        void Reset();
    }
    /// <summary>
    /// Texture, Input and Component are aliases for 0, 1 and 2, so a default Direction reads as
    /// Divided.
    /// </summary>
    public enum Direction
    {
        Divided,
        Bitmap,
        Xml,
        Texture = Divided,
        Input = Bitmap,
        Component = Xml,
    }
    public interface IDeviceContext
    {
        SceneNode Primary { get; }
        VariableList Variables { get; }
        CallList Calls { get; }
        Project Owner { get; }
    }
    public interface IEffectPass
    {
        void Apply(Geometry.Vector2 size);
        void Render(int index, Geometry.ITransform transform, Geometry.Color32 color);
        void Dispose();
    }
    public interface IAudioLink
    {
        IAudioLink Clone();
        void Connect(IValueReader reader, IDeviceContext context);
    }
    public enum ResultCode
    {
        /// <summary>
        /// Codes start at 0x1F40 (8000) and count up, so Pending is 8001 and Timeout is 8004. A
        /// default or zeroed ResultCode is 0, which matches none of these and in particular is not
        /// Success.
        /// </summary>
        Success = 0x1F40,
        Pending,
        Warning,
        Failure,
        Timeout,
    }
    /// <summary>
    /// The values count from Flag (0) to Custom3 (12), and Custom1 is 10.
    /// </summary>
    public enum ProfileLevel
    {
        Flag,
        Integer,
        Numeric,
        String,
        Enhanced,
        Advanced,
        Expert,
        Extreme,
        Ultra,
        Max,
        Custom1,
        Custom2,
        Custom3,
    }
    public interface IInterpolator
    {
        /// <summary>
        /// The time is evaluated against the two curve points given, so their order matters to the
        /// result.
        /// </summary>
        float Interpolate(float time, CurvePoint from, CurvePoint to);
        void Apply(IValueReader reader);
    }
    /// <summary>
    /// Greater to LessOrEqual are 0 to 5, Add to Modulo are 6 to 11, and Batch is 12. Code that
    /// picks a case by range relies on this order.
    /// </summary>
    public enum RenderMode
    {
        Greater,
        Less,
        Equal,
        NotEqual,
        GreaterOrEqual,
        LessOrEqual,
        Add,
        Subtract,
        Assign,
        Multiply,
        Divide,
        Modulo,
        Batch,
    }
    /// <summary>
    /// Each Create method takes an int index. Each Open method takes a Project and a name.
    /// </summary>
    public interface IAudioEngine
    {
        Geometry.ITransform GetTransform();
        IBlob OpenBlob(Project project, string name);
        IEffectPass CreateEffectPass(int index);
        IBatch CreateBatch(int index);
        /// <summary>
        /// The sound is a ReadOnlyResource, the same type that OpenSound returns.
        /// </summary>
        IAudioCursor CreateCursor(int index, ReadOnlyResource sound);
        IEffectHost CreateSource(int index);
        /// <summary>
        /// A mesh writer for the element, with room for the given vertices and indices.
        /// </summary>
        IBufferWriter CreateWriter(int index, FlagKind usage, int vertexCount, int indexCount);
        TextureBase OpenTexture(Project project, string name, Geometry.IntPoint cellSize);
        ReadOnlyResource OpenSound(Project project, string name);
        void EndScene(Geometry.ITransform transform, Geometry.Vector2 size);
        void ClearDepth();
        void Print(string text);
        void Shutdown();
    }
    public interface IAudioCursor
    {
        void SetPan(int pan);
        void SetVolume(int volume);
        void Play(int index, float start, bool looping);
        /// <summary>
        /// This overload differs from the one above only by the extra length argument.
        /// </summary>
        void Play(int index, float start, float length, bool looping);
        void Reset();
        void Render(Geometry.ITransform transform, int volume, int pan);
        void Dispose();
    }
    public interface IHasResource
    {
        TextureBase Target { get; }
    }
    /// <summary>
    /// None is 0, so it stands for the empty set, and Preload | Cache is 3.
    /// </summary>
    [System.Flags]
    public enum LoadOptions
    {
        None = 0,
        Preload = 0x1,
        Cache = 0x2,
    }
    /// <summary>
    /// NewSegment is 0 and is the default, and Fatal is 5.
    /// </summary>
    public enum ErrorLevel
    {
        NewSegment,
        HeaderText,
        DivideTempo,
        MultiplyTempo,
        SelectInstrument,
        Fatal,
        Debug,
    }
    public enum SpeakerSide
    {
        Number,
        Text,
        Center,
    }
    public enum Mixdown
    {
        Style,
        Color,
        Text,
        Value,
    }
    public enum InterpolationMode
    {
        Nearest,
        Pixel,
        Cubic,
    }
    public enum SamplingMode
    {
        Low,
        Medium,
        High,
    }
    public interface IBlendable
    {
        void Assign(IBlendable other);
        void Merge(IBlendable other);
        /// <summary>
        /// Blend sets this value between start (amount 0) and target (amount 1).
        /// </summary>
        void Blend(IBlendable target, IBlendable start, float amount);
        void Apply(IValueReader reader);
        IBlendable Duplicate();
    }
    /// <summary>
    /// Loaded is 0, so a zeroed LoopState reads as Loaded.
    /// </summary>
    public enum LoopState
    {
        Loaded,
        Unloaded,
    }
    /// <summary>
    /// These four values are 0 to 3, so a default Mode is None.
    /// </summary>
    public enum Mode
    {
        None, Right, Left, Dead,
    }
    public enum Filter
    {
        None, Linear, Point, Notch,
    }
    public enum MaskMode
    { None, Marker, Overlay, Highlight, Corner }
    public enum WrapMode
    {
        Inherit, Disabled, Mirror, Border,
    }
    /// <summary>
    /// Disabled is 0, so a default Toggle is Disabled.
    /// </summary>
    public enum Toggle
    {
        Disabled,
        Enabled,
    }
    /// <summary>
    /// No None member exists, so a default Falloff is Start.
    /// </summary>
    public enum Falloff
    {
        Start, Middle, Exponential, Custom,
    }
}
