/*
 * Holds one Color32 value behind the IBlendable interface, so it can be read from a stream,
 * duplicated, assigned from another ColorSetting and blended between two others. Merge does the
 * same as Assign.
 */
using Geometry;

namespace Core
{
    /////////////////////////////////
    /// <summary>
    /// 色型の変数
    /// </summary>
    public class ColorSetting : IBlendable
    {
        internal static readonly ColorSetting White = new ColorSetting(0xff, 0xff, 0xff, 0xff);

        private Color32 val;

        public Color32 Color
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
            }
        }

        public ColorSetting() : this(Color32.White)
        {
        }
        public ColorSetting(Color32 v)
        {
            this.Color = v;
        }
        public ColorSetting(byte a, byte r, byte g, byte b)
        {
            this.Color = new Color32(a, r, g, b);
        }

        public void Apply(IValueReader r)
        {
            this.Color = ReaderExtensions.ReadColor(r);
        }

        public IBlendable Duplicate()
        {
            return new ColorSetting(this.Color);
        }

        public void Assign(IBlendable v)
        {
            // v must be a ColorSetting; any other IBlendable makes the cast throw
            // InvalidCastException.
            this.Color = ((ColorSetting)v).Color;
        }

        public void Merge(IBlendable val)
        {
            this.Assign(val);
        }

        /// <summary>
        /// Interpolates each channel from x2 (t = 0) to x1 (t = 1) and clamps the result to 0..255.
        /// Example: red 200 in x1, red 100 in x2 and t = 0.25 give (200 - 100) * 0.25 + 100 = 125.
        /// The int cast truncates any fraction toward zero.
        /// </summary>
        public void Blend(IBlendable x1, IBlendable x2, float t)
        {
            BinaryFunction<byte, byte, byte> func =
                (a1, b1) =>
                {
                    int col = (int)((a1 - b1) * t) + b1;
                    if (col < 0)
                        return 0;
                    if (col > 0xff)
                        return 0xff;
                    return (byte)col;
                };
            Color32 c1 = ((ColorSetting)x2).Color;
            Color32 c2 = ((ColorSetting)x1).Color;
            c1.Red = func(c2.Red, c1.Red);
            c1.Green = func(c2.Green, c1.Green);
            c1.Blue = func(c2.Blue, c1.Blue);
            c1.Alpha = func(c2.Alpha, c1.Alpha);

            this.Color = c1;
        }
    }
}
