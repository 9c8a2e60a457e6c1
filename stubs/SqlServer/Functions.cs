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
		private static bool g_registered;

		/// <summary>
		/// Data Source подключения, которое сейчас открывается: SQLite создаёт функции для каждого
		/// подключения при его открытии, и serverproperty запоминает папку своего подключения.
		/// </summary>
		[ThreadStatic]
		internal static string g_openingDataSource;

		/// <summary> Регистрирует функции для всех подключений, открываемых после вызова. </summary>
		public static void Register()
		{
			if (g_registered)
				return;
			SqliteFunction.RegisterFunction(typeof(Upper));
			SqliteFunction.RegisterFunction(typeof(ObjectId));
			SqliteFunction.RegisterFunction(typeof(ServerProperty));
			SqliteFunction.RegisterFunction(typeof(SqlType));
			g_registered = true;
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
				if (args[0] is string)
					return ((string)args[0]).ToUpper(CultureInfo.InvariantCulture);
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
				return name.Substring(dot + 1).Trim('[', ']').ToLowerInvariant();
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
				switch (Convert.ToString(args[0]).ToLowerInvariant())
				{
					case "machinename":
					case "servername":
						return m_dataSource;
					default:
						// экземпляр по умолчанию
						return DBNull.Value;
				}
			}
		}

		/// <summary>
		/// sqltype(объявленный тип, часть): разбор объявления типа столбца как в syscolumns
		/// SQL Server: name, xtype, length (байты хранения), prec, scale.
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
					case "xtype": return (long)XType(name);
					case "length": return (long)length;
					case "prec": return (long)prec;
					case "scale": return (long)scale;
				}
				return DBNull.Value;
			}
		}

		#endregion

		#region Типы SQL Server

		private static readonly Regex g_decl = new Regex(@"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.Compiled);

		/// <summary> Разбирает объявление вида numeric(18,0), varchar(30), int. </summary>
		public static void Parse(string decl, out string name, out int length, out int prec, out int scale)
		{
			Match m = g_decl.Match(decl == null ? string.Empty : decl);
			name = m.Success ? m.Groups[1].Value.ToLowerInvariant() : string.Empty;
			int a = 0, b = 0;
			bool max = m.Groups[2].Success && string.Equals(m.Groups[2].Value, "max", StringComparison.OrdinalIgnoreCase);
			if (m.Groups[2].Success && !max)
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
					prec = m.Groups[2].Success ? (max ? -1 : a) : 1;
					length = prec;
					break;
				case "nvarchar":
				case "nchar":
					prec = m.Groups[2].Success ? (max ? -1 : a) : 1;
					length = max ? -1 : prec * 2;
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

		private static int XType(string name)
		{
			switch (name)
			{
				case "image": return 34;
				case "text": return 35;
				case "uniqueidentifier": return 36;
				case "tinyint": return 48;
				case "smallint": return 52;
				case "int": return 56;
				case "smalldatetime": return 58;
				case "real": return 59;
				case "money": return 60;
				case "datetime": return 61;
				case "float": return 62;
				case "ntext": return 99;
				case "bit": return 104;
				case "decimal": return 106;
				case "numeric": return 108;
				case "smallmoney": return 122;
				case "bigint": return 127;
				case "varbinary": return 165;
				case "varchar": return 167;
				case "binary": return 173;
				case "char": return 175;
				case "timestamp": return 189;
				case "nvarchar": return 231;
				case "nchar": return 239;
			}
			return 0;
		}

		#endregion
	}
}
