using System;
using System.IO;
using System.Text;
using Core;
using ValueType = Core.ValueType;

namespace PraToAvi.Tests
{
    /// <summary>
    /// Writes .pra bytes by the grammar Project.Load reads: little-endian numbers, strings as an
    /// i16 byte length, an encoding byte and the bytes, enums as one byte.
    /// </summary>
    internal class PraWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public PraWriter() { writer = new BinaryWriter(stream); }

        public byte[] Bytes { get { writer.Flush(); return stream.ToArray(); } }

        public PraWriter U8(int value) { writer.Write((byte)value); return this; }
        public PraWriter I16(int value) { writer.Write((short)value); return this; }
        public PraWriter I32(int value) { writer.Write(value); return this; }
        public PraWriter F32(float value) { writer.Write(value); return this; }
        public PraWriter Bool(bool value) { return U8(value ? 1 : 0); }
        public PraWriter E(Enum value) { return U8(Convert.ToInt32(value)); }
        public PraWriter Vec(float x, float y) { return F32(x).F32(y); }
        public PraWriter Rgba(int r, int g, int b, int a) { return U8(r).U8(g).U8(b).U8(a); }

        public PraWriter Str(string text, TextEncodingKind encoding = TextEncodingKind.Unicode)
        {
            if (string.IsNullOrEmpty(text)) return I16(0);
            byte[] bytes = encoding == TextEncodingKind.Unicode ? Encoding.Unicode.GetBytes(text) : Encoding.GetEncoding("Shift_JIS").GetBytes(text);
            I16(bytes.Length).E(encoding);
            writer.Write(bytes);
            return this;
        }

        /// <summary>Magic, version, no variables, and a song with no labels, and a header only if one is given.</summary>
        public PraWriter Start(int width, int height, float frameMs, string headerKey = null, string headerValue = null)
        {
            I32(6386288).I32(20090130).I16(0);
            Rgba(0x20, 0x40, 0x60, 255).Vec(width, height).I32(0).F32(frameMs).E(ResourceKind.NearestNeighbor);
            Bool(false).Bool(false).Bool(false).Bool(headerKey != null).Bool(false);
            E(TextEncodingKind.None).E(TextEncodingKind.LightEffect_1);
            return headerKey == null ? this : I16(1).Str(headerKey).Str(headerValue);
        }

        public PraWriter Texture(int id, string file) { return I16(id).Bool(false).E(Direction.Divided).I16(0).I16(0).Str(file); }
        public PraWriter Sound(int id, string file) { return I16(id).Bool(false).E(Direction.Bitmap).Str(file); }
        public PraWriter SubProject(int id, string file, bool keepAlive) { return I16(id).Bool(keepAlive).E(Direction.Xml).Str(file); }

        /// <summary>A node's head: id, element, not hidden, no script.</summary>
        public PraWriter Node(int id, int elementIndex) { return I16(id).I16(elementIndex).Bool(false).Bool(false); }

        /// <summary>
        /// A key's head, up to its value. A target key (not passed through) ends a segment of
        /// `frames` frames; its value's class is named by `valueClass`.
        /// </summary>
        public PraWriter Key(int frames, EffectType valueClass, RenderPass pass = 0, int maxRepeats = 0, int cost = 0, bool passedThrough = false)
        {
            return Str("").I16(frames).Bool(passedThrough).E(pass).E((CullMode)0).E(valueClass).I16(maxRepeats).I32(cost);
        }

        /// <summary>The track of one slot: the slot twice (key and slot), then the key count.</summary>
        public PraWriter Track(EffectType slot, int keys) { return E(slot).E(slot).I16(keys); }

        // The script grammar (SceneGraph): variables, calls, then a block of commands, its
        // conditions and an optional next block.

        public PraWriter FlagVariable(int id, int value) { return Bool(true).I16(id).Bool(false).I32(value).I32(value); }
        public PraWriter NumericVariable(int id, int value) { return Bool(false).I16(id).I32(-1000).I32(1000).Bool(false).Bool(false).I32(value).Bool(false); }

        public PraWriter Block(Action<PraWriter>[] commands, Action<PraWriter>[] conditions, Action<PraWriter> next = null)
        {
            I16(commands.Length);
            foreach (Action<PraWriter> command in commands) command(this);
            I16(conditions.Length);
            foreach (Action<PraWriter> condition in conditions) condition(this);
            if (next == null) return U8((int)PlaybackState.None);
            U8((int)PlaybackState.List);
            next(this);
            return this;
        }

        public static Action<PraWriter> Nested(Action<PraWriter>[] commands, Action<PraWriter>[] conditions, Action<PraWriter> next = null)
        {
            return w => w.U8((int)PlaybackState.List).Block(commands, conditions, next);
        }

        public static Action<PraWriter> Do(ValueType kind, params Action<PraWriter>[] items)
        {
            return w => w.U8((int)PlaybackState.Reference).U8((int)kind).Group(items);
        }

        public static Action<PraWriter> If(ConditionType kind, params Action<PraWriter>[] items)
        {
            return w => w.U8((int)kind).Group(items);
        }

        private PraWriter Group(Action<PraWriter>[] items)
        {
            Bool(true).I32(items.Length);
            foreach (Action<PraWriter> item in items) item(this);
            return this;
        }

        public static Action<PraWriter> FlagRef(int id) { return w => w.E(ProfileLevel.Flag).E((RenderMode)0).I16(id); }
        public static Action<PraWriter> IntRef(int id, int amount, RenderMode op = 0) { return w => w.E(ProfileLevel.Integer).E(op).I16(id).I32(amount); }
        public static Action<PraWriter> NumRef(int id, RenderMode op = 0) { return w => w.E(ProfileLevel.Numeric).E(op).I16(id); }
        public static Action<PraWriter> Name(string name) { return w => w.E(ProfileLevel.String).E((RenderMode)0).Str(name); }
    }
}
