/*
 * Plays a track's events against a target object, merging each event's channel once its time has
 * passed and blending toward it in between. Advance is called once per frame after Play. It groups
 * events into segments that end at an event whose IsEnabled is false and keeps a snapshot of the
 * target to blend from. Events queued within a segment run through HandleEvent, which can jump
 * back to a loop start using ActionStack.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	internal class SequenceSentinels
	{
		internal const int Unset = -1;
		internal const int Finished = -2;
	}

	public class Sequencer
	{
		internal Sequencer(IBlendable target, bool loop)
		{
			Target = target;
			Active = true;
			Loop = loop;
			// The snapshot is the blend source and receives every merge the target receives, so
			// blending starts from the last merged state.
			m_snapshot = target.Duplicate();
		}

		internal void Reset()
		{
			m_skippedElapsed = 0;
			m_elapsed = 0;

			m_currentIndex = SequenceSentinels.Unset;

			m_segmentFrames = 0;

			m_snapshot.Assign(Target);

			m_skippedEvents.Clear();

			m_stack.Clear();
		}

		internal void Play(Track track)
		{
			this.Reset();

			m_track = track;
		}

		public IBlendable Target
		{
			get;
			private set;
		}

		internal bool EventFired
		{
			get;
			private set;
		}

		public bool Active
		{
			get;
			set;
		}

		public bool Loop
		{
			get;
			set;
		}

		IBlendable m_snapshot;

		float m_elapsed;

		int m_currentIndex = SequenceSentinels.Unset;

		int m_segmentFrames;

		Track m_track;

		float m_skippedElapsed;

		List<TimelineEvent> m_skippedEvents = new List<TimelineEvent>();

		ActionStack m_stack = new ActionStack();

		/// <param name="frameTime">1フレームの時間</param>
		/// <param name="deltaTime">前フレームで実行した時間</param>
		internal bool Advance(float frameTime, float deltaTime)
		{
			EventFired = false;

			if(m_track == null)
			{
				return false;
			}

			// The first call after Play locates the first segment; Finished makes every later call
			// return false.
			if(SequenceSentinels.Unset == m_currentIndex)
			{
				NextSegment();
			}
			else if(SequenceSentinels.Finished == m_currentIndex)
			{
				return false;
			}

			var events = m_track.Events;

			if(events.Count <= m_currentIndex || m_currentIndex < 0)
			{
				return false;
			}

			var current = events[m_currentIndex];
			float span = 0;

			m_elapsed += deltaTime;
			m_skippedElapsed += deltaTime;

			for(; current != null; current = NextEvent())
			{
				// The span is the segment's summed frame count times frameTime. Each full span
				// that fits in the elapsed time merges the current event and moves on, keeping the
				// remainder.
				span = m_segmentFrames*frameTime;
				if(m_elapsed < span)
				{
					break;
				}

				Target.Merge(current.Channel);
				m_snapshot.Merge(current.Channel);

				m_elapsed -= span;
				m_skippedElapsed = m_elapsed;
				EventFired = true;

				// Returns before NextEvent runs, so the halt event stays current.
				if(current.Kind == RenderPass.Halt)
				{
					return true;
				}
			}

			if(current != null)
			{
				// A loop jump from a queued event changes m_currentIndex, so the current event is
				// read again.
				if(ProcessSkipped(frameTime))
				{
					current = events[m_currentIndex];
				}

				if(current.HasSamples)
				{
					// The blend amount is the curve sampled at the elapsed fraction of the span:
					// 0.24 elapsed of a 0.48 span samples the curve at 0.5.
					var amount = current.SampleCurve(m_elapsed / span);
					Target.Blend(current.Channel, m_snapshot, amount);
				}
			}
			else
			{
				m_currentIndex = SequenceSentinels.Finished;
			}
			return true;

		}

		bool ProcessSkipped(float frameTime)
		{
			while(m_skippedEvents.Count > 0)
			{
				var skipped = m_skippedEvents[0];
				var span = frameTime*skipped.Duration;
				if(m_skippedElapsed < span)
				{
					break;
				}

				if(HandleEvent(skipped))
				{
					return true;
				}

				m_skippedElapsed -= span;
				m_skippedEvents.Remove(skipped);
			}
			return false;
		}

		bool NextSegment()
		{
			// Sums durations from the start index through the first event with IsEnabled false,
			// which becomes current, and queues the events before it for ProcessSkipped. If no
			// such event exists it returns false and leaves m_currentIndex unchanged.
			var start = m_currentIndex == SequenceSentinels.Unset ? 0 : m_currentIndex + 1;

			m_segmentFrames = 0;
			m_skippedEvents.Clear();

			var events = m_track.Events;

			for(int i = start; i < events.Count; i++)
			{
				var ev = events[i];
				m_segmentFrames += ev.Duration;

				if(!ev.IsEnabled)
				{
					m_currentIndex = i;
					return true;
				}

				m_skippedEvents.Add(ev);
			}
			return false;
		}

		TimelineEvent NextEvent()
		{
			var events = m_track.Events;

			if(HandleEvent(events[m_currentIndex]))
			{
				return events[m_currentIndex];
			}

			if(NextSegment())
			{
				return events[m_currentIndex];
			}

			return null;
		}

		bool HandleEvent(TimelineEvent ev)
		{
			var jumped = false;

			// With AutoPlay on, loop markers are ignored and only LoopMode applies.
			if(!SessionController.Instance.AutoPlay)
			{
				switch(ev.Kind)
				{
				case RenderPass.LoopStart:
					m_stack.TryPush(ev);
					break;
				case RenderPass.LoopEnd:
					{
						var frame = m_stack.AdvanceTop();
						if(frame != null)
						{
							// With MaxRepeats 2, the first and second LoopEnd jump back and the
							// third pops the frame, so the body plays three times; -1 never pops.
							if(ev.MaxRepeats != -1 && frame.Repeats > ev.MaxRepeats)
							{
								m_stack.Pop();
							}
							else
							{
								// The loop-start event itself becomes current again. When it is
								// reached, TryPush refuses the duplicate and the next segment
								// begins after it.
								m_currentIndex = m_track.Events.IndexOf(frame.Event);
								m_segmentFrames = ev.Cost;
								m_skippedEvents.Clear();
								jumped = true;
							}
						}
					}
					break;
				}
			}

			// Any other LoopMode value leaves Loop unchanged.
			switch(ev.LoopMode)
			{
			case CullMode.On:
				Loop = true;
				break;
			case CullMode.Off:
				Loop = false;
				break;
			}

			return jumped;
		}
	}
}
