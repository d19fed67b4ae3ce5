/*
 * Draws integers as rows of glyphs, where each glyph is a ControlObject held in one slot per
 * ParameterKind. Slots store sequencer indices and resolve them lazily. EmitDigits walks the
 * number from its lowest digit and reports each digit, comma and minus kind in turn. DrawNumber
 * and MeasureNumber both rely on it to place or size the glyphs. Spacing is the tallest glyph's
 * Start.Y after SetSlot, or the stored value after Read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Geometry;

namespace Core
{
	public class SlotTableObject : Element
	{
		internal class SlotEntry
		{
			private Element owner;
			private ControlObject control;
			public ControlObject Control
			{
				get
				{
					// Resolves and caches the control on first use. Index -1, or an entry that is
					// not a ControlObject, yields null, and a null result is retried next time.
					if ( control == null && index != -1 ) control = owner.Context.Sequencer.Get( index ) as ControlObject;
					return control;
				}
			}
			public int Index
			{
				get { return index; }
				set
				{
					index = value;
					control = null;
				}
			}
			private int index = -1;
			public SlotEntry( Element owner ) { this.owner = owner; }
			private SlotEntry( SlotEntry other )
			{
				owner = other.owner;
				control = other.control;
				index = other.index;
			}
			public SlotEntry Clone() { return new SlotEntry( this ); }
		}
		/// <summary>
		/// One slot per ParameterKind value, indexed by the value cast to int. EmitDigits casts i %
		/// 10, so kinds 0 to 9 are the digits.
		/// </summary>
		private static readonly int slotCount = EnumValues<ParameterKind>.GetValues().Length;

		internal ReadOnlyCollection<SlotEntry> Slots { get; private set; }
		public Color32 Color { get; set; }
		internal float Spacing { get; private set; }

		public override BufferKind Kind { get { return BufferKind.SlotTable; } }

		public SlotTableObject()
		{
			Color = Color32.White;
			SlotEntry[] entries = new SlotEntry[ slotCount ];
			for ( int i = 0; i < entries.Length; i++ ) entries[ i ] = new SlotEntry( this );
			Slots = new ReadOnlyCollection<SlotEntry>( entries );
		}

		public void SetSlot( ParameterKind e, ControlObject i )
		{
			Slots[ ( int )e ].Index = i == null ? -1 : i.Index;

			Spacing = 0;
			foreach ( SlotEntry a in Slots )
			{
				if ( a.Control != null ) Spacing = Math.Max( Spacing, a.Control.Start.Y );
			}
		}

		public bool AllSlotsMatch( BinaryFunction<ParameterKind, ControlObject, bool> f )
		{
			for ( int i = 0; i < Slots.Count; i++ )
			{
				if ( !f( ( ParameterKind )i, Slots[ i ].Control ) ) return false;
			}
			return true;
		}

		public ControlObject GetSlot( ParameterKind e ) { return Slots[ ( int )e ].Control; }

		public override ElementInstance CreateInstance( SceneNode node )
		{

			return new ShapeController( node, this );

		}

		internal void DrawNumber( int index, ITransform transform, Color32 color, int value, CompositeValue format )
		{
			color.Modulate( Color );
			int digitWidth = format.Left;
			int spaceWidth = format.Top;
			bool spaced = ( format.Mode == AnimationMode.Monospace );
			float total = 0;
			List<ControlObject> controls = new List<ControlObject>();
			List<float> widths = new List<float>();
			EmitDigits( value, format, delegate( ParameterKind kind )
			{
				ControlObject control = GetSlot( kind );
				if ( control == null ) return;
				float width;
				// In monospace mode, the first glyph emitted, which ends up rightmost, keeps its
				// own width, and later glyphs use the fixed digit or comma width; otherwise every
				// glyph uses its own Start.X. Inserting at the front reverses the lowest-first
				// order into reading order.
				if ( spaced && controls.Count > 0 ) width = kind == ParameterKind.Comma ? spaceWidth : digitWidth;
				else width = control.Start.X;
				total += width;
				widths.Insert( 0, width );
				controls.Insert( 0, control );
			} );
			float cursor = 0;
			switch ( format.Kind )
			{
			case Falloff.Middle:
				// Middle starts at 0, Start also keeps 0, and every other alignment starts at -total
				// so the number ends at the origin.
				cursor = 0;
				break;
			case Falloff.Start:
				break;
			default:
				cursor = -total;
				break;
			}

			MatrixPool.Instance.Scoped( delegate( IDrawable drawable )
			{
				ITransform path = drawable.GetTransform();
				List<float>.Enumerator widthEnumerator = widths.GetEnumerator();
				widthEnumerator.MoveNext();
				controls.ForEach( delegate( ControlObject control )
				{
					path.Translate( cursor, -control.Start.Y );
					path.Multiply( transform );
					control.DrawLine( index, path, color );
					// widths was filled in step with controls, so the enumerator yields each
					// glyph's own advance.
					cursor += widthEnumerator.Current;
					widthEnumerator.MoveNext();
				} );
			} );
		}

		internal void EmitDigits( int i, CompositeValue j, Consumer<ParameterKind> k )
		{
			bool negative = false;
			if ( i < 0 )
			{
				i = -i;
				// Only the magnitude is drawn as digits; a minus is emitted last, so it lands
				// leftmost, and only when End is on.
				negative = j.End == BlendMode.On;
			}

			// At most max(Width, 1) digits are emitted, lowest first, stopping once the remainder
			// is zero unless Fill is on. With commas on, 1234 gives 4, 3, 2, Comma, 1. With Width
			// 2 it gives only 4, 3. With Fill on and Width 4, 7 becomes 7, 0, 0, 0.
			for ( int n = Math.Max( j.Width, 1 ), x = 0; x < n; x++ )
			{
				if ( j.Start == BlendMode.On && x > 0 && x % 3 == 0 ) k( ParameterKind.Comma );
				k( ( ParameterKind )( i % 10 ) );
				i /= 10;
				if ( i <= 0 && j.Fill != BlendMode.On ) break;
			}
			if ( negative ) k( ParameterKind.Minus );
		}
		
		internal float MeasureNumber( int value, CompositeValue format )
		{
			int digitWidth = format.Left;
			int spaceWidth = format.Top;
			bool spaced = ( format.Mode == AnimationMode.Monospace );
			float total = 0;
			bool first = true;
			EmitDigits( value, format, delegate( ParameterKind kind )
			{
				ControlObject control = GetSlot( kind );
				if ( control == null ) return;
				// Uses the same width rule as DrawNumber, so the total matches that layout.
				if ( spaced && !first ) total += kind == ParameterKind.Comma ? spaceWidth : digitWidth;
				else total += control.Start.X;
				first = false;
			} );

			return total;
		}
		
		internal override void Reset() { }
		
		internal override void Read( IValueReader reader, Project project )
		{
			base.Read( reader, project );
			Color = ReaderExtensions.ReadColor( reader );
			Spacing = reader.ReadFloat();
			// One short is read per slot in ParameterKind order. Spacing keeps the stored value
			// rather than being recomputed.
			for ( int i = 0; i < slotCount; i++ ) Slots[ i ].Index = reader.ReadShort();

		}
	}
}
