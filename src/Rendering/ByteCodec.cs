namespace Rendering
{
    /// <summary>
    /// pra内部数値の変換をサポート
    /// </summary>
    internal class ByteCodec
    {
        /// <summary>
        /// 2バイト整数配列 x little-endian to native-endian
        /// </summary>
        /// <param name="b">配列</param>
        /// <param name="o">オフセット</param>
        /// <returns></returns>
        public static short ReadShort(byte[] b, int o)
        {
            // Little-endian: the low byte comes first. For example, bytes 0x34 0x12 give 0x1234.
            return (short)(b[(0 + o)] | b[(1 + o)] << 8);
        }

        /// <summary>
        /// 2バイト整数配列 x native-endian to little-endian
        /// </summary>
        /// <param name="b">配列</param>
        /// <param name="o">オフセット</param>
        /// <param name="s">値</param>
        public static void WriteShort(byte[] b, int o, short s)
        {
            b[0 + o] = (byte)(s & 255);
            // The shift keeps the sign, and the mask keeps only the high byte.
            b[1 + o] = (byte)(s >> 8 & 255);
        }

        /// <summary>
        /// 符号なし8ビット値を符号付き2バイト整数として書き込む
        /// </summary>
        /// <param name="b">配列</param>
        /// <param name="o">オフセット</param>
        /// <param name="b2">値</param>
        /// <returns>書き込んだバイト数</returns>
        public static int WriteByteSample(byte[] b, int o, byte b2)
        {
            // Moves unsigned 8-bit samples (0..255, centred on 128) to signed ones in the high
            // byte, e.g. 0 gives -32768 and 200 gives 18432.
            sbyte vz = (sbyte)(b2 - 128);
            b[o] = 0;
            b[(1 + o)] = (byte)vz;

            return 2;
        }
    }
}
