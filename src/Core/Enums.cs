namespace Core
{
	/// <summary>
	/// Their numeric values match the bytes stored in the project data, so existing values must not
	/// be renumbered.
	/// </summary>
	public enum AnimationMode
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum BlendMode
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum LoopMode
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
	}

	public enum PlayMode
	{
		Option1 = 0,
		Option2 = 1,
	}

	public enum EffectKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
	}

	public enum TargetKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum ShapeKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum SurfaceKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
	}

	public enum SpaceKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum ChannelKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum ConditionType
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
		Option11 = 10,
		Option12 = 11,
		Option13 = 12,
		Option14 = 13,
		Option15 = 14,
		Option16 = 15,
	}

	public enum ValueType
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
		Option11 = 10,
		Option12 = 11,
		Option13 = 12,
		Option14 = 13,
	}

	public enum RenderPass
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
	}

	public enum CullMode
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum StateKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
		Option4 = 3,
		Option5 = 4,
	}

	public enum ResultKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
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
		Option11 = 10,
		Option12 = 11,
	}

	public enum LayerKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	/// <summary>
	/// Selects the decoder in ReadString; 0 is UTF-16 and 1 is Shift_JIS.
	/// </summary>
	public enum TextEncodingKind
	{
		Unicode = 0,
		ShiftJis = 1,
	}

	public enum ResourceKind
	{
		Option1 = 0,
		Option2 = 1,
		Option3 = 2,
	}

	public enum FlagKind
	{
		Option1 = 0,
	}
}
