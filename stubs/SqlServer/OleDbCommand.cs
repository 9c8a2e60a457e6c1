// Заместитель SQL Server (см. OleDbConnection.cs): команда с позиционными параметрами "?"
// в стиле OLE DB. Текст команды выполняет Batch.

using System;
using System.Collections;
using System.Data;

namespace Stubs.SqlServer
{
	/// <summary> Команда (пакет T-SQL) к базе-заместителю. </summary>
	public sealed class OleDbCommand : IDbCommand
	{
		#region Поля

		private string m_text;
		private OleDbConnection m_connection;
		private OleDbParameterCollection m_parameters = new OleDbParameterCollection();

		#endregion

		public OleDbCommand(string text, OleDbConnection connection)
		{
			m_text = text;
			m_connection = connection;
		}

		#region Свойства

		public string CommandText
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// Never applied, and starts at 0 rather than the 30 seconds that
		/// System.Data.OleDb.OleDbCommand uses.
		/// </summary>
		public int CommandTimeout { get; set; }

		public CommandType CommandType
		{
			get { return CommandType.Text; }
			// Setting any command type throws here, even Text; OleDbCommand also accepts
			// StoredProcedure and TableDirect.
			set { throw new NotSupportedException(); }
		}

		public IDbConnection Connection
		{
			get { return m_connection; }
			set { m_connection = (OleDbConnection)value; }
		}

		public IDataParameterCollection Parameters { get { return m_parameters; } }

		public IDbTransaction Transaction { get; set; }

		public UpdateRowSource UpdatedRowSource { get; set; }

		#endregion

		#region Выполнение

		private Batch Run()
		{
			if (m_connection == null || m_connection.Sqlite == null)
				throw new InvalidOperationException("Подключение к базе не открыто.");

			object[] values = new object[m_parameters.Count];
			for (int i = 0; i < values.Length; i++)
				values[i] = ((IDataParameter)m_parameters[i]).Value;

			Batch batch = new Batch(m_connection, values);
			batch.Run(m_text);
			return batch;
		}

		public int ExecuteNonQuery()
		{
			return Run().RecordsAffected;
		}

		public object ExecuteScalar()
		{
			Batch batch = Run();
			if (batch.Sets.Count == 0)
				return null;
			ResultSet set = (ResultSet)batch.Sets[0];
			if (set.Rows.Count == 0)
				return null;
			return ((object[])set.Rows[0])[0];
		}

		public IDataReader ExecuteReader()
		{
			Batch batch = Run();
			return new OleDbDataReader(batch.Sets);
		}

		/// <summary>
		/// Behavior flags such as CloseConnection are ignored here, unlike OleDbCommand.
		/// </summary>
		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			return ExecuteReader();
		}

		public IDbDataParameter CreateParameter()
		{
			return new OleDbParameter();
		}

		public void Prepare()
		{
		}

		public void Cancel()
		{
		}

		public void Dispose()
		{
		}

		#endregion
	}

	/// <summary> Параметр команды (связывается по позиции). </summary>
	public sealed class OleDbParameter : IDbDataParameter
	{
		public DbType DbType { get; set; }
		public ParameterDirection Direction { get; set; }
		public bool IsNullable { get { return true; } }
		public string ParameterName { get; set; }
		public string SourceColumn { get; set; }
		public DataRowVersion SourceVersion { get; set; }
		public byte Precision { get; set; }
		public byte Scale { get; set; }
		public int Size { get; set; }
		public object Value { get; set; }
	}

	/// <summary> Параметры команды; по имени находится первый параметр с этим именем. </summary>
	public sealed class OleDbParameterCollection : ArrayList, IDataParameterCollection
	{
		public object this[string parameterName]
		{
			get
			{
				int index = IndexOf(parameterName);
				if (index < 0)
					throw new IndexOutOfRangeException("Параметр не найден: " + parameterName);
				return this[index];
			}
			// Setting a parameter by name throws here; OleDbParameterCollection replaces the
			// parameter instead.
			set { throw new NotSupportedException(); }
		}

		public bool Contains(string parameterName)
		{
			return IndexOf(parameterName) >= 0;
		}

		public int IndexOf(string parameterName)
		{
			for (int i = 0; i < Count; i++)
				if (string.Equals(((IDataParameter)this[i]).ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		public void RemoveAt(string parameterName)
		{
			RemoveAt(IndexOf(parameterName));
		}
	}
}
