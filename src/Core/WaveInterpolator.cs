/*
 * Interpolates linearly between two curve keys and adds a repeating sawtooth offset whose rate
 * comes from Amplitude and height from Frequency; Apply reads both from a value stream in that
 * order.
 */
namespace Core
{
    /// <summary>
    /// アニメーション中に使われる値
    /// </summary>
    public class WaveInterpolator : IInterpolator
    {

        public float Amplitude
        {
            get { return amplitude; }
            set { amplitude = value; }
        }

        public float Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public WaveInterpolator()
        {
            Amplitude = 0;
            Frequency = 0;
        }

        /// <summary>
        /// あるフレーム指定時の、指定した２つのキー寄りの値を取得する。
        /// </summary>
        /// <param name="f1">カレントフレーム</param>
        /// <param name="k1">最初のキー</param>
        /// <param name="k2">次のキー</param>
        /// <returns>取得した値</returns>
        public float Interpolate(float f1, CurvePoint k1, CurvePoint k2)
        {
            float speed = (float)Amplitude * 30;
            float f = (float)Frequency * 1.5f;
            float f2 = k1.Time;
            float r = (f1 - f2) / (k2.Time - f2);
            float s = r * speed;
            // Example: Amplitude 0.1 gives speed 3; keys at times 0 and 10 with frame 5 give r
            // 0.5, so s is 1.5, its fraction 0.5 times f 3 (Frequency 2) adds 1.5 to the linear
            // value.
            s -= (int)s;
            s *= f;

            float p1 = k1.Value;
            return (k2.Value - p1) * r + p1 + s;
        }

        /// <summary>
        /// ストリームから値を構築
        /// </summary>
        /// <param name="r">ストリーム</param>
        public void Apply(IValueReader r)
        { 
            Amplitude = r.ReadFloat();
            Frequency = r.ReadFloat();
        }

        #region フィールド

        private float amplitude;
        private float frequency;

        #endregion
    }
}
