// Заместитель (stand-in) сервера Microsoft SQL Server и поставщика OLE DB к нему.
// Используется потому, что SQL Server здесь не запускается, а OleDb в Mono не реализован.
//
// Программа создаёт это подключение по имени типа из настроек (docman2.xml):
//   Type = Stubs.SqlServer.OleDbConnection, SqlServer.StandIn
// Ключевые слова строки подключения:
//   Data Source     - папка с файлами баз (относительно текущего каталога, создаётся при отсутствии);
//   Initial Catalog - имя базы: файл <Data Source>/<Initial Catalog>.sqlite;
//   Seed            - необязательно; "demo" - при создании базы добавить демонстрационный
//                     справочник (продукт DEMO: типы REGIONS и CITIES с записями), без него -
//                     только метаданные ядра (продукт ALD_SQL);
//   Provider, User Id, Password и прочие - принимаются и не проверяются.
// Новый файл базы создаётся при первом открытии из встроенных скриптов schema.sql, kernel.sql
// (и demo.sql). Тексты T-SQL программы переводятся для SQLite в OleDbCommand, хранимые
// процедуры ядра выполняются в Procedures.

using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	/// <summary>
	/// Подключение к базе-заместителю SQL Server (файл SQLite).
	/// </summary>
	public sealed class OleDbConnection : IDbConnection
	{
		#region Поля

		private string m_connectionString = string.Empty;
		private SqliteConnection m_sqlite;
		private Hashtable m_keywords = new Hashtable(StringComparer.OrdinalIgnoreCase);

		/// <summary> Число открытых транзакций (@@trancount). </summary>
		internal int TranCount;

		#endregion

		#region Конструкторы

		static OleDbConnection()
		{
			// функции T-SQL регистрируются до открытия первого подключения
			Functions.Register();
		}

		public OleDbConnection()
		{
		}

		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		#endregion

		#region Свойства

		public string ConnectionString
		{
			get { return m_connectionString; }
			set
			{
				m_connectionString = value == null ? string.Empty : value;
				m_keywords.Clear();
				foreach (string part in m_connectionString.Split(';'))
				{
					int eq = part.IndexOf('=');
					if (eq > 0)
						m_keywords[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
				}
			}
		}

		public int ConnectionTimeout { get { return 15; } }

		public string Database { get { return Keyword("Initial Catalog"); } }

		public ConnectionState State
		{
			get { return m_sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		/// <summary> Подключение SQLite, выполняющее работу. </summary>
		internal SqliteConnection Sqlite { get { return m_sqlite; } }

		#endregion

		#region Методы

		private string Keyword(string name)
		{
			return m_keywords[name] as string;
		}

		public void Open()
		{
			string folder = Keyword("Data Source");
			string database = Keyword("Initial Catalog");
			if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(database))
				throw new OleDbException("В строке подключения не заданы Data Source и Initial Catalog.");

			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, database + ".sqlite");
			bool create = !File.Exists(file);

			SqliteConnection sqlite = new SqliteConnection("Data Source=" + file + ";Version=3");
			// функции подключения создаются при его открытии (serverproperty берёт папку отсюда)
			Functions.g_openingDataSource = folder;
			sqlite.Open();
			try
			{
				if (create)
				{
					string seed = Keyword("Seed");
					RunScript(sqlite, "schema.sql");
					RunScript(sqlite, "kernel.sql");
					if (string.Equals(seed, "demo", StringComparison.OrdinalIgnoreCase))
						RunScript(sqlite, "demo.sql");
				}
				RunText(sqlite, SYSTEM_VIEWS);
			}
			catch
			{
				sqlite.Dispose();
				if (create)
					File.Delete(file);
				throw;
			}
			m_sqlite = sqlite;
		}

		public void Close()
		{
			if (m_sqlite != null)
			{
				m_sqlite.Dispose();
				m_sqlite = null;
				TranCount = 0;
			}
		}

		public void Dispose()
		{
			Close();
		}

		public void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public IDbCommand CreateCommand()
		{
			return new OleDbCommand(string.Empty, this);
		}

		// программа открывает транзакции текстом "begin transaction"
		public IDbTransaction BeginTransaction() { throw new NotSupportedException(); }

		public IDbTransaction BeginTransaction(IsolationLevel il) { throw new NotSupportedException(); }

		#endregion

		#region Создание базы

		// Системные таблицы SQL Server, которые читает Aladdin.Services.Connection (Const.cs):
		// временные представления над sqlite_master и pragma_table_info. Процедуры, созданные
		// create procedure, хранятся текстом в sysprocedures (Batch) и видны в sysobjects с типом 'P'.
		private const string SYSTEM_VIEWS = @"
create table if not exists main.sysprocedures (name varchar(128) not null primary key collate nocase, proc_text text null);
create temp table systypes (name varchar(30), xtype int);
insert into systypes values ('image', 34), ('text', 35), ('uniqueidentifier', 36), ('tinyint', 48),
	('smallint', 52), ('int', 56), ('smalldatetime', 58), ('real', 59), ('money', 60), ('datetime', 61),
	('float', 62), ('ntext', 99), ('bit', 104), ('decimal', 106), ('numeric', 108), ('smallmoney', 122),
	('bigint', 127), ('varbinary', 165), ('varchar', 167), ('binary', 173), ('char', 175),
	('timestamp', 189), ('nvarchar', 231), ('nchar', 239);
create temp view sysobjects as
	select lower(name) as id, name, 'U' as type from main.sqlite_master where type = 'table'
	union all select lower(name), name, 'P' from main.sysprocedures;
create temp view syscolumns as
	select lower(m.name) as id, c.name as name, (select t.xtype from systypes t where t.name = sqltype(c.type, 'name')) as xtype,
		sqltype(c.type, 'length') as length, sqltype(c.type, 'prec') as prec, sqltype(c.type, 'scale') as scale
	from main.sqlite_master m, pragma_table_info(m.name) c where m.type = 'table';";

		private static void RunScript(SqliteConnection sqlite, string name)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Stubs.SqlServer." + name);
			using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
				RunText(sqlite, "begin;\n" + reader.ReadToEnd() + "\ncommit;");
		}

		private static void RunText(SqliteConnection sqlite, string text)
		{
			using (SqliteCommand command = sqlite.CreateCommand())
			{
				command.CommandText = text;
				command.ExecuteNonQuery();
			}
		}

		#endregion
	}

	/// <summary>
	/// Ошибка сервера-заместителя (в том числе raiserror).
	/// </summary>
	public class OleDbException : System.Data.Common.DbException
	{
		public OleDbException(string message) : base(message) { }

		public OleDbException(string message, Exception inner) : base(message, inner) { }
	}
}
