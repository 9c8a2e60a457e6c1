using System;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс описания построчного механизма действия.
	/// </summary>
	public class CalculatedProperty : IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof;
		// Id свойства
		private string _sid;
		
		// Действие, к которому относится свойство
		private Action _action;
		private string _name, _dataType;
		private int _length, _precision, _scale;
		private string _formula, _remark;
		private int _classId, _orderIndex;
		private string _code;
		private VersionInfo				_version;

		/// <summary>
		/// Уникальный идентификатор свойства.
		/// </summary>
		public string SID { get { return _sid; } }
		/// <summary>
		/// Действие, в котором используется данное свойство.
		/// </summary>
		public Action Action { get { return _action; } }
		/// <summary>
		/// Класс свойства.
		/// </summary>
		public int ClassID { get { return _classId; } }
		/// <summary>
		/// Имя поля, соответствующего построчному механизму.
		/// </summary>
		public string Code { get { return _code; } }
		/// <summary>
		/// Алгоритм формулы построчного механизма.
		/// </summary>
		public string Expression { get { return _formula; } }
		/// <summary>
		/// Максимальная длина поля построчного механизма.
		/// </summary>
		public int Length { get { return _length; } }
		/// <summary>
		/// Точность поля.
		/// </summary>
		public int Precision { get { return _precision; } }
		/// <summary>
		/// Масштаб поля.
		/// </summary>
		public int Scale { get { return _scale; } }
		/// <summary>
		/// Тип поля построчного механизма.
		/// </summary>
		public string DataType { get { return _dataType; } }
		/// <summary>
		/// Определяет порядок свойства построчного механизма.
		/// </summary>
		public int OrderIndex { get { return _orderIndex; } }
		/// <summary>
		/// Версия действия.
		/// </summary>
		public VersionInfo Version { get { return _version; } }
		
		/// <summary>
		/// Only the describing type is deferred; a calculated property holds no other references to
		/// resolve.
		/// </summary>
		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "CALCPROP : ALD_SQL");

			m_typeof = Document.LoadType(sDoc);
		}
		
		private void Initialize(Action action, Tuple data)
		{
			_sid        = data.SID;
			_action     = action;
			_name       = data.Name;
			_dataType   = data.GetString(8);
			// -1 marks a length, precision or scale not given.
			_length     = data.IsNull(9) ? -1 : data.GetInt32(9);
			_precision  = data.IsNull(10)? -1 : data.GetInt32(10);
			_scale      = data.IsNull(11)? -1 : data.GetInt32(11);
			_formula    = data.GetString(12);
			// Remark is null, not empty, when column 5 is null.
			_remark     = data.IsNull(5) ? null : data.Remark;
			// A missing class id or order index becomes -1.
			_classId    = data.IsNull(14)? -1 : data.GetInt32(14);
			_orderIndex = data.IsNull(15)? -1 : data.GetInt32(15);
			_code       = data.GetString(16);
			
			// Queued after all fields are set; TypeOf and DocState stay null until it runs.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
			
			_version    = new VersionInfo(data);
		}
		
		/// <summary>
		/// Создает новый экземпляр класса CalculatedProperty на основе документа.
		/// </summary>
		/// <param name="action">Действие, к которому относится механизм.</param>
		/// <param name="data">Результирующий набор полей из документа.</param>
		public CalculatedProperty(Action action, Tuple data)
		{
			Initialize(action, data);
		}
		
		#region IDocumentInfo Members
		/// <summary>
		/// Первичный идентификатор свойства действия.
		/// </summary>
		public decimal Id { get { return decimal.Parse(_sid); } }
		/// <summary>
		/// Наименование свойства действия.
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// Краткая информация.
		/// </summary>
		public string Remark { get { return _remark; } }
		/// <summary>
		/// Статус.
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
		public IDocumentInfo Parent { get { return _action; } }

		/// <summary>
		/// Коллекция объектов документов, которые принадлежат текущему документу.
		/// </summary>
		public IDocumentInfo[] Children { get { return new IDocumentInfo[0]; } }
		/// <summary>
		/// Связанные документы.
		/// </summary>
		public IDocumentInfo[] Related { get { return new IDocumentInfo[0]; } }
		/// <summary>
		/// Обязательное свойство.
		/// </summary>
		public bool Item { get { return false; } }
		#endregion
		
		#region IDisposable Members
		/// <summary>
		/// Освобождает ресурсы, используемые объектом.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
		
		/// <summary>
		/// Строковое представление объекта.
		/// </summary>
		/// <returns>Строковое представление объекта.</returns>
		public override string ToString()
		{
			// Convert.ToString gives an empty string for a null action.
			return "{ id=" + _sid + "; name=" + _name + "; action=" + Convert.ToString(_action) + " }";
		}
	}
}
