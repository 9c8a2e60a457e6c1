/*
 * Keeps one process-wide ADO.NET connection in static fields and builds it from the configuration
 * node named by CurrentConnection. Open reads that node, asks for a password when a user is set
 * but no password is stored, joins the remaining values into a connection string and creates the
 * connection class by name. Every query and schema helper goes through CreateCommand, which
 * refuses to work unless the connection is open, and failures come back as AladdinException
 * carrying the SQL text or the owner, table and column. CurrentConnection must be set before Open
 * and before any setting getter, because they all read the node under the connections key with
 * that name. Connected and Disconnected fire only after Open or Close succeeds.
 */
using System;
using System.Data;
using System.Text;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Соединение приложения с БД ядра. Одно на всё приложение: его описание берётся из узла
	// APPLICATION\CONNECTIONS\<имя> настроек. Значение Type - имя класса соединения ADO.NET,
	// остальные значения узла, кроме DisplayName, составляют строку подключения.
	public class Connection
	{
		#region Constants
		/// <summary>
		/// DisplayName and Type are the only values of the connection node kept out of the
		/// connection string; see the loop in Open.
		/// </summary>
		private const string APPVAL_DISPLAY_NAME	= "DisplayName";
		private const string APPVAL_TYPE			= "Type";
		private const string APPVAL_SERVER			= "Data Source";
		/// <summary>
		/// Database reads this key straight from the node, so it reports the configured catalog
		/// rather than asking the server.
		/// </summary>
		private const string APPVAL_DATABASE		= "Initial Catalog";
		#endregion

		#region Data
		// открытое соединение
		private static IDbConnection	g_connection;
		// имя текущего соединения в настройках
		private static string			g_current;
		// пароль, введённый пользователем
		private static string			g_password;

		/// <summary>
		/// Типы sql по группам: внутри группы типы совместимы, между группами 0..3 нужна ручная
		/// конвертация, остальные несовместимы.
		/// </summary>
		private static readonly string[][] g_typeGroups = new string[][]
			{
				new string[] { "char", "varchar", "nchar", "nvarchar" },
				new string[] { "text", "ntext" },
				new string[] { "bit", "tinyint", "smallint", "int", "bigint", "numeric", "decimal", "smallmoney", "money", "real", "float" },
				new string[] { "smalldatetime", "datetime" },
				new string[] { "binary", "varbinary" },
				new string[] { "image" },
				new string[] { "uniqueidentifier" },
				new string[] { "timestamp" },
				new string[] { "sql_variant" }
			};
		#endregion

		#region Events
		/// <summary>
		/// Both events are raised through Raise with a null sender; a throwing handler makes Open
		/// or Close throw after the connection state has already changed.
		/// </summary>
		public static event EventHandler Connected;
		public static event EventHandler Disconnected;
		#endregion

		#region Properties
		/// <summary>
		/// False before the first Open, after Close and after a failed Open, which all leave
		/// g_connection null, and also whenever the driver reports any state other than Open.
		/// </summary>
		public static bool IsConnected
		{
			get { return (null != g_connection && ConnectionState.Open == g_connection.State); }
		}

		/// <summary>
		/// Changing this while connected does not touch the open connection, so the setting getters
		/// then describe a different node than the live link.
		/// </summary>
		public static string CurrentConnection
		{
			get { return g_current; }
			set { g_current = value; }
		}

		public static string DisplayName
		{
			get { return GetSetting(APPVAL_DISPLAY_NAME); }
		}

		/// <summary>
		/// Пользователь; null - вход средствами операционной системы.
		/// </summary>
		public static string Username
		{
			// A missing value gives null, which Open treats as no user, so no password is asked
			// for.
			get { return GetSetting(Const.APPVAL_USERNAME); }
		}

		public static string Password
		{
			// g_password is cleared at each Open and filled only by the dialog, so with a stored
			// password this falls back to the setting.
			get { return (null != g_password) ? g_password : GetSetting(Const.APPVAL_PASSWORD); }
		}

		/// <summary>
		/// Имя сервера: машина и, если есть, экземпляр, как их сообщает сервер.
		/// </summary>
		public static string Server
		{
			get
			{
				// Two queries run on each read, so the connection must be open; a null instance
				// (no row or NULL) gives just the machine name, otherwise machine SRV and instance
				// SQL1 give SRV\SQL1.
				object machine = ExecuteScalar(Const.QUERY_MACHINENAME);
				object instance = ExecuteScalar(Const.QUERY_INSTANCENAME);

				return (null == instance) ? machine.ToString() : machine + "\\" + instance;
			}
		}

		public static string Database
		{
			get { return GetSetting(APPVAL_DATABASE); }
		}
		#endregion

		#region Open & Close
		public static void Open()
		{
			ConfigNode node = null;
			StringBuilder connectionString = new StringBuilder();
			string typeName = null;

			try
			{
				// Opening while already connected throws, and the catch below rewraps that like
				// any other failure.
				if(IsConnected)
				{
					throw new AladdinException(Const.ERR_CONNECTION_STATE_DIFF);
				}
				// The type name is read before anything can fail later, so the error built in the
				// catch can report it.
				node = AppConfig.GetNode(Const.APPKEY_CONNECTIONS + "\\" + g_current);
				typeName = node.GetString(APPVAL_TYPE);
				// Cleared first so a password typed for an earlier connection is not reused for
				// this one.
				g_password = null;
				// пароль запрашивается, если задан пользователь, а пароля нет
				if(null != Username && !node.Nodes.ContainsValue(Const.APPVAL_PASSWORD))
				{
					// The dialog is prefilled with the user name and its Password result is stored
					// as is; a non-null result is appended to the connection string below.
					PasswordDialog.UserID = Username;
					PasswordDialog.ShowDialog();
					g_password = PasswordDialog.Password;
				}
				// Value children become name=value; pairs in node order, so their names must be
				// the driver's own keys; child branches are skipped. Example: Data Source=srv and
				// Initial Catalog=db give "Data Source=srv;Initial Catalog=db;".
				foreach(ConfigNode value in node.Nodes)
				{
					if(ConfigNodeType.Value == value.NodeType && APPVAL_DISPLAY_NAME != value.Name && APPVAL_TYPE != value.Name)
					{
						connectionString.Append(value.Name + "=" + (value as ConfigValue).GetString() + ";");
					}
				}
				// A non-null g_password means the dialog ran, which only happens when the node has
				// no password value, so the key appears once.
				if(null != g_password)
				{
					connectionString.Append(Const.APPVAL_PASSWORD + "=" + g_password + ";");
				}
				// Type.GetType throws when the name cannot be resolved, so Type must name a
				// loadable class, usually assembly-qualified, with a public parameterless
				// constructor.
				g_connection = (IDbConnection)Activator.CreateInstance(Type.GetType(typeName, true));
				g_connection.ConnectionString = connectionString.ToString();
				g_connection.Open();
			}
			catch(Exception ex)
			{
				// A missing node, a bad type name or a refused login all end here; the reference
				// is dropped so IsConnected reads false.
				g_connection = null;
				AladdinException failure = new AladdinException(Const.ERR_CONNECTION_NOT_OPENED, ex);
				failure.AddParameter(Const.PARM_CONNECTION_TYPE, typeName);
				failure.AddParameter(Const.PARM_CONFIG_PATH, Const.APPKEY_CONNECTIONS + "\\" + g_current);
				throw failure;
			}
			// Outside the try, so a handler failure is reported as an event error rather than a
			// failed open.
			Raise(Connected, Const.ERR_EVENT_CONNECTED);
		}

		public static void Close()
		{
			try
			{
				if(!IsConnected)
				{
					throw new AladdinException(Const.ERR_CONNECTION_STATE_DIFF);
				}
				// If Close throws, g_connection keeps its value and the error is wrapped as not
				// closed.
				g_connection.Close();
				g_connection = null;
			}
			catch(Exception ex)
			{
				throw new AladdinException(Const.ERR_CONNECTION_NOT_CLOSED, ex);
			}
			Raise(Disconnected, Const.ERR_EVENT_DISCONNECTED);
		}
		#endregion

		#region Commands
		/// <summary>
		/// Sets only the command text, so the driver's default command type and timeout apply; the
		/// caller owns the returned command, and a closed connection is reported as a
		/// command-creation error with the SQL text.
		/// </summary>
		public static IDbCommand CreateCommand(string sql)
		{
			IDbCommand command = null;

			try
			{
				if(!IsConnected)
				{
					throw new AladdinException(Const.ERR_CONNECTION_STATE_DIFF);
				}
				command = g_connection.CreateCommand();
				command.CommandText = sql;
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException(Const.ERR_COMMAND_NOT_CREATED, ex);
				failure.AddParameter(Const.PARM_COMMAND_TEXT, sql);
				throw failure;
			}

			return command;
		}

		/// <summary>
		/// The reader is returned open and the caller must close it; errors from CreateCommand are
		/// wrapped a second time here.
		/// </summary>
		public static IDataReader ExecuteReader(string sql)
		{
			try
			{
				return CreateCommand(sql).ExecuteReader();
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException(Const.ERR_QUERY_READER_FAILED, ex);
				failure.AddParameter(Const.PARM_QUERY_TEXT, sql);
				throw failure;
			}
		}

		/// <summary>
		/// Нет строки или значение NULL - результат null.
		/// </summary>
		public static object ExecuteScalar(string sql)
		{
			// No try needed: Scalar wraps execution errors and CreateCommand wraps creation
			// errors.
			return Scalar(CreateCommand(sql));
		}

		public static int ExecuteNonQuery(string sql)
		{
			try
			{
				return CreateCommand(sql).ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException(Const.ERR_QUERY_NORESULT_FAILED, ex);
				failure.AddParameter(Const.PARM_QUERY_TEXT, sql);
				throw failure;
			}
		}

		public static string NewId()
		{
			return ExecuteScalar(Const.QUERY_NEW_ID).ToString();
		}
		#endregion

		#region Tables & Columns
		public static bool TableExists(string owner, string table)
		{
			try
			{
				// Owner and table are bound as unnamed parameters in this order; any non-null
				// scalar means the table exists.
				return null != Scalar(CreateCommand(Const.QUERY_TABLE_EXISTS, owner, table));
			}
			catch(Exception ex)
			{
				throw ColumnError(Const.ERR_TABLE_EXISTS_FAILED, ex, owner, table, null);
			}
		}

		public static bool FieldExists(string owner, string table, string field)
		{
			try
			{
				// Same pattern with owner, table and field as the three positional parameters.
				return null != Scalar(CreateCommand(Const.QUERY_FIELD_EXISTS, owner, table, field));
			}
			catch(Exception ex)
			{
				throw ColumnError(Const.ERR_FIELD_EXISTS_FAILED, ex, owner, table, field);
			}
		}

		/// <summary>
		/// Длина - размер хранения в байтах, как её даёт syscolumns.
		/// </summary>
		public static void GetColumnData(string owner, string table, string field, ref string type, ref int length, ref int scale, ref int prec)
		{
			IDataReader reader = null;

			try
			{
				// Only the first row is read: column 0 type name, 1 length, 2 precision, 3 scale.
				reader = CreateCommand(Const.QUERY_FIELD_TYPE, owner, table, field).ExecuteReader();
				// No row means the column is missing; the thrown error is wrapped again by the
				// catch with owner, table and field.
				if(!reader.Read())
				{
					throw new AladdinException(Const.ERR_COLUMN_DATA_NOT_GET);
				}
				// The ref arguments are assigned one by one, so a failure partway leaves the
				// earlier ones changed, e.g. type set but length untouched; NULL precision or
				// scale become 0.
				type = reader.GetString(0);
				length = Convert.ToInt32(reader[1]);
				prec = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader[2]);
				scale = reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader[3]);
			}
			catch(Exception ex)
			{
				throw ColumnError(Const.ERR_COLUMN_DATA_NOT_GET, ex, owner, table, field);
			}
			finally
			{
				// The reader is closed on success and on failure alike.
				if(null != reader)
				{
					reader.Close();
				}
			}
		}

		public static void CreateTable(string owner, string table)
		{
			try
			{
				// A new table gets only a numeric(18,0) id primary key; other columns are added
				// afterwards with AddColumn.
				ExecuteNonQuery("create table " + owner + "." + table + " (id numeric(18,0) not null primary key)");
			}
			catch(Exception ex)
			{
				throw ColumnError(Const.ERR_TABLE_NOT_CREATED, ex, owner, table, null);
			}
		}

		public static void AddColumn(string owner, string table, string field, string typeDecl)
		{
			try
			{
				// Added columns are always nullable; typeDecl is the full type text, such as
				// varchar(50).
				ExecuteNonQuery("alter table " + owner + "." + table + " add " + field + " " + typeDecl + " null");
			}
			catch(Exception ex)
			{
				AladdinException failure = ColumnError(Const.ERR_COLUMN_NOT_CREATED, ex, owner, table, field);
				failure.AddParameter(Const.PARM_DATA_TYPE, typeDecl);
				throw failure;
			}
		}

		public static void AlterColumn(string owner, string table, string field, string typeDecl)
		{
			try
			{
				// Also leaves the column nullable; typeDecl has the same form as in AddColumn.
				ExecuteNonQuery("alter table " + owner + "." + table + " alter column " + field + " " + typeDecl + " null");
			}
			catch(Exception ex)
			{
				AladdinException failure = ColumnError(Const.ERR_COLUMN_NOT_ALTERED, ex, owner, table, field);
				failure.AddParameter(Const.PARM_DATA_TYPE, typeDecl);
				throw failure;
			}
		}

		/// <summary>
		/// 3 - тот же тип, 2 - совместимый тип, 1 - нужна ручная конвертация, 0 - несовместимы.
		/// </summary>
		public static int GetTypeCompatibility(string newType, string currentType)
		{
			// Both types are looked up before the equality test, so an unknown name throws even
			// when the two strings match. Examples: int and bigint (both group 2) give 2, varchar
			// and int (groups 0 and 2) give 1, image and text (groups 5 and 1) give 0.
			int newGroup = -1;
			int currentGroup = -1;

			try
			{
				newGroup = GetTypeGroup(newType);
				currentGroup = GetTypeGroup(currentType);
				if(newType == currentType)
				{
					return 3;
				}
				if(newGroup == currentGroup)
				{
					return 2;
				}

				return (newGroup <= 3 && currentGroup <= 3) ? 1 : 0;
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException(Const.ERR_TYPES_COMPATIBILITY_UNKNOWN, ex);
				failure.AddParameter(Const.PARM_SQL_CHECK_TYPE1, newType);
				failure.AddParameter(Const.PARM_SQL_CHECK_TYPE2, currentType);
				throw failure;
			}
		}
		#endregion

		#region Helpers
		private static string GetSetting(string name)
		{
			// The node is looked up afresh on every call, so values follow CurrentConnection; a
			// missing value gives null instead of an error.
			ConfigNode node = AppConfig.GetNode(Const.APPKEY_CONNECTIONS + "\\" + g_current);

			return node.Nodes.ContainsValue(name) ? node.GetString(name) : null;
		}

		/// <summary>
		/// One unnamed parameter is added per value in argument order, so the query text must bind
		/// parameters by position.
		/// </summary>
		private static IDbCommand CreateCommand(string sql, params object[] values)
		{
			IDbCommand command = CreateCommand(sql);
			IDbDataParameter parameter = null;

			foreach(object value in values)
			{
				parameter = command.CreateParameter();
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}

			return command;
		}

		private static object Scalar(IDbCommand command)
		{
			object result = null;

			try
			{
				result = command.ExecuteScalar();
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException(Const.ERR_QUERY_SCALAR_FAILED, ex);
				failure.AddParameter(Const.PARM_QUERY_TEXT, command.CommandText);
				throw failure;
			}

			// DBNull becomes null and ExecuteScalar yields null for no rows, so callers test only
			// for null.
			return (DBNull.Value == result) ? null : result;
		}

		private static int GetTypeGroup(string type)
		{
			// Linear search in table order with exact, case-sensitive matching, so "INT" is not
			// found and raises the invalid-type error.
			for(int i = 0; i < g_typeGroups.Length; i++)
			{
				if(0 <= Array.IndexOf(g_typeGroups[i], type))
				{
					return i;
				}
			}
			AladdinException failure = new AladdinException(Const.ERR_INVALID_SQL_TYPE);
			failure.AddParameter(Const.PARM_SQL_TYPE, type);
			throw failure;
		}

		/// <summary>
		/// Returns the exception unthrown so callers can add more parameters, as AddColumn does;
		/// the field parameter is left out for table-level errors.
		/// </summary>
		private static AladdinException ColumnError(string message, Exception ex, string owner, string table, string field)
		{
			AladdinException failure = new AladdinException(message, ex);

			failure.AddParameter(Const.PARM_OWNER, owner);
			failure.AddParameter(Const.PARM_TABLE, table);
			if(null != field)
			{
				failure.AddParameter(Const.PARM_FIELD, field);
			}

			return failure;
		}

		/// <summary>
		/// The delegate passed in is a snapshot, so subscriptions changed during raising do not
		/// affect this call; handler exceptions become an AladdinException with the given message.
		/// </summary>
		private static void Raise(EventHandler handler, string message)
		{
			try
			{
				if(null != handler)
				{
					handler(null, EventArgs.Empty);
				}
			}
			catch(Exception ex)
			{
				throw new AladdinException(message, ex);
			}
		}
		#endregion
	}
}
