using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Geometry;

namespace Core {
    /// <summary>
    /// Lays text out into segments by replaying its modifiers, and tracks the largest segment size
    /// as Extent.
    /// </summary>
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
            Stepper = SessionController.Instance.Factory.CreateSource(0);
        }

        /// <summary>
        /// Assumes at least one segment exists; with none it throws.
        /// </summary>
        internal LineLayout CurrentSegment() {
            return segments[segments.Count - 1];
        }

        /// <summary>
        /// Queued callbacks become children of the new glyph run, so each callback attaches only to
        /// the next emitted run.
        /// </summary>
        internal void Emit(IPoseTarget br, Color32 coord) {
            GlyphRun npt = new GlyphRun(br, coord);
            pendingVisitors.ForEach(delegate(IVisitor qet) { npt.AddChild(qet); });
            pendingVisitors.Clear();
            CurrentSegment().LastBox().AddGlyph(npt);
        }

        internal void QueueCallback(IVisitor qet) {
            pendingVisitors.Add(qet);
        }

        internal LineLayout AddSegment() {
            LineLayout rt = new LineLayout();
            segments.Add(rt);
            return rt;
        }

        public void Reset() {
            modifiers.Clear();
            segments.Clear();
            Stepper.Update();
        }

        public void AddModifier(TrackModifier node) {
            modifiers.Add(node);
        }

        /// <summary>
        /// Order matters: output is cleared before the modifiers replay, and the stepper is reset
        /// afterwards. Extent is then the per-axis maximum; for example, sizes (4,2) and (3,5) give
        /// (4,5).
        /// </summary>
        public void Rebuild() {
            Stepper.Update();
            segments.Clear();
            pendingVisitors.Clear();
            Stepper.Stop();
            modifiers.ForEach(delegate(TrackModifier di) {di.Execute(this);});
            Stepper.Reset();
            Extent = Vector2.Zero;
            segments.ForEach(delegate(LineLayout rt) {
                rt.Measure();
                Extent = new Vector2(Math.Max(Extent.X, rt.Size.X), Math.Max(Extent.Y, rt.Size.Y));
            });
        }

        /// <summary>
        /// Out-of-range segment indexes are clamped to the first or last segment; with no segments
        /// this returns null.
        /// </summary>
        internal GlyphRun GetSegmentAt(int curRoute, int curNode) {
            if (segments.Count == 0) {
                return null;
            }

            if(curRoute < 0) {
                curRoute = 0;
            }
            if (curRoute >= segments.Count) {
                curRoute = segments.Count - 1;
            }
            
            return segments[curRoute].GlyphAt(curNode);
        }

        public void EmitAt(int time, ITransform res, Color32 scr, int curRoute, int curNode) {
            if(segments.Count == 0) {
                return;
            }
            
            if(curRoute < 0) {
                curRoute = 0;
            }
            if(curRoute >= segments.Count) {
                curRoute = segments.Count - 1;
            }
            
            segments[curRoute].Layout(time, res, scr, curNode);
        }
        
        public void Dispose() {
            modifiers.Clear();
            Stepper.Release();
        }
        
        /// <summary>
        /// The Extent read here is overwritten by Rebuild at the end.
        /// </summary>
        internal void Load(IValueReader br) {
            Reset();
            Origin = ReaderExtensions.ReadColor(br);
            Extent = ReaderExtensions.ReadVector2(br);
            
            int size = br.ReadShort();
            for(int i = 0; i < size; ++i) {
                Mixdown di = (Mixdown) br.ReadByte();
                TrackModifier node = null;

                switch(di) {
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
                
                node.Read(br);
                AddModifier(node);
            }
            
            Rebuild();
        }
    }
}
