using System;
using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о связи типов документов
	/// </summary>
	public class Relation : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Параметры связи
		private string			_sid;
		private string			_code;
		private int				_classId;
		private DocumentType	_source;
		private string			_targetId;
		private string			_actionId;
		private string			_propertyId;
		private string			_sidAsName;
		private int				_orderIndex;

		// Версия записи связи
		private VersionInfo _version;

		// СВОЙСТВА 

		/// <summary>
		/// Уникальный идентификатор связи в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Строковое кодовое слово связи
		/// </summary>
		public string Code
		{
			get { return _code; }
		}

		/// <summary>
		/// Метод, вызываемый при успешном завершении мастера
		/// </summary>
		public Action Action
		{
			// Target is loaded on every call, so each read of Action, Property or Target repeats
			// the type lookup.
			get { return (_actionId != null) ? Target.Actions[_actionId] : null; }
		}

		/// <summary>
		/// Код обработки связи (0 - Создание документа, 1 - Применение метода, 2 - Просмотр свойств, 3 - Копирование)
		/// </summary>
		public int ClassID
		{
			get { return _classId; }
		}

		/// <summary>
		/// Свойство, значение которого копируется в связанный документ
		/// </summary>
		public Property Property
		{
			get
			{
				// A null property id short-circuits before the class is checked.
				if (_propertyId == null) return null;
				switch (_classId)
				{
					// For these classes the property belongs to the source type; for class 3, -1
					// and any other value it is looked up on the target type.
					case 0:
					case 1:
					case 2:
					case Reflection.ClassID.Link:
					case 5:
						return (_propertyId != null) ? _source.Properties[_propertyId] : null;
					default:
                        return (_propertyId != null) ? Target.Properties[_propertyId] : null;
				}
			}
		}

		/// <summary>
		/// Сортировка в области видимости связей
		/// </summary>
		public int OrderIndex
		{
			get { return _orderIndex; }
		}

		/// <summary>
		/// Алиас связи
		/// </summary>
		public string SIDAsName
		{
			get { return _sidAsName; }
		}

		/// <summary>
		/// Тип-источник связи
		/// </summary>
		public DocumentType Source
		{
			get { return _source; }
		}

		/// <summary>
		/// Тип-приемник связи
		/// </summary>
		public DocumentType Target
		{
			get { return Document.LoadType(_targetId); }
		}

		/// <summary>
		/// Версия записи связи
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
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.RELATION);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Заполнить свойства объекта из данных таблицы взаимосвязей типов документов
		/// </summary>
		/// <param name="source">Тип-источник связи</param>
		/// <param name="data">Запись таблицы связей (RELATION)</param>
		private void Initialize(DocumentType source, Tuple data)
		{
			// Получить характеристики связи
			_sid				= data.SID;
			_code				= data.GetString(13);
			// A null class column becomes -1, which falls into the target-type branch of Property.
			_classId			= (data.IsNull(6))	? -1 : data.GetInt32(6);
			_source				= source;
			_sidAsName			= data.GetString(11);
			_orderIndex			= (data.IsNull(12))	? -1 : data.GetInt32(12);
			_targetId			= data.GetString(8);
			_actionId			= data.GetString(9);
			_propertyId			= data.GetString(10);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));

			// Создать версионность записи
			_version = new VersionInfo(data);
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="source">Тип-источник связи</param>
		/// <param name="data">Запись таблицы взаимосвязей типов документов (RELATION)</param>
		internal Relation(DocumentType source, Tuple data)
		{
			// Заполнить свойства объекта из данных таблицы взаимосвязей типов документов
			this.Initialize(source, data);
		}

		/// <summary>
		/// Целочисленный идентификатор связи
		/// </summary>
		public decimal Id
		{
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название типа связи
		/// </summary>
		public string Name
		{
			// The name is built from the SID, since relation records carry no name of their own.
			get { return "Связь типов документов - " + _sid; }
		}
		/// <summary>
		/// Примечание к типу связи
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние типа связи
		/// </summary>
		public State DocState
		{
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип типа связи
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст типа связи
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект типа связи
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return _source; }
		}
		/// <summary>
		/// Дочерние объекты типа связи
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты типа связи
		/// </summary>
		public IDocumentInfo[] Related
		{
			// Null members are expected to be dropped by CreateNotNullArray, so a relation without
			// action or property lists only what exists.
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), Target, Property, Action); }
		}
		/// <summary>
		/// Признак подчиненной записи типа связи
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
				"{ id=" + _sid + "; class=" + _classId + "; source=" + Convert.ToString(_source) +
				"; target=" + Convert.ToString(Target) + " }"
			);
		}
	}
}
