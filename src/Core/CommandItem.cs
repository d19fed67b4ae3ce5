/*
 * Base for single instructions. It keeps a RenderMode value read from the stream and leaves Kind,
 * Value and Clone to subclasses.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 命令の抽象クラス
    /// </summary>
    public abstract class CommandItem : IAudioLink
    {
        private RenderMode data;

        public abstract IAudioLink Clone();

        public abstract ProfileLevel Kind
        {
            get;
            set;
        }

        public abstract int Value
        {
            get;
            set;
        }

        public RenderMode Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        public CommandItem()
        {
        }

        public CommandItem(CommandItem ls)
        {
            Data = ls.Data;
        }

        /// <summary>
        /// Subclasses call this first, so the RenderMode comes before each instruction's own fields
        /// in the stream.
        /// </summary>
        public virtual void Connect(IValueReader f, IDeviceContext u)
        {
            Data = f.Read<RenderMode>();
        }
    }
}
