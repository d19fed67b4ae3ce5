/*
 * Plays segments of a group's track, advancing a Target frame by frame over elapsed time. Animate
 * starts a new segment when the Segment slot fires, then applies each GlyphRun that timing
 * reaches, and Update queues a draw with the current segment index and frame.
 */
using Geometry;

namespace Core
{
	internal class GroupView : ElementInstance
	{
		private Target target;
		private SceneNode node;
		private GroupObject group;
		private IntAndRefValue segmentValue;

		public override Element Element { get { return this.group; } }

		/// <summary>
		/// -1 means no segment has been chosen yet, and Refresh resets it to this.
		/// </summary>
		private int segmentIndex = -1;
		internal GroupView(SceneNode node, GroupObject group)
		{
			this.node = node;
			this.group = group;
			this.target = new Target();
			this.target.Project = group.Context;
			this.segmentValue = (IntAndRefValue)NodeFactory.Instance.Create(EffectType.Segment);
			this.node.Slots.ClearExtraSlots();
			this.node.Slots.SetSlot(EffectType.Segment, this.segmentValue);
		}

		public override Vector2 GetSize()
		{
			return this.group.Track.Extent;
		}

		internal override void Update()
		{
			this.group.QueueDraw(this.node.ElementId, this.node.Transform, this.node.Slots.Blend, this.segmentIndex, this.target.Frame);
		}

		internal override void Refresh()
		{
			this.segmentIndex = -1;
			this.target.Reset();
		}

		internal override void Animate(float moveTime)
		{
			Sequencer trigger = this.node.Slots.GetSlot(EffectType.Segment);
			SequenceDriver track = this.group.Track;
			if (trigger != null && trigger.EventFired)
			{
				this.segmentIndex = this.segmentValue.IntValue;
				this.target.Rewind();
				// Frame 0 of the new segment is applied at once, and a missing frame 0 skips the
				// timing work for this call.
				GlyphRun first = track.GetSegmentAt(this.segmentIndex, 0);
				if (first == null)
				{
					return;
				}
				first.Apply(this.target);
			}

			if (SessionController.Instance.AutoPlay)
			{
				// In auto-play the frame is set to -1 and no time is accumulated.
				this.target.Frame = -1;
				return;
			}

			this.target.Elapsed += moveTime;
			while (true)
			{
				// A pending delay absorbs elapsed time first. With Delay 0.05, FrameDuration 0.1
				// and Elapsed 0.27, the delay leaves 0.22, two frames advance, and 0.02 carries
				// over.
				if (this.target.Delay > 0f)
				{
					if (this.target.Delay >= this.target.Elapsed)
					{
						this.target.Delay -= this.target.Elapsed;
						this.target.Elapsed = 0f;
						return;
					}
					this.target.Elapsed -= this.target.Delay;
					this.target.Delay = 0f;
				}
				if (this.target.Elapsed < this.target.FrameDuration)
				{
					return;
				}
				this.target.Elapsed -= this.target.FrameDuration;
				this.target.Frame += 1;
				GlyphRun next = track.GetSegmentAt(this.segmentIndex, this.target.Frame);
				// When the next frame has no run, the loop stops with Frame already advanced past
				// the last run.
				if (next == null)
				{
					return;
				}
				// The run receives the target, so any field it changes takes effect on the next
				// pass of the loop.
				next.Apply(this.target);
			}
		}
	}
}
