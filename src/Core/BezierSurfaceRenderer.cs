/*
 * Draws a grid tile as a curved patch shaped by four path keyframes. The constructor makes fresh
 * value holders through NodeFactory and installs them in the scene node's slots. Update refills
 * the tile's mesh positions from the four keyframes and draws the tile with the node's transform
 * and blend color. Animate shifts the texture transform that the next draw uses.
 */
using System;
using Geometry;

namespace Core {
    internal class BezierSurfaceRenderer : ElementInstance {
        internal const float TessellationStep = 3.0f;
        private GridTile2 tile;
        private SceneNode node;
        private CounterValue cost;          // Counter slot; kept on the node, not read here
        private DataNode startTime;      // Data slot; kept on the node, not read here
        private PointState progress;     // Texture offset, applied in Animate
        private VectorKeyframe[] pathPoints;   // The four keyframed edges of the patch
        private ITransform uvTransform;
        
        public override Element Element {
            get {return tile;}
        }

        public override Vector2 GetSize() {
            return tile.Extent;
        }
        
        internal BezierSurfaceRenderer(SceneNode node, GridTile2 tile) {
            this.node = node;
            this.tile = tile;
            // The texture transform belongs to this renderer and starts as identity, so the
            // surface is drawn with no texture shift until Animate first runs.
            uvTransform = SessionController.Instance.Factory.GetTransform();
            uvTransform.LoadIdentity();

            NodeFactory factory = NodeFactory.Instance;
            
            cost = (CounterValue) factory.Create(EffectType.Cost);
            startTime = (DataNode) factory.Create(EffectType.StartTime);
            progress = (PointState) factory.Create(EffectType.Progress);
            pathPoints = new VectorKeyframe[4];
            pathPoints[0] = (VectorKeyframe) factory.Create(EffectType.PathPoint0);
            pathPoints[1] = (VectorKeyframe) factory.Create(EffectType.PathPoint1);
            pathPoints[2] = (VectorKeyframe) factory.Create(EffectType.PathPoint2);
            pathPoints[3] = (VectorKeyframe) factory.Create(EffectType.PathPoint3);

            NodeSlots slots = node.Slots;
            // Extra slots are cleared first. The seven holders below then occupy the slots for
            // their effect types, and the renderer keeps its own references to them.
            slots.ClearExtraSlots();
            slots.SetSlot(EffectType.Cost, cost);
            slots.SetSlot(EffectType.StartTime, startTime);
            slots.SetSlot(EffectType.Progress, progress);
            slots.SetSlot(EffectType.PathPoint0, pathPoints[0]);
            slots.SetSlot(EffectType.PathPoint1, pathPoints[1]);
            slots.SetSlot(EffectType.PathPoint2, pathPoints[2]);
            slots.SetSlot(EffectType.PathPoint3, pathPoints[3]);
        }
        
        internal override void Refresh() {
            // Nothing to refresh
        }
        
        private void BuildSurface(ITransform transform, Color32 color) {
            
            // With no mesh the vertex rebuild is skipped, but the tile is still drawn below.
            IBufferWriter mesh = tile.Mesh;
            
            if(mesh != null) {
                // Positions are written only between Lock and Unlock.
                mesh.Lock(node.ElementId);
                
                VectorKeyframe[] points = pathPoints;
                int columns = tile.GridSize.X;
                int rows = tile.GridSize.Y;
                // Vertices are written row by row, (columns + 1) per row, so vertex = i * (columns
                // + 1) + j; a grid of 3 columns by 2 rows gives 12 positions, indices 0 to 11.
                int vertex = 0;
                
                for(int i = 0; i <= rows; ++i) {
                    float step = (float) i / rows;
                    // The row's two ends lie on the curves through the A/C points of keyframes 0 to 3
                    // and 1 to 2 at this row's parameter.
                    Vector2 rowStart = GeometryUtil.ScaledHermite(points[0].PointA, points[0].PointC, points[3].PointA, points[3].PointC, step, TessellationStep);
                    Vector2 rowEnd = GeometryUtil.ScaledHermite(points[1].PointA, points[1].PointC, points[2].PointA, points[2].PointC, step, TessellationStep);
                    
                    // Each row's tangents blend linearly between the B points: the start tangent
                    // goes from keyframe 0 to keyframe 3 and the end tangent from keyframe 1 to
                    // keyframe 2, so at step 0.5 with B0 (0,0) and B3 (4,2) the start tangent is
                    // (2,1).
                    Vector2 startTangent = points[3].PointB;
                    startTangent.Subtract(points[0].PointB);
                    startTangent.Scale(step);
                    startTangent.Add(points[0].PointB);
                    
                    Vector2 endTangent = points[2].PointB;
                    endTangent.Subtract(points[1].PointB);
                    endTangent.Scale(step);
                    endTangent.Add(points[1].PointB);
                    
                    for(int j = 0; j <= columns; ++j) {
                        // Across the row, the column fraction j / columns is the curve parameter,
                        // and the two blended tangents shape the curve.
                        mesh.SetPosition(
                            vertex, 
                            GeometryUtil.ScaledHermite(rowStart, startTangent, rowEnd, endTangent, (float) j / columns, TessellationStep)
                        );
                        ++vertex;
                    }
                }
                
                mesh.Unlock();
            }

            tile.Draw(node.ElementId, transform, color, uvTransform);
        }
        
        internal override void Update() {
            // The node's blend value serves as the draw color, and the mesh is rebuilt on every
            // Update.
            BuildSurface(node.Transform, node.Slots.Blend);
        }

        /// <summary>
        /// Moves the texture by the current progress point; elapsed is not used.
        /// </summary>
        internal override void Animate(float elapsed) {
            // Reads the holder currently in the Progress slot, not the field kept by the
            // constructor.
            PointState offset = (PointState) node.Slots[EffectType.Progress];
            uvTransform.Offset(offset.Point);
        }
    }
}
