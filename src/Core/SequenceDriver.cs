/*
 * Builds line layouts of glyph runs from a list of track modifiers and draws them. Load reads an
 * origin color, an extent and typed modifier records. Rebuild then clears the segments and pending
 * callbacks, lets each modifier execute against this driver, and measures every segment to set the
 * extent. Runs of glyphs enter the last segment through Emit, which also takes any visitors queued
 * since the previous Emit. EmitAt and GetSegmentAt reach a segment by a clamped index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Geometry;

namespace Core {
    public class SequenceDriver : IDisposable {
        private float time;
        private int frameIndex;
        private Color32 anchor;

        private List<IVisitor> pendingVisitors = new List<IVisitor>();
        private List<LineLayout> segments = new List<LineLayout>();
        private List<TrackModifier> modifiers = new List<TrackModifier>();

        private IEffectHost stepper;
        private Vector2 extent;
        
        private Color32 origin;
        
        private Element owner;
        
        internal float Time {
            get {
                return time;
            }
            set {
                time = value;
            }
        }
        
        internal int FrameIndex {
            get {
                return frameIndex;
            }
            set {
                frameIndex = value;
            }
        }
        
        internal Color32 Anchor {
            get {
                return anchor;
            }
            set {
                anchor = value;
            }
        }
        
        internal IEffectHost Stepper {
            get {
                return stepper;
            }
            private set {
                stepper = value;
            }
        }
        
        public Vector2 Extent {
            get {
                return extent;
            }
            private set {
                extent = value;
            }
        }
        public Color32 Origin {
            get {
                return origin;
            }
            set {
                origin = value;
            }
        }

        internal Element Owner {
            get {
                return owner;
            }
            private set {
                owner = value;
            }
        }

        /// <summary>
        /// Both collections are read-only views of the live lists, so later additions appear in
        /// them.
        /// </summary>
        public ReadOnlyCollection<LineLayout> Segments {
            get {
                return segments.AsReadOnly();
            }
        }

        public ReadOnlyCollection<TrackModifier> Modifiers {
            get {
                return modifiers.AsReadOnly();
            }
        }

        public SequenceDriver(Element window) {
            Owner = window;
            // The stepper lives for the whole driver and is released in Dispose.
            Stepper = SessionController.Instance.Factory.CreateSource(0);
        }

        internal LineLayout CurrentSegment() {
            // Needs at least one segment; with an empty list the index -1 throws
            // ArgumentOutOfRangeException.
            return segments[segments.Count - 1];
        }

        internal void Emit(IPoseTarget glyph, Color32 color) {
            GlyphRun run = new GlyphRun(glyph, color);
            // Every visitor queued since the last Emit becomes a child of this run, and the queue
            // is then emptied so none is attached twice.
            pendingVisitors.ForEach(delegate(IVisitor visitor) { run.AddChild(visitor); });
            pendingVisitors.Clear();
            CurrentSegment().LastBox().AddGlyph(run);
        }

        internal void QueueCallback(IVisitor visitor) {
            pendingVisitors.Add(visitor);
        }

        internal LineLayout AddSegment() {
            LineLayout segment = new LineLayout();
            segments.Add(segment);
            return segment;
        }

        public void Reset() {
            modifiers.Clear();
            segments.Clear();
            Stepper.Update();
        }

        public void AddModifier(TrackModifier node) {
            modifiers.Add(node);
        }

        public void Rebuild() {
            Stepper.Update();
            // Segments and queued visitors are discarded before the modifiers run, so the result
            // holds only what this pass adds. The stepper is stopped during the pass and reset
            // after it.
            segments.Clear();
            pendingVisitors.Clear();
            Stepper.Stop();
            modifiers.ForEach(delegate(TrackModifier modifier) {modifier.Execute(this);});
            Stepper.Reset();
            // Extent becomes the largest width and the largest height over all segments, taken
            // separately: sizes (10,4) and (6,9) give (10,9), and no segments gives zero.
            Extent = Vector2.Zero;
            segments.ForEach(delegate(LineLayout segment) {
                segment.Measure();
                Extent = new Vector2(Math.Max(Extent.X, segment.Size.X), Math.Max(Extent.Y, segment.Size.Y));
            });
        }

        internal GlyphRun GetSegmentAt(int segmentIndex, int glyphIndex) {
            if (segments.Count == 0) {
                return null;
            }

            // The segment index is clamped into range: with three segments, -1 reads segment 0 and
            // 7 reads segment 2. Only the glyph index is passed on unchanged.
            if(segmentIndex < 0) {
                segmentIndex = 0;
            }
            if (segmentIndex >= segments.Count) {
                segmentIndex = segments.Count - 1;
            }
            
            return segments[segmentIndex].GlyphAt(glyphIndex);
        }

        public void EmitAt(int index, ITransform transform, Color32 color, int segmentIndex, int limit) {
            // With no segments nothing is laid out; otherwise the index is clamped as in
            // GetSegmentAt.
            if(segments.Count == 0) {
                return;
            }
            
            if(segmentIndex < 0) {
                segmentIndex = 0;
            }
            if(segmentIndex >= segments.Count) {
                segmentIndex = segments.Count - 1;
            }
            
            segments[segmentIndex].Layout(index, transform, color, limit);
        }
        
        public void Dispose() {
            modifiers.Clear();
            Stepper.Release();
        }
        
        internal void Load(IValueReader reader) {
            // Reset empties the modifier list first, so loading replaces the old content rather
            // than adding to it.
            Reset();
            Origin = ReaderExtensions.ReadColor(reader);
            // This stored extent is replaced by the measured one when Rebuild runs at the end.
            Extent = ReaderExtensions.ReadVector2(reader);
            
            int size = reader.ReadShort();
            for(int i = 0; i < size; ++i) {
                // Each record begins with a kind byte. Only the four kinds below create a
                // modifier, which then reads its own fields from the same reader, so the next
                // record starts where that read stops.
                Mixdown kind = (Mixdown) reader.ReadByte();
                TrackModifier node = null;

                switch(kind) {
                    case Mixdown.Style: {
                        node = new TextStyle();
                        break;
                    }
                    case Mixdown.Color: {
                        node = new ColorCommand();
                        break;
                    }
                    case Mixdown.Text: {
                        node = new TextCommand();
                        break;
                    }
                    case Mixdown.Value: {
                        node = new ValueCommand();
                        break;
                    }
                }
                
                node.Read(reader);
                AddModifier(node);
            }
            
            Rebuild();
        }
    }
}
