/*
 * Defines three elements that draw through resources found by index in Context.Effects.
 * ImageObject draws a pass sized and tinted from a ready ComponentInstance's capture settings; the
 * pass is built on first draw and dropped by Reset. SymbolObject stores a resource index together
 * with a start and a length. GroupObject draws its own pass scaled to its SequenceDriver's extent,
 * then lets the driver emit its sequence. Lookups by index are cached and cleared whenever the
 * index changes.
 */
using System;
using System.Linq;
using Geometry;
using Microsoft.DirectX.Direct3D;


namespace Core
{
	public class ImageObject : Element
	{
		private IEffectPass pass;
		private ComponentInstance source;
		public int SourceIndex
		{
			get { return sourceIndex; }
			set
			{
				sourceIndex = value;
				source = null;
			}
		}
		public ComponentInstance Source
		{
			get
			{
				// Nothing is cached while the entry is missing or not ready, so each access
				// retries until the source is available.
				if ( source == null )
				{
					ComponentInstance instance = ( ComponentInstance )Context.Effects.Get( sourceIndex );
					if ( instance == null ) return null;
					if ( !instance.IsReady ) return null;
					source = instance;
				}
				return source;
			}
		}
		public Color32 Tint = new Color32( 0, 0, 0, 0xff );
		internal static readonly Vector2 DefaultSize = new Vector2( 10, 10 );
		private int sourceIndex = -1;
		
		public ImageObject() { }
		
		public override BufferKind Kind { get { return BufferKind.Image; } }

		public override ElementInstance CreateInstance( SceneNode node )
		{

			return new ImageView( node, this );

		}

		internal void DrawTexture( int index, ITransform transform, Color32 color )
		{
			// The pass is built on the first draw that finds a ready source. Tint is then replaced
			// by the source's background colour, overriding the value Read loaded. A later
			// SourceIndex change does not rebuild the pass; only Reset clears it.
			if ( pass == null )
			{
				ComponentInstance i = Source;
				if ( i == null ) return;
				CaptureSettings settings = i.Model.Song;
				pass = SessionController.Instance.Factory.CreateEffectPass( base.Index );
				pass.Apply( settings.FrameSize );
				Tint = settings.BackColor;
			}
			color.Modulate( this.Tint );
			pass.Render( index, transform, color );
		}

		internal override void Reset()
		{
			if ( pass != null )
			{
				pass.Dispose();
				pass = null;
			}
		}

		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );
			this.Tint = ReaderExtensions.ReadColor( reader );
			SourceIndex = reader.ReadShort();
		}
	}
	public class SymbolObject : Element
	{
		public static readonly PointState DefaultPoint = new PointState( new Vector2( 32, 32 ) );
		public static readonly ColorSetting DefaultColor = new ColorSetting( 0xff, 0xff, 0xff, 0xff );

		private int symbolIndex = -1;
		private ReadOnlyResource symbol;
		private float start;
		private float length;

		public int SymbolIndex
		{
			get { return symbolIndex; }
			set
			{
				symbolIndex = value;
				symbol = null;
			}
		}
		public ReadOnlyResource Symbol
		{
			get
			{
				// Caches any non-null lookup; unlike ImageObject, readiness is not checked.
				if ( symbol == null ) symbol = ( ReadOnlyResource )Context.Effects.Get( symbolIndex );
				return symbol;
			}
		}
		public float Start { get { return start; } set { start = value; } }
		public float Length { get { return length; } set { length = value; } }

		public override BufferKind Kind { get { return BufferKind.Symbol; } }

		public override ElementInstance CreateInstance( SceneNode node )
		{

			return new TimedBehaviour( node, this );

		}

		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );
			SymbolIndex = reader.ReadShort();
			start = reader.ReadFloat();
			length = reader.ReadFloat();
		}
	}
   
	public class GroupObject : Element
	{
		public const int NoIndex = -1;
		private Color32 color;
		private SequenceDriver track;

		public IEffectPass Handle { get; private set; }
		public Color32 Color { get { return color; } set { color = value; } }
		public SequenceDriver Track { get { return track; } set { track = value; } }

		public override BufferKind Kind { get { return BufferKind.Group; } }

		public GroupObject()
		{
			color = Color32.White;
			track = new SequenceDriver( this );
		}

		internal override void Initialize( int i, Project rc )
		{
			base.Initialize( i, rc );

			if ( Handle != null ) Handle.Dispose();

			Handle = SessionController.Instance.Factory.CreateEffectPass( base.Index );

			// The pass is sized to one unit, and QueueDraw scales it by the track's Extent at draw
			// time.
			Handle.Apply( Vector2.One );
		}

		public override ElementInstance CreateInstance( SceneNode node )
		{

			return new GroupView( node, this );

		}

		/// <summary>
		/// Draws the group's own pass scaled to the track extent, then hands the original,
		/// unmodulated colour to the track for its sequence.
		/// </summary>
		public void QueueDraw( int index, ITransform path, Color32 color, int depth, int count )
		{
			SequenceDriver current = Track;
			// After Reset, Track is null and nothing is drawn.
			if ( current != null )
			{
				Color32 tint = color;
				tint.Modulate( Color );
				MatrixPool.Instance.Scoped( delegate( IDrawable drawable )
				{
					ITransform transform = drawable.GetTransform();
					transform.Scale( current.Extent );
					transform.Multiply( path );
					Handle.Render( index, transform, tint );
					current.Origin = color;
					current.EmitAt( index, path, color, depth, count );
				} );
			}
		}
		
		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );
			color = ReaderExtensions.ReadColor( reader );
			track.Load( reader );
		}
		
		/// <summary>
		/// Disposes and clears both the pass and the track. A later Initialize makes a new pass,
		/// but Track stays null.
		/// </summary>
		internal override void Reset()
		{
			if ( Handle != null )
			{
				Handle.Dispose();
				Handle = null;
			}

			if ( Track != null )
			{
				Track.Dispose();
				Track = null;
			}
		}
	}
}
