using System;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 変数参照を読み、変数を探す
    /// </summary>
    public static class VariableResolver
    {
        /// <summary>
        /// Reads a variable id (a short) and looks it up in the node's variables, then the project's,
        /// then the global ones. An id bound to none of them, or to a variable of another type,
        /// gives null.
        /// </summary>
        public static T Resolve<T>(IValueReader f, IDeviceContext u) where T : VariableBase
        {
            int id = f.ReadShort();
            VariableBase variable = u.Variables.Get(id);
            if (variable == null && u.Owner != null) variable = u.Owner.Automation.Variables.Get(id);
            if (variable == null) variable = GlobalScope.Variables.Get(id);
            return variable as T;
        }
    }
}
