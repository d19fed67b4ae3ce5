/*
 * Rebuilds a list of call targets from a stream. After clearing, it reads a short count, then for
 * each call a short id followed by that BlockEntry's condition data, and stores each entry under
 * its id.
 */
using Geometry;

namespace Core
{
    ///////////////////////////////////////
    /// <summary>
    /// 呼び出し先のリスト
    /// </summary>
    public class CallList : KeyedStore<BlockEntry>
    {

        public void ReadCalls(IValueReader f, IDeviceContext u)
        {
            this.Clear();

            int n = f.ReadShort();
            FileFormat.Trace("Call Count", n);
            for (int i = 0; i < n; i++)
            {
                int id = f.ReadShort();
                FileFormat.Trace("Call ID", id);

                BlockEntry cs = new BlockEntry();
                cs.Condition.Read(f, u);
                this.SetAt(id, cs);
            }
        }
    }
}
