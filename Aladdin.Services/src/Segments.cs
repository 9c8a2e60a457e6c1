using System;
using System.Data;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Операции с сегментированными строковыми данными в БД
	public class Segments
	{
		// запросы
		private const string ACTION_SEGMENT_INSERT		= "exec dbo.apt_segments_any @action = 1, @sid = '{sid}', " +
														  "@seg_num = {seg_num}, @seg_text = '{seg_text}'";
		/// <summary>
		/// The sid is placed into the text after quotes are doubled, so a value with ' stays one
		/// literal.
		/// </summary>
		private const string ACTION_SEGMENT_SELECT		= "exec dbo.apt_segments_view @sid = '{sid}'";
		private const string ACTION_SEGMENT_DELETE		= "exec dbo.apt_segments_any @action = 3, @sid = '{sid}'";

		///////////////////////////////////////////////////////////////////////
		// проверка наличия подключения
		private static void CheckConnectionState()
		{
			if( Connection.IsConnected == false )
			{
				throw new System.InvalidOperationException( 
					"Запрошенная операция требует наличия соединения с БД." );
			}
		}

		///////////////////////////////////////////////////////////////////////
		// экранирование строкового литерала sql
		private static string Quote( string value )
		{
			// Doubling quotes keeps the value inside one literal, for example O'Neil becomes
			// O''Neil.
			return value == null ? null : value.Replace( "'", "''" );
		}

		///////////////////////////////////////////////////////////////////////
		// загрузка строки
		public static string Load( string sid )
		{
			string	query = string.Empty;
			string	text = string.Empty;

			try
			{
				// проверка состояния
				CheckConnectionState();

				// текст запроса
				query = ACTION_SEGMENT_SELECT.Replace( "{sid}", Quote( sid ) );

				// запрос
				using( IDataReader r = Connection.ExecuteReader( query ) )
				{
					// построчное чтение результата
					while( r.Read() == true )
					{
						// сборка блока
						text += r.GetString( 1 ) + Environment.NewLine;
					}
				}
				// перевод строки после последнего сегмента не относится к тексту
				if( text.Length > 0 )
					text = text.Substring( 0, text.Length - Environment.NewLine.Length );
			}
			catch( Exception e )
			{
				throw new ApplicationException( "Невозможно получить строки из БД.", e );
			}
			return text;
		}

		///////////////////////////////////////////////////////////////////////
		// сохранение строки
		public static void Save( string sid, string text )
		{
			string	batch = string.Empty;
			string[] segments = null;
			bool	own = false;

			try
			{
				// проверка состояния
				CheckConnectionState();

				// удаление и вставка - в одной транзакции; открытую вызывающим транзакцию
				// завершает (и откатывает при ошибке) он сам
				own = Convert.ToInt32( Connection.ExecuteScalar( "select @@trancount" ) ) == 0;
				if( own )
					Connection.ExecuteNonQuery( "begin transaction" );

				// удаление имеющихся блоков
				Delete( sid );
			
				// разделение текста на сегменты
				text = text.Replace( "'", "''" );
				// CRLF is turned into LF first, so Windows line breaks give one segment each, not
				// two.
				text = text.Replace( Environment.NewLine, "\n" );
				segments = text.Split( '\n' );

				// текст вставки
				for( int i = 0; i < segments.Length; i++ )
				{
					// Segment numbers start at 0 and follow the line order; the text is quoted
					// once above, so it must not be quoted again here.
					batch += ACTION_SEGMENT_INSERT.Replace( "{sid}", Quote( sid ) ).
												   Replace( "{seg_num}", i.ToString() ).
												   Replace( "{seg_text}", segments[i] );
					batch += Environment.NewLine;
				}

				// вставка сегментов
				Connection.ExecuteNonQuery( batch );
				if( own )
					Connection.ExecuteNonQuery( "commit transaction" );
			}
			catch( Exception e )
			{
				// откат своей транзакции: прежние сегменты остаются
				if( own )
					Connection.ExecuteNonQuery( "rollback transaction" );
				throw new ApplicationException( "Невозможно сохранить строку в БД.", e );
			}
		}

		///////////////////////////////////////////////////////////////////////
		// удаление строки
		public static void Delete( string sid )
		{
			string	query = string.Empty;

			try
			{
				// проверка состояния
				CheckConnectionState();

				// текст удаления
				query = ACTION_SEGMENT_DELETE.Replace( "{sid}", Quote( sid ) );

				// удаление сегментов
				Connection.ExecuteNonQuery( query );
			}
			catch( Exception e )
			{
				throw new ApplicationException( "Невозможно удалить строку из БД.", e );
			}
		}
	}
}
