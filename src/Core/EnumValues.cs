using System;

namespace Core
{
	internal class EnumValues<t> where t : struct
	{
		private static t[] values;
		public static t[] GetValues() {
			// Built once per enum type from its public static fields. Later calls return the same
			// array.
			if( values == null )
			{
				var list = new System.Collections.Generic.List<t>();
				Array.ForEach( typeof( t ).GetFields( System.Reflection.BindingFlags.Public |
						System.Reflection.BindingFlags.Static ), ( field ) => { list.Add( (t)field.GetValue( null ) ); } );
				values = list.ToArray();
			} return values;
		}
	} // class Enumキャッシュ
}
