/*
 * Instruction that points at a FlagVariable. After the base RenderMode it reads a variable
 * reference, resolved through VariableResolver, and its Value reads and writes that variable's bit
 * value directly.
 */
using System;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// フラグ変数を参照する命令
    /// </summary>
    public class FlagItem : CommandItem
    {
        private FlagVariable flags;

        public override ProfileLevel Kind
        {
            get
            {
                return ProfileLevel.Flag;
            }
            // Kind is fixed, and assignments to it are ignored.
            set
            {
            }
        }

        public FlagVariable Flags
        {
            get
            {
                return flags;
            }
            set
            {
                flags = value;
            }
        }

        /// <summary>
        /// Flags must be resolved first; while Flags is null, both get and set throw
        /// NullReferenceException.
        /// </summary>
        public override int Value
        {
            get
            {
                return Flags.Value;
            }
            set
            {
                Flags.Value = value;
            }
        }

        public FlagItem()
        {
            Flags = null;
        }

        public FlagItem(FlagItem ls)
            : base(ls)
        {
            // The clone refers to the same FlagVariable object, so a change made through either
            // item reaches both.
            Flags = ls.Flags;
        }

        public override IAudioLink Clone()
        {
            return new FlagItem(this);
        }

        public override void Connect(IValueReader f, IDeviceContext u)
        {
            base.Connect(f, u);
            Flags = VariableResolver.Resolve<FlagVariable>(f, u);
        }
    }
}
