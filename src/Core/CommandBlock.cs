/*
 * Models a block of commands guarded by a condition list, with an optional chain of following
 * blocks through Next. Execute runs the block's enabled commands when the block is enabled and its
 * conditions hold, and otherwise hands control to Next, so a chain acts like if / else-if. Read
 * builds the whole structure from a stream, recursing into nested blocks and along the Next chain.
 * AddCommand and the Next setter keep the Parent and Previous links consistent, and copying and
 * AllCommands follow the same nested and chained shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// DHE読み込みコマンドクラス
    /// </summary>
    public class CommandBlock : Command
    {
        //コマンド参照先
        private CommandBlock next;
        private ConditionList variables;

        //親のブロック
        private CommandBlock previous;
        private List<Command> commands = new List<Command>();

        public ConditionList Variables
        {
            get
            {
                return variables;
            }
            private set
            {
                variables = value;
            }
        }

        /// <summary>
        /// This is a read-only view. Adding and removing go through AddCommand and RemoveCommand,
        /// which keep each command's Parent set.
        /// </summary>
        public ReadOnlyCollection<Command> Commands
        {
            get
            {
                return commands.AsReadOnly();
            }
        }

        public CommandBlock Previous
        {
            get
            {
                return previous;
            }
            // Only the Next setter assigns Previous.
            private set
            {
                previous = value;
            }
        }

        public CommandBlock Next
        {
            get
            {
                return next;
            }
            set
            {
                // The next block shares this block's parent and points back here through Previous.
                if (value != null)
                {
                    value.Parent = this.Parent;
                    value.Previous = this;
                }
                next = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommandBlock()
        {
            Next = null;
            Variables = new ConditionList();
        }

        /// <summary>
        /// コピー用コンストラクタ
        /// </summary>
        /// <param name="p"></param>
        public CommandBlock(CommandBlock p)
            : base(p)
        {
            // Copies the whole Next chain recursively. The Next setter then links the copied chain
            // back to this copy.
            this.Next = p.Next == null ? null : new CommandBlock(p.Next);
            this.Variables = new ConditionList(p.Variables);
            // Each command is cloned and added through AddCommand, which sets its Parent to the
            // new block.
            foreach (Command dd in p.Commands)
            {
                this.AddCommand(dd.Clone());
            }
        }

        /// <summary>
        /// 項目を末尾に追加
        /// </summary>
        /// <param name="dd"></param>
        public void AddCommand(Command dd)
        {
            this.commands.Add(dd);
            dd.Parent = this;
        }

        /// <summary>
        /// 項目を削除
        /// </summary>
        /// <param name="dd"></param>
        public void RemoveCommand(Command dd)
        {
            this.commands.Remove(dd);
            dd.Parent = null;
        }

        /// <summary>
        /// trueを返した時だけ次の項目を探索する
        /// </summary>
        /// <param name="cs"></param>
        /// <returns></returns>
        public bool AllCommands(Projection<Command, bool> cs)
        {
            // Visit order is this block, then its condition nodes, then each command, then the
            // Next chain. Nested blocks are entered and visit themselves first. The first false
            // from cs stops the walk and is returned up through every level.
            if (cs(this) == false)
                return false;
            foreach (ActionNode node in this.Variables.Conditions)
            {
                if (!cs(node))
                {
                    return false;
                }
            }
            CommandBlock fct;
            foreach (Command dd in this.commands)
            {
                //参照先情報を渡す
                fct = dd as CommandBlock;
                if (fct != null)
                {
                    if (fct.AllCommands(cs) == false)
                    {
                        return false;
                    }
                    continue;
                }
                if (!cs(dd))
                {
                    return false;
                }
            }

            if (this.Next != null)
                return this.Next.AllCommands(cs);
            return true;
        }

        /// <summary>
        /// 有効な項目を実行する
        /// </summary>
        /// <param name="pth"></param>
        public void Run(IDeviceContext pth)
        {
            // Commands run in list order, and each Execute result is ignored.
            commands.ForEach(
                (dd) =>
                {
                    if (dd.Enabled == true)
                    {
                        dd.Execute(pth);
                    }
                });
        }

        /// <summary>
        /// ディープコピー
        /// </summary>
        /// <returns></returns>
        public override Command Clone()
        {
            return new CommandBlock(this);
        }

        public override bool Execute(IDeviceContext n)
        {
            // Returns true in every case, whether this block ran, Next ran or nothing ran.
            if ((this.Enabled == true) && (this.Variables.Evaluate(n) == true))
            {
                this.Run(n);
            }
            else if (this.Next != null)
            {
                this.Next.Execute(n);
            }
            return true;
        }

        /// <summary>
        /// Stream layout: a short command count; for each command, a PlaybackState byte (List for a
        /// nested block, Reference for a node followed by its ValueType byte) and then that
        /// command's own data; then the condition list; then a PlaybackState byte, which is List
        /// when a Next block follows and None when the chain ends. Commands are appended to any
        /// already present. A nested block runs this override, which reads no Enabled flag, unlike
        /// Command.Read.
        /// </summary>
        public override void Read(IValueReader f, IDeviceContext u)
        {
            //コマンドの数
            int dpi;

            dpi = f.ReadShort();
            FileFormat.Trace("CmdCount", dpi);

            for (int j = 0; j < dpi; j++)
            {
                Command cmd = null;

                //種類取り出し
                PlaybackState dpj = (PlaybackState)f.ReadByte();
                FileFormat.Trace(dpj.ToString(), 0);

                switch (dpj)
                {

                    //リストコマンド
                    case PlaybackState.List:

                        //リストを生成する
                        cmd = new CommandBlock();
                        break;
                    case PlaybackState.Reference:

                        //DFE参照
                        ValueType dpl = (ValueType)f.ReadByte();
                        cmd = TriggerBuilder.CreateNode(dpl, u);
                        break;
                }

                // The command's data follows its type bytes, so it has to be read before the next
                // command's type byte.
                cmd.Read(f, u);
                this.AddCommand(cmd);
            }

            //条件
            this.Variables.GetInstance(f, u);

            //参照先
            CommandBlock nextBlock = null;
            switch ((PlaybackState)f.ReadByte())
            {
                case PlaybackState.List:
                    nextBlock = new CommandBlock();
                    break;
                case PlaybackState.None:
                    break;
            }
            // Next is set before the next block is read, so its Parent and Previous are already
            // linked during its Read.
            this.Next = nextBlock;

            //参照先コマンドの読み込み
            if (nextBlock != null)
            {
                // Recursion continues until a block ends with None.
                nextBlock.Read(f, u);
            }
        }
    }
}
