/*
 * Shows a number on a scene node. The constructor creates a number value and a style value and
 * installs them as the node's slots, so the node's slots hold the same instances this controller
 * reads later. Update draws the number with that style, and GetSize measures it. Animate does
 * nothing.
 */
using Geometry;

namespace Core
{
    internal class ShapeController : ElementInstance
    {
        private SceneNode node;
        private SlotTableObject element;
        private IntValue number;
        private CompositeValue style;

        public override Element Element
        {
            get
            {
                return element;
            }
        }

        internal ShapeController(SceneNode node, SlotTableObject element)
        {
            this.node = node;
            this.element = element;
            number = (IntValue)NodeFactory.Instance.Create(EffectType.NumberValue);
            style = (CompositeValue)NodeFactory.Instance.Create(EffectType.NumberStyle);
            // Other slots are cleared first, so only these two remain next to the built-in ones.
            this.node.Slots.ClearExtraSlots();
            this.node.Slots.SetSlot(EffectType.NumberValue, number);
            this.node.Slots.SetSlot(EffectType.NumberStyle, style);
        }

        internal override void Update()
        {
            element.DrawNumber(node.ElementId, node.Transform, node.Slots.Blend, number.Value, style);
        }

        internal override void Animate(float time)
        {
        }

        public override Vector2 GetSize()
        {
            float width = element.MeasureNumber(number.Value, style);
            // The width is kept positive only when Kind is Start or Middle. Every other Kind makes
            // it negative, for example a measured width of 30 becomes -30.
            switch (style.Kind)
            {
                case Falloff.Start:
                case Falloff.Middle:
                    break;
                default:
                    width = -width;
                    break;
            }
            // The height is the element's spacing, negated.
            return new Vector2(width, -element.Spacing);
        }
    }
}
