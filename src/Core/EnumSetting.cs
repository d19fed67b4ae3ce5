/*
 * Wraps one Mode value as an IBlendable. It can be read, copied and assigned; Merge takes the
 * other value only when that value is not zero, and Blend leaves the value unchanged.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 列挙型の変数
    /// </summary>
    public class EnumSetting : IBlendable
    {
        private Mode val;

        public Mode Value
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
            }
        }

        public EnumSetting()
        {
        }

        public EnumSetting(Mode v)
        {
            this.Value = v;
        }

        public IBlendable Duplicate()
        {
            return new EnumSetting(this.Value);
        }

        public void Assign(IBlendable v)
        {
            this.Value = ((EnumSetting)v).Value;
        }

        /// <summary>
        /// A zero Mode counts as unset here. Merging 2 over 5 gives 2, while merging 0 over 5 keeps
        /// 5.
        /// </summary>
        public void Merge(IBlendable val)
        {
            EnumSetting cv = (EnumSetting)val;
            if (cv.Value != 0)
                this.Value = cv.Value;
        }

        public void Blend(IBlendable x1, IBlendable x2, float t)
        {
        }

        public void Apply(IValueReader r)
        {
            this.Value =
                r.Read<Mode>();
        }
    }
}
