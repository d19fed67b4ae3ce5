/*
 * Holds an ordered list of timeline events and loads it from a stream, registering each event that
 * carries a target index in the project's Mixer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace Core
{
	public class Track
	{
		EffectType m_scenario;
		List<TimelineEvent> m_keyList = new List<TimelineEvent>();


		/// <summary>
		/// キーリストを返す
		/// </summary>
		/// <value>キーリスト</value>
		public ReadOnlyCollection<TimelineEvent> Events
		{
			get
			{
				// Returns a read-only view over the live list, not a copy.
				return m_keyList.AsReadOnly();
			}
		}

		public EffectType EasingCurve
		{
			get
			{
				return m_scenario;
			}
			private set
			{
				m_scenario = value;
			}
		}

		internal Track(EffectType easingCurve)
		{
			EasingCurve = easingCurve;
		}

		/// <summary>
		/// キーリストを削除
		/// </summary>
		public void Clear()
		{
			this.m_keyList.Clear();
		}

		public void ReadFrom(IValueReader reader, Project project)
		{

			EasingCurve = reader.Read<EffectType>();

			// Events are appended without clearing, so reading twice keeps the earlier events.
			var count = reader.ReadShort();

			FileFormat.Trace("KeyCount", count);
			for(int i = 0; i < count; i++)
			{
				var key = new TimelineEvent();

				var index = key.ReadFrom(reader);
				m_keyList.Add(key);

				/// 負の値であれば登録しない
				if(index != -1)
				{
					// The event is stored under the target index read with it.
					project.Mixer.SetAt(index, key);
				}

			}

		}


	}
}
