/*
 * Base for items in a command tree. Each item carries an Enabled flag and a Parent block, runs
 * against a device context, reads its flag from a stream and must supply its own Clone.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 項目の抽象クラス
    /// </summary>
    public abstract class Command
    {
        public bool Enabled
        {
            get;
            set;
        }

        public CommandBlock Parent
        {
            get;
            set;
        }

        public Command()
        {
            Enabled = true;
        }

        public Command(Command ls)
        {
            Enabled = ls.Enabled;
            // The copy keeps the source's Parent; CommandBlock.AddCommand replaces it when the
            // copy is added to a block.
            this.Parent = ls.Parent;
        }

        public abstract bool Execute(IDeviceContext n);

        public virtual void Read(IValueReader f, IDeviceContext u)
        {
            //フラグの設定
            this.Enabled = f.ReadBool();
        }

        public abstract Command Clone();
    }
}
