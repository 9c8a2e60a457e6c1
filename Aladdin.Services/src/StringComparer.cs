/*
 * Singleton IComparer that compares any two objects by their string forms. This lets collections
 * that mix strings with other values be sorted as text.
 */
using System;
using System.Collections;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Команда сравнения строковых объектов
	public sealed class StringComparer : IComparer
	{
		// синглетон
		private static StringComparer g_self;
		// конструктор
		private StringComparer() {}
		// получение экземпляра
		public static IComparer GetComparer()
		{
			// The instance is created on the first call and the same one is returned after that.
			if( g_self == null ) g_self = new StringComparer();
			return g_self;
		}

		///////////////////////////////////////////////////////////////////////
		// реализация IComparer
		public int Compare( Object x, Object y )
		{
			string	xText = Convert.ToString( x );
			string	yText = Convert.ToString( y );
			// Convert.ToString turns null into an empty string, so nulls sort first and never
			// throw. CompareTo compares using the current culture.
			return xText.CompareTo( yText );
		}
	} 
}
