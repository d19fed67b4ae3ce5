/*
 * Integer bit-flag variable with a default value and a mode that allows either several bits at
 * once or a single selection. SetFlag, ClearFlag and HasFlag work on the current value, and Reset
 * restores the default. Read loads the mode, the default and the current value, in that order.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    public class FlagVariable : VariableBase
    {
        private int defaultValue;
        private int currentValue;

        /// <summary>
        /// 初期値
        /// </summary>
        public int DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
            }
        }

        /// <summary>
        /// 複数ビット指定
        /// </summary>
        public bool MultiSelect
        {
            get;
            set;
        }

        /// <summary>
        /// 値
        /// </summary>
        public int Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }

        public FlagVariable()
        {
        }

        public override void Reset()
        {
            this.Value = this.DefaultValue;
        }

        /// <summary>
        /// ビットチェック
        /// </summary>
        /// <param name="i">bit</param>
        public bool HasFlag(int i)
        {
            // True only when every bit of i is set, so i = 0 is always true. With Value 0b0110,
            // HasFlag(0b0100) is true and HasFlag(0b0101) is false.
            return (this.Value & i) == i;
        }

        public void SetFlag(int i)
        {
            // Without MultiSelect the old bits are dropped first. Starting from 0b0101,
            // SetFlag(0b0010) gives 0b0010 in single-select mode and 0b0111 with MultiSelect.
            if (!this.MultiSelect)
            {
                this.Value = 0;
            }
            this.Value |= i;
        }

        public void ClearFlag(int i)
        {
            this.Value &= ~i;
        }

        public void ClearFlags()
        {
            this.Value = 0;

        }

        /// <summary>
        /// VariableList.ReadVariables calls Reset right after this, which replaces the Value read
        /// here with DefaultValue.
        /// </summary>
        public override void Read(IValueReader f)
        {
            //複数指定かどうか
            this.MultiSelect = f.ReadBool();
            FileFormat.Trace("MultiSelect", this.MultiSelect ? 1 : 0);

            //初期値
            this.DefaultValue = f.ReadInt();
            FileFormat.Trace("DefaultValue", this.DefaultValue);

            //現在値
            this.Value = f.ReadInt();
            FileFormat.Trace("Value", this.Value);
        }

        public override VariableBase Clone()
        {
            FlagVariable copy = new FlagVariable();
            copy.Name = this.Name;
            copy.MultiSelect = this.MultiSelect;
            copy.DefaultValue = this.DefaultValue;
            copy.Value = this.Value;
            return copy;
        }
    }
}
