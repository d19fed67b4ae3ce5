/*
 * Defines an integer variable with optional lower and upper bounds, an optional wrap-around mode
 * and a default, plus a variant that yields a new random number on every read. The Value setter
 * applies the bounds, and Reset restores the default through that setter. Read loads the settings
 * in stream order. Clone copies every field without applying the bounds again.
 */
using System;
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 項目変数詳細クラス
    /// </summary>
    public class NumericVariable : VariableBase
    {
        private int currentValue;
        private int min;
        private int max;
        private bool loop;
        private bool enableMin;
        private bool enableMax;
        private int defaultValue;

        public int Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }

        public int Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        public bool Loop
        {
            get
            {
                return loop;
            }
            set
            {
                loop = value;
            }
        }

        public bool EnableMin
        {
            get
            {
                return enableMin;
            }
            set
            {
                enableMin = value;
            }
        }

        public bool EnableMax
        {
            get
            {
                return enableMax;
            }
            set
            {
                enableMax = value;
            }
        }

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

        public virtual int Value {
            get {
                return currentValue;
            }
            set
            {
                currentValue = value;
                // Wrapping happens only when Loop and both bounds are enabled; otherwise each
                // enabled bound clamps.
                if(Loop == true && EnableMax == true && EnableMin == true)
                {
                    // Wraps by the span Max - Min and then shifts by Min. With Min 1 and Max 5, m
                    // = 4, so setting 6 gives 6 % 4 + 1 = 3 and setting 3 gives 4. When Min equals
                    // Max, the value is always Min.
                    int m = Max - Min;
                    currentValue=(m==0)? Min: currentValue % m + Min;
                    return;
                }

                // Min is applied before Max, so when both are on and Min > Max, Max wins. With Min
                // 10 and Max 5, a value of 7 becomes 10 and then 5.
                if (EnableMin == true)
                {
                    currentValue = Math.Max(currentValue, Min );
                }
                if (EnableMax == true)
                {
                    currentValue = Math.Min(currentValue, Max);

                }
            }
        }

        public NumericVariable()
        {
        }

        public override void Reset()
        {
            this.Value = this.DefaultValue;
        }

        /// <summary>
        /// Reads Min, Max, EnableMin, EnableMax, DefaultValue and Loop, in that order; the current
        /// value is not read here.
        /// </summary>
        public override void Read(IValueReader f)
        {
            //最小値 分けない方が短いとおもう・・・
            this.Min = f.ReadInt();
            FileFormat.Trace("Min", this.Min);

            //最大値
            this.Max = f.ReadInt();
            FileFormat.Trace("Max", this.Max);

            //最小を許すか
            this.EnableMin = f.ReadBool();
            FileFormat.Trace("EnableMin", this.EnableMin ? 1 : 0);

            //最大を許すか
            this.EnableMax = f.ReadBool();
            FileFormat.Trace("EnableMax", this.EnableMax ? 1 : 0);

            //初期値
            this.DefaultValue = f.ReadInt();
            FileFormat.Trace("DefaultValue", this.DefaultValue);

            //最小最大ループを許すかどうか
            this.Loop = f.ReadBool();
            FileFormat.Trace("Loop", this.Loop ? 1 : 0);
        }

        public override VariableBase Clone()
        {
            NumericVariable copy = new NumericVariable();
            copy.Name = this.Name;
            copy.Min = this.Min;
            copy.Max = this.Max;
            copy.Loop = this.Loop;
            copy.EnableMin = this.EnableMin;
            copy.EnableMax = this.EnableMax;
            copy.DefaultValue = this.DefaultValue;
            // The field is copied directly, so the stored value does not pass through the setter
            // again.
            copy.currentValue = this.currentValue;
            return copy;
        }
    }

    /// <summary>
    /// ランダム指定ができる値
    /// </summary>
    public class RandomVariable : NumericVariable
    {
        /// <summary>
        /// Seeded from the current millisecond of the clock.
        /// </summary>
        private Random rnd = new Random(DateTime.Now.Millisecond);
        public override int Value
        {
            get
            {
                // Each read draws rnd.Next(), a non-negative int, and stores it through the base
                // setter, so the bounds or wrap apply and the stored value changes on every get.
                // With Loop on and both bounds enabled, Min 1 and Max 7, a draw of 20 reads as 20
                // % 6 + 1 = 3.
                base.Value = rnd.Next();
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        public RandomVariable()
        {
        }
    }
}
