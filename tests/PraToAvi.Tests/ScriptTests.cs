/*
 * Tests the script engine: conditions and actions stored in the root's or a node's script, read
 * from a project that Project builds in memory. One test runs a script through a whole recording
 * and then reads the session's project. The others load the project with Run, advance once and run
 * every node's script a single time, then read the flag and number variables the scripts changed.
 * Each condition or action kind gets its own entry, so one run covers them all.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Geometry;
using Xunit;
using static PraToAvi.Tests.PraWriter;
using ValueType = Core.ValueType;

namespace PraToAvi.Tests
{
    public class ScriptTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "pra-script");
        /// <summary>
        /// Passed as a Block's second list when it has no entries.
        /// </summary>
        private static readonly Action<PraWriter>[] None = new Action<PraWriter>[0];

        /// <summary>A root with the script, two 8x8 Line nodes (ids 1, 2) and two animations; node 1 sits at (7,7) in the second.</summary>
        private static PraWriter Project(Action<PraWriter> rootScript, Action<PraWriter> nodeScript = null)
        {
            PraWriter w = new PraWriter().Start(32, 32, 40);
            w.I16(0).I16(1).E(BufferKind.Line).I16(0).Vec(8, 8).Rgba(255, 255, 255, 255);
            w.I16(2).I16(0).Str("first").I16(1).Str("second");
            // The second bool is true exactly when script bytes follow it; the node's script below
            // is handled the same way.
            w.I16(0).I16(-1).Bool(false).Bool(rootScript != null).I16(0);
            if (rootScript != null) rootScript(w);
            w.I16(2);
            w.I16(1).I16(0).Bool(false).Bool(nodeScript != null).I16(1).I16(1).I16(1);
            // A Metrics key at frame 0 with the point (7, 7), which the recording test later reads
            // back as node 1's position.
            w.Track(EffectType.Metrics, 1).Key(0, EffectType.Curve).Vec(7, 7).E(PlayMode.Straight).I16(0).U8(0);
            if (nodeScript != null) nodeScript(w);
            w.I16(0);
            return w.Node(2, 0).I16(0).I16(0);
        }

        [Fact]
        public void TheRootScriptSetsAFlagThenSignalsTheClipItNames()
        {
            // Frame 0: the flag is clear, so the next block sets it to 1. Frame 1: the flag is
            // set, so the first block signals clip 1 (the flag's value).
            PraWriter w = Project(s => s.I16(1).FlagVariable(1, 0).I16(0).Block(new[]
            {
                Nested(new[] { Do(ValueType.Signal, FlagRef(1)) }, new[] { If(ConditionType.FlagSet, IntRef(1, 1)) },
                    next => next.Block(new[] { Do(ValueType.SetFlag, IntRef(1, 1)) }, None)),
            }, None));
            Directory.CreateDirectory(Folder);
            string project = Path.Combine(Folder, "script.pra");
            File.WriteAllBytes(project, w.Bytes);
            using (Recorder recorder = new Recorder(project))
            {
                Assert.Equal("録画が終了しました。", recorder.Record(Path.Combine(Folder, "script.avi"), 4, audio: false));
                // After recording, the session's current project holds the state the last frame
                // left: clip 1 is current, node 1 has its position from the second animation, and
                // the flag stays at 1.
                SceneLayer timeline = SessionController.Instance.CurrentProject.Timeline;
                Assert.Equal(1, timeline.CurrentClip);
                Assert.Equal(7f, timeline.Get(1).Slots.Metrics.Point.X);
                Assert.Equal(1, ((FlagVariable)timeline.RootNode.Effect.Variables.Get(1)).Value);
            }
        }

        [Fact]
        public void ACopiedBlockKeepsItsEnabledFlagAndParent()
        {
            CommandBlock parent = new CommandBlock();
            CommandBlock block = new CommandBlock { Enabled = false };
            parent.AddCommand(block);
            // The clone must keep Enabled false and refer to the same parent object, not a copy
            // and not null.
            CommandBlock copy = (CommandBlock)block.Clone();
            Assert.False(copy.Enabled);
            Assert.Same(parent, copy.Parent);
        }

        /// <summary>Loads the project and runs every node's script once, as a recorded frame does.</summary>
        private static Project Run(PraWriter w, Action<Project> before = null)
        {
            PlaybackTests.EnsureSession();
            Project project = new Project("script");
            project.Load(ReaderTests.Open(w));
            // The hook runs after Advance and before UpdateAll, so any state it sets is in place
            // when the scripts run.
            project.Timeline.Advance();
            if (before != null) before(project);
            project.Timeline.UpdateAll();
            return project;
        }

        private static int Flags(Project project, int node, int id)
        {
            // The cast throws if the variable with that id is not a flag variable.
            return ((FlagVariable)project.Timeline.Get(node).Effect.Variables.Get(id)).Value;
        }

        [Fact]
        public void EachConditionKindIsTested()
        {
            Action<PraWriter>[][] conditions =
            {
                new[] { If(ConditionType.MainMode) },
                new[] { If(ConditionType.MainOrOverlayMode) },
                new[] { If(ConditionType.BackgroundMode) },          // no cursor: every node is in the background
                new[] { If(ConditionType.Overlap, IntRef(0, 2)) },   // node 2 lies on node 1
                new[] { If(ConditionType.Overlap, IntRef(0, 99)) },  // no node 99
                new[] { If(ConditionType.InsidePoint, NumRef(2), NumRef(2)) },   // (4,4) inside 8x8
                new[] { If(ConditionType.OutsidePoint, NumRef(2), NumRef(2)) },
                new[] { If(ConditionType.OutsidePoint, NumRef(3), NumRef(3)) },  // (100,100)
                new[] { If(ConditionType.FlagSet, IntRef(1, 4)) },    // 0b101 has bit 4
                new[] { If(ConditionType.FlagSet, IntRef(1, 2)) },
                new[] { If(ConditionType.FlagClear, IntRef(1, 2)) },
                new[] { If(ConditionType.Compare, IntRef(0, 5), IntRef(0, 3, RenderMode.Greater)) },
                new[] { If(ConditionType.Compare, IntRef(0, 5), IntRef(0, 3, RenderMode.LessOrEqual)) },
                new[] { If(ConditionType.ChannelOn, IntRef(0, 1)) },  // a recording has no input
                new[] { If(ConditionType.ChannelReady, IntRef(0, 1)) },
                new[] { If(ConditionType.ChannelOff, IntRef(0, 1)) },
                new[] { If(ConditionType.Signaled, IntRef(0, 1)) },   // nothing queued
                new[] { If(ConditionType.EngineActive) },
                new[] { If(ConditionType.None) },
            };
            // Condition i guards a nested block that sets bit i of flag 9, so after one run the
            // flag's bits show which conditions held. For example, condition 7 holding adds 128.
            // The nineteen conditions use bits 0 to 18.
            Action<PraWriter>[] blocks = conditions.Select((c, i) => Nested(new[] { Do(ValueType.SetFlag, IntRef(9, 1 << i)) }, c)).ToArray();
            // Node 1 gets flag 1 = 5 (0b101), numbers 2 = 4 and 3 = 100 for the point tests, and
            // flag 9 = 0 to collect the results.
            Project project = Run(Project(null, s => s.I16(4).FlagVariable(1, 5).NumericVariable(2, 4).NumericVariable(3, 100).FlagVariable(9, 0).I16(0).Block(blocks, None)));

            int held = Flags(project, 1, 9);
            // The conditions that hold are: background, overlap with node 2, (4,4) inside,
            // (100,100) outside, bit 4 of 5 set, bit 2 of 5 clear, 5 > 3, channel off and the
            // empty condition.
            Assert.Equal(new[] { 2, 3, 5, 7, 8, 10, 11, 15, 18 }, Enumerable.Range(0, conditions.Length).Where(i => (held & (1 << i)) != 0));
        }

        [Fact]
        public void EachActionKindTakesEffect()
        {
            Action<PraWriter>[] actions =
            {
                Do(ValueType.Signal, IntRef(0, 1)),
                Do(ValueType.Block),
                Do(ValueType.SetFlag, IntRef(1, 1)),      // 0b110 | 1
                Do(ValueType.ClearFlag, IntRef(1, 2)),    // then & ~2
                Do(ValueType.ResetFlags, FlagRef(5)),
                Do(ValueType.Calculate, NumRef(2), IntRef(0, 3, RenderMode.Multiply)),
                Do(ValueType.Calculate, NumRef(3), IntRef(0, 4, RenderMode.Modulo)),
                Do(ValueType.SignalTarget, Name("nothing to signal on a line")),
                Do(ValueType.PrintType, Name("printed")),
                Do(ValueType.PrintVariable, NumRef(2)),
                Do(ValueType.None),
            };
            // The root's script only unblocks. Node 1 starts with flag 1 = 6, numbers 2 and 3 = 10
            // and flag 5 = 7 for the actions to change.
            PraWriter w = Project(s => s.I16(0).I16(0).Block(new[] { Do(ValueType.Unblock) }, None),
                s => s.I16(4).FlagVariable(1, 6).NumericVariable(2, 10).NumericVariable(3, 10).FlagVariable(5, 7).I16(0).Block(actions, None));
            // The root starts blocked, so the assert below shows that its Unblock action took
            // effect.
            Project project = Run(w, p => p.Timeline.RootNode.IsBlocked = true);

            Assert.True(project.IsQueued(1));
            Assert.True(project.Timeline.Get(1).IsBlocked);
            Assert.False(project.Timeline.RootNode.IsBlocked);
            // Flag 1 goes 6 | 1 = 7, then 7 & ~2 = 5. Flag 5 is reset from 7 to 0. The numbers
            // become 10 × 3 = 30 and 10 mod 4 = 2. The signal-target, print and empty actions only
            // need to run without throwing.
            Assert.Equal(5, Flags(project, 1, 1));
            Assert.Equal(0, Flags(project, 1, 5));
            VariableList variables = project.Timeline.Get(1).Effect.Variables;
            Assert.Equal(30, ((NumericVariable)variables.Get(2)).Value);
            Assert.Equal(2, ((NumericVariable)variables.Get(3)).Value);
        }
    }
}
