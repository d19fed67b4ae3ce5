/*
 * Keeps an ordered list of condition nodes that must all pass. Evaluate returns true for an empty
 * list and otherwise stops at the first enabled node that fails. GetInstance replaces the contents
 * with nodes read from the stream.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Core
{
	public class ConditionList
	{
		public ReadOnlyCollection<ActionNode> Conditions
		{
			// A read-only view over the live list, so later additions show through it.
			get { return this.condList.AsReadOnly(); }
		}

		private List<ActionNode> condList = new List<ActionNode>();

		public ConditionList()
		{
		}

		public ConditionList(ConditionList source)
		{
			foreach (ActionNode curr in source.condList)
			{
				// Each node is copied through ActionNode's copy constructor, so the new list
				// shares no nodes with the source.
				this.AddCondition(new ActionNode(curr));
			}
		}

		public void AddCondition(ActionNode cond)
		{
			condList.Add(cond);
		}

		public void SubCondition(ActionNode cond)
		{
			condList.Remove(cond);
		}

		public bool Evaluate(IDeviceContext temp)
		{
			if (condList.Count <= 0)
			{
				return true;
			}

			// Disabled nodes are skipped and do not cause a failure.
			foreach (CommandGroup cur in condList)
			{
				if(cur.Enabled && !cur.Execute(temp))
				{
					return false;
				}
			}

			return true;
		}

		public void GetInstance(IValueReader collectionPackage, IDeviceContext temp)
		{
			condList.Clear();

			int size = collectionPackage.ReadShort();


			FileFormat.Trace("CondCount", size);

			for (int i = 0; i < size; i++)
			{
				// Each entry is one kind byte followed by node-specific data, which the created
				// node reads itself.
				ConditionType kind = (ConditionType)collectionPackage.ReadByte();

				FileFormat.Trace(kind.ToString(), 0);

				ActionNode cond = TriggerBuilder.CreateNode(kind, temp);

				cond.Read(collectionPackage, temp);

				AddCondition(cond);
			}
		}
	}
}
