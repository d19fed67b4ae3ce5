/*
 * Stores TimelineEvent items in a KeyedStore and adds lookup by each item's Name; items with no
 * name are refused on Add.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 命令パネル(fdp)式の配列クラス
    /// </summary>
    public class ByNameList : KeyedStore<TimelineEvent>
    {
        public override int Add(TimelineEvent item)
        {
            //名前が指定されていない時
            if (string.IsNullOrEmpty(item.Name))
            {
                // An unnamed item is not stored. RemoveValue takes it out if it was already there,
                // and -1 tells the caller that nothing was added.
                base.RemoveValue(item);
                return -1;
            }
            return base.Add(item);
        }

        /// <summary>
        /// 特定のテンプレートを返す 見つからないときはnull
        /// </summary>
        /// <param name="p">名前</param>
        /// <returns></returns>
        public TimelineEvent FindByName(string p)
        {
            if (string.IsNullOrEmpty(p))
                return null;
            TimelineEvent v = null;
            // Walks the stored entries. On a match the callback keeps the entry and returns false;
            // every other entry returns true. A null or empty name skips the walk and gives null,
            // and so does a name with no match.
            this.AllMatch(
                (id, _v)
                =>
                {
                    if (p == _v.Name)
                    {
                        v = _v;
                        return false;
                    }

                    return true;
                });
            return v;
        }
    }

}
