/*
 * Builds an array of the values of T's public static fields by reflection on the first call, then
 * returns that same cached array on every later call.
 */
using System;

namespace Core
{
	internal class EnumValues<T> where T : struct
	{
		private static T[] values;
		public static T[] GetValues() {
			if( values == null )
			{
				var list = new System.Collections.Generic.List<T>();
				Array.ForEach( typeof( T ).GetFields( System.Reflection.BindingFlags.Public |
						System.Reflection.BindingFlags.Static ), ( field ) => { list.Add( (T)field.GetValue( null ) ); } );
				values = list.ToArray();
			} return values;
		}
	} // class Enumキャッシュ
}
