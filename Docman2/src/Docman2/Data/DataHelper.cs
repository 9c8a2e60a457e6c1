using System;
using System.Data;
using System.Text;

using Aladdin.Kernel;
using Aladdin.Services;
using Aladdin.Kernel.Reflection;
using Aladdin.Utils.Docman2;

namespace Docman2.Data
{
	/// <summary>
	/// Реализует дополнительные операции при работе с БД
	/// </summary>
	internal class DataHelper
	{
		// Настройки представления документов
		private static ConfigNode g_viewSettings = null;

		/// <summary>
		/// Возвращает строку отображения команды
		/// </summary>
		public static string GetCommandText( IDbCommand command )
		{
			// A null command yields a placeholder label instead of throwing, so this can be used
			// inside error reports built before the command exists.
			if( command != null )
				return command.CommandText;
			else
				return "(не задан)";
		}
		/// <summary>
		/// Проверяет, является ли полученное значение ссылкой другой документ
		/// </summary>
		public static bool IsReference( ValueData val )
		{
			// Only a numeric field of length 9 whose value is non-null, non-empty and not "0"
			// counts as a reference; zero is treated as "no link", and a null Type throws here.
			if( "numeric" == val.Type.ToLower() && 9 == val.Length && val.Value != null &&
				string.Empty != Convert.ToString( val.Value ) &&
				"0" != Convert.ToString( val.Value ) )
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Возвращает тип параметра по типу поля в БД
		/// </summary>
		public static DbType GetDbType( string sqlType )
		{
			// Поиск типа по имени; если не найден - Object
			switch( sqlType.ToLower() )
			{
				// Matching is case-insensitive because the name is lowered first; any name not
				// listed below, including unknown or user types, falls through to Object.
				case "image":
					return DbType.Binary;
				case "text":
					return DbType.String;
				case "uniqueidentifier":
					return DbType.Guid;
				case "tinyint":
					return DbType.Byte;
				case "smallint":
					return DbType.Int16;
				case "int":
					return DbType.Int32;
				case "smalldatetime":
					// smalldatetime maps to Date, so the time-of-day part is dropped by the
					// parameter type; change only together with callers that rely on it.
					return DbType.Date;
				case "real":
					return DbType.Double;
				case "money":
					return DbType.Currency;
				case "datetime":
					return DbType.DateTime;
				case "float":
					return DbType.Double;
				case "sql_variant":
					return DbType.Object;
				case "ntext":
					return DbType.String;
				case "bit":
					// bit is left as Object rather than Boolean, so the provider infers the type
					// from the assigned value.
					return DbType.Object;
				case "decimal":
					return DbType.Decimal;
				case "numeric":
					return DbType.Decimal;
				case "smallmoney":
					return DbType.Currency;
				case "bigint":
					return DbType.Int64;
				case "varbinary":
					return DbType.Binary;
				case "varchar":
					return DbType.String;
				case "binary":
					return DbType.Binary;
				case "char":
					return DbType.AnsiStringFixedLength;
				case "timestamp":
					return DbType.Object;
				case "nvarchar":
					return DbType.String;
				case "nchar":
					return DbType.StringFixedLength;
				case "sysname":
					return DbType.String;
			}
			return DbType.Object;
		}
		/// <summary>
		/// Определяет код объекта
		/// </summary>
		public static TypeCode GetTypeCode( object val )
		{
			// Null is reported as DBNull rather than Empty, so callers see a missing value the
			// same way as a database null.
			if(val == null)
				return TypeCode.DBNull;
			else
				return Type.GetTypeCode(val.GetType());
		}
		/// <summary>
		/// Собирает код документа
		/// </summary>
		public static string CreateCode( string typeCode, string sid )
		{
			IDbCommand		command = null;
			IDataParameter	parameter = null;
			IDataReader		reader = null;
			StringBuilder	builder = new StringBuilder();
			DocumentType	type = null;
			AladdinException	aex = null;
			string			result = null;
			int				i = 0;
			
			// Every failure, including the two raised inside, is rewrapped below with the
			// identifier and type code, so callers always get one exception type.
			try
			{
				// Получение типа
				type = Document.LoadType(Document.FindSystemDocument("TYPES : ALD_SQL", typeCode));

				// Построение запроса
				command = QueryBuilder.BuildQueryForCode( type );
				parameter = command.CreateParameter();

				// Привязка параметра по ключу
				parameter.Value = Decimal.Parse( sid );
				command.Parameters.Add( parameter );

				// Выполнение запроса
				using( reader = command.ExecuteReader() )
				{
					// Чтение записей
					if( reader.Read() )
					{
						// Only the first row is used; its fields are joined in column order, e.g.
						// values 12 and "A" give "12 : A".
						for( i = 0; i < reader.FieldCount; i++ )
						{
							// A null key field would make the code ambiguous, so it aborts instead
							// of appending an empty part.
							if( System.DBNull.Value == reader[i] )
							{
								aex = new AladdinException( "Одно из полей уникальности документа имеет значение NULL." );
								aex.AddParameter( "Имя поля", reader.GetName(i) );
								throw aex;
							}
							// Код документа из полей уникальности записи
							if( builder.Length > 0 )
								builder.Append(" : ");
							builder.Append( Convert.ToString(reader[i]) );
						}
					}
					else
					{
						aex = new AladdinException( "Запрос для кода документа не вернул записей." );
						aex.AddParameter( "Текст запроса", command.CommandText );
						throw aex;
					}
				}

				// Возврат кода
				result = builder.ToString();
			}
			catch( Exception ex )
			{
				// Неудача
				AladdinException ad_ex = new AladdinException( "Код документа не собран.", ex );
				ad_ex.AddParameter( "Идентификатор", sid );
				ad_ex.AddParameter( "Тип документа", typeCode );
				throw ad_ex;
			}
			finally
			{
				// Освобождение запроса
				if( command != null )
					command.Dispose();
			}

			// Возврат
			return result;
		}
		/// <summary>
		/// Получает значение по коду свойства
		/// </summary>
		public static ValueData FindValue( DataNode doc, string prop )
		{
			ValueData		val = null;
			AladdinException	aex = null;
			
			// A missing property and a null doc both end up as the same wrapped exception with the
			// document and property code attached.
			try
			{
				// Поиск значения
				foreach( ValueData v in doc.Values )
				{
					// Comparison is ordinal and case-sensitive; the first match wins if codes
					// repeat.
					if( v.Property == prop )
					{
						val = v;
						break;
					}
				}
				
				// Проверка
				if( val == null )
					throw new AladdinException( "Свойство с заданным кодом не найдено." );
			}
			catch( Exception ex )
			{
				aex = new AladdinException( "Значение по коду свойства не найдено.", ex );
				aex.AddParameter( "Документ", doc );
				aex.AddParameter( "Код свойства", prop );
				throw aex;
			}

			// Значение
			return val;
		}
		/// <summary>
		/// Получает параметры представления документов заданного типа
		/// </summary>
		/// <param name="typeCode">Код типа</param>
		/// <returns>Параметры представления</returns>
		private static ConfigNode GetViewConfig( string typeCode )
		{
			// Инициализация настроек
			if( g_viewSettings == null )
				g_viewSettings = AppConfig.GetNode( "DOCMAN\\PRESENTATION" );
			
			// Выбор настроек
			if( g_viewSettings.Nodes.Contains(typeCode) )
				return g_viewSettings.Nodes[typeCode];
			else
				return g_viewSettings.Nodes["__DEFAULT"];
		}
		/// <summary>
		/// Возвращает значение параметра представления
		/// </summary>
		/// <param name="typeCode">Код типа документа</param>
		/// <param name="valueName">Имя параметра</param>
		public static string GetViewConfigValue( string typeCode, string valueName )
		{
			// Settings node is cached in a static field on first use and never reloaded, so
			// configuration changes need a restart; the lazy init is not synchronized.
			ConfigNode	type = null;
			string		val = null;

			// Инициализация
			type = GetViewConfig( typeCode );
			
			// Получение значения
			if( type != null && type.Nodes.ContainsValue( valueName ) )
				val = type.GetString( valueName ); // Значение
			else if( valueName == "DisplayName" )
				val = "(select item_name from t_items where id = t0.id)";
			else
				val = null; // Нет значения
			
			// Null means the setting is absent and any other name than DisplayName has no
			// fallback.
			return val;
		}
		/// <summary>
		/// Формирует сообщение об ошибке с данными о отчете
		/// </summary>
		public static void LogDWError( StringBuilder log, string dwLibrary, string dwName, Exception ex )
		{
			log.Append("===================================================");
			log.Append(Environment.NewLine);
			log.Append("Данные о datawindow не загружены.");
			log.Append(Environment.NewLine);
			log.Append("Библиотека: ");
			log.Append(dwLibrary);
			log.Append(Environment.NewLine);
			log.Append("Datawindow: ");
			log.Append(dwName);
			log.Append(Environment.NewLine);
			log.Append("Ошибка: ");
			// For AladdinException the source message is written instead of Message, keeping the
			// log entry to the original text.
			if(ex is AladdinException )
				log.Append(((AladdinException)ex).SourceMessage);
			else
				log.Append(ex.Message);
			log.Append(Environment.NewLine);
		}
	}
}
