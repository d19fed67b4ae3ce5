/*
 * Pairs a local VariableList with the shared global list from GlobalScope. Lookup reports where a
 * variable object is found, and Load reads local variables from a stream. Clone deep-copies only
 * the local list, while the globals stay shared.
 */
using System;
using System.Reflection;
using Geometry;

namespace Core
{
    ///////////////////////////////////
    /// <summary>
    /// 項目変数詳細クラス
    /// </summary>
    public class VariableScope
    {
        private const int InitialCapacity = 5000;
        public VariableList Variables { get; private set; }
        public VariableList GlobalVariables { get { return GlobalScope.Variables; } }

        public VariableScope()
        {
            this.Variables = new VariableList(InitialCapacity);
        }

        public VariableScope(VariableList variables)
        {
            this.Variables = variables;
        }

        /// <summary>
        /// 変数名から、変数本来か拡張変数かを調べる
        /// </summary>
        /// <param name="n">変数名</param>
        /// <returns></returns>
        public ChannelKind Lookup(VariableBase n)
        {
            // The local list is checked first, so a variable held in both lists reports Local.
            if (Variables.Contains(n) == true)
                return ChannelKind.Local;
            if (GlobalVariables.Contains(n) == true)
                return ChannelKind.Global;
            return ChannelKind.Missing;
        }

        /// <summary>
        /// リストを消去する
        /// </summary>
        public void ClearVariables()
        {
            this.Variables.Clear();
        }

        /// <summary>
        /// ディープコピー
        /// </summary>
        /// <returns></returns>
        public VariableScope Clone()
        {
            return new VariableScope(this.Variables.Clone());
        }

        public void Load(IValueReader f)
        {
            // Adds to the current local variables; call ClearVariables first to load a fresh set.
            Variables.ReadVariables(f);
        }
    }
}
