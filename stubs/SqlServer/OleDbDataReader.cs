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
		private int m_recordsAffected;
		private bool m_closed;

		#endregion

		internal OleDbDataReader(ArrayList sets, int recordsAffected)
		{
			m_sets = sets;
			m_recordsAffected = recordsAffected;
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

		public void Close() { m_closed = true; }

		public void Dispose() { Close(); }

		public bool IsClosed { get { return m_closed; } }

		public int Depth { get { return 0; } }

		public int RecordsAffected { get { return m_recordsAffected; } }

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

		public Type GetFieldType(int i)
		{
			foreach (object[] row in Current.Rows)
				if (!(row[i] is DBNull))
					return row[i].GetType();
			return typeof(string);
		}

		public string GetDataTypeName(int i) { return GetFieldType(i).Name; }

		public string GetString(int i) { return (string)Row[i]; }
		public bool GetBoolean(int i) { return Convert.ToBoolean(Row[i]); }
		public byte GetByte(int i) { return Convert.ToByte(Row[i]); }
		public char GetChar(int i) { return Convert.ToChar(Row[i]); }
		public DateTime GetDateTime(int i) { return Convert.ToDateTime(Row[i]); }
		public decimal GetDecimal(int i) { return Convert.ToDecimal(Row[i]); }
		public double GetDouble(int i) { return Convert.ToDouble(Row[i]); }
		public float GetFloat(int i) { return Convert.ToSingle(Row[i]); }
		public Guid GetGuid(int i) { return (Guid)Row[i]; }
		public short GetInt16(int i) { return Convert.ToInt16(Row[i]); }
		public int GetInt32(int i) { return Convert.ToInt32(Row[i]); }
		public long GetInt64(int i) { return Convert.ToInt64(Row[i]); }
		public IDataReader GetData(int i) { throw new NotSupportedException(); }

		public long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] data = (byte[])Row[i];
			if (buffer == null)
				return data.Length;
			int n = (int)Math.Min(length, data.Length - offset);
			Array.Copy(data, offset, buffer, bufferOffset, n);
			return n;
		}

		public long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length)
		{
			string data = Convert.ToString(Row[i]);
			if (buffer == null)
				return data.Length;
			int n = (int)Math.Min(length, data.Length - offset);
			data.CopyTo((int)offset, buffer, bufferOffset, n);
			return n;
		}

		#endregion
	}
}
