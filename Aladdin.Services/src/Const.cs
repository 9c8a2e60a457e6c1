/*
 * Holds the assembly's shared string constants: SQL Server catalog queries with positional ?
 * parameters, settings paths and value names, Russian error messages and the Russian labels for
 * exception parameters. FILE_ERROR_LOG is the only member that is not a compile-time constant, and
 * it is why System.Windows.Forms is imported.
 */
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Глобальные константы сборки
	internal sealed class Const
	{
		// запросы
		/// <summary>
		/// Owner and name are joined into "owner.name" before object_id, so both must be passed
		/// without brackets or dots of their own; an unknown object yields null and the query
		/// returns no row.
		/// </summary>
		public const string QUERY_FIELD_EXISTS = 
			"select 1 from syscolumns where id = object_id( ? + '.' + ? ) and name = ?";
		/// <summary>
		/// Takes owner and table name. A row comes back only when the object exists and its
		/// sysobjects type is 'U', a user table, so a view of the same name yields no row.
		/// </summary>
		public const string QUERY_TABLE_EXISTS = 
			"select 1 from sysobjects where id = object_id( ? + '.' + ? ) and type = 'U'";
		/// <summary>
		/// Works like the table check but with type 'P', so only stored procedures match.
		/// </summary>
		public const string QUERY_PROC_EXISTS = 
			"select 1 from sysobjects where id = object_id( ? + '.' + ? ) and type = 'P'";
		/// <summary>
		/// Takes owner, table and column, in that order. It returns the type name, length,
		/// precision and scale by joining the column's xtype to systypes.
		/// </summary>
		public const string QUERY_FIELD_TYPE =
			"select t.name, c.length, c.prec, c.scale from syscolumns c, systypes t where " +
			"t.xtype = c.xtype and c.id = object_id( ? + '.' + ? ) and c.name = ?";
		/// <summary>
		/// Runs dbo.ap_getid with a numeric(18,0) output variable and then selects that variable,
		/// so the new id comes back as a one-column result row rather than as an output parameter.
		/// </summary>
		public const string QUERY_NEW_ID =
			"declare @id numeric(18,0) exec dbo.ap_getid @id out select @id";
		/// <summary>
		/// Returns the name of the server's host machine.
		/// </summary>
		public const string QUERY_MACHINENAME =
			"select serverproperty('MachineName')";
		/// <summary>
		/// SQL Server returns NULL here for a default instance, so a caller that builds a server
		/// name must handle a null value.
		/// </summary>
		public const string QUERY_INSTANCENAME =
			"select serverproperty('InstanceName')";

		// пути настроек
		public const string APPKEY_CONNECTIONS	= "\\APPLICATION\\CONNECTIONS";
		/// <summary>
		/// A settings path below APPLICATION, like APPKEY_CONNECTIONS, but written without a
		/// leading backslash.
		/// </summary>
		public const string APPKEY_REPORTING = "APPLICATION\\REPORTING";

		// значения настроек
		public const string APPVAL_ERROR_MAIL	= "Email";
		/// <summary>
		/// Both names match ADO.NET connection-string keywords, so they can serve as keys for a
		/// login name and password in that format.
		/// </summary>
		public const string APPVAL_USERNAME		= "User Id";
		public const string APPVAL_PASSWORD		= "Password";

		// сообщения об ошибках
		public const string ERR_CONNECTION_STATE_DIFF = "Состояние соединения отличается от ожидаемого.";
		/// <summary>
		/// The ERR_ constants are message texts for exceptions. The PARM_ constants below label the
		/// values attached to them, such as the table, the query text or the connection string.
		/// </summary>
		public const string ERR_COLUMN_DATA_NOT_GET = "Данные колонки не получены.";
		public const string ERR_COLUMN_NOT_ALTERED = "Данные колонки не изменены.";
		public const string ERR_COLUMN_NOT_CREATED = "Колонка в базе не создана.";
		public const string ERR_TABLE_NOT_CREATED = "Таблица не создана.";
		public const string ERR_PROCEDURE_EXISTS_FAILED = "Проверка наличия процедуры в БД не прошла.";
		public const string ERR_FIELD_EXISTS_FAILED = "Проверка наличия поля в таблице не прошла.";
		public const string ERR_TABLE_EXISTS_FAILED = "Проверка наличия таблицы в БД не прошла.";
		public const string ERR_COMMAND_NOT_CREATED = "Команда не создана.";
		public const string ERR_QUERY_SCALAR_FAILED = "Запрос получения значения не выполнен.";
		public const string ERR_QUERY_READER_FAILED = "Запрос с открытием курсора не выполнен.";
		public const string ERR_QUERY_NORESULT_FAILED = "Запрос не выполнен.";
		public const string ERR_CONNECTION_NOT_CLOSED = "Соединение не закрыто.";
		public const string ERR_CONNECTION_NOT_OPENED = "Соединение не открыто.";
		public const string ERR_DBOPTION_NOT_SET = "Параметры подключения не установлены.";
		public const string ERR_EVENT_CONNECTED = "Событие Connected соединения не обработано.";
		public const string ERR_EVENT_DISCONNECTED = "Событие Disconnected соединения не обработано.";
		public const string ERR_INVALID_SQL_TYPE = "Неизвестный тип данных sql.";
		public const string ERR_TYPES_COMPATIBILITY_UNKNOWN = "Совместимость типов данных проверить не удалось.";
		public const string ERR_COMMANDS_NOT_INITIALIZED = "Часто используемые команды не инициализированы.";
		public const string ERR_COMMANDS_NOT_DISPOSED = "Часто используемые команды не ликвидированы.";
		public const string ERR_APPCONFIG_NOT_LOADED = "Настройки приложения не загружены.";
		public const string ERR_APPCONFIG_NOT_SAVED = "Настройки приложения не сохранены.";
		public const string ERR_CONFIG_NODE_NOT_FOUND = "Узел по указанному пути не найден.";
		public const string ERR_LISTENER_NOT_ATTACHED = "Метод к событию обозревателя не присоединён.";
		public const string ERR_LISTENER_NOT_DETACHED = "Метод от события обозревателя не отсоединён.";
		public const string ERR_NOTIFY_FAILED = "Нотификация подписчиков прошла с ошибками.";
		public const string ERR_OBSERVER_NOT_CREATED = "Обозреватель не инициализирован.";
		public const string ERR_TIMEOT_EXPIRED = "Время ожидания операции вышло.";
		public const string ERR_WORKER_NOT_TERMINATED = "Рабочий поток не прерван.";
		public const string ERR_WORKER_TERMINATED = "Событие прерывания рабочего потока не обработано.";
		public const string ERR_WORKER_COMPLETED = "Событие завершения рабочего потока не обработано.";

		// параметры исключений
		public const string PARM_ERROR_REASON		= "Причина";
		public const string PARM_CURRENT_STATE		= "Текущее состояние";
		public const string PARM_ESTIMATED_STATE	= "Ожидаемое состояние";
		public const string PARM_OWNER				= "Владелец";
		public const string PARM_TABLE				= "Таблица";
		public const string PARM_FIELD				= "Колонка";
		public const string PARM_DATA_TYPE			= "Тип данных";
		public const string PARM_PROC				= "Процедура";
		public const string PARM_COMMAND_TEXT		= "Текст команды";
		public const string PARM_QUERY_TEXT			= "Текст запроса";
		public const string PARM_CONNECTION_STRING	= "Строка подключения";
		public const string PARM_CONNECTION_TYPE	= "Тип подключения";
		public const string PARM_SQL_TYPE			= "Тип данных sql";
		public const string PARM_SQL_CHECK_TYPE1	= "Проверяемый тип 1";
		public const string PARM_SQL_CHECK_TYPE2	= "Проверяемый тип 2";
		public const string PARM_CONFIG_FILE_PATH	= "Путь к файлу настроек";
		public const string PARM_CONFIG_PATH		= "Путь к узлу";
		public const string PARM_LISTENER			= "Подписчик";
		public const string PARM_EXCEPTION			= "Исключение";
		public const string PARM_SOURCE				= "Источник";

		///////////////////////////////////////////////////////////////////////
		// файл с последней ошибкой
		public static string FILE_ERROR_LOG
		{
			// The path is built again on each read. It places lasterror.log in the directory of
			// the executable that started the process, not in the current working directory.
			get { return System.IO.Path.Combine(Application.StartupPath, "lasterror.log"); }
		}
	}
}
