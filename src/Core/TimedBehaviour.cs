using Geometry;

namespace Core
{
	// Plays a sound element's sound when the node's play-mode key fires.
	internal class TimedBehaviour : ElementInstance
	{
		private SceneNode node;
		private SymbolObject symbol;
		private IAudioCursor cursor;
		private IntValue volume, pan;
		private EnumSetting playMode;
		private bool pending;
		private Mode mode;

		public override Element Element { get { return symbol; } }
		public override Vector2 GetSize() { return SymbolObject.DefaultPoint.Point; }

		internal TimedBehaviour( SceneNode sceneNode, SymbolObject symbolObject )
		{
			node = sceneNode;
			symbol = symbolObject;
			volume = (IntValue)NodeFactory.Instance.Create( EffectType.Volume );
			pan = (IntValue)NodeFactory.Instance.Create( EffectType.Pan );
			playMode = (EnumSetting)NodeFactory.Instance.Create( EffectType.DrawMode );
			// Existing slots on the node are dropped, and only these three remain.
			node.Slots.ClearExtraSlots();
			node.Slots.SetSlot( EffectType.Volume, volume );
			node.Slots.SetSlot( EffectType.Pan, pan );
			node.Slots.SetSlot( EffectType.DrawMode, playMode );
		}

		internal override void Refresh()
		{
			// Drops any pending play-mode change and rewinds the cursor if one was created.
			pending = false;
			mode = Mode.None;
			if( cursor != null ) cursor.Reset();
		}

		private void Play( bool looping )
		{
			// A negative Length selects the overload without one, which plays to the end.
			if( symbol.Length >= 0 ) cursor.Play( node.ElementId, symbol.Start, symbol.Length, looping );
			else cursor.Play( node.ElementId, symbol.Start, looping );
		}

		internal override void Update()
		{
			// The cursor is created on the first Update.
			if( cursor == null ) cursor = SessionController.Instance.Factory.CreateCursor( 0, symbol.Symbol );
			var volumeLevel = volume.Value; var panLevel = pan.Value;
			cursor.SetVolume( volumeLevel ); cursor.SetPan( panLevel );
			// A fired play-mode change waits while AutoPlay is on, then is applied once: Right
			// plays once, Left loops, and Dead rewinds.
			if( SessionController.Instance.AutoPlay == false && pending )
			{
				switch( mode )
				{
				case Mode.Right: Play( false ); break;
				case Mode.Left: Play( true ); break;
				case Mode.Dead: cursor.Reset(); break;
				}
				pending = false;
				mode = Mode.None;
			}
			cursor.Render( node.Transform, volumeLevel, panLevel );
		}

		internal override void Animate( float elapsed )
		{
			var sequencer = node.Slots.GetSlot( EffectType.DrawMode );
			if( sequencer != null && sequencer.EventFired )
			{
				// Remembered here and applied in Update.
				pending = true;
				mode = playMode.Value;
			}
		}
	}

	public class IntValue : IBlendable
	{
		private int value;
		public int Value { get { return value; } set { this.value = value; } }

		public IntValue() { }
		public IntValue( int initial ) { Value = initial; }

		public IBlendable Duplicate() { return new IntValue( Value ); }
		public void Assign( IBlendable other ) { var source = (IntValue)other; Value = source.Value; }
		public void Merge( IBlendable other ) { Assign( other ); }
		public void Apply( IValueReader reader ) { Value = reader.ReadInt(); }

		/// <summary>
		/// first is the target and second the start: amount 0 gives second, 1 gives first. First
		/// 10, second 0 and amount 0.25 give 2, truncated toward zero.
		/// </summary>
		public void Blend( IBlendable first, IBlendable second, float amount )
		{
			int from = ((IntValue)second).Value;
			int to = ((IntValue)first).Value;
			Value = (int)((to - from) * amount) + from; // 精度落ちる
		}
	}
}
