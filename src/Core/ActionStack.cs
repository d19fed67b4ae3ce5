/*
 * Tracks nested loop blocks as a stack of frames, each holding a loop-start event and how many
 * times its end has been reached.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	internal class ActionStack
	{
		Stack<ActionFrame> m_frames = new Stack<ActionFrame>();

		internal void Clear()
		{
			m_frames.Clear();
		}

		internal void Pop()
		{
			m_frames.Pop();
		}

		internal bool TryPush(TimelineEvent ev)
		{
			// Pushing the event already on top is refused, so returning to the same loop start
			// does not nest it again.
			if(m_frames.Count > 0 && m_frames.Peek().Event == ev)
			{
				return false;
			}

			m_frames.Push(new ActionFrame(ev, 0));
			return true;
		}

		internal ActionFrame AdvanceTop()
		{
			if(m_frames.Count <= 0)
			{
				return null;
			}

			var top = m_frames.Peek();
			top.Repeats++;
			return top;
		}
	}

	internal class ActionFrame
	{
		public TimelineEvent Event;
		public int Repeats;

		public ActionFrame(TimelineEvent ev, int repeats)
		{
			Event = ev;
			Repeats = repeats;
		}
	}

}
