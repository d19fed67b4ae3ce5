/*
 * Builds rule nodes whose Condition delegate is one of the static handlers here. A ConditionType
 * yields an ActionNode with a test of the device context, and a ValueType yields a ConditionNode
 * with a handler that changes state and returns true. Each handler takes the device context and
 * the node's CommandGroup and reads its operands from the group's Commands list, so a node works
 * only once those entries are filled in. Delegates are created on first request and then shared by
 * every node of that kind.
 */
using System;
using Geometry;
using Core;
using Rendering;

namespace Core {
    public class TriggerBuilder {
		/// <summary>
		/// Lazily filled delegate cache, one field per handler; a field stays null until a node of
		/// its kind is first created.
		/// </summary>
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> mainModeHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> mainOrOverlayModeHandler;
        private static BinaryFunction<IDeviceContext, CommandGroup, bool> backgroundModeHandler;
        private static BinaryFunction<IDeviceContext, CommandGroup, bool> overlapHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> insidePointHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> outsidePointHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> flagSetHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> flagClearHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> compareHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> channelOnHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> channelReadyHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> channelOffHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> signaledHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> engineActiveHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> signalHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> blockHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> unblockHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> signalTargetHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> setFlagHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> clearFlagHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> resetFlagsHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> calculateHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> printTypeHandler;
		private static BinaryFunction<IDeviceContext, CommandGroup, bool> printVariableHandler;

        public static ActionNode CreateNode(ConditionType type, IDeviceContext msg) {
            
            // The kind is recorded before the switch, so a node reports the requested kind even
            // when no handler is attached.
            ActionNode result = new ActionNode();
            result.ActionKind = type;
            
            // Each case reuses the cached delegate or creates and stores it. None and any unlisted
            // kind leave Condition unset.
            switch(type) {
                case ConditionType.MainMode:
					result.Condition = mainModeHandler ?? (mainModeHandler = IsMainMode);
                    break;
				case ConditionType.MainOrOverlayMode:
					result.Condition = mainOrOverlayModeHandler ?? (mainOrOverlayModeHandler = IsMainOrOverlayMode);
					break;
                case ConditionType.BackgroundMode:
                    result.Condition = backgroundModeHandler ?? (backgroundModeHandler = IsBackgroundMode);
                    break;
                case ConditionType.Overlap:
                    result.Condition = overlapHandler ?? (overlapHandler = Overlaps);
                    break;
				case ConditionType.InsidePoint:
					result.Condition = insidePointHandler ?? (insidePointHandler = IsInsidePoint);
					break;
				case ConditionType.OutsidePoint:
					result.Condition = outsidePointHandler ?? (outsidePointHandler = IsOutsidePoint);
					break;
				case ConditionType.FlagSet:
					result.Condition = flagSetHandler ?? (flagSetHandler = IsFlagSet);
					break;
				case ConditionType.FlagClear:
					result.Condition = flagClearHandler ?? (flagClearHandler = IsFlagClear);
					break;
				case ConditionType.Compare:
					result.Condition = compareHandler ?? (compareHandler = Compare);
					break;
				case ConditionType.ChannelOn:
					result.Condition = channelOnHandler ?? (channelOnHandler = IsChannelOn);
					break;
				case ConditionType.ChannelReady:
					result.Condition = channelReadyHandler ?? (channelReadyHandler = IsChannelReady);
					break;
				case ConditionType.ChannelOff:
					result.Condition = channelOffHandler ?? (channelOffHandler = IsChannelOff);
					break;
				case ConditionType.Signaled:
					result.Condition = signaledHandler ?? (signaledHandler = IsSignaled);
					break;
				case ConditionType.EngineActive:
					result.Condition = engineActiveHandler ?? (engineActiveHandler = IsEngineActive);
					break;
				case ConditionType.None:
					break;
            }

            return result;
        }

        public static ConditionNode CreateNode(ValueType type, IDeviceContext msg) {
            
            ConditionNode result = new ConditionNode();
            result.ConditionKind = type;
            
            // Same caching as the ConditionType overload; None leaves Condition unset.
            switch(type) {
				case ValueType.Signal:
					result.Condition = signalHandler ?? (signalHandler = Signal);
					break;
				case ValueType.Block:
					result.Condition = blockHandler ?? (blockHandler = Block);
					break;
				case ValueType.Unblock:
					result.Condition = unblockHandler ?? (unblockHandler = Unblock);
					break;
				case ValueType.SignalTarget:
					result.Condition = signalTargetHandler ?? (signalTargetHandler = SignalTarget);
					break;
				case ValueType.SetFlag:
					result.Condition = setFlagHandler ?? (setFlagHandler = SetFlag);
					break;
				case ValueType.ClearFlag:
					result.Condition = clearFlagHandler ?? (clearFlagHandler = ClearFlag);
					break;
				case ValueType.ResetFlags:
					result.Condition = resetFlagsHandler ?? (resetFlagsHandler = ResetFlags);
					break;
				case ValueType.Calculate:
					result.Condition = calculateHandler ?? (calculateHandler = Calculate);
					break;
				case ValueType.PrintType:
					result.Condition = printTypeHandler ?? (printTypeHandler = PrintType);
					break;
				case ValueType.PrintVariable:
					result.Condition = printVariableHandler ?? (printVariableHandler = PrintVariable);
					break;
				case ValueType.None:
					break;
            }

            return result;
        }
        

        private static bool IsMainMode(IDeviceContext msg, CommandGroup rule) {
            // A disabled primary never matches, whatever its mode.
            if(!msg.Primary.IsEnabled) return false;
            return msg.Primary.Mode == LayerKind.Main;
        }
        
        private static bool IsMainOrOverlayMode(IDeviceContext msg, CommandGroup rule) {
            if(!msg.Primary.IsEnabled) return false;
            // Main and Overlay both pass; every other mode fails.
            switch(msg.Primary.Mode) {
                case LayerKind.Main:
                case LayerKind.Overlay:
                    return true;
                default:
                    return false;
            }
        }
        
        
        private static bool IsBackgroundMode(IDeviceContext msg, CommandGroup rule) {
            if(!msg.Primary.IsEnabled) return false;
            return msg.Primary.Mode == LayerKind.Background;
        }
        
        private static bool Overlaps(IDeviceContext msg, CommandGroup rule) {
            // The first command's value is an id looked up in the owner's timeline. A missing or
            // disabled node on either side gives false before any geometry is tested.
            int playerId = rule.Commands[0].Value;
            
            SceneNode player = msg.Owner.Timeline.Get(playerId);
            
            if(player == null || !player.IsEnabled) {
                return false;
            }
            
            SceneNode checkPlayer = msg.Primary;
            
            if(checkPlayer == null || !checkPlayer.IsEnabled) {
                return false;
            }
            
            // The two nodes' corner lists are compared as polygons.
            return GeometryUtil.PolygonsOverlap(player.GetCorners(), checkPlayer.GetCorners());
        }
        
        private static bool IsInsidePoint(IDeviceContext msg, CommandGroup rule) {
            // A missing or disabled primary gives false both here and in IsOutsidePoint, so the
            // two tests are not exact opposites.
            if(msg.Primary == null || !msg.Primary.IsEnabled) {
                return false;
            }
            
            // The first two command values are the x and y of the point, so values 40 and 25 test
            // the point (40, 25).
            Vector2 point = new Vector2(rule.Commands[0].Value, rule.Commands[1].Value);
            
            return msg.Primary.ContainsPoint(point);
        }
        
        private static bool IsOutsidePoint(IDeviceContext msg, CommandGroup rule) {
            if(msg.Primary == null || !msg.Primary.IsEnabled) {
                return false;
            }
            
            Vector2 point = new Vector2(rule.Commands[0].Value, rule.Commands[1].Value);
            
            return !msg.Primary.ContainsPoint(point);
        }
        
        private static bool IsFlagSet(IDeviceContext msg, CommandGroup rule) {
            // The first command is taken as an IntItem. With no variable bound this test is false,
            // and IsFlagClear is also false in that case.
            IntItem flag = rule.Commands[0] as IntItem;
            
            if(flag.Variable == null) {
                return false;
            }
            
            // HasFlag is given the item's Amount.
            return flag.Variable.HasFlag(flag.Amount);
        }
        
        private static bool IsFlagClear(IDeviceContext msg, CommandGroup rule) {
            IntItem flag = rule.Commands[0] as IntItem;
            
            if(flag.Variable == null) {
                return false;
            }
            
            return !flag.Variable.HasFlag(flag.Amount);
        }
        
        /// <summary>
        /// Both operands are read before the operator, and neither command is changed.
        /// </summary>
        private static bool Compare(IDeviceContext msg, CommandGroup rule) {
            int values1 = rule.Commands[0].Value;
            int values2 = rule.Commands[1].Value;
            
            // The operator is stored on the second command: values 5 and 3 give true with Greater
            // and false with LessOrEqual, and an unlisted operator gives false.
            switch(rule.Commands[1].Data) {
                case RenderMode.Greater:
                    return values1 > values2;
                case RenderMode.Less:
                    return values1 < values2;
                case RenderMode.Equal:
                    return values1 == values2;
                case RenderMode.NotEqual:
                    return values1 != values2;
                case RenderMode.GreaterOrEqual:
                    return values1 >= values2;
                case RenderMode.LessOrEqual:
                    return values1 <= values2;
                default:
                    return false;
            }
        }
        
        private static bool IsChannelOn(IDeviceContext msg, CommandGroup rule) {
            // The first command's value is cast to ChannelFlags and checked against the current
            // engine; IsChannelOff is the exact negation of this test.
            return Engine.Current.HasChannel((ChannelFlags) rule.Commands[0].Value);
        }
        
        private static bool IsChannelReady(IDeviceContext msg, CommandGroup rule) {
            return Engine.Current.IsChannelReady((ChannelFlags) rule.Commands[0].Value);
        }
        
        private static bool IsChannelOff(IDeviceContext msg, CommandGroup rule) {
            return !Engine.Current.HasChannel((ChannelFlags) rule.Commands[0].Value);
        }

        private static bool IsSignaled(IDeviceContext msg, CommandGroup rule) {
            CommandItem item = rule.Commands[0];
            // True while the owner has this value queued, as Signal leaves it.
            return msg.Owner.IsQueued(item.Value);
        }

        private static bool IsEngineActive(IDeviceContext msg, CommandGroup rule) {
            // Depends only on the engine, not on the context or the rule.
            return Engine.Current.IsActive;
        }

        private static bool Signal(IDeviceContext msg, CommandGroup rule) {
            // Queues the first command's value on the owner, where IsSignaled looks for it.
            msg.Owner.Queue(rule.Commands[0].Value);
            return true;
        }

        private static bool Block(IDeviceContext msg, CommandGroup rule) {
            // Only IsBlocked changes; IsInactive is left as it is.
            msg.Primary.IsBlocked = true;
            return true;
        }

        private static bool Unblock(IDeviceContext msg, CommandGroup rule) {
            msg.Primary.IsBlocked = false;
            // Unblocking also clears IsInactive, which Block never sets.
            msg.Primary.IsInactive = false;
            return true;
        }

        private static bool SignalTarget(IDeviceContext msg, CommandGroup rule) {
            TypeItem unitTypeElement = rule.Commands[0] as TypeItem;
            
            // The primary node's current instance decides where the type name goes.
            ElementInstance currentAction = msg.Primary.Instance;
            
            // Only an instance whose element kind is Image gets the type name queued on its
            // project. Other kinds do nothing, and the result is true either way.
            if(currentAction.Element.Kind == BufferKind.Image) {
                ImageView action = currentAction as ImageView;
                        
                action.CurrentProject.Queue(unitTypeElement.TypeName);
            }
            
            return true;
        }

        private static bool SetFlag(IDeviceContext msg, CommandGroup rule) {
            IntItem flag = rule.Commands[0] as IntItem;
            // With no variable bound the rule does nothing but still reports success; ClearFlag
            // and ResetFlags do the same.
            if(flag.Variable == null) {
                return true;
            }
            
            // Sets the Amount bits: value 0b0101 with Amount 0b0010 becomes 0b0111, and bits
            // already set stay set.
            flag.Variable.Value |= flag.Amount;
            
            return true;
        }
        
        private static bool ClearFlag(IDeviceContext msg, CommandGroup rule) {
            IntItem flag = rule.Commands[0] as IntItem;
            
            if(flag.Variable == null) {
                return true;
            }
            
            // Clears only the Amount bits: 0b0111 with Amount 0b0010 becomes 0b0101.
            flag.Variable.Value &= ~(flag.Amount);
            
            return true;
        }
        
        private static bool ResetFlags(IDeviceContext msg, CommandGroup rule) {
            // Unlike SetFlag and ClearFlag, this reads a FlagItem and works on its Flags holder
            // rather than on an IntItem's variable.
            FlagItem intElement = rule.Commands[0] as FlagItem;
            
            if(intElement.Flags == null) {
                return true;
            }
            
            // Every flag is cleared at once, whatever was set before.
            intElement.Flags.Value = 0;
            
            return true;
        }
        
        private static bool Calculate(IDeviceContext msg, CommandGroup rule) {
            // The right operand and the operator both come from the second command, and the result
            // is written back into the first command's value.
            int rightValue = rule.Commands[1].Value;
            
            // With left 17 and right 5, Divide gives 3 and Modulo gives 2 because the arithmetic
            // is on integers. A right value of 0 makes Divide and Modulo throw
            // DivideByZeroException, and an unlisted operator leaves the value unchanged.
            switch(rule.Commands[1].Data) {
                case RenderMode.Add:
                    rule.Commands[0].Value += rightValue;
                    break;
                case RenderMode.Subtract:
                    rule.Commands[0].Value -= rightValue;
                    break;
                case RenderMode.Assign:
                    rule.Commands[0].Value = rightValue;
                    break;
                case RenderMode.Multiply:
                    rule.Commands[0].Value *= rightValue;
                    break;
                case RenderMode.Divide:
                    rule.Commands[0].Value /= rightValue;
                    break;
                case RenderMode.Modulo:
                    rule.Commands[0].Value %= rightValue;
                    break;
            }
            
            return true;
        }
        
        private static bool PrintType(IDeviceContext msg, CommandGroup rule) {
            TypeItem unitTypeElement = rule.Commands[0] as TypeItem;
            
            // Prints the first command's type name through the session factory.
            SessionController.Instance.Factory.Print(unitTypeElement.TypeName);
            
            return true;
        }
        
        private static bool PrintVariable(IDeviceContext msg, CommandGroup rule) {
            System.Text.StringBuilder selectedList = new System.Text.StringBuilder();
            
            // Only the first command is printed.
            CommandItem value = rule.Commands[0];
            
            // Numeric and flag items both print as "name : value", for example "score : 12". An
            // unbound variable returns before printing, and any other item type prints the builder
            // with nothing appended.
            if(value is NumericItem) {
                NumericItem prec = value as NumericItem;
                if(prec.Variable == null) {
                    return true;
                }
                selectedList.Append(prec.Variable.Name);
                selectedList.Append(" : ");
                selectedList.Append(prec.Variable.Value);
            }
            else if(value is FlagItem) {
                FlagItem intElement = value as FlagItem;
                FlagVariable intVar = intElement.Flags;
                if(intVar == null) {
                    return true;
                }
                selectedList.Append(intVar.Name);
                selectedList.Append(" : ");
                selectedList.Append(intVar.Value);
            }

            SessionController.Instance.Factory.Print(selectedList.ToString());
            
            return true;
        }
    }
}
