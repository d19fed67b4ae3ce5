/*
 * Instruction that holds a FlagVariable reference together with a fixed integer amount. After the
 * base RenderMode it reads the variable reference and then an int amount. Value reports that
 * amount, never the variable's contents.
 */
namespace Core
{
    ///////////////////////////////////////
    /// <summary>
    /// フラグ変数と数値を持つ命令
    /// </summary>
    public class IntItem : CommandItem
    {
        private FlagVariable variable;
        private int amount;

        public override ProfileLevel Kind
        {
            get
            {
                return ProfileLevel.Integer;
            }
            set
            {
            }
        }

        public FlagVariable Variable
        {
            get
            {
                return variable;
            }
            set
            {
                variable = value;
            }
        }

        public int Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
            }
        }

        public override int Value
        {
            get
            {
                return Amount;
            }
            // Writes to Value are ignored; Amount is the only way to change the number.
            set
            {
            }
        }

        public IntItem()
        {
            Variable = null;
            Amount = 0;
        }

        public IntItem(IntItem ls)
            : base(ls)
        {
            // Variable is shared with the source, while Amount is copied.
            Variable = ls.Variable;
            Amount = ls.Amount;
        }

        public override IAudioLink Clone()
        {
            return new IntItem(this);
        }

        public override void Connect(IValueReader f, IDeviceContext u)
        {
            base.Connect(f, u);
            Variable = VariableResolver.Resolve<FlagVariable>(f, u);
            // The amount follows the variable reference in the stream, so it has to be read after
            // it.
            Amount = f.ReadInt();
        }
    }
}
