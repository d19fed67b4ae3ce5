/*
 * Declares the integer constants that Core code switches on. Some are cast directly from bytes in
 * the binary data, so their explicit numbers must match the stored values.
 */
namespace Core
{
	public enum AnimationMode
	{
		Option1 = 0,
		Linear = 1,
		Monospace = 2,
	}

	public enum BlendMode
	{
		Option1 = 0,
		Alpha = 1,
		On = 2,
	}

	public enum LoopMode
	{
		Option1 = 0,
		Auto = 1,
		Option3 = 2,
		Option4 = 3,
	}

	public enum PlayMode
	{
		Straight = 0,
		Curve = 1,
	}

	public enum EffectKind
	{
		kUnknown = 0,
		kParticleEmissionContinuousMode_Disable = 1,
		kParticleEmissionContinuousMode_Reset = 2,
		kParticleEmissionContinuousMode_Stop = 3,
	}

	public enum TargetKind
	{
		kUnknown = 0,
		kParticleSpawnDir_Random = 1,
		kParticleSpawnDir_Center = 2,
	}

	public enum ShapeKind
	{
		kUnknown = 0,
		kParticleMotionWorldLocal_Disable = 1,
		kParticleMotionWorldLocal_Enable = 2,
	}

	public enum SurfaceKind
	{
		kUnknown = 0,
		kParticleMotionWorldSpace = 1,
		kParticleMotionLocalSpace = 2,
		kParticleMotionWorldSpace_Draw = 3,
	}

	public enum SpaceKind
	{
		kUnknown = 0,
		kParticleSpawnPosition_TopDown = 1,
		Option3 = 2,
	}

	public enum ChannelKind
	{
		Local = 0,
		Global = 1,
		Missing = 2,
	}

	/// <summary>
	/// ConditionList casts one raw byte to this type, and since its largest value is 15,
	/// Read&lt;T&gt; would also take a single byte.
	/// </summary>
	public enum ConditionType
	{
		MainMode = 0,
		MainOrOverlayMode = 1,
		BackgroundMode = 2,
		Overlap = 3,
		InsidePoint = 4,
		OutsidePoint = 5,
		FlagSet = 6,
		FlagClear = 7,
		Compare = 8,
		ChannelOn = 9,
		ChannelReady = 10,
		ChannelOff = 11,
		Signaled = 12,
		EngineActive = 13,
		None = 14,
		Option16 = 15,
	}

	/// <summary>
	/// Inside namespace Core this name hides System.ValueType unless System.ValueType is written
	/// out in full.
	/// </summary>
	public enum ValueType
	{
		Signal = 0,
		Block = 1,
		Unblock = 2,
		SignalTarget = 3,
		SetFlag = 4,
		ClearFlag = 5,
		ResetFlags = 6,
		Calculate = 7,
		PrintType = 8,
		PrintVariable = 9,
		None = 10,
		Option12 = 11,
		Option13 = 12,
		Option14 = 13,
	}

	public enum RenderPass
	{
		Option1 = 0,
		Halt = 1,
		LoopStart = 2,
		LoopEnd = 3,
	}

	public enum CullMode
	{
		Option1 = 0,
		On = 1,
		Off = 2,
	}

	public enum StateKind
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Ready = 3,
		Failed = 4,
	}

	public enum ResultKind
	{
		Success = 0,
		Failed = 1,
		Pending = 2,
	}

	public enum ParameterKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
		Option5 = 4,
		Option6 = 5,
		Option7 = 6,
		Option8 = 7,
		Option9 = 8,
		Option10 = 9,
		Comma = 10,
		Minus = 11,
	}

	/// <summary>
	/// Main, Overlay and Background share values with Accept, Reject and None, so they compare
	/// equal and ToString may return either name.
	/// </summary>
	public enum LayerKind
	{
		None = 0,
		Accept = 1,
		Reject = 2,
		Main = Accept,
		Overlay = Reject,
		Background = None,
	}

	/// <summary>
	/// ReadString picks UTF-16 for 0 and Shift_JIS for 1, and these values are read from a single
	/// byte.
	/// </summary>
	public enum TextEncodingKind
	{
		Unicode = 0,
		ShiftJis = 1,
		None = 2,
		LightEffect_1 = 3,
	}

	public enum ResourceKind
	{
		NearestNeighbor = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum FlagKind
	{
		Default = 0,
	}

	public enum SortKind
	{
		Linear = 0,
		Ease = 1,
		Step = 2,
		Wave = 3,
		None = 4,
	}
}
