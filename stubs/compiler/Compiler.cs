// Заместитель (stand-in) компилятора методов - программы compiler.exe.
// Используется потому, что компилятора здесь нет: после записи документов в БД с признаком
// "Компилировать методы" программа (DbDataProvider.CompileActions) запускает его для каждого
// записанного метода из своей папки:
//   compiler.exe /type_sid:<тип> /action_sid:<метод> /proc:<процедура> /dbms:mss /srv:<сервер>
//                /db:<база> /file:<файл> (/name:<пользователь> /pass:<пароль> | /parm:Secure=1)
// и выполняет пакеты из выходного файла.
// Заместитель читает сохранённый текст метода (сегменты, как их пишет Segments.Save) из базы,
// которую называют /srv и /db, через заместитель SQL Server (Data Source = /srv, Initial Catalog =
// /db), и пишет в файл /file (кодовая страница 1251):
//   0, затем пакеты создания процедуры dbo.<процедура> (текст метода - её параметры и тело),
//   разделённые строками go;
//   или ненулевой код и строку с ошибкой, если метод не компилируется (например, у него нет текста).

using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using Stubs.SqlServer;

namespace Stubs.Compiler
{
	internal static class Compiler
	{
		#region Коды завершения

		private const int OK = 0;
		private const int ERR_ARGUMENTS = 1;
		private const int ERR_DATABASE = 2;
		private const int ERR_NO_TEXT = 3;

		#endregion

		private static int Main(string[] args)
		{
			Hashtable options = new Hashtable(StringComparer.OrdinalIgnoreCase);
			foreach (string arg in args)
			{
				// /ключ:значение
				int colon = arg.IndexOf(':');
				if (arg.StartsWith("/") && colon > 1)
					options[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
			}

			string file = options["file"] as string;
			if (string.IsNullOrEmpty(file))
			{
				Console.Error.WriteLine("Не задан выходной файл (/file).");
				return ERR_ARGUMENTS;
			}

			int code;
			string output;
			try
			{
				code = Compile(options, out output);
			}
			catch (Exception e)
			{
				code = ERR_DATABASE;
				output = "Текст метода не прочитан из базы: " + e.Message.Replace(Environment.NewLine, " ");
			}

			using (StreamWriter writer = new StreamWriter(file, false, Encoding.GetEncoding(1251)))
			{
				writer.WriteLine(code);
				writer.Write(output);
			}
			return code;
		}

		/// <summary>
		/// Читает текст метода и строит пакеты создания процедуры; при ошибке возвращает её код,
		/// а в output - строку с ошибкой.
		/// </summary>
		private static int Compile(Hashtable options, out string output)
		{
			string procedure = options["proc"] as string;
			string action = options["action_sid"] as string;
			if (string.IsNullOrEmpty(procedure) || string.IsNullOrEmpty(action) || string.IsNullOrEmpty(options["srv"] as string) || string.IsNullOrEmpty(options["db"] as string))
			{
				output = "Не заданы процедура, метод, сервер или база (/proc, /action_sid, /srv, /db)." + Environment.NewLine;
				return ERR_ARGUMENTS;
			}

			string text = LoadText(options, action);
			if (text.Trim().Length == 0)
			{
				output = "У метода нет текста: процедура dbo." + procedure + " не создана." + Environment.NewLine;
				return ERR_NO_TEXT;
			}

			StringBuilder batches = new StringBuilder();
			batches.AppendLine("if exists (select * from dbo.sysobjects where id = object_id('dbo." + procedure + "') and type = 'P')");
			batches.AppendLine("\tdrop procedure dbo." + procedure);
			batches.AppendLine("go");
			batches.AppendLine("create procedure dbo." + procedure);
			batches.AppendLine(text.TrimEnd());
			batches.AppendLine("go");
			output = batches.ToString();
			return OK;
		}

		/// <summary> Сегменты текста метода по порядку, построчно (как их собирает Segments.Load). </summary>
		private static string LoadText(Hashtable options, string action)
		{
			StringBuilder connectionString = new StringBuilder();
			connectionString.Append("Provider=SQLOLEDB;Data Source=").Append(options["srv"]);
			connectionString.Append(";Initial Catalog=").Append(options["db"]).Append(";");
			if (options.Contains("name"))
				connectionString.Append("User Id=").Append(options["name"]).Append(";Password=").Append(options["pass"]).Append(";");
			else
				connectionString.Append("Integrated Security=SSPI;");

			StringBuilder text = new StringBuilder();
			using (OleDbConnection connection = new OleDbConnection(connectionString.ToString()))
			{
				connection.Open();
				IDbCommand command = connection.CreateCommand();
				command.CommandText = "exec dbo.apt_segments_view @sid = ?";
				IDbDataParameter parameter = command.CreateParameter();
				parameter.Value = action;
				command.Parameters.Add(parameter);
				using (IDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						text.AppendLine(reader.GetString(1));
				}
			}
			return text.ToString();
		}
	}
}
