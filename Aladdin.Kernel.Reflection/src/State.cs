using System;
using System.Collections;
using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о состоянии типа документа
	/// </summary>
	public class State : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Состояние типа документа
		private string			_sid;
		private string			_name;
		private string			_stateNameId;
		private StateName		_stateName;
		private int				_classId;
		private string			_code;
		private DocumentType	_type;

		// Версия записи состояния типа документа
		private VersionInfo _version;


		// СВОЙСТВА

		/// <summary>
		/// Уникальный идентификатор состояния в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Класс состояния. Только для группирования видов документа.
		/// </summary>
		public int ClassID
		{
			get { return _classId; }
		}

		/// <summary>
		/// Строковое кодовое слово состояния типа документа
		/// </summary>
		public string Code
		{
			get { return _code; }
		}

		/// <summary>
		/// Тип документа, к которому относится состояние
		/// </summary>
		public DocumentType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Наименование состояния
		/// </summary>
		public StateName StateName
		{
			get { return _stateName; }
		}

		/// <summary>
		/// Версия записи состояния типа документа
		/// </summary>
		public VersionInfo Version
		{
			get { return _version; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			// The state name is resolved here rather than in Initialize because the state-name
			// table may not be loaded yet; StateName stays null until then.
			_stateName = Document.StateNames[_stateNameId];
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.STATE);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Передать в соответствующие аттрибуты объекта значения записи таблицы состояний документов
		/// </summary>
		/// <param name="type">Тип документа</param>
		/// <param name="data">Запись таблицы состояний документов</param>
		private void Initialize(DocumentType type, Tuple data)
		{
			// Получить собственно состояние
			_sid			= data.SID;
			_type			= type;
			_name			= data.GetString(7);
			// A null class column becomes -1.
			_classId		= (data.IsNull(9)) ? -1 : data.GetInt32(9);
			_code			= data.GetString(10);
			_stateNameId	= data.GetString(8);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));

			// Создать версионность записи
			_version = new VersionInfo(data);
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="type">Тип документа</param>
		/// <param name="data">Запись таблицы состояний типов документов (STATES)</param>
		internal State(DocumentType type, Tuple data)
		{
			// Заполнить свойства объекта
			this.Initialize(type, data);
		}

		/// <summary>
		/// Доступ к описанию свойства документа в состоянии?
		/// </summary>
		/// <param name="property">Свойство документа</param>
		/// <returns>True - видимо свойство, false - нет</returns>
		public bool IsVisible(Property property)
		{
			return _type.StateProperties.IsVisible(this, property);
		}

		/// <summary>
		/// Доступ к чтению значения свойства документа в данном состоянии разрешен?
		/// </summary>
		/// <param name="property">Свойство документа</param>
		/// <returns>Read Access? True - разрешен, false - нет</returns>
		public bool IsEnabled(Property property)
		{
			return _type.StateProperties.IsEnabled(this, property);
		}

		/// <summary>
		/// Свойство документа обязательное к заполнению в данном состоянии?
		/// </summary>
		/// <param name="property">Свойство документа</param>
		/// <returns>True - обязательно, false - нет</returns>
		public bool IsMandatory(Property property)
		{
			return _type.StateProperties.IsMandatory(this, property);
		}

		/// <summary>
		/// Доступные состоянию свойства типа документа
		/// </summary>
		/// <returns>Список свойств</returns>
		public Property[] GetVisibleProperties()
		{
			// The list is sized to the full property count, as at most every property can be
			// visible.
			ArrayList list = null;

			// Собрать свойства видимые в данном состоянии
			list = new ArrayList(_type.Properties.Count);
			// Properties keep the collection order of the type, not OrderIndex order.
			foreach (Property property in _type.Properties)
			{
				if (this.IsVisible(property))
				{
					list.Add(property);
				}
			}
			
			// Вернуть собранный список
			return (Property[])list.ToArray(typeof(Property));
		}

		/// <summary>
		/// Допуск выполнения метода в данном состоянии документа?
		/// </summary>
		/// <param name="action">Действие над документом</param>
		/// <returns>Доступен? True - да, false - нет</returns>
		public bool IsAvailable(Action action)
		{
			return _type.StateActions.IsAvailable(this, action);
		}

		/// <summary>
		/// Доступные состоянию действия над документом
		/// </summary>
		/// <returns>Список действий</returns>
		public Action[] GetAvaliableActions()
		{
			StateAction[] list;
			Action[] actions = null;
			ArrayList available = null;
			list = _type.StateActions[this];
			// Returns null, not an empty array, when the state has no action records; callers must
			// check for null.
			if (list != null)
			{
				available = new ArrayList(list.Length);
				for (int i = 0; i < list.Length; i++)
				{
					// Записи с запретом (Available false) в список не попадают
					if (list[i].Available)
					{
						available.Add(list[i].Action);
					}
				}
				actions = (Action[])available.ToArray(typeof(Action));
			}
			return actions;
		}

		/// <summary>
		/// Целочисленный идентификатор состояния
		/// </summary>
		public decimal Id
		{
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название состояния типа
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Примечание к состоянию типа
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние типа
		/// </summary>
		public State DocState
		{
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип состояния
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст состояния
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект состояния
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return null; }
		}
		/// <summary>
		/// Дочерние объекты состояния
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты состояния
		/// </summary>
		public IDocumentInfo[] Related
		{
			// Before deferred initialization _stateName is null and Related comes back without it.
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), _stateName); }
		}
		/// <summary>
		/// Признак подчиненной записи состояния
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
				"{ id=" + _sid + "; name=" + _name + "; type=" + Convert.ToString(_type) + " }"
			);
		}
	}
}
