/*
 * Provides 2D geometry for keyframe blending and hit testing. PointState and CurveState are
 * blendable key values: Blend weighs two keys by a fraction, either along a straight line or, for
 * curve keys, along a Hermite curve whose tangents come from the keys' Handles. GeometryUtil holds
 * the curve formulas, transform composition with pooled temporaries, and the point, box, segment
 * and polygon tests. PolygonsOverlap builds on the bounds, segment and point-in-polygon tests.
 * Vector2 is a struct, so the helpers change their own copies of arguments and leave the caller's
 * values alone.
 */
using System;
using System.Linq;
using Geometry;

namespace  Core
{
	public class PointState : IBlendable
	{
		public Vector2 Point { get; set; }

		public PointState() : this( Vector2.Zero ) { }
		public PointState( Vector2 value ) { Point = value; }

		public IBlendable Duplicate() { return new PointState( Point ); }

		public void Assign( IBlendable obj ) { Point = ( ( PointState )obj ).Point; }

		public void Merge( IBlendable src ) { Assign( src ); }

		public void Apply( IValueReader src ) { Point = ReaderExtensions.ReadVector2( src ); }

		/// <summary>
		/// The result is b + (a - b) * divisor, so divisor 1 gives a and 0 gives b. With a = (10,
		/// 0), b = (0, 0) and divisor 0.25, the point is (2.5, 0).
		/// </summary>
		public void Blend( IBlendable a, IBlendable b, float divisor )
		{
			Vector2 p1 = ( ( PointState )b ).Point;
			Vector2 p0 = ( ( PointState )a ).Point;
			p0.Subtract( p1 );
			p0.Scale( divisor );
			p0.Add( p1 );
			Point = p0;
		}
	}

	public class CurveState : IBlendable
	{
		public const float DefaultTension = 3;

		public Vector2 Point { get; set; }
		public PlayMode Mode { get; set; }
		public float[] Handles { get; private set; }


		public CurveState()
		{
			Point = Vector2.Zero;
			Mode = PlayMode.Straight;
			Handles = new float[ 2 ];
		}

		public CurveState( CurveState src )
		{
			Handles = new float[ 2 ];
			Assign( src );
		}

		public IBlendable Duplicate() { return new CurveState( this ); }

		public void Assign( IBlendable src )
		{
			CurveState i = ( CurveState )src;
			Point = i.Point;
			Mode = i.Mode;
			Array.Copy( i.Handles, Handles, i.Handles.Length );
		}

		public void Merge( IBlendable src ) { Assign( src ); }

		public void Blend( IBlendable a, IBlendable b, float c1 )
		{
			CurveState k = ( CurveState )b;
			CurveState i = ( CurveState )a;
			Vector2 pt = i.Point;
			// The branch follows this instance's own Mode, not the modes of a or b; any other Mode
			// leaves Point unchanged.
			switch ( Mode )
			{
			case PlayMode.Straight:
					{
						pt.Subtract( k.Point );
						pt.Scale( c1 );
						pt.Add( k.Point );

						Point = pt;
						break;
					}
			case PlayMode.Curve:
				{
					switch ( k.Mode )
					{
					case PlayMode.Straight:
					case PlayMode.Curve:
						Vector2 c3 = Vector2.Zero;
						// b's handles serve as the start tangent only when b is a curve key;
						// otherwise the tangent is zero. The curve runs from b to a, so c1 = 0
						// gives b's point and 1 gives a's, matching the straight case. The tangent
						// scale 3 equals DefaultTension.
						if ( k.Mode == PlayMode.Curve ) { c3 = new Vector2( k.Handles[ 0 ], k.Handles[ 1 ] ); }
						Point = GeometryUtil.ScaledHermite( k.Point,
														  c3, pt,
														  new Vector2( i.Handles[ 0 ], i.Handles[ 1 ] ),
														  c1, 3.0f );
						break;
					}
					break;
				}
			}

		}

		public void Apply( IValueReader src )
		{
			Point = ReaderExtensions.ReadVector2( src );
			Mode = src.Read<PlayMode>();
			for ( int i = src.ReadShort(), n = 0; n < i; n++ ) Handles[ n ] = src.ReadFloat();
		}
	}

	public class GeometryUtil
	{
		/// <summary>
		/// Builds target to scale and rotate about the pivot, then move to the position.
		/// </summary>
		internal static void ComposeTransform( ITransform target, Vector2 pivot, Vector2 scale, float angle, Vector2 position )
		{
			MatrixPool.Instance.Scoped( delegate( IDrawable pool )
			{
				ITransform translation = pool.GetTransform();
				ITransform scaling = pool.GetTransform();
				ITransform fromPivot = pool.GetTransform();
				ITransform toPivot = pool.GetTransform();
				ITransform rotation = pool.GetTransform();

				translation.Translate( position );
				scaling.Scale( scale );
				rotation.Rotate( angle );
				fromPivot.Translate( pivot );
				toPivot.CopyFrom( fromPivot );
				toPivot.Invert();

				target.CopyFrom( translation );
				target.PreMultiply( fromPivot );
				target.PreMultiply( rotation );
				target.PreMultiply( scaling );
				target.PreMultiply( toPivot );
			} );
		}

		/// <summary>
		/// Cubic Hermite with P0 and P2 as end points and P1 and P3 as their tangents. The weights
		/// are c1 + 1 = 2t³ − 3t² + 1, c2 − t² + t = t³ − 2t² + t, −c1 = 3t² − 2t³ and c2 = t³ −
		/// t². At t = 0 the result is P0, and at t = 1 it is P2.
		/// </summary>
		public static Vector2 Hermite( Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3, float t )
		{

			float t2 = t * t;
			float c1 = ( t + t - 3 ) * t2;
			float c2 = ( ( t - 1 ) * t2 );

			P0.Scale( c1 + 1 );
			P1.Scale( c2 - t2 + t );
			P2.Scale( -c1 );
			P3.Scale( c2 );

			P0.Add( P1 );
			P0.Add( P3 );
			P0.Add( P2 );

			return P0;
		}

		/// <summary>
		/// Same as Hermite with both tangents multiplied by s.
		/// </summary>
		public static Vector2 ScaledHermite( Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3, float t, float s )
		{

			float t2 = t * t;
			float c1 = ( t + t - 3 ) * t2;
			float c2 = ( ( t - 1 ) * t2 );

			P0.Scale( c1 + 1 );
			P1.Scale( ( c2 - t2 + t ) * s );
			P2.Scale( -c1 );
			P3.Scale( c2 * s );

			P0.Add( P1 );
			P0.Add( P3 );
			P0.Add( P2 );

			return P0;
		}

		public static Vector2 QuadraticBezier( Vector2 P0, Vector2 P1, Vector2 P2, float t )
		{
			// De Casteljau: a and b interpolate the two legs and c interpolates between them. For
			// P0 = (0, 0), P1 = (2, 2), P2 = (4, 0) and t = 0.5, the result is (2, 1).
			Vector2 a = P1;
			a.Subtract( P0 );
			a.Scale( t );
			a.Add( P0 );

			Vector2 b = P2;
			b.Subtract( P1 );
			b.Scale( t );
			b.Add( P1 );

			Vector2 c = b;
			c.Subtract( a );
			c.Scale( t );
			c.Add( a );

			return c;

		}

		public static float AngleBetween( Vector2 A, Vector2 B )
		{
			B.Subtract( A );
			return ( float )Math.Atan2( B.Y, B.X );
		}

		internal static bool IsClockwise( Vector2 A, Vector2 B, Vector2 C )
		{
			// True when the cross product of A→B and A→C is negative or NaN; zero, for collinear
			// points, gives false.
			if ( !( ( B.X - A.X ) * ( C.Y - A.Y ) - ( C.X - A.X ) * ( B.Y - A.Y ) >= 0 ) )
			{
				return true;
			}

			return false;

		}

		internal static bool IsInsidePolygon( Vector2[] pts, Vector2 point )
		{
			int count = pts.Length;
			if ( count <= 2 ) return false;
			// The closing edge from the last point to the first sets the side that every other
			// edge must match. The test therefore holds for convex polygons of either winding, and
			// fewer than three points never contain anything.
			bool sign = IsClockwise( pts[ count - 1 ], pts[ 0 ], point );
			for ( int i = 0; i < count - 1; i++ )
			{
				if ( sign != IsClockwise( pts[ i ], pts[ i + 1 ], point ) )
				{
					return false;
				}
			}
			return true;
		}

		internal static bool BoxContains( Vector2 size, ITransform transform, Vector2 point ) 
		{
			bool inside = false;
			
		
			// The delegate cannot return the result, so it sets the captured flag and each early
			// return leaves it false. Points on the box edges count as inside.
			MatrixPool.Instance.Scoped( delegate( IDrawable pool )
			{
				ITransform inverse = pool.GetTransform();
				
				inverse.CopyFrom( transform );
				inverse.Invert();
				// The point is taken into the local space of transform, then tested against the box
				// spanned by the origin and the size, in either direction.
				point = inverse.Transform( point );
				
				if ( point.X < Math.Min( size.X, 0 ) ) return;
				if ( point.X > Math.Max( size.X, 0 ) ) return;
				if ( point.Y < Math.Min( size.Y, 0 ) ) return;
				if ( point.Y > Math.Max( size.Y, 0 ) ) return;
				
				inside=true;
				} );
			
			return inside;
		}

		internal static double Distance( Vector2 A, Vector2 B )
		{
			A.Subtract(B);
			A.Multiply( A );
			return Math.Sqrt(A.X + A.Y);
		}
		
		internal static bool SegmentsIntersect( Vector2 A, Vector2 B, Vector2 C, Vector2 D )
		{
			if ( GeometryUtil.Distance(A, B)< 0.0001 )
			{
				return false;
			}
			
			if ( GeometryUtil.Distance(C, D)< 0.0001 )
			{
				return false;
			}
			Vector2 vecAB = new Vector2( B.X - A.X, B.Y - A.Y );
			Vector2 vecCD = new Vector2( D.X - C.X, D.Y - C.Y );
			
			float l = ( float )( vecAB.X * vecCD.Y - vecAB.Y * vecCD.X );
			
			// Parallel or collinear segments give a near-zero cross product and count as not
			// intersecting, even when they overlap.
			if ( Math.Abs( l ) < 0.0001f )
			{
				return false;
			}
			
			Vector2 vecAC = new Vector2( A.X - C.X, A.Y - C.Y );
			// s is the fraction along AB and t the fraction along CD where the lines meet; both
			// must lie in 0..1, ends included. For A = (0, 0), B = (2, 0), C = (1, −1) and D = (1,
			// 1), this gives l = 4, s = 0.5 and t = 0.5.
			float s = ( float )( vecAC.Y * vecCD.X - vecAC.X * vecCD.Y ) / l;
			
			if ( s < 0f || s > 1.0f )
			{
				return false;
			}
			
			float t = ( float )(vecAC.Y * vecAB.X - vecAC.X * vecAB.Y )/ l;
			
			if ( t < 0f || t > 1.0f )
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Takes the min and max corners of two boxes; boxes that only touch count as overlapping.
		/// </summary>
		private static bool BoundsOverlap( Vector2 lmn, Vector2 lpt, Vector2 rmn, Vector2 rpt )
		{
			if ( lmn.X > rpt.X ) return false;
			if ( lpt.X < rmn.X ) return false;
			if ( lmn.Y > rpt.Y ) return false;
			if ( lpt.Y < rmn.Y ) return false;
			
			return true;
		}
		
		internal static bool PolygonsOverlap( Vector2[] somePoints, Vector2[] otherPoints )
		{
			if ( somePoints == null ) return false;
			if ( otherPoints == null ) return false;
			if ( somePoints.Length <= 0 ) return false;
			if ( otherPoints.Length <= 0 ) return false;
			
			Vector2 mn = somePoints[ 0 ];
			Vector2 mx = somePoints[ 0 ];
			Vector2 mn1 = otherPoints[ 0 ];
			Vector2 mx1 = otherPoints[ 0 ];
			
			for ( int i = 1; i < somePoints.Length; i++ )
			{
				mn.X = Math.Min( somePoints[ i ].X, mn.X );
				mn.Y = Math.Min( somePoints[ i ].Y, mn.Y );
				mx.X = Math.Max( somePoints[ i ].X, mx.X );
				mx.Y = Math.Max( somePoints[ i ].Y, mx.Y );
			}

			for ( int i = 1; i < otherPoints.Length; i++ )
			{
				mn1.X = Math.Min( otherPoints[ i ].X, mn1.X );
				mn1.Y = Math.Min( otherPoints[ i ].Y, mn1.Y );
				mx1.X = Math.Max( otherPoints[ i ].X, mx1.X );
				mx1.Y = Math.Max( otherPoints[ i ].Y, mx1.Y );
			}

			if ( !GeometryUtil.BoundsOverlap( mn, mx, mn1, mx1 ) )
			{
				return false;
			}
			
			// Each edge of the first polygon, including the closing edge from its last point, is
			// tested against each edge of the second. save tracks the previous point of the second
			// polygon the same way.
			Vector2 current = somePoints[ somePoints.Length - 1 ];
			
			foreach ( var point in somePoints )
			{
				Vector2 save = otherPoints[ otherPoints.Length - 1 ];
				foreach ( Vector2 other in otherPoints )
				{
					if ( GeometryUtil.SegmentsIntersect( current, point, save, other ) ) return true;
					
					save = other;
				}
				
				current = point;
			}

			// With no edges crossing, the polygons overlap only if one lies wholly inside the
			// other, so each vertex of one polygon is tested against the other.
			foreach ( Vector2 other in otherPoints )
			{
				if ( GeometryUtil.IsInsidePolygon( somePoints, other ) ) return true;
			}
			
			foreach ( Vector2 other in somePoints )
			{
				if ( GeometryUtil.IsInsidePolygon( otherPoints, other ) ) return true;
			}
			
			return false;
		}
	}
}
