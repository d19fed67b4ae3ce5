/*
 * KeyedStore of variables by numeric id. ReadVariables loads numeric and flag variables from a
 * stream. Clone makes a new list in which each variable is itself cloned, so a value changed in
 * one list does not show in the other.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 項目変数テンプレート
    /// </summary>
    public class VariableList : KeyedStore<VariableBase>
    {

        //初期確保量
        private const int DefaultCapacity = 1000;

        public VariableList(int sz)
            : base(sz)
        {
        }

        public VariableList()
            : base(DefaultCapacity)
        {
        }

        public VariableList Clone()
        {
            VariableList newVars = new VariableList(this.FirstIndex);
            this.AllMatch(
                (id, v) =>
                {
                    newVars.SetAt(id, v.Clone());
                    return true;
                });
            return newVars;
        }

        public void ReadVariables(IValueReader f)
        {
            int n = f.ReadShort();
            FileFormat.Trace("VariableCount", n);
            for (int i = 0; i < n; i++)
            {
                //フラグが変数
                VariableBase v = null;
                // A false bool marks a NumericVariable and true a FlagVariable. This kind flag
                // comes before the short id and the variable's body.
                if (f.ReadBool() == false)
                {
                    //値か相対
                    v = new NumericVariable();
                }
                else
                {
                    //複数フラグ
                    v = new FlagVariable();
                }

                int id = f.ReadShort();
                FileFormat.Trace("Variable ID", id);
                // After the body is read, Reset sets Value to DefaultValue, so each variable
                // starts from its default.
                v.Read(f);

                //これが重要 初期化
                v.Reset();

                this.SetAt(id, (VariableBase)v);
            }
        }
    }
}
