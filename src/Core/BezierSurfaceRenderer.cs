using System;
using Geometry;

namespace Core {
    /// <summary>
    /// Draws a bicubic patch whose edges come from four keyframed path points, which are stored in
    /// the owning node's slots.
    /// </summary>
    internal class BezierSurfaceRenderer : ElementInstance {
        internal const float TessellationStep = 3.0f;
        private GridTile2 tile;
        private SceneNode node;
        private CounterValue cost;          // Counter slot; kept on the node, not read here
        private DataNode startTime;      // Data slot; kept on the node, not read here
        private PointState progress;     // Texture offset, applied in Animate
        private VectorKeyframe[] pathPoints;   // The four keyframed edges of the patch
        private ITransform transform;
        
        public override Element Element {
            get {return tile;}
        }

        public override Vector2 GetSize() {
            return tile.Extent;
        }
        
        internal BezierSurfaceRenderer(SceneNode player, GridTile2 type) {
            node = player;
            tile = type;
            transform = SessionController.Instance.Factory.GetTransform();
            transform.LoadIdentity();

            NodeFactory dg = NodeFactory.Instance;
            
            cost = (CounterValue) dg.Create(EffectType.Cost);
            startTime = (DataNode) dg.Create(EffectType.StartTime);
            progress = (PointState) dg.Create(EffectType.Progress);
            pathPoints = new VectorKeyframe[4];
            pathPoints[0] = (VectorKeyframe) dg.Create(EffectType.PathPoint0);
            pathPoints[1] = (VectorKeyframe) dg.Create(EffectType.PathPoint1);
            pathPoints[2] = (VectorKeyframe) dg.Create(EffectType.PathPoint2);
            pathPoints[3] = (VectorKeyframe) dg.Create(EffectType.PathPoint3);

            NodeSlots pmap = node.Slots;
            // Clears old extra slots first, so that only this renderer's seven parameters stay on
            // the node.
            pmap.ClearExtraSlots();
            pmap.SetSlot(EffectType.Cost, cost);
            pmap.SetSlot(EffectType.StartTime, startTime);
            pmap.SetSlot(EffectType.Progress, progress);
            pmap.SetSlot(EffectType.PathPoint0, pathPoints[0]);
            pmap.SetSlot(EffectType.PathPoint1, pathPoints[1]);
            pmap.SetSlot(EffectType.PathPoint2, pathPoints[2]);
            pmap.SetSlot(EffectType.PathPoint3, pathPoints[3]);
        }
        
        internal override void Refresh() {
            // Nothing to refresh
        }
        
        /// <summary>
        /// Writes (Rows+1)*(Columns+1) vertices in row-major order. For example, a 2x3 grid gives
        /// 12 vertices, indexed 0 to 11.
        /// </summary>
        private void BuildSurface(ITransform res, Color32 arg2) {
            
            IBufferWriter eff = tile.Mesh;
            
            if(eff != null) {
                eff.Lock(node.ElementId);
                
                VectorKeyframe[] points = pathPoints;
                int pcount1 = tile.GridSize.X;
                int pcount2 = tile.GridSize.Y;
                int fullcount = 0;
                
                for(int i = 0; i <= pcount2; ++i) {
                    // Rows is the divisor, so a grid with zero rows gives NaN parameters; the same
                    // holds for Columns below.
                    float step = (float) i / pcount2;
                    // The left and right control curves come from the A/C points of keyframes 0 to
                    // 3 and 1 to 2 at this row's parameter.
                    Vector2 newEnter = GeometryUtil.ScaledHermite(points[0].PointA, points[0].PointC, points[3].PointA, points[3].PointC, step, TessellationStep);
                    Vector2 newExit = GeometryUtil.ScaledHermite(points[1].PointA, points[1].PointC, points[2].PointA, points[2].PointC, step, TessellationStep);
                    
                    // Lerps the B points between keyframes 0 and 3; at step 0.5 the result is
                    // their midpoint.
                    Vector2 line1 = points[3].PointB;
                    line1.Subtract(points[0].PointB);
                    line1.Scale(step);
                    line1.Add(points[0].PointB);
                    
                    Vector2 line2 = points[2].PointB;
                    line2.Subtract(points[1].PointB);
                    line2.Scale(step);
                    line2.Add(points[1].PointB);
                    
                    for(int j = 0; j <= pcount1; ++j) {
                        eff.SetPosition(
                            fullcount, 
                            GeometryUtil.ScaledHermite(newEnter, line1, newExit, line2, (float) j / pcount1, TessellationStep)
                        );
                        ++fullcount;
                    }
                }
                
                eff.Unlock();
            }

            // Draws even when the tile has no mesh, using whatever vertex data it already holds.
            tile.Draw(node.ElementId, res, arg2, transform);
        }
        
        internal override void Update() {
            BuildSurface(node.Transform, node.Slots.Blend);
        }

        /// <summary>
        /// Moves the transform by the current progress point; arg1 is not used.
        /// </summary>
        internal override void Animate(float arg1) {
            PointState remItem = (PointState) node.Slots[EffectType.Progress];
            transform.Offset(remItem.Point);
        }
    }
}
