/*
 * A CommandGroup that also carries a ConditionType; copying passes the source to the base copy
 * constructor and then copies that kind, which is what Clone returns.
 */
namespace Core {
    public class ActionNode : CommandGroup {
        private ConditionType actionKind;
        public ConditionType ActionKind {
            get { return actionKind; }
            set { actionKind = value; }
        }
        
        public ActionNode() : base() {
            
        }
        
        public ActionNode(ActionNode copy) : base(copy) {
            ActionKind = copy.ActionKind;
        }
        
        public override Command Clone() {
            return new ActionNode(this);
        }
    }
}
