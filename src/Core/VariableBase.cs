/*
 * Abstract base for named variables. Each subclass supplies Reset to restore its starting state,
 * Read to load its settings from a stream and Clone to copy itself.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 項目変数詳細
    /// </summary>
    public abstract class VariableBase
    {
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public abstract void Reset();
        public abstract void Read(IValueReader f);
        public abstract VariableBase Clone();
    }
}
