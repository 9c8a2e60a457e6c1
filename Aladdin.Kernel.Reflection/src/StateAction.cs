using System;
using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Доступ к операциям над документом в данном состоянии
	/// </summary>
	public class StateAction : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Доступ к методу в состоянии
		private string _sid;
		private DocumentType _type;
		private string _stateId;
		private string _actionId;
		private bool _available;

		// СВОЙСТВА

		/// <summary>
		/// Иденфтификатор записи доступа к методу
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Метод документа
		/// </summary>
		public Action Action
		{
			// Action and State are looked up through the owning type on each read, so they follow
			// the type's current collections.
			get { return _type.Actions[_actionId]; }
		}

		/// <summary>
		/// Состояние документа
		/// </summary>
		public State State
		{
			get { return _type.States[_stateId]; }
		}

		/// <summary>
		/// Тип документа
		/// </summary>
		public DocumentType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Доступ разрешен?
		/// </summary>
		public bool Available
		{
			get { return _available; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.STATE2ACTION);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Получить значение св-в "Конфигурация прав доступа к методам" для условий сортировки
		/// </summary>
		/// <param name="type">Тип документа в формате Reflection</param>
		/// <param name="data">Таблица STATES_ALLOWANCE</param>
		private void Initialize(DocumentType type, Tuple data)
		{
			// Column 8 is read without a null check, so a null allowance value is not tolerated
			// here, unlike STATE2PROP rows.
			_available = data.GetBoolean(8);
			_sid = data.SID;
			_type = type;	
			_actionId = data.GetString(7);
			_stateId = data.GetString(6);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));

		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="type">Тип документа в формате Reflection</param>
		/// <param name="data">Таблица STATES_ALLOWANCE</param>
		public StateAction(DocumentType type, Tuple data)
		{
			this.Initialize(type, data);
		}

		/// <summary>
		/// Целочисленный идентификатор записи
		/// </summary>
		public decimal Id
		{
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название записи
		/// </summary>
		public string Name
		{
			// The name is built from the SID because the access record has no name column.
			get { return "Допуск к методу - " + _sid; }
		}
		/// <summary>
		/// Примечание к записи
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние записи
		/// </summary>
		public State DocState
		{
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип записи
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст записи
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект записи
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return _type; }
		}
		/// <summary>
		/// Дочерние объекты записи
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты записи
		/// </summary>
		public IDocumentInfo[] Related
		{
			// Null state or action is expected to be left out of the related list.
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), this.State, this.Action); }
		}
		/// <summary>
		/// Признак подчиненной записи
		/// </summary>
		public bool Item
		{
			get { return false; }
		}

		/// <summary>
		/// Высвободить ресурсы
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Текстовое описание
		/// </summary>
		/// <returns>Строка</returns>
		public override string ToString()
		{
			return (
				"{ id=" + _sid + "; state=" + Convert.ToString(this.State) + "; action=" +
				Convert.ToString(this.Action) + "; allow=" + _available.ToString() + " }"
			);
		}
	}
}
