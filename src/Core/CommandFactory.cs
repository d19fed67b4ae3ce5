using System;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 命令の種類から命令を生成する
    /// </summary>
    public static class CommandFactory
    {
        /// <summary>
        /// Only creates the item; the caller reads its data with Connect. An unknown kind gives
        /// null.
        /// </summary>
        public static CommandItem Create(ProfileLevel kind, IDeviceContext u)
        {
            switch (kind)
            {
                case ProfileLevel.Flag:
                    return new FlagItem();
                case ProfileLevel.Integer:
                    return new IntItem();
                case ProfileLevel.Numeric:
                    return new NumericItem();
                case ProfileLevel.String:
                    return new TypeItem();
            }
            return null;
        }
    }
}
