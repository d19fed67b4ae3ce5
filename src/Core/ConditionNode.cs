/*
 * A CommandGroup that also carries a ValueType; the copy constructor copies the base group and
 * then that kind, and Clone returns such a copy.
 */
using System;

namespace Core {
    public class ConditionNode : CommandGroup {
        private ValueType conditionKind;
        public ValueType ConditionKind {
            get { return conditionKind; }
            set { conditionKind = value; }
        }
		
        public ConditionNode() : base() {
            
        }
        
        public ConditionNode(ConditionNode copy) : base(copy) {
            ConditionKind = copy.ConditionKind;
        }
        
        public override Command Clone() {
            return new ConditionNode(this);
        }
	}
}
