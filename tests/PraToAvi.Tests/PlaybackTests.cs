/*
 * Plays projects written byte by byte and checks the state they end in. It also unit-tests curve
 * blending, key looping and node transforms on their own. The builders write position and colour
 * tracks, a one-node sub-project, and a project with one node per element kind into a shared temp
 * folder. Most tests then record through a Recorder and inspect nodes of SessionController's
 * current project. The others build objects directly after EnsureSession has created the shared
 * session.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Graphics;
using System.Linq;
using Core;
using Geometry;
using Rendering;
using Xunit;

namespace PraToAvi.Tests
{
    public class PlaybackTests
    {
        /// <summary>
        /// All tests here write into this one folder, and each run overwrites the files.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "pra-playback");

        /// <summary>
        /// A position track (the Metrics slot, where the node's transform takes its translation)
        /// from (0,0) to (100,50) over 10 frames, linear.
        /// </summary>
        private static void PositionTrack(PraWriter w)
        {
            w.Track(EffectType.Metrics, 2);
            // The first key starts the track at (0,0). The second reaches (100,50) after 10
            // frames.
            w.Key(0, EffectType.Curve).Vec(0, 0).E(PlayMode.Straight).I16(0).U8(0);
            w.Key(10, EffectType.Curve).Vec(100, 50).E(PlayMode.Straight).I16(0);
            // The two curve points (0,0) and (1,1), the second linear, make the motion
            // straight-line. At frame 5 the curve gives 0.5, so the position is (50,25), which the
            // playback test checks.
            w.U8(2).F32(0).F32(0).E(SortKind.None).F32(1).F32(1).E(SortKind.Linear);
        }

        private static void ColorTrack(PraWriter w)
        {
            w.Track(EffectType.Color, 1);
            // A single colour key at frame 3 with RGBA 10,20,30,40; the playback test expects node
            // 1's blend to hold these values once recording ends.
            w.Key(3, EffectType.Color).Rgba(10, 20, 30, 40).U8(0);
        }

        internal static string WriteSubProject(string folder)
        {
            // A 16x16 project with no instruments, one Line element and one animation named "sub".
            // Its root has one child, node 1, which carries the position track.
            PraWriter w = new PraWriter().Start(16, 16, 40);
            w.I16(0).I16(1).E(BufferKind.Line).I16(0).Vec(8, 8).Rgba(255, 0, 0, 255);
            w.I16(1).I16(0).Str("sub");
            w.Node(0, -1).I16(0).I16(1);
            w.Node(1, 0).I16(1).I16(0).I16(1);
            PositionTrack(w);
            w.I16(0);
            File.WriteAllBytes(Path.Combine(folder, "sub.pra"), w.Bytes);
            // The relative name is what the parent project stores, so the file must be in the
            // parent's folder.
            return "sub.pra";
        }

        /// <summary>One node for each element kind, each with a position track; the root's branch queues the second animation.</summary>
        internal static string WriteEveryKind(string folder)
        {
            // Writes sprite.png and beep.wav into the folder; the two.pra written with them is not
            // used here.
            LoadTests.WriteProject(folder);
            // The header has key "title" with value "Hello", which the Group's value entry below
            // refers to.
            PraWriter w = new PraWriter().Start(64, 48, 40, "title", "Hello");
            // Instruments 3 and 4 both name sub.pra, the first with keep-alive set and the second
            // without.
            w.I16(4).Texture(1, "sprite.png").Sound(2, "beep.wav").SubProject(3, WriteSubProject(folder), true).SubProject(4, "sub.pra", false);
            // Eleven elements follow; each is written as its kind and then its index, 0 to 10, and
            // node i+1 later uses element i.
            w.I16(11);
            w.E(BufferKind.Line).I16(0).Vec(8, 8).Rgba(255, 255, 255, 255);
            w.E(BufferKind.Control).I16(1).Vec(4, 4).Vec(0, 0).I16(1).Rgba(255, 255, 255, 255);
            w.E(BufferKind.Image).I16(2).Rgba(255, 255, 255, 255).I16(3);
            w.E(BufferKind.Symbol).I16(3).I16(2).F32(0).F32(-1);
            w.E(BufferKind.Group).I16(4).Rgba(0, 0, 0, 255).Rgba(0, 0, 0, 0).Vec(0, 0).I16(4);
            // The Group's four entries are a font style, a colour, a two-line text and a value
            // taken from the header key "title".
            w.U8((int)Mixdown.Style).Str("DejaVu Sans").F32(12).U8(0);
            w.U8((int)Mixdown.Color).Rgba(0, 255, 0, 255);
            w.U8((int)Mixdown.Text).Str("Hi\nthere");
            w.U8((int)Mixdown.Value).U8((int)ErrorLevel.HeaderText).U8((int)SpeakerSide.Text).Str("title");
            w.E(BufferKind.SlotTable).I16(5).Rgba(255, 255, 255, 255).F32(1);
            for (int i = 0; i < 12; i++) w.I16(1);
            w.E(BufferKind.GridTile).I16(6).Vec(12, 12).Vec(0, 0).Vec(2, 2).Vec(10, 10).I16(1).Rgba(255, 255, 255, 255);
            w.E(BufferKind.Object).I16(7).I16(1).Rgba(255, 255, 255, 255);
            w.I32(8).I16(0);
            w.I16(1).I16(2).U8(0).U8(0);
            w.I16(3).I16(0).I16(0).I16(4).I16(4).U8(1).U8(1).U8(1).U8(0).U8(0).U8(0).U8(3).U8(0).U8(0).U8(0).U8(3).U8(0);
            w.I16(3).U8(1).E(FlagKind.Default).U8(0).U8(1).U8(2);
            w.E(BufferKind.Tree).I16(8).I32(0).Vec(0, 0).Vec(4, 4);
            w.E(BufferKind.GridTile2).I16(9).I16(1).Vec(1, 1).I32(2).I32(2).Rgba(255, 255, 255, 255).Vec(16, 16).Vec(0, 0);
            w.E(BufferKind.Particle).I16(10).Vec(0, 0).Vec(0, 0).I16(1).Rgba(255, 255, 255, 255);
            w.Rgba(255, 255, 255, 255).Rgba(255, 255, 255, 0).F32(0).F32(1).F32(0.5f).Vec(1, 0).Vec(0, 1).F32(0.1f).Vec(0, -1).Vec(0, 1).I32(5).I32(10).I32(20);
            w.I32(0).I32(0).I32(0).I32(0);
            // Two animations; the root's branch key switches to index 1, "loop".
            w.I16(2).I16(0).Str("intro").I16(1).Str("loop");

            w.Node(0, -1).I16(1).I16(0).I16(1);
            // The root's one track holds a Branch key at frame 3 that points at clip 1.
            w.Track(EffectType.Owner, 1).Key(3, EffectType.Branch).I16(1).I16(-1).Bool(false).I16(1).I16(3).U8(0);
            w.I16(11);
            for (int i = 0; i < 11; i++)
            {
                // Each node hangs under the one before it, so the nodes form a chain. Element 0
                // (Line) also gets the colour track and element 2 (Image) a ClipName track, which
                // is why those two nodes have 2 tracks and the others 1.
                w.Node(i + 1, i).I16(1).I16(0).I16(i == 0 || i == 2 ? 2 : 1);
                PositionTrack(w);
                if (i == 0) ColorTrack(w);
                if (i == 2) w.Track(EffectType.ClipName, 1).Key(0, EffectType.ClipName).Str("sub").U8(0);
                w.I16(0);
            }
            string path = Path.Combine(folder, "every.pra");
            File.WriteAllBytes(path, w.Bytes);
            return path;
        }

        /// <summary>
        /// Floats are formatted in the current culture, so expected strings such as "2.5,2.5" are
        /// written for '.' as the decimal separator.
        /// </summary>
        private static string At(Vector2 point) { return point.X + "," + point.Y; }

        private static SceneNode Node(int id) { return SessionController.Instance.CurrentProject.Timeline.Get(id); }

        [Fact]
        public void EveryElementKindPlaysAndTheNodesFollowTheirTracks()
        {
            using (Recorder recorder = new Recorder(WriteEveryKind(Folder)))
            {
                Assert.Equal("録画が終了しました。", recorder.Record(Path.Combine(Folder, "every.avi"), 4));
                // Recording stops after frame index 5: 200 ms, half of the 10-frame position segment.
                for (int id = 1; id <= 11; id++)
                {
                    Assert.Equal("50,25", At(Node(id).Slots.Metrics.Point));
                    // The node's transform maps the origin onto the translation that the Metrics
                    // slot holds.
                    Assert.Equal("50,25", At(Node(id).Transform.Transform(Vector2.Zero)));
                }
                Color32 color = Node(1).Slots.Blend;
                Assert.Equal(new byte[] { 10, 20, 30, 40 }, new[] { color.Red, color.Green, color.Blue, color.Alpha });
                // The root's branch key fired at frame 3 and queued the second animation.
                Assert.Equal(1, SessionController.Instance.CurrentProject.Timeline.CurrentClip);
                // The sub-project's own clip advanced with its node.
                ImageView image = (ImageView)Node(3).Instance;
                Assert.Equal("50,25", At(image.CurrentProject.Timeline.Get(1).Slots.Metrics.Point));

                // Text measured again keeps its size.
                Project project = SessionController.Instance.CurrentProject;
                // Element 4 is the Group; its first text segment is the "Hi\nthere" text.
                LineLayout text = ((GroupObject)project.Sequencer.Get(4)).Track.Segments[0];
                string size = At(text.Size);
                Assert.True(text.Size.X > 0);
                text.Measure();
                Assert.Equal(size, At(text.Size));
                // A GridTile2 initialized again builds its new mesh: the first texel is at its offset (1,1).
                GridTile2 tile = (GridTile2)project.Sequencer.Get(9);
                // Calls Initialize again with the tile's own index, so the mesh is built a second
                // time from the same data.
                tile.Initialize(tile.Index, project);
                Array vertices = ((VertexBatch)tile.Mesh).VertexBuffer.Lock(0, Microsoft.DirectX.Direct3D.LockFlags.None);
                Assert.Equal(1f, ((Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[])vertices)[0].Tu);
            }
        }

        /// <summary>Writes the project, records its picture through the dialog and leaves it open.</summary>
        private static Recorder Recorded(PraWriter w, string name, int frames)
        {
            // Each name gets its own .pra and .avi in the shared folder; audio is left out because
            // these projects have no sound.
            string path = Path.Combine(Folder, name + ".pra");
            File.WriteAllBytes(path, w.Bytes);
            Recorder recorder = new Recorder(path);
            Assert.Equal("録画が終了しました。", recorder.Record(Path.Combine(Folder, name + ".avi"), frames, audio: false));
            return recorder;
        }

        [Fact]
        public void APatternKeySwapsInAnotherSpriteThatMirrorsWithinItsOwnRectangle()
        {
            LoadTests.WriteProject(Folder);
            PraWriter w = new PraWriter().Start(32, 32, 40);
            // One texture. The second Control element is 8x8 with its texture origin at
            // (0.25,0.25), unlike the first, which is 4x4 at (0,0).
            w.I16(1).Texture(1, "sprite.png").I16(2);
            w.E(BufferKind.Control).I16(0).Vec(4, 4).Vec(0, 0).I16(1).Rgba(255, 255, 255, 255);
            w.E(BufferKind.Control).I16(1).Vec(8, 8).Vec(0.25f, 0.25f).I16(1).Rgba(255, 255, 255, 255);
            w.I16(1).I16(0).Str("a").Node(0, -1).I16(0).I16(1);
            w.Node(1, 0).I16(1).I16(0).I16(1);
            // A Pattern key at frame 0 with value 1 swaps node 1 from sprite element 0 to element
            // 1.
            w.Track(EffectType.Pattern, 1).Key(0, EffectType.Pattern).I32(1).U8(0);
            w.I16(0);
            using (Recorded(w, "pattern", 2))
            {
                PoseAnimator sprite = (PoseAnimator)Node(1).Instance;
                // 8x8 is the second sprite's size, so the swap took place.
                Assert.Equal("8,8", At(sprite.GetSize()));
                // Mirrored tiles flip within the drawn sprite's texture rectangle: twice its origin
                // plus its size in the 4x4 texture, 2 * 0.25 + 8 / 4.
                object spacing = typeof(PoseAnimator).GetField("tileSpacing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sprite);
                Assert.Equal("2.5,2.5", At((Vector2)spacing));
            }
        }

        [Fact]
        public void ASubProjectUnloadedAndLoadedAgainPlaysAgain()
        {
            LoadTests.WriteProject(Folder);
            PraWriter w = new PraWriter().Start(64, 48, 40);
            w.I16(1).SubProject(3, WriteSubProject(Folder), true);
            w.I16(1).E(BufferKind.Image).I16(0).Rgba(255, 255, 255, 255).I16(3);
            w.I16(1).I16(0).Str("a").Node(0, -1).I16(0).I16(1);
            w.Node(1, 0).I16(1).I16(0).I16(1);
            // Two PlayState keys, 2 frames apart, unload the sub-project and then load it again.
            // Eight recorded frames run past both.
            w.Track(EffectType.PlayState, 2).Key(2, EffectType.PlayState).E(LoopState.Unloaded).U8(0).Key(2, EffectType.PlayState).E(LoopState.Loaded).U8(0);
            w.I16(0);
            using (Recorded(w, "reload", 8))
            {
                ImageView image = (ImageView)Node(1).Instance;
                // After the reload, the sub-project's node 1 has to exist again.
                Assert.NotNull(image.CurrentProject.Timeline.Get(1));
            }
        }

        /// <summary>A 32x32 project with the given elements, one animation and a bare root.</summary>
        private static Project Load(int elements, Action<PraWriter> writeElements)
        {
            EnsureSession();
            // No instruments and a caller-chosen element count; writeElements must write exactly
            // that many elements.
            PraWriter w = new PraWriter().Start(32, 32, 40).I16(0).I16(elements);
            writeElements(w);
            // One animation "a" with a root that has no tracks and no children.
            w.I16(1).I16(0).Str("a").Node(0, -1).I16(0).I16(0);
            Project project = new Project("minimal");
            project.Load(ReaderTests.Open(w));
            return project;
        }

        [Fact]
        public void AGridTile2WithoutATextureLoads()
        {
            // A texture index of -1 means the tile has no texture, yet a mesh is still expected.
            Project project = Load(1, w => w.E(BufferKind.GridTile2).I16(0).I16(-1).Vec(1, 1).I32(2).I32(2).Rgba(255, 255, 255, 255).Vec(16, 16).Vec(0, 0));
            Assert.NotNull(((GridTile2)project.Sequencer.Get(0)).Mesh);
        }

        [Fact]
        public void ResettingASubProjectsCopyLeavesTheSourcesSettings()
        {
            Project project = Load(0, w => { });
            // Resets only the clone. The source must keep its 40 ms frame duration and its 32x32
            // frame size.
            project.Clone().Reset();
            Assert.Equal(40f, project.Song.FrameDuration);
            Assert.Equal("32,32", At(project.Song.FrameSize));
        }

        internal static void EnsureSession()
        {
            // Building the dialog is relied on to create SessionController.Instance; the dialog
            // itself is not kept.
            if (SessionController.Instance == null) new AviSettingsDialog(new D3DRenderer(new PictureBox()));
        }

        [Fact]
        public void EachCurveKindBlendsBetweenItsPoints()
        {
            // Six curve points. The first is (0,0) with kind None, and the other five are (1,10),
            // one for each kind. Wave is followed by its two extra floats, 0.1 and 2.
            PraWriter w = new PraWriter().F32(0).F32(0).E(SortKind.None);
            w.F32(1).F32(10).E(SortKind.None).F32(1).F32(10).E(SortKind.Linear).F32(1).F32(10).E(SortKind.Ease);
            w.F32(1).F32(10).E(SortKind.Step).F32(1).F32(10).E(SortKind.Wave).F32(0.1f).F32(2);
            BinaryDataReader reader = ReaderTests.Open(w);
            List<CurvePoint> points = Enumerable.Range(0, 6).Select(i => { CurvePoint p = new CurvePoint(0, 0); p.Read(reader); return p; }).ToList();
            // Evaluates a two-point curve from points[0] to the point of the chosen kind.
            float At(int kind, float time) { return CurvePoint.Evaluate(time, new List<CurvePoint> { points[0], points[kind] }); }

            Assert.Equal(0f, At(1, 0.5f));     // None holds the previous value
            Assert.Equal(5f, At(2, 0.5f));     // Linear
            Assert.Equal(0f, At(3, 0.5f));     // Ease, as mapped to the step-wise LinearEasing
            Assert.Equal(0f, At(4, 0.5f));     // Step
            Assert.Equal(10f, At(4, 1f));
            Assert.Equal(6.5f, At(5, 0.5f), 3);  // Wave: linear 5 plus the saw of amplitude 0.1, frequency 2
        }

        [Fact]
        public void KeysLoopBackAndAHaltKeyStopsTheTrack()
        {
            EnsureSession();
            // A Priority track with five keys, each one frame after the previous, played into one
            // IntValue.
            PraWriter w = new PraWriter().E(EffectType.Priority).I16(5);
            w.Key(0, EffectType.Integer).I32(1).U8(0);
            w.Key(1, EffectType.Integer, RenderPass.LoopStart).I32(2).U8(0);
            // The loop-end key may jump back once, as maxRepeats is 1.
            w.Key(1, EffectType.Integer, RenderPass.LoopEnd, maxRepeats: 1, cost: 1).I32(3).U8(0);
            w.Key(1, EffectType.Integer, RenderPass.Halt).I32(4).U8(0);
            w.Key(1, EffectType.Integer).I32(5).U8(0);
            Track track = new Track(EffectType.Priority);
            track.ReadFrom(ReaderTests.Open(w), new Project("rules"));
            IntValue value = new IntValue(0);
            Sequencer sequencer = new Sequencer(value, true);
            sequencer.Play(track);

            List<int> seen = new List<int>();
            for (int frame = 0; frame < 8; frame++)
            {
                // Frame 0 advances by 0 ms so the first key applies at once; each later frame
                // advances by one 40 ms frame.
                sequencer.Advance(40, frame == 0 ? 0 : 40);
                seen.Add(value.Value);
            }
            // The loop end jumps back to the loop start once (MaxRepeats 1), then the halt key holds.
            Assert.Equal(new[] { 1, 2, 3, 2, 3, 4, 4, 4 }, seen);
        }

        [Fact]
        public void ANodeScalesAndTurnsAboutItsAnchorThenMoves()
        {
            EnsureSession();
            ITransform transform = SessionController.Instance.Factory.GetTransform();
            // Anchor (10,0), scale 2, a quarter turn, then a move to (100,0). The anchor itself is
            // only moved, to (110,0). For (11,0), the offset (1,0) from the anchor becomes (2,0)
            // when scaled, (0,2) when turned, and (110,2) when moved.
            GeometryUtil.ComposeTransform(transform, new Vector2(10, 0), new Vector2(2, 2), (float)System.Math.PI / 2, new Vector2(100, 0));
            Assert.Equal("110,0", At(transform.Transform(new Vector2(10, 0))));
            Vector2 turned = transform.Transform(new Vector2(11, 0));
            Assert.Equal("110,2", System.Math.Round(turned.X, 3) + "," + System.Math.Round(turned.Y, 3));
        }
    }
}
