/*
 * Instruction that refers to a NumericVariable, resolved from the stream after the base
 * RenderMode. Value reads and writes through that variable; an unresolved variable reads as 0, and
 * writes to it are ignored.
 */
namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 数値変数を参照する命令
    /// </summary>
    public class NumericItem : CommandItem
    {
        private NumericVariable variable;

        public override ProfileLevel Kind
        {
            get
            {
                return ProfileLevel.Numeric;
            }
            set
            {
            }
        }

        public NumericVariable Variable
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

        public override int Value
        {
            get
            {
                if (Variable == null)
                    return 0;
                return Variable.Value;
            }
            set
            {
                if (Variable == null)
                    return;
                // This goes through NumericVariable.Value, so the variable's bounds and looping
                // apply. With Max 10 and EnableMax on, writing 15 stores 10.
                Variable.Value = value;
            }
        }

        public NumericItem()
        {
            Variable = null;
        }

        public NumericItem(NumericItem ls)
            : base(ls)
        {
            // The clone shares the same NumericVariable object.
            Variable = ls.Variable;
        }

        public override IAudioLink Clone()
        {
            return new NumericItem(this);
        }

        public override void Connect(IValueReader f, IDeviceContext u)
        {
            base.Connect(f, u);
            Variable = VariableResolver.Resolve<NumericVariable>(f, u);
        }
    }
}
