// Заместитель SQL Server (см. OleDbConnection.cs): выполнение пакета T-SQL.
// Пакет делится на операторы (программа не ставит ";"), каждый оператор переводится
// небольшими правками в диалект SQLite только для тех форм, что посылает программа:
// dbo.-имена, "псевдоним = выражение" в списке select, convert(varchar, x), insert без into,
// "+" со строковыми литералами, declare @x / exec .. @x out / select @x, exec процедур ядра,
// if @@rowcount > N begin raiserror ... end, if [not] exists (select ...) оператор,
// alter table .. alter column, create/drop procedure (процедура хранится текстом);
// begin/commit/rollback transaction SQLite понимает как есть (их число даёт select @@trancount).

using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
	internal sealed class Batch
	{
		#region Лексемы

		internal enum Kind { Space, Word, Variable, String, Number, Param, Symbol }

		internal sealed class Token
		{
			public Kind Kind;
			public string Text;

			public Token(Kind kind, string text)
			{
				Kind = kind;
				Text = text;
			}

			public bool Is(string word)
			{
				return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
			}

			public bool IsSymbol(string symbol)
			{
				return Kind == Kind.Symbol && Text == symbol;
			}

			public override string ToString() { return Text; }
		}

		/// <summary> Разбивает текст на лексемы; комментарии становятся пробелами. </summary>
		internal static ArrayList Tokenize(string text)
		{
			ArrayList tokens = new ArrayList();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				int start = i;
				if (char.IsWhiteSpace(c))
				{
					while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
					// пробелы как есть: текст create procedure хранится с переводами строк
					tokens.Add(new Token(Kind.Space, text.Substring(start, i - start)));
				}
				else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
				{
					while (i < text.Length && text[i] != '\n') i++;
					tokens.Add(new Token(Kind.Space, " "));
				}
				else if (c == '\'')
				{
					// '' внутри литерала - кавычка
					do i = text.IndexOf('\'', i + 1) + 1; while (i > 0 && i < text.Length && text[i] == '\'');
					if (i == 0) i = text.Length;
					tokens.Add(new Token(Kind.String, text.Substring(start, i - start)));
				}
				else if (char.IsLetter(c) || c == '_' || c == '@')
				{
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@')) i++;
					string word = text.Substring(start, i - start);
					bool variable = word.StartsWith("@") && !word.StartsWith("@@");
					tokens.Add(new Token(variable ? Kind.Variable : Kind.Word, word));
				}
				else if (char.IsDigit(c))
				{
					while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
					tokens.Add(new Token(Kind.Number, text.Substring(start, i - start)));
				}
				else if (c == '?')
				{
					i++;
					tokens.Add(new Token(Kind.Param, "?"));
				}
				else
				{
					i++;
					tokens.Add(new Token(Kind.Symbol, c.ToString()));
				}
			}
			return tokens;
		}

		private static string Join(ArrayList tokens)
		{
			StringBuilder text = new StringBuilder();
			foreach (Token token in tokens)
				text.Append(token.Text);
			return text.ToString();
		}

		/// <summary> Следующая значащая лексема после позиции index. </summary>
		private static Token Next(ArrayList tokens, int index)
		{
			for (int i = index + 1; i < tokens.Count; i++)
				if (((Token)tokens[i]).Kind != Kind.Space)
					return (Token)tokens[i];
			return null;
		}

		#endregion

		#region Деление на операторы

		private static readonly string[] g_starters =
			{ "select", "insert", "update", "exec", "declare", "if", "begin", "commit", "rollback", "create", "alter", "drop" };

		private static bool IsStarter(ArrayList tokens, int index)
		{
			Token token = (Token)tokens[index];
			if (token.Kind != Kind.Word || Array.IndexOf(g_starters, token.Text.ToLowerInvariant()) < 0)
				return false;
			Token next = Next(tokens, index);
			if (token.Is("begin"))
				return next != null && next.Is("transaction");
			if (token.Is("alter"))
				return next == null || !next.Is("column");
			return true;
		}

		/// <summary> Делит пакет на операторы (списки лексем). </summary>
		internal static ArrayList Split(ArrayList tokens)
		{
			ArrayList statements = new ArrayList();
			ArrayList current = new ArrayList();
			int depth = 0;
			bool significant = false;
			bool conditional = false;
			bool body = false;
			bool procedure = false;

			for (int i = 0; i < tokens.Count; i++)
			{
				Token token = (Token)tokens[i];
				// create procedure занимает весь остаток пакета
				if (procedure)
				{
					current.Add(token);
					continue;
				}
				if (depth == 0 && significant && IsStarter(tokens, i))
				{
					// первый оператор после условия if - тело этого if
					if (conditional && !body)
						body = true;
					else
					{
						statements.Add(current);
						current = new ArrayList();
						significant = conditional = body = false;
					}
				}
				if (!significant && token.Is("create"))
				{
					Token next = Next(tokens, i);
					procedure = next != null && next.Is("procedure");
				}
				if (token.IsSymbol("(")) depth++;
				if (token.IsSymbol(")")) depth--;
				if (!significant && token.Is("if")) conditional = true;
				// тело if @@rowcount > N - блок begin raiserror .. end
				if (conditional && token.Is("begin")) body = true;
				if (token.Kind != Kind.Space) significant = true;
				current.Add(token);
			}
			if (significant)
				statements.Add(current);
			return statements;
		}

		#endregion

		#region Поля и свойства

		private OleDbConnection m_connection;
		private SqliteConnection m_sqlite;
		private object[] m_parameters;
		private int m_parameter;
		private Hashtable m_variables = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private ArrayList m_sets = new ArrayList();
		private int m_rowCount;
		private int m_affected = -1;

		public Batch(OleDbConnection connection, object[] parameters)
		{
			m_connection = connection;
			m_sqlite = connection.Sqlite;
			m_parameters = parameters;
		}

		/// <summary> Наборы записей пакета по порядку. </summary>
		public ArrayList Sets { get { return m_sets; } }

		/// <summary> Число записей, изменённых операторами insert/update/delete (-1 - не было). </summary>
		public int RecordsAffected { get { return m_affected; } }

		#endregion

		#region Выполнение

		public void Run(string text)
		{
			foreach (ArrayList statement in Split(Tokenize(text == null ? string.Empty : text)))
			{
				try
				{
					Execute(statement);
				}
				catch (OleDbException)
				{
					throw;
				}
				catch (Exception e)
				{
					throw new OleDbException(e.Message + Environment.NewLine + Join(statement).Trim(), e);
				}
			}
		}

		private object NextParameter()
		{
			if (m_parameter >= m_parameters.Length)
				throw new OleDbException("Не задано значение параметра " + (m_parameter + 1) + ".");
			return m_parameters[m_parameter++];
		}

		private void Execute(ArrayList statement)
		{
			ArrayList words = new ArrayList();
			foreach (Token token in statement)
				if (token.Kind != Kind.Space)
					words.Add(token);
			Token first = (Token)words[0];
			string keyword = first.Text.ToLowerInvariant();

			switch (keyword)
			{
				case "declare":
					// declare @id numeric(18,0)
					foreach (Token token in words)
						if (token.Kind == Kind.Variable)
							m_variables[token.Text] = DBNull.Value;
					return;

				case "exec":
					ExecuteProcedure(words);
					return;

				case "if":
					ExecuteIf(statement, words);
					return;

				case "create":
					if (((Token)words[1]).Is("procedure"))
					{
						CreateProcedure(statement, words);
						return;
					}
					break;

				case "drop":
					if (((Token)words[1]).Is("procedure"))
					{
						DropProcedure(words);
						return;
					}
					break;

				case "alter":
					for (int i = 0; i + 1 < words.Count; i++)
						if (((Token)words[i]).Is("alter") && ((Token)words[i + 1]).Is("column") && i > 0)
						{
							AlterColumn(words, i);
							return;
						}
					break;

				case "select":
					if (SelectVariables(words))
						return;
					break;

				case "begin":
				case "commit":
				case "rollback":
					// SQLite не вкладывает транзакции: открыта одна или ни одной
					Sqlite(Translate(statement));
					// SQL Server nests transactions: each begin transaction raises @@trancount by
					// one and each commit lowers it by one. Here the count is only ever set to 1
					// or 0, and SQLite itself refuses a begin inside an open transaction, so
					// nested transactions behave differently.
					m_connection.TranCount = keyword == "begin" ? 1 : 0;
					return;
			}

			// обычный оператор (и begin/commit/rollback transaction): перевод и выполнение в SQLite
			int count = 0;
			foreach (Token token in statement)
				if (token.Kind == Kind.Param)
					count++;
			object[] values = new object[count];
			for (int i = 0; i < count; i++)
				values[i] = NextParameter();

			ResultSet set = Sqlite(Translate(statement), values);
			if (set != null)
				AddSet(set);
		}

		/// <summary> select @id - значение переменной; select @@trancount - число открытых транзакций. </summary>
		private bool SelectVariables(ArrayList words)
		{
			bool count = words.Count == 2 && ((Token)words[1]).Is("@@trancount");
			if (!count && (words.Count != 2 || ((Token)words[1]).Kind != Kind.Variable))
				return false;
			ResultSet set = new ResultSet(string.Empty);
			set.Add(count ? (object)m_connection.TranCount : Variable(((Token)words[1]).Text));
			AddSet(set);
			return true;
		}

		private object Variable(string name)
		{
			if (!m_variables.Contains(name))
				throw new OleDbException("Переменная не объявлена: " + name);
			return m_variables[name];
		}

		/// <summary> if @@rowcount > N begin raiserror N 'текст' end; if [not] exists (select ...) оператор </summary>
		private void ExecuteIf(ArrayList statement, ArrayList words)
		{
			if (((Token)words[1]).Is("exists") || (((Token)words[1]).Is("not") && ((Token)words[2]).Is("exists")))
			{
				ExecuteIfExists(statement);
				return;
			}
			// if @@rowcount > N begin raiserror N 'текст' end
			if (words.Count != 9 || !((Token)words[1]).Is("@@rowcount") || !((Token)words[2]).IsSymbol(">") || !((Token)words[5]).Is("raiserror"))
				throw new OleDbException("Условный оператор этой формы не поддерживается.");
			if (m_rowCount > int.Parse(((Token)words[3]).Text, CultureInfo.InvariantCulture))
				throw new OleDbException(Unquote(((Token)words[7]).Text));
		}

		/// <summary> if [not] exists (select ...) оператор: тело - первый оператор после условия. </summary>
		private void ExecuteIfExists(ArrayList statement)
		{
			int start = -1, body = -1, depth = 0;
			for (int i = 0; i < statement.Count && body < 0; i++)
			{
				Token token = (Token)statement[i];
				if (token.IsSymbol("(")) depth++;
				else if (token.IsSymbol(")")) depth--;
				else if (start < 0 && token.Is("if")) start = i + 1;
				else if (start >= 0 && depth == 0 && IsStarter(statement, i)) body = i;
			}
			ResultSet set = Sqlite("select case when " + Translate(statement.GetRange(start, body - start)) + " then 1 else 0 end");
			if (Convert.ToInt64(((object[])set.Rows[0])[0]) == 1)
				Execute(statement.GetRange(body, statement.Count - body));
		}

		#endregion

		#region Перевод в SQLite

		/// <summary> Переводит оператор T-SQL в текст SQLite. </summary>
		private string Translate(ArrayList source)
		{
			ArrayList tokens = new ArrayList();

			// dbo.имя -> имя
			for (int i = 0; i < source.Count; i++)
			{
				Token token = (Token)source[i];
				if (token.Is("dbo") && i + 1 < source.Count && ((Token)source[i + 1]).IsSymbol("."))
					i++;
				else
					tokens.Add(token);
			}

			// insert dbo.t (...) -> insert into t (...)
			Token first = Next(tokens, -1);
			if (first.Is("insert"))
			{
				int index = tokens.IndexOf(first);
				Token next = Next(tokens, index);
				if (next != null && !next.Is("into"))
					tokens.Insert(index + 1, new Token(Kind.Word, " into"));
			}

			ConvertFunctions(tokens);
			if (first.Is("select"))
				SelectAliases(tokens);

			// '+' рядом со строковым литералом - сцепление строк
			for (int i = 0; i < tokens.Count; i++)
			{
				Token token = (Token)tokens[i];
				if (!token.IsSymbol("+"))
					continue;
				Token prev = null;
				for (int j = i - 1; j >= 0 && prev == null; j--)
					if (((Token)tokens[j]).Kind != Kind.Space)
						prev = (Token)tokens[j];
				Token next = Next(tokens, i);
				if ((prev != null && prev.Kind == Kind.String) || (next != null && next.Kind == Kind.String))
					tokens[i] = new Token(Kind.Symbol, "||");
			}

			return Join(tokens);
		}

		/// <summary> convert(varchar, x) -> cast(x as text). </summary>
		private static void ConvertFunctions(ArrayList tokens)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				if (!((Token)tokens[i]).Is("convert"))
					continue;
				int open = i + 1;
				while (open < tokens.Count && ((Token)tokens[open]).Kind == Kind.Space) open++;
				if (open >= tokens.Count || !((Token)tokens[open]).IsSymbol("("))
					continue;

				// тип до запятой, выражение до закрывающей скобки
				int depth = 0, comma = -1, close = -1;
				for (int j = open; j < tokens.Count && close < 0; j++)
				{
					Token token = (Token)tokens[j];
					if (token.IsSymbol("(")) depth++;
					else if (token.IsSymbol(")")) { depth--; if (depth == 0) close = j; }
					else if (token.IsSymbol(",") && depth == 1 && comma < 0) comma = j;
				}
				if (comma < 0 || close < 0)
					continue;

				if (!string.Equals(Join(tokens.GetRange(open + 1, comma - open - 1)).Trim(), "varchar", StringComparison.OrdinalIgnoreCase))
					continue;

				ArrayList replacement = new ArrayList();
				replacement.Add(new Token(Kind.Word, "cast("));
				replacement.AddRange(tokens.GetRange(comma + 1, close - comma - 1));
				replacement.Add(new Token(Kind.Word, " as text)"));
				tokens.RemoveRange(i, close - i + 1);
				tokens.InsertRange(i, replacement);
			}
		}

		/// <summary> В списке верхнего select: "имя = выражение" -> "выражение as имя". </summary>
		private static void SelectAliases(ArrayList tokens)
		{
			int start = -1, end = tokens.Count, depth = 0;
			for (int i = 0; i < tokens.Count; i++)
			{
				Token token = (Token)tokens[i];
				if (token.IsSymbol("(")) depth++;
				else if (token.IsSymbol(")")) depth--;
				else if (depth == 0 && start < 0 && token.Is("select")) start = i + 1;
				else if (depth == 0 && start >= 0 && token.Is("from")) { end = i; break; }
			}
			if (start < 0)
				return;

			// элементы списка по запятым верхнего уровня
			ArrayList result = new ArrayList();
			ArrayList item = new ArrayList();
			depth = 0;
			for (int i = start; i <= end; i++)
			{
				Token token = i < end ? (Token)tokens[i] : null;
				if (token != null && token.IsSymbol("(")) depth++;
				if (token != null && token.IsSymbol(")")) depth--;
				if (token == null || (depth == 0 && token.IsSymbol(",")))
				{
					result.AddRange(AliasItem(item));
					if (token != null) result.Add(token);
					item = new ArrayList();
				}
				else
					item.Add(token);
			}
			tokens.RemoveRange(start, end - start);
			tokens.InsertRange(start, result);
		}

		private static ArrayList AliasItem(ArrayList item)
		{
			int name = -1, eq = -1;
			for (int i = 0; i < item.Count; i++)
			{
				Token token = (Token)item[i];
				if (token.Kind == Kind.Space) continue;
				if (name < 0)
				{
					if (token.Kind != Kind.Word) return item;
					name = i;
				}
				else
				{
					if (token.IsSymbol("=")) eq = i;
					break;
				}
			}
			if (eq < 0)
				return item;
			ArrayList result = new ArrayList(item.GetRange(eq + 1, item.Count - eq - 1));
			result.Add(new Token(Kind.Word, " as " + ((Token)item[name]).Text + " "));
			return result;
		}

		internal static string Unquote(string literal)
		{
			return literal.Substring(1, literal.Length - 2).Replace("''", "'");
		}

		/// <summary> Имя объекта [dbo.]имя с позиции index; index переходит за имя. </summary>
		private static string ObjectName(ArrayList words, ref int index)
		{
			if (((Token)words[index]).Is("dbo") && ((Token)words[index + 1]).IsSymbol(".")) index += 2;
			return ((Token)words[index++]).Text;
		}

		#endregion

		#region alter table .. alter column

		/// <summary>
		/// SQLite не меняет тип столбца: таблица пересоздаётся с новым объявленным типом
		/// (объявленный тип читают представления syscolumns).
		/// </summary>
		private void AlterColumn(ArrayList words, int alterIndex)
		{
			// alter table [dbo.]T alter column F тип...
			int i = 2;
			string table = ObjectName(words, ref i);
			string field = ((Token)words[alterIndex + 2]).Text;
			StringBuilder type = new StringBuilder();
			for (int j = alterIndex + 3; j < words.Count; j++)
			{
				Token token = (Token)words[j];
				if (token.Is("null") || token.Is("not")) break;
				type.Append(token.Text);
			}

			// столбцы: cid, name, type, notnull, dflt_value, pk
			ResultSet info = Sqlite("select * from pragma_table_info(?)", table);
			StringBuilder columns = new StringBuilder();
			StringBuilder names = new StringBuilder();
			foreach (object[] row in info.Rows)
			{
				string name = Convert.ToString(row[1]);
				string decl = string.Equals(name, field, StringComparison.OrdinalIgnoreCase) ? type.ToString() : Convert.ToString(row[2]);
				if (columns.Length > 0) { columns.Append(", "); names.Append(", "); }
				columns.Append('"').Append(name).Append("\" ").Append(decl);
				if (Convert.ToInt64(row[5]) > 0) columns.Append(" not null primary key");
				else if (Convert.ToInt64(row[3]) != 0) columns.Append(" not null");
				names.Append('"').Append(name).Append('"');
			}

			string temp = table + "__rebuild";
			Sqlite("savepoint alter_column");
			Sqlite("create table \"" + temp + "\" (" + columns + ")");
			Sqlite("insert into \"" + temp + "\" (" + names + ") select " + names + " from \"" + table + "\"");
			Sqlite("drop table \"" + table + "\"");
			Sqlite("alter table \"" + temp + "\" rename to \"" + table + "\"");
			Sqlite("release alter_column");
		}

		#endregion

		#region create/drop procedure

		/// <summary>
		/// create procedure [dbo.]имя ...: заместитель процедуру не выполняет, а хранит её текст в
		/// таблице sysprocedures (представление sysobjects показывает её с типом 'P').
		/// </summary>
		private void CreateProcedure(ArrayList statement, ArrayList words)
		{
			int i = 2;
			string name = ObjectName(words, ref i);
			// The text is stored without being checked. SQL Server parses the procedure when it is
			// created and reports syntax errors at that point.
			Sqlite("insert into sysprocedures (name, proc_text) values (?, ?)", name, Join(statement).Trim());
		}

		/// <summary> drop procedure [dbo.]имя </summary>
		private void DropProcedure(ArrayList words)
		{
			int i = 2;
			Sqlite("delete from sysprocedures where name = ?", ObjectName(words, ref i));
		}

		#endregion

		#region Процедуры

		private void ExecuteProcedure(ArrayList words)
		{
			// exec [dbo.]имя арг, арг ...
			int i = 1;
			string name = ObjectName(words, ref i).ToLowerInvariant();

			ArrayList positional = new ArrayList();
			Hashtable named = new Hashtable(StringComparer.OrdinalIgnoreCase);
			while (i < words.Count)
			{
				string argName = null;
				Token token = (Token)words[i];
				if (token.Kind == Kind.Variable && i + 1 < words.Count && ((Token)words[i + 1]).IsSymbol("="))
				{
					argName = token.Text;
					i += 2;
					token = (Token)words[i];
				}
				object value;
				switch (token.Kind)
				{
					case Kind.String: value = Unquote(token.Text); break;
					case Kind.Number: value = decimal.Parse(token.Text, CultureInfo.InvariantCulture); break;
					case Kind.Param: value = NextParameter(); break;
					case Kind.Variable: value = new OutArgument(token.Text); break;
					default: throw new OleDbException("Аргумент процедуры не разобран: " + token.Text);
				}
				i++;
				while (i < words.Count && !((Token)words[i]).IsSymbol(","))
					i++;
				i++;
				if (argName != null)
					named[argName] = value;
				else
					positional.Add(value);
			}

			Procedures.Run(this, name, positional, named);
		}

		/// <summary> Аргумент-переменная (@id out). </summary>
		internal sealed class OutArgument
		{
			public string Name;
			public OutArgument(string name) { Name = name; }
		}

		internal void SetVariable(string name, object value)
		{
			Variable(name);
			m_variables[name] = value;
		}

		internal void AddSet(ResultSet set)
		{
			m_sets.Add(set);
			m_rowCount = set.Rows.Count;
		}

		#endregion

		#region SQLite

		/// <summary> Значение параметра в виде, пригодном для SQLite. </summary>
		internal static object Bind(object value)
		{
			if (value == null || value is DBNull)
				return DBNull.Value;
			if (value is decimal)
			{
				decimal d = (decimal)value;
				if (decimal.Truncate(d) == d && d >= long.MinValue && d <= long.MaxValue)
					return (long)d;
				// A decimal with a fraction, or one outside the long range, becomes a double here,
				// so digits can be lost where SQL Server numeric keeps the value exact.
				return (double)d;
			}
			if (value is char || value is Guid)
				return value.ToString();
			return value;
		}

		/// <summary>
		/// Выполняет текст SQLite; возвращает набор записей или null, если оператор записей
		/// не возвращает (тогда учитывается число изменённых записей).
		/// </summary>
		internal ResultSet Sqlite(string sql, params object[] values)
		{
			using (SqliteCommand command = m_sqlite.CreateCommand())
			{
				command.CommandText = sql;
				foreach (object value in values)
				{
					SqliteParameter parameter = new SqliteParameter();
					parameter.Value = Bind(value);
					command.Parameters.Add(parameter);
				}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					if (reader.FieldCount == 0)
					{
						int affected = reader.RecordsAffected;
						if (affected >= 0)
						{
							m_rowCount = affected;
							m_affected = (m_affected < 0 ? 0 : m_affected) + affected;
						}
						else
							m_rowCount = 0;
						return null;
					}

					string[] names = new string[reader.FieldCount];
					bool[] counts = new bool[names.Length];
					for (int i = 0; i < names.Length; i++)
					{
						names[i] = reader.GetName(i);
						// count(*) в SQL Server - int
						counts[i] = names[i].StartsWith("count(", StringComparison.OrdinalIgnoreCase);
					}
					ResultSet set = new ResultSet(names);
					while (reader.Read())
					{
						object[] row = new object[names.Length];
						for (int i = 0; i < row.Length; i++)
						{
							row[i] = reader.GetValue(i);
							if (counts[i] && row[i] is long)
								row[i] = (int)(long)row[i];
						}
						set.Add(row);
					}
					return set;
				}
			}
		}

		#endregion
	}
}
