/*
 * Holds an ordered list of CommandItem instructions and an optional condition delegate. Read fills
 * the list from a stream: it creates each item from its ProfileLevel id through CommandFactory and
 * lets the item read its own data. Execute reports the delegate's result for this group.
 */
using System.Collections.Generic;
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 命令を並べて持つ項目クラス
    /// </summary>
    public abstract class CommandGroup : Command
    {
        public List<CommandItem> Commands
        {
            get;
            private set;
        }

        public BinaryFunction<IDeviceContext, CommandGroup, bool> Condition
        {
            get;
            set;
        }

        public CommandGroup()
        {
            this.Commands = new List<CommandItem>();
        }

        /// <summary>
        /// 末尾に追加
        /// </summary>
        /// <param name="cm">命令</param>
        public void AddCommand(CommandItem cm)
        {
            this.Commands.Add(cm);
        }

        /// <summary>
        /// 指定数の命令と入れ替える
        /// </summary>
        /// <param name="cm">コール命令</param>
        /// <param name="i">場所</param>
        public void ReplaceCommand(CommandItem cm, int i)
        {
            // i must be a valid index (0 to Count - 1), or RemoveAt throws
            // ArgumentOutOfRangeException. The list length stays the same.
            this.Commands.RemoveAt(i);
            this.Commands.Insert(i, cm);
        }

        public CommandGroup(CommandGroup ls)
            : base(ls)
        {
            // The condition delegate is shared with the source, while every item is cloned.
            this.Condition = ls.Condition;
            this.Commands = new List<CommandItem>();
            ls.Commands.ForEach(
                (fp) =>
                {
                    this.Commands.Add((CommandItem)fp.Clone());
                });
        }

        public bool AllCommands(Projection<CommandItem, bool> cs)
        {
            // Stops at the first item for which cs returns false. Items are only visited, never
            // entered as nested groups.
            foreach (CommandItem cm in this.Commands)
            {
                if (!cs(cm))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Execute(IDeviceContext n)
        {
            // With no condition set, the group counts as passing.
            if (this.Condition == null)
                return true;
            return this.Condition(n, this);
        }

        public override void Read(IValueReader f, IDeviceContext u)
        {
            // The Enabled flag comes first, then an int item count (CommandBlock reads a short
            // count instead). Each item then has its ProfileLevel id followed by the data its
            // Connect reads.
            base.Read(f, u);

            //数を取る
            int i = f.ReadInt();

            for (int j = 0; j < i; j++)
            {
                ProfileLevel cmdID = f.Read<ProfileLevel>();

                //コマンド生成
                CommandItem ch = CommandFactory.Create(cmdID, u);
                ch.Connect(f, u);
                this.Commands.Add(ch);
            }
        }
    }
}
