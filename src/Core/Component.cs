/*
 * Defines two drawable elements, each owning a GPU resource that Initialize creates from the
 * session factory using the element's Index. LineObject renders an effect pass sized by Position
 * and tinted by Fill. ControlObject renders a batch whose size, offset and texture follow Start,
 * End and a texture looked up lazily by TargetIndex. Read writes the size fields directly, so the
 * resources only receive those values in a later Initialize. The Position, Start and End setters
 * push their value to the resource at once, so that resource must already exist.
 */
using System;
using System.Linq;

using Geometry;
using Microsoft.DirectX.Direct3D;


namespace Core
{
	public class LineObject : Element
	{
		private IEffectPass fill;
		private Color32 fillColor;
		public Vector2 Position
		{
			get { return size; }
			set
			{
				size = value;
				fill.Apply( size );
			}
		}
		public Color32 Fill { get { return fillColor; } set { fillColor = value; } }

		public override BufferKind Kind { get { return BufferKind.Line; } }

		private Vector2 size = new Vector2( 10, 10 );

		public LineObject() { Fill = Color32.White; }

		internal override void Initialize( int i, Project rc )
		{
			base.Initialize( i, rc );
			
			// Any previous pass is disposed so that repeated Initialize calls do not hold two
			// passes.
			if ( fill != null ) fill.Dispose();

			fill = SessionController.Instance.Factory.CreateEffectPass( base.Index );

			fill.Apply( size );
		}

		public override ElementInstance CreateInstance( SceneNode target )
		{

			return new LineView( target, this );

		}

		public void DrawShape( int i, ITransform p, Color32 ch )
		{
			ch.Modulate( Fill );

			fill.Render( i, p, ch );
		}

		internal override void Read( IValueReader src, Project rc )
		{
			base.Read( src, rc );
			this.size = ReaderExtensions.ReadVector2( src );
			this.Fill = ReaderExtensions.ReadColor( src );
		}
	}

	public class ControlObject : Element, IHasResource
	{
		private IBatch batch;
		private bool targetDirty;
		private TextureBase target;
		private Color32 color;

		public Color32 Color { get { return color; } set { color = value; } }
		public Vector2 Start
		{
			get { return start; }
			set
			{
				start = value;
				batch.SetSize( start );
			}
		}
		public Vector2 End
		{
			get { return end; }
			set
			{
				end = value;
				batch.SetOffset( end );
			}
		}
		public int TargetIndex
		{
			get { return targetIndex; }
			set
			{
				targetIndex = value;
				targetDirty = true;
			}
		}

		/// <summary>
		/// Does work only after TargetIndex has changed. Index -1, or an entry that is not a
		/// TextureBase, clears the texture and the dirty flag. A texture that is not yet ready
		/// clears the texture but leaves the flag set, so each later draw retries the lookup.
		/// </summary>
		private void ResolveTarget()
		{
			if ( !targetDirty ) return;
			if ( targetIndex == -1 )
			{
				target = null;
			}
			else
			{
				target = Context.Effects.Get( targetIndex ) as TextureBase;
				if ( target != null && !target.IsReady )
				{
					target = null;
					batch.SetTexture( null );
					return;
				}
			}
			batch.SetTexture( target );
			targetDirty = false;
		}

		public TextureBase Target
		{
			get
			{
				ResolveTarget();
				return target;
			}
		}

		private Vector2 start = new Vector2( 10, 10 );
		private Vector2 end = Vector2.Zero;
		private int targetIndex = -1;

		public ControlObject()
		{
			Color = Color32.White;
			targetDirty = false;
		}

		internal override void Initialize( int i, Project rc )
		{
			base.Initialize( i, rc );

			if ( batch != null ) batch.Dispose();

			batch = SessionController.Instance.Factory.CreateBatch( base.Index );
			// The new batch must be assigned before Target is read, because resolving the target
			// may call SetTexture on it.
			batch.SetTexture( Target );
			batch.SetSize( start );
			batch.SetOffset( end );
		}

		public override BufferKind Kind { get { return BufferKind.Control; } }

		public override ElementInstance CreateInstance( SceneNode target )
		{

			return new PoseAnimator( target, this );

		}

		public void DrawLine( int i, ITransform p, Color32 ch )
		{
			ResolveTarget();
			ch.Modulate( Color );
			batch.Draw( i, p, ch );
		}

		public void DrawLinePair( int i, ITransform p, ITransform second, Color32 ch )
		{
			ResolveTarget();
			ch.Modulate( Color );
			batch.Draw( i, p, ch, second );
		}

		internal override void Read( IValueReader src, Project rc )
		{
			base.Read( src, rc );
			start = ReaderExtensions.ReadVector2( src );
			end = ReaderExtensions.ReadVector2( src );
			// Setting through TargetIndex marks the target dirty, so the texture is looked up on
			// next use.
			TargetIndex = src.ReadShort();
			Color = ReaderExtensions.ReadColor( src );
		}
	}
}
