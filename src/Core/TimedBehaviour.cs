using Geometry;

namespace Core
{
	// オブジェクトのグラフィックス処理を受け持つクラス
	internal class TimedBehaviour : ElementInstance
	{
		private SceneNode node;
		private SymbolObject symbol;
		private IAudioCursor cursor;
		private IntValue faceStart, faceCount; // 面開始, 面数
		private EnumSetting drawMode;
		private bool pending;
		private Mode mode; // 描画状態

		public override Element Element { get { return symbol; } }
		public override Vector2 GetSize() { return SymbolObject.DefaultPoint.Point; }

		internal TimedBehaviour( SceneNode sceneNode, SymbolObject symbolObject )
		{
			node = sceneNode;
			symbol = symbolObject;
			faceStart = (IntValue)(NodeFactory.Instance.Create( EffectType.FaceStart ));
			faceCount = (IntValue)(NodeFactory.Instance.Create( EffectType.FaceCount ));
			drawMode = (EnumSetting)(NodeFactory.Instance.Create( EffectType.DrawMode ));
			// Existing slots on the node are dropped, and only these three remain.
			node.Slots.ClearExtraSlots();
			node.Slots.SetSlot( EffectType.FaceStart, faceStart );
			node.Slots.SetSlot( EffectType.FaceCount, faceCount );
			node.Slots.SetSlot( EffectType.DrawMode, drawMode );
		}

		internal override void Refresh()
		{
			// Drops any pending draw-mode change and rewinds the cursor if one was created.
			pending = false;
			mode = Mode.None;
			if( cursor != null ) cursor.Reset();
		}

		private void ApplyVolume( bool flipped )
		{
			// A negative Offset selects the overload without one.
			if( symbol.Offset >= 0 ) cursor.SetVolume( node.ElementId, symbol.Ratio, symbol.Offset, flipped );
			else cursor.SetVolume( node.ElementId, symbol.Ratio, flipped );
		}

		// 描画
		internal override void Update()
		{
			// The cursor is created on the first Update.
			if( cursor == null ) cursor = SessionController.Instance.Factory.CreateCursor( 0, symbol.Symbol );
			var start = faceStart.Value; var count = faceCount.Value;
			cursor.Skip( start ); cursor.SetPan( count ); // 面数データ取得
			// A fired draw-mode change waits while AutoPlay is on, then is applied once: Right
			// plays unflipped, Left flipped, and Dead rewinds.
			if( SessionController.Instance.AutoPlay == false && pending )
			{
				switch( mode )
				{
				case Mode.Right: ApplyVolume( false ); break;
				case Mode.Left: ApplyVolume( true ); break;
				case Mode.Dead: cursor.Reset(); break;
				}
				pending = false;
				mode = Mode.None;
			}
			cursor.Render( node.Transform, start, count );
		}

		internal override void Animate( float elapsed )
		{
			var sequencer = node.Slots.GetSlot( EffectType.DrawMode );
			if( sequencer != null && sequencer.EventFired )
			{
				// Remembered here and applied in Update.
				pending = true;
				mode = drawMode.Value; // 描画状態取得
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
