/*
 * Holds one keyframe of a track as read from a stream: its timing, loop markers, a channel of
 * values built by a factory and an optional curve of points that gives the blend amount.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	public class TimelineEvent
	{
		public const int NoTarget = -1;

		List<CurvePoint> m_effects = new List<CurvePoint>();

		public bool IsEnabled
		{
			get;
			set;
		}

		public CullMode LoopMode
		{
			get;
			set;
		}

		public RenderPass Kind
		{
			get;
			set;
		}

		public int MaxRepeats
		{
			get;
			set;
		}

		public int Cost
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public IBlendable Channel
		{
			get;
			set;
		}

		public int Duration
		{
			get;
			internal set;
		}

		public EffectType Interpolation
		{
			get;
			private set;
		}


		internal TimelineEvent()
		{
			Name = string.Empty;
		}

		internal bool HasSamples
		{
			get
			{
				return m_effects.Count > 0;
			}
		}

		/// <summary>
		/// With no curve points the amount is 0.
		/// </summary>
		internal float SampleCurve(float time)
		{
			if(m_effects.Count <= 0)
			{
				return 0;
			}

			return CurvePoint.Evaluate(time, m_effects);
		}

		public int ReadFrom(IValueReader reader)
		{
			int scnIdx = NoTarget;

			Name = reader.ReadString();

			// Only named events carry a target index; unnamed ones return NoTarget.
			if(Name.Length > 0)
			{

				scnIdx = reader.ReadShort();
			}

			Duration = reader.ReadShort();

			IsEnabled = reader.ReadBool();

			Kind = reader.Read<RenderPass>();

			LoopMode = reader.Read<CullMode>();

			Interpolation = reader.Read<EffectType>();

			MaxRepeats = reader.ReadShort();

			Cost = reader.ReadInt();

			// The channel type depends on Interpolation, so Interpolation must be read first; the
			// channel then reads its own values.
			Channel = NodeFactory.Instance.Create(Interpolation);

			Channel.Apply(reader);

			// The point count is a single byte, so there are at most 255 points, and they are
			// added to any points already in the list.
			int count = reader.ReadByte();

			for(int i = 0; i < count; i++)
			{
				CurvePoint buf = new CurvePoint();

				buf.Read(reader);

				m_effects.Add(buf);
			}

			return scnIdx;
		}
	}

}
