/*
 * General helpers for arrays and files. Two of them build a typed array of exact length in two
 * passes: the first counts, the second copies. ReadFile turns a missing or empty file into null.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Функции общего назначения
	public class Foo
	{
		///////////////////////////////////////////////////////////////////////
		// cоздание массива с указанным типом элементов
		// на основе списка объектов не содержащих null
		public static Array CreateNotNullArray( Type type, params object[] items )
		{
			// For example, items (a, null, b) give length 2, with a at index 0 and b at index 1.
			// SetValue throws if an item cannot be stored in an array of the given element type.
			int		length = 0;
			int		j = 0;
			Array	array = null;
			for( int i = 0; i < items.Length; i++ )
			{
				if( items[i] != null ) length++;
			}
			array = Array.CreateInstance( type, length );
			for( int i = 0; i < items.Length; i++ )
			{
				if( items[i] != null ) 
				{
					array.SetValue( items[i], j );
					j++;
				}
			}
			return array;
		}

		///////////////////////////////////////////////////////////////////////
		// слияние объектов ICollection в один массив
		public static Array MergeArrays( Type type, params ICollection[] arrays )
		{
			int		length = 0;
			int		j = 0;
			Array	array = null;
			for( int i = 0; i < arrays.Length; i++ )
			{
				length += arrays[i].Count;
			}
			array = Array.CreateInstance( type, length );
			for( int i = 0; i < arrays.Length; i++ )
			{
				arrays[i].CopyTo( array, j );
				// j is the running offset, so each collection lands right after the one before it.
				j += arrays[i].Count;
			}
			return array;
		}

		///////////////////////////////////////////////////////////////////////
		// получение содержимого текстового файла
		public static string ReadFile( string filename )
		{
			StreamReader	reader = null;
			string			data = null;
			if( File.Exists( filename ) == true )
			{
				using( reader = new StreamReader( filename ) )
				{
					data = reader.ReadToEnd();
				}
			}
			// A missing file and an empty file both give null, so callers test only for null.
			data = data != null && data.Length > 0 ? data : null;
			return data;
		}
	}
}
