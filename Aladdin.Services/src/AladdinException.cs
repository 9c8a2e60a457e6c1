/*
 * Application exception that keeps a table of named string parameters alongside its message and
 * inner exception. The constructor and AddParameter fill the table, ToString flattens it into one
 * line, and ShowDialog passes the whole exception to FErrorDialog, which also holds the shared
 * application name.
 */
using System;
using System.Collections;

namespace Aladdin.Services
{
	public class AladdinException : System.ApplicationException
	{
		/// <summary>
		/// Hashtable enumerates in no fixed order, so ToString lists parameters in hash order
		/// rather than the order they were added.
		/// </summary>
		private readonly Hashtable m_parameters = new Hashtable();

		public AladdinException(string message) : base(message)
		{
		}

		public AladdinException(string message, Exception innerException)
			: base(message, innerException)
		{
			// Cause and source are added only for an inner exception of another type; a wrapped
			// AladdinException keeps its parameters in its own table.
			if ((innerException is AladdinException) == false)
			{
				this.AddParameter("Причина",  innerException.Message);
				this.AddParameter("Источник", innerException.TargetSite);
			}
		}

		public static string ApplicationName
		{
			get { return FErrorDialog.ApplicationName; } 
			set { FErrorDialog.ApplicationName = value; }
		}

		public void AddParameter(string name, object value)
		{
			// The first value added under a name wins; a later value with the same name is dropped
			// without error.
			if (m_parameters.Contains(name) == false)
			{
				// Any exception, including a subclass of AladdinException, is stored as its
				// Message; only an exact AladdinException goes through its own ToString.
				if ((value is Exception) && (value.GetType() != typeof(AladdinException)))
					value = (value as Exception).Message;

				m_parameters.Add(name, (value == null) ? "(null)" : value.ToString());
			}
		}
		public void ShowDialog()
		{
			FErrorDialog.ShowDialog(this);
		}

		internal Hashtable Parameters
		{
			get { return m_parameters; }
		}

		public string SourceMessage
		{
			get 
			{
				// Follows InnerException to the end of the chain, so a wrap of a wrap still yields
				// the deepest cause's text.
				Exception ex = this;
				while (ex.InnerException != null) ex = ex.InnerException;
				return ex.Message;
			}
		}

		public override string ToString()
		{
			string str   = string.Empty;
			string key   = string.Empty;
			string value = string.Empty;
			str = "{ ";
			str = str + this.Message;
			str = str + "\t";
			// Values containing a line break are skipped, so the result stays on one line; for
			// message M and one parameter k = v it gives "{ M\tk = v;  }".
			foreach (DictionaryEntry de in this.Parameters)
			{
				key   = de.Key   as string;
				value = de.Value as string;

				// для нестандартного вывода значения
				if (value.IndexOf(Environment.NewLine) < 0)
				{
					str = str + key;
					str = str + " = ";
					str = str + value;
					str = str + "; ";
				}
			}
			str = str + " }";

			return str;
		}
	}
}
