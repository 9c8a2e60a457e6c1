using System;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс описания псевдонима.
	/// </summary>
	public class Alias : IDocumentInfo
	{
		private DocumentType m_typeof;
		private string m_sid;
		private string m_name;
		private string m_remark;
		private string m_sqlType;
		// Длина. Для использования при создании таблицы
		private int m_length;
		
		// Точность для типов numeric, decimal. Для использования при создании таблицы
		private int m_precision;
		// Масштаб для типов numeric, decimal. Для использования при создании таблицы
		private int m_scale;
		
		// Формула алиаса
		private string m_formula;
		
		// Порядковый номер алиаса в документе
		private int m_orderIndex;
		
		// Документ, которому принадлежит алиас
		private DocumentType m_docType;

		/// <summary>
		/// Уникальный идентификатор псевдонима.
		/// </summary>
		public string SID { get { return m_sid; } }
		/// <summary>
		/// Тип поля.
		/// </summary>
		public string SqlType { get { return m_sqlType; } }
		/// <summary>
		/// Длина поля.
		/// </summary>
		public int Length { get { return m_length; } }
		/// <summary>
		/// Точность поля.
		/// </summary>
		public int Precision { get { return m_precision; } }
		/// <summary>
		/// Масштаб поля.
		/// </summary>
		public int Scale { get { return m_scale; } }
		/// <summary>
		/// Алгоритм формулы поля.
		/// </summary>
		public string Formula { get { return m_formula; } }
		/// <summary>
		/// Порядок свойства.
		/// </summary>
		public int OrderIndex { get { return m_orderIndex; } }
		/// <summary>
		/// Система типов, которой принадлежит псевдоним.
		/// </summary>
		public DocumentType Type { get { return m_docType; } }
		
		/// <summary>
		/// Only the describing system type is deferred; the alias has no other references to
		/// resolve.
		/// </summary>
		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "ALIASES : ALD_SQL");

			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(DocumentType type, Tuple data)
		{
			m_sid        = data.SID;
			m_name       = data.Name;
			m_remark     = data.Remark;
			m_sqlType	 = data.GetString(10);
			// -1 marks a length, precision or scale not given; these values are used when a table
			// is created.
			m_length	 = data.IsNull(11) ? -1	: data.GetInt32(11);
			m_precision	 = data.IsNull(12) ? -1 : data.GetInt32(12);
			m_scale      = data.IsNull(13) ? -1 : data.GetInt32(13);
			m_formula    = data.GetString(7);
			// A missing order index becomes -1.
			m_orderIndex = data.IsNull(9)  ? -1	: data.GetInt32(9);
			m_docType    = type;
			
			// Queued after all fields are set; TypeOf and DocState stay null until it runs.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
		}
		
		internal Alias(DocumentType type, Tuple data)
		{
			Initialize(type, data);
		}

		#region IDocumentInfo Members
		/// <summary>
		/// Учетный номер документа.
		/// </summary>
		public decimal Id { get { return decimal.Parse(m_sid); } }

		/// <summary>
		/// Наименование документа.
		/// </summary>
		public string Name { get { return m_name; } }
		
		/// <summary>
		/// Краткая информация о документе.
		/// </summary>
		public string Remark { get { return m_remark; } }

		/// <summary>
		/// Первоначальный стадия документа.
		/// </summary>
		public State DocState { get { return m_typeof.States[0]; } }
		
		/// <summary>
		/// Ссылка на описание системы типов, которая использована при создании документа.
		/// </summary>
		public DocumentType TypeOf { get { return m_typeof; } }
		
		/// <summary>
		/// Текст документа.
		/// </summary>
		public string Text { get { return string.Empty; } }

		/// <summary>
		/// Ссылка на владелец документа.
		/// </summary>
		public IDocumentInfo Parent { get { return m_docType; } }

		/// <summary>
		/// Коллекция объектов документов, которые принадлежат текущему документу.
		/// </summary>
		public IDocumentInfo[] Children { get { return new IDocumentInfo[0]; } }

		/// <summary>
		/// Коллекция объектов, на которые имеется ссылка из документа.
		/// </summary>
		public IDocumentInfo[] Related { get { return new IDocumentInfo[0]; } }

		/// <summary>
		/// Указывает, является ли данный документ частью другого документа.
		/// </summary>
		public bool Item { get { return true; } }
		#endregion
		
		/// <summary>
		/// Освобождает неуправляемые ресурсы, занятые объектом.
		/// </summary>
		public void Dispose()
		{
		}
		
		/// <summary>
		/// Строковое представление объекта.
		/// </summary>
		/// <returns>Строковое представление объекта.</returns>
		public override string ToString()
		{
			// Convert.ToString gives an empty string for a null document type.
			return "{ id=" + m_sid + "; name=" + m_name + "; type=" + Convert.ToString(m_docType) + " }";
		}
	}
}
