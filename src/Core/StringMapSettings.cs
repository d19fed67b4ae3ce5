using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 変数テンプレートの辞書
    /// </summary>
    public class StringMapSettings : StringMap
    {

    }
}
