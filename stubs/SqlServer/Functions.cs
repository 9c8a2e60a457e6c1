// Заместитель SQL Server (см. OleDbConnection.cs): встроенные функции T-SQL, которых нет в SQLite
// или которые там ведут себя иначе.

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	internal static class Functions
	{
		/// <summary>
		/// Data Source подключения, которое сейчас открывается: SQLite создаёт функции для каждого
		/// подключения при его открытии, и serverproperty запоминает папку своего подключения.
		/// </summary>
		[ThreadStatic]
		internal static string g_openingDataSource;

		/// <summary> Регистрирует функции для всех подключений, открываемых после вызова (один раз). </summary>
		public static void Register()
		{
			SqliteFunction.RegisterFunction(typeof(Upper));
			SqliteFunction.RegisterFunction(typeof(ObjectId));
			SqliteFunction.RegisterFunction(typeof(ServerProperty));
			SqliteFunction.RegisterFunction(typeof(SqlType));
		}

		#region Функции

		/// <summary> upper с кириллицей (upper SQLite переводит только латиницу). </summary>
		[SqliteFunction(Name = "upper", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class Upper : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] == null || args[0] is DBNull)
					return DBNull.Value;
				return Convert.ToString(args[0], CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// object_id('dbo.t_name'): идентификатор объекта - имя без владельца в нижнем регистре
		/// (так же его показывают представления sysobjects и syscolumns).
		/// </summary>
		[SqliteFunction(Name = "object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class ObjectId : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args[0] == null || args[0] is DBNull)
					return DBNull.Value;
				string name = Convert.ToString(args[0]);
				int dot = name.LastIndexOf('.');
				return name.Substring(dot + 1).ToLowerInvariant();
			}
		}

		/// <summary>
		/// serverproperty('MachineName' | 'InstanceName'): "машина" заместителя - папка с файлами баз
		/// (Data Source, как он задан в строке подключения), экземпляра нет. Так Connection.Server и
		/// Connection.Database вместе указывают на тот же файл базы.
		/// </summary>
		[SqliteFunction(Name = "serverproperty", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class ServerProperty : SqliteFunction
		{
			private readonly string m_dataSource = g_openingDataSource;

			public override object Invoke(object[] args)
			{
				// InstanceName - экземпляр по умолчанию
				if (string.Equals(Convert.ToString(args[0]), "MachineName", StringComparison.OrdinalIgnoreCase))
					return m_dataSource;
				return DBNull.Value;
			}
		}

		/// <summary>
		/// sqltype(объявленный тип, часть): разбор объявления типа столбца как в syscolumns
		/// SQL Server: name, length (байты хранения), prec, scale.
		/// </summary>
		[SqliteFunction(Name = "sqltype", Arguments = 2, FuncType = FunctionType.Scalar)]
		private sealed class SqlType : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				string name;
				int length, prec, scale;
				Parse(Convert.ToString(args[0]), out name, out length, out prec, out scale);
				switch (Convert.ToString(args[1]))
				{
					case "name": return name;
					case "length": return (long)length;
					case "prec": return (long)prec;
					case "scale": return (long)scale;
				}
				return DBNull.Value;
			}
		}

		#endregion

		#region Типы SQL Server

		private static readonly Regex g_decl = new Regex(@"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.Compiled);

		/// <summary> Разбирает объявление вида numeric(18,0), varchar(30), int. </summary>
		public static void Parse(string decl, out string name, out int length, out int prec, out int scale)
		{
			Match m = g_decl.Match(decl);
			name = m.Groups[1].Value.ToLowerInvariant();
			int a = 0, b = 0;
			if (m.Groups[2].Success)
				a = int.Parse(m.Groups[2].Value);
			if (m.Groups[3].Success)
				b = int.Parse(m.Groups[3].Value);
			scale = 0;
			switch (name)
			{
				case "numeric":
				case "decimal":
					prec = m.Groups[2].Success ? a : 18;
					scale = b;
					length = prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17;
					break;
				case "varchar":
				case "char":
				case "varbinary":
				case "binary":
					prec = m.Groups[2].Success ? a : 1;
					length = prec;
					break;
				case "nvarchar":
				case "nchar":
					prec = m.Groups[2].Success ? a : 1;
					length = prec * 2;
					break;
				case "int": length = 4; prec = 10; break;
				case "bigint": length = 8; prec = 19; break;
				case "smallint": length = 2; prec = 5; break;
				case "tinyint": length = 1; prec = 3; break;
				case "bit": length = 1; prec = 1; break;
				case "datetime": length = 8; prec = 23; scale = 3; break;
				case "smalldatetime": length = 4; prec = 16; break;
				case "money": length = 8; prec = 19; scale = 4; break;
				case "smallmoney": length = 4; prec = 10; scale = 4; break;
				case "float": length = 8; prec = 53; break;
				case "real": length = 4; prec = 24; break;
				case "uniqueidentifier": length = 16; prec = 0; break;
				case "text":
				case "ntext":
				case "image": length = 16; prec = 0; break;
				default: length = 0; prec = 0; break;
			}
		}

		#endregion
	}
}
