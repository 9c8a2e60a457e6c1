using System;
using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о свойстве документа
	/// </summary>
	public class Property : IComparable, IDisposable, IDocumentInfo
	{
		// Внутренние параметры
		private DocumentType m_typeof = null;

		// Характеристики свойства
		private string			_sid;
		private string			_name;
		private DocumentType	_type;
		private string			_tableName;
		private string			_fieldName;
		private string			_fieldType;
		private int				_fieldLength;
		private int				_fieldPrecision;
		private string			_referenceFieldName;
		private string			_referenceTableName;
		private string			_displayFieldName;
		private bool			_isUnique;
		private int				_uniqueIndexNumber;
		private string			_fieldAsName;
		private string			_referenceFieldAsName;
		private int				_pageNumber;
		private string			_referenceWhere;
		private string			_initialFormula;
		private string			_defaultGeneratorId;
		private int				_initClassId;
		private int				_initOrder;
		private string			_code;
		private int				_fieldScale;
		private int				_orderIndex;

		// Версия записи свойства документа
		private VersionInfo _version;

		// АТРИБУТЫ

		/// <summary>
		/// Тип документа, для которого задано свойство
		/// </summary>
		public DocumentType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Уникальный идентификатор свойства в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Строковое кодовое слово свойства
		/// </summary>
		public string Code
		{
			get { return _code; }
		}

		/// <summary>
		/// Имя таблицы, в которой хранится значение свойства
		/// </summary>
		public string TableName
		{
			get { return _tableName; }
		}

		/// <summary>
		/// Имя поля, в котором хранится значение свойства
		/// </summary>
		public string FieldName
		{
			get { return _fieldName; }
		}

		/// <summary>
		/// Тип поля, в котором хранится значение свойства
		/// </summary>
		public string FieldType
		{
			get { return _fieldType; }
		}

		/// <summary>
		/// Длина поля, в котором хранится значение свойства
		/// </summary>
		public int FieldLength
		{
			get { return _fieldLength; }
		}

		/// <summary>
		/// Точность поля, в котором хранится значение свойства
		/// </summary>
		public int FieldPrecision
		{
			get { return _fieldPrecision; }
		}

		/// <summary>
		/// Масштаб поля, в котором хранится значение свойства
		/// </summary>
		public int FieldScale
		{
			get { return _fieldScale; }
		}

		/// <summary>
		/// Имя таблицы, в которой хранятся данные для дополнительного отображения ссылочного свойства
		/// </summary>
		public string ReferenceTableName
		{
			get { return _referenceTableName; }
		}

		/// <summary>
		/// Имя поля, в котором хранятся данные дополнительного отображения ссылочного свойства
		/// </summary>
		public string ReferenceFieldName
		{
			get { return _referenceFieldName; }
		}

		/// <summary>
		/// Синоним имени поля, используемого при отображении значения свойства в таблицах базы данных
		/// </summary>
		public string FieldAsName
		{
			get { return _fieldAsName; }
		}

		/// <summary>
		/// Синоним дополнительного поля отображения связи
		/// </summary>
		public string ReferenceFieldAsName
		{
			get { return _referenceFieldAsName; }
		}

		/// <summary>
		/// Поле, значения которого отображаются при выборе ссылочного свойства документа
		/// </summary>
		public string DisplayFieldName
		{
			get { return _displayFieldName; }
		}

		/// <summary>
		/// Условие отбора данных ссылочного свойства при удалении ссылочного документа
		/// </summary>
		public string ReferenceWhereSyntax
		{
			get { return _referenceWhere; }
		}

		/// <summary>
		/// Признак уникального свойства документа
		/// </summary>
		public bool IsUnique
		{
			get { return _isUnique; }
		}

		/// <summary>
		/// Номер группы, в которую входит свойство документа входит уникальным
		/// </summary>
		public int UniqueIndexNumber
		{
			get { return _uniqueIndexNumber; }
		}

		/// <summary>
		/// Значение по умолчанию
		/// </summary>
		public string InitialFormula
		{
			get { return _initialFormula; }
		}

		/// <summary>
		/// Роутин генератора
		/// </summary>
		public Numgen NumberGenerator
		{
			get { return (_defaultGeneratorId != null) ? Document.NumberGenerators[_defaultGeneratorId] : null; }
		}

		/// <summary>
		/// Номер класса, которому присваивается документ
		/// </summary>
		public int InitClassID
		{
			get { return _initClassId; }
		}

		/// <summary>
		/// Номер документа в последовательности документов, которым присваиваются номера
		/// </summary>
		public int InitOrder
		{
			get { return _initOrder; }
		}

		/// <summary>
		/// Номер вкладки, в которой отображается свойство
		/// </summary>
		public int PageNumber
		{
			get { return _pageNumber; }
		}

		/// <summary>
		/// Порядок отображения
		/// </summary>
		public int OrderIndex
		{
			get { return _orderIndex; }
		}

		/// <summary>
		/// Версия записи свойства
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
			// The property type description is loaded later; DocState, TypeOf and Related depend
			// on it or on the generator table being filled.
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.PROPERTY);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Заполнить св-ва объекта из записи таблицы Свойства
		/// </summary>
		/// <param name="type">Тип документа</param>
		/// <param name="data">Запись таблицы Свойства (PROPS)</param>
		private void Initialize(DocumentType type, Tuple data)
		{
			// Заполнить характеристики свойства
			_sid						= data.SID;
			_name						= data.Name;
			_type						= type;
			_tableName					= data.GetString(8);
			_fieldName					= data.GetString(9);
			_fieldType					= data.GetString(10);
			// Nullable integer columns map to -1, so -1 means "not set" for length, precision,
			// unique index, page, class, order, scale and display order.
			_fieldLength				= (data.IsNull(11))	? -1 : data.GetInt32(11);
			_fieldPrecision				= (data.IsNull(12))	? -1 : data.GetInt32(12);
			_referenceFieldName			= data.GetString(13);
			_referenceTableName			= data.GetString(14);
			_displayFieldName			= data.GetString(15);
			// A null unique flag counts as false rather than throwing.
			_isUnique					= (!data.IsNull(16)) && data.GetBoolean(16);
			_uniqueIndexNumber			= (data.IsNull(17))	? -1 : data.GetInt32(17);
			_fieldAsName				= data.GetString(18);
			_referenceFieldAsName		= data.GetString(19);
			_pageNumber					= (data.IsNull(20))	? -1 : data.GetInt32(20);
			_referenceWhere				= data.GetString(21);
			_initialFormula				= data.GetString(22);
			// A null generator id makes NumberGenerator return null, and Related then comes back
			// empty.
			_defaultGeneratorId			= data.GetString(23);
			_initClassId				= (data.IsNull(24))	? -1 : data.GetInt32(24);
			_initOrder					= (data.IsNull(25))	? -1 : data.GetInt32(25);
			_code						= data.GetString(26);
			_fieldScale					= (data.IsNull(27))	? -1 : data.GetInt32(27);
			_orderIndex					= (data.IsNull(28))	? -1 : data.GetInt32(28);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));

			// Создать версионность записи
			_version = new VersionInfo(data);
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="type">Тип документа</param>
		/// <param name="data">Запись таблицы Свойства (PROPS)</param>
		internal Property(DocumentType type, Tuple data)
		{
			// The version info reads the trailing columns of the same record, so PROPS rows must
			// end with the version block VersionInfo expects.
			this.Initialize(type, data);
		}

		// МЕТОДЫ
		/// <summary>
		/// Свойство документа видимо для состояния? Заглушка
		/// </summary>
		/// <param name="state">Состояние</param>
		/// <returns>True - видимо, false - нет.</returns>
		public bool IsVisible(State state)
		{
			return false;
		}

		/// <summary>
		/// Доступ к чтению значения свойства документа. Заглушка
		/// </summary>
		/// <param name="state">Состояние</param>
		/// <returns>True - доступно, false - нет</returns>
		public bool IsEnabled(State state)
		{
			return false;
		}

		/// <summary>
		/// Свойство документа обязательно к заполнению. Заглушка
		/// </summary>
		/// <param name="state">Состояние</param>
		/// <returns>True - обязательно, false - нет</returns>
		public bool IsMandatory(State state)
		{
			return false;
		}

		/// <summary>
		/// Состояния, в которых свойство документа видимо. Заглушка
		/// </summary>
		/// <returns>Массив состояний</returns>
		public State[] GetStatesVisible()
		{
			return null;
		}

		/// <summary>
		/// Оператор сравнения, используемый при сортировке массивов
		/// свойств документа по возрастанию значения OrderIndex
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Результат сравнения</returns>
		public int CompareTo(object obj)
		{
			if (!(obj is Property))
				throw new ArgumentException("obj is not a Property.","obj");
			// Properties with no order index (-1) sort ahead of all ordered ones; throws if
			// compared with anything but a Property.
			return OrderIndex.CompareTo(((Property)obj).OrderIndex);
		}

		// IDocumentInfo

		/// <summary>
		/// Целочисленный идентификатор вида
		/// </summary>
		public decimal Id		{ get { return decimal.Parse(_sid); } }
		/// <summary>
		/// Название вида
		/// </summary>
		public string Name		{ get { return _name; } }
		/// <summary>
		/// Примечание к виду
		/// </summary>
		public string Remark	{ get { return string.Empty; } }
		/// <summary>
		/// Текущее состояние вида
		/// </summary>
		public State DocState	{ get { return m_typeof.States[0]; } }
		/// <summary>
		/// Тип вида
		/// </summary>
		public DocumentType TypeOf	{ get { return m_typeof; } }
		/// <summary>
		/// Текст вида
		/// </summary>
		public string Text		{ get { return string.Empty; } }
		/// <summary>
		/// Родительский объект вида
		/// </summary>
		public IDocumentInfo Parent	{ get { return _type; } }
		/// <summary>
		/// Дочерние объекты вида
		/// </summary>
		public IDocumentInfo[] Children { get { return new IDocumentInfo[0]; } }
		/// <summary>
		/// Связанные объекты вида
		/// </summary>
 		public IDocumentInfo[] Related	{ get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), NumberGenerator); } }
		/// <summary>
		/// Признак подчиненной записи вида
		/// </summary>
		public bool Item { get { return false; } }

		/// <summary>
		/// Высвободить ресурсы
		/// </summary>
		public void Dispose() { }

		/// <summary>
		/// Текстовое описание
		/// </summary>
		/// <returns>Строка</returns>
		public override string ToString()
		{
			return (
				"{ id=" + _sid + "; name=" + _name + "; table=" + _tableName + "; field=" + _fieldName +
				"; unique=" + _uniqueIndexNumber + "; type=" + Convert.ToString(_type) + " }"
			);
		}
	}
}
