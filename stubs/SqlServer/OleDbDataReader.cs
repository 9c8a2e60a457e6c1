// Заместитель SQL Server (см. OleDbConnection.cs): результаты пакета, прочитанные целиком,
// и курсор по ним с переходом между наборами (NextResult).

using System;
using System.Collections;
using System.Data;

namespace Stubs.SqlServer
{
	/// <summary> Один набор записей результата. </summary>
	internal sealed class ResultSet
	{
		public string[] Names;
		public ArrayList Rows = new ArrayList();

		public ResultSet(params string[] names)
		{
			Names = names;
		}

		public object[] Add(params object[] row)
		{
			for (int i = 0; i < row.Length; i++)
				if (row[i] == null)
					row[i] = DBNull.Value;
			Rows.Add(row);
			return row;
		}
	}

	/// <summary> Курсор по наборам записей пакета. </summary>
	public sealed class OleDbDataReader : IDataReader
	{
		#region Поля

		private ArrayList m_sets;
		private int m_set;
		private int m_row = -1;
		private bool m_closed;

		#endregion

		internal OleDbDataReader(ArrayList sets)
		{
			m_sets = sets;
		}

		#region Навигация

		private ResultSet Current
		{
			get { return m_set < m_sets.Count ? (ResultSet)m_sets[m_set] : null; }
		}

		private object[] Row
		{
			get
			{
				ResultSet set = Current;
				if (set == null || m_row < 0 || m_row >= set.Rows.Count)
					throw new InvalidOperationException("Нет текущей записи.");
				return (object[])set.Rows[m_row];
			}
		}

		public bool Read()
		{
			ResultSet set = Current;
			if (set == null)
				return false;
			if (m_row < set.Rows.Count)
				m_row++;
			return m_row < set.Rows.Count;
		}

		public bool NextResult()
		{
			if (m_set >= m_sets.Count)
				return false;
			m_set++;
			m_row = -1;
			return m_set < m_sets.Count;
		}

		/// <summary>
		/// Only sets a flag: Read and the getters keep working afterwards, whereas OleDbDataReader
		/// throws InvalidOperationException once closed.
		/// </summary>
		public void Close() { m_closed = true; }

		public void Dispose() { Close(); }

		public bool IsClosed { get { return m_closed; } }

		public int Depth { get { return 0; } }

		/// <summary>
		/// OleDbDataReader returns the affected-row count here (-1 for plain selects); this stub
		/// always throws.
		/// </summary>
		public int RecordsAffected { get { throw new NotSupportedException(); } }

		public DataTable GetSchemaTable() { throw new NotSupportedException(); }

		#endregion

		#region Поля записи

		public int FieldCount { get { return Current == null ? 0 : Current.Names.Length; } }

		public object this[int i] { get { return Row[i]; } }

		public object this[string name] { get { return Row[GetOrdinal(name)]; } }

		public string GetName(int i) { return Current.Names[i]; }

		public int GetOrdinal(string name)
		{
			string[] names = Current.Names;
			for (int i = 0; i < names.Length; i++)
				if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase))
					return i;
			throw new IndexOutOfRangeException(name);
		}

		public object GetValue(int i) { return Row[i]; }

		public int GetValues(object[] values)
		{
			object[] row = Row;
			int n = Math.Min(values.Length, row.Length);
			Array.Copy(row, values, n);
			return n;
		}

		public bool IsDBNull(int i) { return Row[i] is DBNull; }

		public Type GetFieldType(int i) { throw new NotSupportedException(); }

		public string GetDataTypeName(int i) { throw new NotSupportedException(); }

		public string GetString(int i) { return (string)Row[i]; }
		/// <summary>
		/// Each typed getter from here on throws, while OleDbDataReader converts the current value;
		/// only GetString, GetValue and GetValues return data.
		/// </summary>
		public bool GetBoolean(int i) { throw new NotSupportedException(); }
		public byte GetByte(int i) { throw new NotSupportedException(); }
		public char GetChar(int i) { throw new NotSupportedException(); }
		public DateTime GetDateTime(int i) { throw new NotSupportedException(); }
		public decimal GetDecimal(int i) { throw new NotSupportedException(); }
		public double GetDouble(int i) { throw new NotSupportedException(); }
		public float GetFloat(int i) { throw new NotSupportedException(); }
		public Guid GetGuid(int i) { throw new NotSupportedException(); }
		public short GetInt16(int i) { throw new NotSupportedException(); }
		public int GetInt32(int i) { throw new NotSupportedException(); }
		public long GetInt64(int i) { throw new NotSupportedException(); }
		public IDataReader GetData(int i) { throw new NotSupportedException(); }

		public long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) { throw new NotSupportedException(); }

		public long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) { throw new NotSupportedException(); }

		#endregion
	}
}
