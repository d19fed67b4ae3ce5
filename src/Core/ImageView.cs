/*
 * Plays a scene element backed by an ImageObject: it clones the source component's Project once
 * that source is ready and drives the clone's timeline. The constructor creates PlayState and
 * ClipName values and installs them in the node's slots. Animate reacts when those slots fire: it
 * loads or unloads the source, acquires the project, switches clips, or else flushes the project's
 * queue and advances the timeline. Until a project exists, Draw, Refresh and Sync return without
 * doing anything.
 */
namespace Core
{
    using Geometry;
    using System;

    public class ImageView : ElementInstance
    {
        private Project project;
        private ImageObject image;
        private SceneNode node;
        private FlagsValue playState;
        private StringValue clipName;

        public override Element Element
        {
            get { return this.image; }
        }

        public Project CurrentProject
        {
            get { return this.project; }
        }

        internal ImageView(SceneNode node, ImageObject image)
        {
            this.node = node;
            this.image = image;
            this.playState = (FlagsValue) NodeFactory.Instance.Create(EffectType.PlayState);
            this.clipName = (StringValue) NodeFactory.Instance.Create(EffectType.ClipName);
            // Extra slots are cleared before the two slot values are installed. The fields keep
            // references to the same objects, so Animate can read what the slots receive.
            this.node.Slots.ClearExtraSlots();
            this.node.Slots.SetSlot(EffectType.PlayState, this.playState);
            this.node.Slots.SetSlot(EffectType.ClipName, this.clipName);
        }

        /// <summary>
        /// Drawing is skipped when no project has been acquired or when no clip is selected
        /// (CurrentClip -1). The offset and default style are applied only after the texture is
        /// drawn, and only when the timeline has a root node.
        /// </summary>
        private void Draw(ITransform transform, Color32 color)
        {
            if (this.project == null)
            {
                return;
            }
            SceneLayer timeline = this.project.Timeline;
            if (timeline.CurrentClip == -1)
            {
                return;
            }
            this.image.DrawTexture(this.node.ElementId, transform, color);
            if (timeline.RootNode != null)
            {
                timeline.ApplyOffset(transform);
                timeline.ApplyDefaultStyle();
            }
        }

        internal override void Update()
        {
            this.Draw(this.node.Transform, this.node.Slots.Blend);
        }

        internal override void Refresh()
        {
            if (this.project == null)
            {
                return;
            }
            // Rewinds the timeline to 0 and advances it once.
            this.project.Timeline.Position = 0f;
            this.project.Timeline.Advance();
        }

        internal void Sync()
        {
            if (this.project == null)
            {
                return;
            }
            if (this.project.Timeline.CurrentClip == -1)
            {
                return;
            }
            this.project.Timeline.UpdateAll();
        }

        /// <summary>
        /// The source whether or not it is ready; ImageObject.Source gives only a ready one.
        /// </summary>
        private ComponentInstance SourceInstance
        {
            get { return (ComponentInstance)this.image.Context.Effects.Get(this.image.SourceIndex); }
        }

        internal override void Animate(float elapsed)
        {
            // The PlayState slot's sequencer reports whether an event fired this frame; the
            // requested state itself is read from the playState value.
            Sequencer playEvent = this.node.Slots.GetSlot(EffectType.PlayState);
            ComponentInstance source;
            if (playEvent.EventFired)
            {
                switch (this.playState.Flags)
                {
                    // Loading is requested only while no project is held; a Loaded event with a
                    // live project does nothing.
                    case LoopState.Loaded:
                        if (this.project == null)
                        {
                            source = this.SourceInstance;
                            source.Load(this.image.Context);
                        }
                        break;

                    // Unloading also resets and drops the project, so the block below goes back to
                    // waiting on the source.
                    case LoopState.Unloaded:
                        source = this.SourceInstance;
                        source.Unload();
                        if (this.project != null)
                        {
                            this.project.Reset();
                            this.project = null;
                        }
                        break;
                }
            }
            if (this.project == null)
            {
                source = this.SourceInstance;
                // A requested source is pumped here until it is ready.
                source.Update();
                if (source.IsReady)
                {
                    // Each view works on its own clone, parented to the image's context, rather
                    // than on the source's model.
                    this.project = source.Model.Clone();
                    this.project.Parent = this.image.Context;
                }
                else
                {
                    // While the source is not ready, nothing else happens this frame.
                    return;
                }
            }
            bool clipChanged = false;
            Sequencer clipEvent = this.node.Slots.GetSlot(EffectType.ClipName);
            if (clipEvent != null)
            {
                // The ClipName slot may hold no sequencer; the clip is then treated as unchanged.
                clipChanged |= clipEvent.EventFired;
            }
            SceneLayer timeline = this.project.Timeline;
            // The tint is refreshed every frame, before the clip is handled.
            timeline.TintColor = this.node.Slots.Blend;
            if (clipChanged)
            {
                NamedPageStore clips = this.project.Instruments;
                // The clip is found by name in the Instruments store and selected in both the
                // timeline and the store, and the timeline is rewound. The method returns early,
                // so no queue flush or Shift happens on a frame where the clip changes.
                int index = clips.IndexOfName(this.clipName.Value);
                timeline.SelectClip(index);
                clips.CurrentIndex = index;
                timeline.Position = 0f;
                timeline.Advance();
                return;
            }
            // CurrentProject is the same project acquired above. Queued work is flushed before the
            // timeline shifts by the elapsed time.
            this.CurrentProject.FlushQueue();
            timeline.Shift(this.node.Transform, elapsed);
        }

        public override Vector2 GetSize()
        {
            // Unlike SourceInstance, image.Source is null until the source is ready, so the size
            // falls back to ImageObject.DefaultSize before that.
            ComponentInstance source = this.image.Source;
            if (source != null)
            {
                return source.Model.Song.FrameSize;
            }
            return ImageObject.DefaultSize;
        }
    }
}
