/*
 * Builds a new blendable value for an EffectType, each with its starting default. A single shared
 * instance is reachable through Instance, and ImageView uses it to make its PlayState and ClipName
 * values. Types without a case fall to the default branch, which either asks an IBindingProvider
 * or throws.
 */
namespace Core
{
    using Geometry;
    using System;
    using System.IO;

    public class NodeFactory
    {
        /// <summary>
        /// Created once when the class is initialized; the private constructor prevents other
        /// instances.
        /// </summary>
        private static NodeFactory instance = new NodeFactory();

        public static NodeFactory Instance
        {
            get { return instance; }
        }

        private NodeFactory()
        {
        }

        public IBlendable Create(EffectType type)
        {
            IBlendable node = null;
            CompositeValue composite;
            IBindingProvider provider;
            switch (type)
            {
                case EffectType.Branch:
                    node = new BranchNode();
                    break;

                case EffectType.Triple:
                    node = new ThreePartValue();
                    break;

                case EffectType.Playback:
                    // Playback starts from zero and default arguments.
                    node = new SpeedSetting(0f, 0, default(LoopMode));
                    break;

                case EffectType.Scale:
                    // Scale starts at one and Position/Offset start at zero, so a fresh node is
                    // unscaled and unmoved.
                    node = new PointState(Vector2.One);
                    break;

                case EffectType.Curve:
                    node = new CurveState();
                    break;

                case EffectType.Position:
                case EffectType.Offset:
                    node = new PointState(Vector2.Zero);
                    break;

                case EffectType.Counter:
                    node = new CounterValue(0);
                    break;

                case EffectType.Data:
                    node = new DataNode();
                    break;

                // Integer, Index and Order all start as IntValue(0); Duration and Opacity use the
                // same class and differ only in their starting numbers.
                case EffectType.Integer:
                    node = new IntValue(0);
                    break;

                case EffectType.Flip:
                    node = new FlagAndIntValue(false, 1, false, 1);
                    break;

                case EffectType.Color:
                    node = new ColorSetting();
                    break;

                case EffectType.Reference:
                    node = new IntAndRefValue();
                    break;

                case EffectType.Duration:
                    node = new IntValue(1000);
                    break;

                case EffectType.Opacity:
                    node = new IntValue(255);
                    break;

                case EffectType.ClipName:
                    node = new StringValue();
                    break;

                case EffectType.PlayState:
                    node = new FlagsValue();
                    break;

                case EffectType.Index:
                    node = new IntValue(0);
                    break;

                case EffectType.Order:
                    node = new IntValue(0);
                    break;

                // Width is set after construction, so each new composite starts with a width of 5.
                case EffectType.Composite:
                    composite = new CompositeValue();
                    composite.Width = 5;
                    node = composite;
                    break;

                case EffectType.Mode:
                    node = new EnumSetting();
                    break;

                // These four types share one keyframe class.
                case EffectType.Anchor:
                case EffectType.Skew:
                case EffectType.Pivot:
                case EffectType.Extent:
                    node = new VectorKeyframe();
                    break;

                case EffectType.Emitter:
                    node = new EmitterSettings();
                    break;

                default:
                    // No class here binds other types, so a key of such a type cannot be read.
                    provider = this as IBindingProvider;
                    // The exception message includes the type name, such as "No value class for
                    // EffectType X.".
                    if (provider == null) throw new InvalidDataException("No value class for EffectType " + type + ".");
                    node = provider.GetBinding(type);
                    break;
            }
            // Every listed case returns a newly constructed object, so callers can change it
            // without affecting other nodes.
            return node;
        }
    }
}
