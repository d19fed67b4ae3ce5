/*
 * String-to-string dictionary that answers a missing key with an empty string. Entries come from
 * Add or from ReadEntries, which reads a short count and then pairs of name and content strings.
 * Both overwrite an existing key, so the last value for a name wins.
 */
using System.Collections.Generic;
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 変数テンプレートの辞書
    /// </summary>
    public class StringMap
    {
        private Dictionary<string, string> vars = new Dictionary<string, string>();

        public string this[string key]
        {
            get
            {
                // A null key makes the Dictionary throw ArgumentNullException.
                if (!vars.ContainsKey(key))
                {
                    return string.Empty;
                }
                return vars[key];
            }
        }

        //クリア
        public virtual void Clear()
        {
            vars.Clear();
        }

        /// <summary>
        /// 末尾に追加
        /// </summary>
        /// <param name="t">名前</param>
        /// <param name="v">内容</param>
        public void Add(string t, string v)
        {
            vars[t] = v;
        }

        /// <summary>
        /// 連想配列を列挙する
        /// </summary>
        /// <param name="c"></param>
        public void ForEachEntry(PairConsumer<string, string> c)
        {
            // Dictionary order is not guaranteed, and changing the map from c during the loop
            // throws InvalidOperationException.
            foreach (KeyValuePair<string, string> u in vars)
            {
                c(u.Key, u.Value);
            }
        }

        /// <summary>
        /// 想定ファイルから辞書へコピー
        /// </summary>
        /// <param name="f"></param>
        public void ReadEntries(IValueReader f)
        {
            // Entries are added to what is already there; call Clear first to start from an empty
            // map.
            int count = f.ReadShort();
            for (int i = 0; i < count; i++)
            {
                string t = f.ReadString();
                vars[t] = f.ReadString();
            }
        }
    }
}
