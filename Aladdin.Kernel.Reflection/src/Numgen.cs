using System;
using System.Data;

using Aladdin.Services;
using Aladdin.Services.Errors;
using Aladdin.Kernel.Interaction;

namespace Aladdin.Kernel.Reflection
{
	/// <summary> Описывает генератор номеров документов.
	/// </summary>
	/// <version> $Revision: 1.2 $</version>
	/// <link> UO09</link>
	/// \ingroup Kernel
	/// <summary> 
	/// Компонента работы с метаинформацией типов документов
	/// </summary> 
	public class Numgen: IDocumentInfo
	{
		private DocumentType m_typeof;
		private decimal m_id;
		private string
			m_code,
			m_name,
			m_stateId;

		private decimal m_value;

		/// <summary> Идентификатор </summary>
		public string SID		{ get { return m_id.ToString(); } }

		/// <summary> Код номенклатуры </summary>
		public string Code	{ get { return m_code; } }

		/// <summary> Последнее сгенерированное значение </summary>
		public decimal Value	{ get { return m_value; } }
		
		// Автоматически выполняемый при первичном обращении к
		// типу документа сценарий, загружающий ссылку на
		// родительский тип

		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument(
				"TYPES : ALD_SQL", // тип документа
				"NUMGEN : ALD_SQL"); // код
			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(Tuple data)
		{
			// Unlike the other classes, the id is parsed at load time, so a non-numeric SID fails
			// here and not on first read of Id.
			m_id = decimal.Parse(data.SID);
			m_code = data.GetString(NUMGEN.CODE);
			m_name = data.Name;
			// States are resolved by this stored id, not by position as in the other classes.
			m_stateId = data.State;
			// A NULL value reads as 0; the stored value is read as a string and parsed, so a
			// non-numeric string throws.
			m_value = data.IsNull(NUMGEN.VAL) ? 0 : decimal.Parse(data.GetString(NUMGEN.VAL));

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
		}

		internal Numgen(Tuple data)
		{
			Initialize(data);
		}

		#region IDocumentInfo Members

		public decimal Id
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Remark
		{
			get { return String.Empty; }
		}

		public State DocState
		{
			get { return m_typeof.States[m_stateId]; }
		}

		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}

		public string Text
		{
			get { return String.Empty; }
		}

		public IDocumentInfo Parent
		{
			get { return null; }
		}

		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[] {}; }
		}

		public IDocumentInfo[] Related
		{
			get { return new IDocumentInfo[] {}; }
		}

		public bool Item
		{
			get { return true; }
		}
		#endregion

		public override string ToString()
		{
			return "{ id=" + Convert.ToString(m_id) + "; name=" + m_name + "; state=" + m_stateId + " }";
		}
	}
}
