/*
 * A blendable value made of two flags and two integers. Blend interpolates only the integers.
 * Merge is the same as Assign, so every field is replaced.
 */
namespace Core
{
    public class FlagAndIntValue : IBlendable
    {
        private bool isEnabled;
        private int level;
        private bool isVisible;
        private int order;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
            }
        }

        public FlagAndIntValue() : this(false, 0, false, 0)
        {
        }

        public FlagAndIntValue(bool isEnabled, int level, bool isVisible, int order)
        {
            IsEnabled = isEnabled;
            Level = level;
            IsVisible = isVisible;
            Order = order;
        }

        public IBlendable Duplicate()
        {
            return new FlagAndIntValue(IsEnabled, Level, IsVisible, Order);
        }

        public void Assign(IBlendable other)
        {
            FlagAndIntValue source = (FlagAndIntValue)other;
            IsVisible = source.IsVisible;
            Order = source.Order;
            IsEnabled = source.IsEnabled;
            Level = source.Level;
        }

        public void Merge(IBlendable other)
        {
            Assign(other);
        }

        /// <summary>
        /// Note the parameter order, end before start. The flags are left untouched.
        /// </summary>
        public void Blend(IBlendable end, IBlendable start, float amount)
        {
            FlagAndIntValue from = (FlagAndIntValue)start;
            FlagAndIntValue to = (FlagAndIntValue)end;
            // The (int) cast truncates toward zero. From 10 to 20 at 0.25, 2.5 becomes 2 and gives
            // 12. From 20 to 10 at 0.25, -2.5 becomes -2 and gives 18.
            Level = (int)((to.Level - from.Level) * amount) + from.Level;
            Order = (int)((to.Order - from.Order) * amount) + from.Order;
        }

        public void Apply(IValueReader reader)
        {
            // This follows the stream order (IsVisible, Order, IsEnabled, Level), which is not the
            // constructor's parameter order.
            IsVisible = reader.ReadBool();
            Order = reader.ReadShort();
            IsEnabled = reader.ReadBool();
            Level = reader.ReadShort();
        }
    }
}
