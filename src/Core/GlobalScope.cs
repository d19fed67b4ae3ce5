/*
 * One process-wide VariableList, which VariableResolver searches last, after the node's and the
 * project's variables.
 */
using System;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 全体で共有する変数
    /// </summary>
    public static class GlobalScope
    {
        private static readonly VariableList variables = new VariableList();

        public static VariableList Variables { get { return variables; } }
    }
}
