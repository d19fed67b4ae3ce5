/*
 * Holds a command that points at a shared BlockEntry and passes its evaluation to that entry's
 * condition block.
 */
namespace Core
{
	public class BlockReference : Command
	{
		private BlockEntry value;
		public BlockEntry Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public BlockReference()
		{
		}
		public BlockReference(BlockReference source)
			: base(source)
		{
			// The copy shares the same BlockEntry object as the source.
			this.Value = source.Value;
		}

		// カレント条件が条件を満たすかどうかを返す
		// @return	true：合致	false：不合致

		public override bool Execute(IDeviceContext temp)
		{
			// A disabled reference or one with no entry counts as satisfied.
			if (!this.Enabled) return true;
			if (this.Value == null) return true;
			return this.Value.Condition.Execute(temp);
		}

		public override void Read(IValueReader collectionPackage, IDeviceContext temp)
		{
			// The 16-bit index is resolved at once, so the entry must already be present in
			// temp.Calls when this command is read.
			int index = collectionPackage.ReadShort();
			this.Value = temp.Calls.Get(index);
		}

		public override Command Clone()
		{
			return new BlockReference(this);
		}
	}

	public class BlockEntry
	{
		private CommandBlock condition;
		public CommandBlock Condition
		{
			get { return this.condition; }
			private set { this.condition = value; }
		}

		public BlockEntry()
		{
			// Each entry starts with its own empty condition block.
			Condition = new CommandBlock();
		}
	}
}
