using System;
using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Описание видимости и доступа к свойствам состояния
	/// </summary>
	public class StateProperty : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;
		private State m_state = null;

		// Видимость и доступ к свойствам состояния
		private string _sid;
		private DocumentType _type;
		private string _stateId;
		private string _propertyId;
		private bool _visible;
		private bool _enabled;
		private bool _mandatory;

		// СВОЙСТВА

		/// <summary>
		/// Иденфтификатор записи доступа к свойству
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Чтение значения свойства разрешено?
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
		}

		/// <summary>
		/// Свойство документа обязательно к заполнению?
		/// </summary>
		public bool Mandatory
		{
			get { return _mandatory; }
		}

		/// <summary>
		/// Свойство документа видимо?
		/// </summary>
		public bool Visible
		{
			get { return _visible; }
		}

		/// <summary>
		/// Свойство документа
		/// </summary>
		public Property Property
		{
			get { return _type.Properties[_propertyId]; }
		}

		/// <summary>
		/// Состояние документа
		/// </summary>
		public State State
		{
			get { return _type.States[_stateId]; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.STATE2PROP);
			m_typeof = Document.LoadType(guid);
			// The first state is cached here, so DocState is null, rather than throwing, before
			// deferred initialization.
			m_state = m_typeof.States[0];
		}

		/// <summary>
		/// Получить значение св-в "Конфигурация прав видимости/доступа к свойствам"
		/// для условий сортировки при чтении данных таблицы STATE2PROP
		/// </summary>
		/// <param name="type">Тип документа в формате Reflection</param>
		/// <param name="data">Таблица STATE2PROP</param>
		private void Initialize(DocumentType type, Tuple data)
		{
			_sid = data.SID;
			_type = type;
			// Null flags in columns 8-10 count as false, so a missing value hides the property,
			// denies access and makes it optional.
			_visible = !data.IsNull(8) && data.GetBoolean(8);
			_enabled = !data.IsNull(9) && data.GetBoolean(9);
			_mandatory = !data.IsNull(10) && data.GetBoolean(10);
			_stateId = data.GetString(6);
			_propertyId = data.GetString(7);
			
			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="type">Тип документа в формате Reflection</param>
		/// <param name="data">Таблица STATE2PROP</param>
		internal StateProperty(DocumentType type, Tuple data)
		{
			// Заполнить св-ва объекта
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
			get { return "Допуск к свойству - " + _sid; }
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
			get { return m_state; }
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
			// Null state or property is expected to be left out of the related list.
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), this.State, this.Property); }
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
				"{ id=" + _sid + "; state=" + Convert.ToString(this.State) + "; prop=" +
				Convert.ToString(this.Property) + " }"
			);
		}
	}
}
