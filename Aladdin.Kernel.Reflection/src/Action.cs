using System;
using System.Collections;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс, представляющий описание
	/// цепочки методов документа.
	/// <para>
	/// Ralmetra : Ядро : Административный класс описания методов.
	/// </para>
	/// </summary>
	public class Action: IDisposable, IDocumentInfo
	{
		// Высота элемента управления в пикселах
		private int						_height;
		private string					_sid, _code, _name;
		// Имя процедуры действия
		// Состояние, в которое переходит документ после запуска метода
		private string					_procedure, _targetStateId;
		// Класс действия
		private int						_classId;
		private string					_visualActionId, _filterActionId;
		// Имя userobject для визуального представления
		private string					_userObject;
		// Ширина элемента управления в пикселах
		private int						_width;
		// Имя DataWindow действия
		private string					_dataWindow;
		// Тип документа
		// Координата X документа в визуальном представлении
		// Координата Y документа в визуальном представлении
		private DocumentType			_type;
		private int						_x, _y;
		// Коллекция связей методов
		// Если истина, то метод - вкладка; иначе - окно
		private BindCollection						_binds;
		private bool						_isTab;
		// Библиотека Userobject, DataWindow
		private string					_dwLib;
		private ActionRelationCollection			_actionRelations;
		// Бизнес-документ, являющийся прототипом
		private string					_basePatternId;
		private FilterArgumentCollection 			_filterArguments;
		// Был ли создан метод пользователем
		private bool					_userDefined;
		// Указывает, включен ли метод в меню действий
		private bool					_isVisible;
		private VersionInfo				_version;

		#region Приватные поля
		private Action	_visualAction, _filterAction;
		private State	_targetState;
		private Pattern	_basePattern;

		private DocumentType            m_typeof;
		private CalculatedPropertyCollection _calculatedProperties;

		private string					m_methodText;
		#endregion

		/// <summary>
		/// Уникальный идентификатор действия.
		/// </summary>
		public string SID { get { return _sid; } }
		/// <summary>
		/// Тип документа.
		/// </summary>
		public DocumentType Type { get { return _type; } }
		/// <summary>
		/// Текст кода действия.
		/// </summary>
		public string Code { get { return _code; } }
		/// <summary>
		/// Идентификатор класса действия.
		/// </summary>
		public int ClassID { get { return _classId; } }
		/// <summary>
		/// Представление действия в DataWindow.
		/// </summary>
		public string DatawindowName { get { return _dataWindow; } }
		/// <summary>
		/// Действие - источник выборки.
		/// </summary>
		public Action FilterAction { get { return _filterAction; } }
		/// <summary>
		/// Высота действия в окне документа.
		/// </summary>
		public int Height { get { return _height; } }
		/// <summary>
		/// Указывает, отображено ли действие в меню.
		/// </summary>
		public bool MenuVisible { get { return _isVisible; } }
		/// <summary>
		/// Признак загрузки действия во вкладку.
		/// </summary>
		public bool IsTab { get { return _isTab; } }
		/// <summary>
		/// Имя библиотеки DataWindow.
		/// </summary>
		public string Library { get { return _dwLib; } }
		/// <summary>
		/// Первоначальное состояние документа.
		/// </summary>
		public Pattern BasePattern { get { return _basePattern; } }
		/// <summary>
		/// Имя хранимой процедуры действия.
		/// </summary>
		public string ProcedureName { get { return _procedure; } }
		/// <summary>
		/// Конечное состояние документа.
		/// </summary>
		public State TargetState { get { return _targetState; } }
		/// <summary>
		/// Имя UserObject.
		/// </summary>
		public string UserobjectName { get { return _userObject; } }
		/// <summary>
		/// Указывает, пользовательское или системное действие.
		/// </summary>
		public bool IsUserDefined { get { return _userDefined; } }
		/// <summary>
		/// Действие визуального представления.
		/// </summary>
		public Action VisualAction { get { return _visualAction; } }
		/// <summary>
		/// Ширина действия в окне документа.
		/// </summary>
		public int Width { get { return _width; } }
		/// <summary>
		/// Координата X действия в окне документа.
		/// </summary>
		public int X { get { return _x; } }
		/// <summary>
		/// Координата Y действия в окне документа.
		/// </summary>
		public int Y { get { return _y; } }

		/// <summary>
		/// Коллекция всех связей метода запущенного действия.
		/// </summary>
		public BindCollection Binds { get { return _binds; } }
		/// <summary>
		/// Коллекция всех связей по действию.
		/// </summary>
		public ActionRelationCollection ActionRelations { get { return _actionRelations; } }
		/// <summary>
		/// Коллекция всех полей фильтра.
		/// </summary>
		public FilterArgumentCollection FilterArguments { get { return _filterArguments; } }
		/// <summary>
		/// Массив свойств построчного механизма действия.
		/// </summary>
		public CalculatedPropertyCollection CalculatedProperties { get { return _calculatedProperties; } }
		/// <summary>
		/// Версия действия.
		/// </summary>
		public VersionInfo Version { get { return _version; } }

		/// <summary>
		/// Runs later, once Document processes the request queued in Initialize, so states, actions
		/// and patterns of the type can be looked up by id even if they were loaded after this
		/// action. Until then TargetState, BasePattern, VisualAction, FilterAction, Text, TypeOf
		/// and DocState stay unset.
		/// </summary>
		private void DefferedInitialize()
		{
			// The system type that describes actions is found by its type and document codes;
			// TypeOf and DocState depend on it.
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "ACTIONS : ALD_SQL");

			// A null id means no reference: the lookup is skipped, the field stays null and
			// Related leaves it out.
			_targetState  = _targetStateId == null ? null : _type.States[_targetStateId];
			_basePattern  = _basePatternId == null ? null : Document.Patterns[_basePatternId];
			// Visual and filter actions are looked up in the same document type as this action.
			_visualAction = _visualActionId == null ? null : _type.Actions[_visualActionId];
			_filterAction = _filterActionId == null ? null : _type.Actions[_filterActionId];
			
			// The method text is loaded by the action SID.
			m_methodText = Segments.Load(_sid);

			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(DocumentType type, Tuple data)
		{
			// One counter is passed by reference to every collection in turn, so keep the order of
			// the collection constructors below unchanged.
			int index = 0;

			_sid                   = data.SID;
			_code                  = data.GetString(7);
			_name                  = data.Name;

			// A missing class id becomes -1.
			_classId               = data.IsNull(9)  ? -1 : data.GetInt32(9);
			_userObject            = data.GetString(12);
			_dataWindow            = data.GetString(13);
			_procedure             = data.GetString(14);

			// Null flags read as false.
			_userDefined           = !data.IsNull(17) && data.GetBoolean(17);
			_isVisible             = !data.IsNull(18) && data.GetBoolean(18);

			// Missing position and size default to 0.
			_x                     = data.IsNull(19) ? 0 : data.GetInt32(19);
			_y                     = data.IsNull(20) ? 0 : data.GetInt32(20);
			_width                 = data.IsNull(21) ? 0 : data.GetInt32(21);
			_height                = data.IsNull(22) ? 0 : data.GetInt32(22);
			_isTab                 = !data.IsNull(23) && data.GetBoolean(23);
			_dwLib                 = data.GetString(24);

			_type                  = type;
			// Only ids are kept here; the objects are resolved in DefferedInitialize, since they
			// may not be loaded yet.
			_targetStateId         = data.GetString(15);
			_basePatternId         = data.GetString(16);
			_visualActionId        = data.GetString(10);
			_filterActionId        = data.GetString(11);

			// Queued after the ids and the type are stored, because the deferred step reads them.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));

			// The child collections receive this action, whose Type is already set, so their own
			// deferred steps can resolve through it.
			_actionRelations       = new ActionRelationCollection	(this, data, ref index);
			_binds                 = new BindCollection				(this, data, ref index);
			_calculatedProperties  = new CalculatedPropertyCollection	(this, data, ref index);
			_filterArguments       = new FilterArgumentCollection	(this, data, ref index);

			_version               = new VersionInfo(data);
		}
		
		internal Action(DocumentType type, Tuple data)
		{
			Initialize(type, data);
		}
		
		/// <summary>
		/// Указывает, доступен ли метод для запуска в данном состоянии документа.
		/// </summary>
		/// <returns>Истина, если метод доступен для запуска; иначе - ложь.</returns>
		public bool IsAvailable(State state)
		{
			// Availability comes from the state-to-action table of the document type.
			return _type.StateActions.IsAvailable(state, this);
		}
		
		/// <summary>
		/// Массив статусов, в которых доступно действие.
		/// </summary>
		/// <returns>Массив статусов или null, если статусов нет.</returns>
		public State[] GetStatesAvailable()
		{
			// Returns null rather than an empty array when the action has no states.
			StateAction[] stateActions;
			State[]       states = null;
			ArrayList     available = null;

			stateActions = _type.StateActions[this];
			
			if(stateActions != null)
			{
				// The result keeps the order of the StateAction entries.
				available = new ArrayList(stateActions.Length);

				for(int i = 0; i < stateActions.Length; i++)
				{
					// Записи с запретом (Available false) в список не попадают
					if(stateActions[i].Available)
						available.Add(stateActions[i].State);
				}
				states = (State[])available.ToArray(typeof(State));
			}

			return states;
		}

		#region IDocumentInfo Members

		/// <summary>
		/// Уникальный учетный номер действия.
		/// </summary>
		public decimal Id { get { return decimal.Parse(_sid); } }
		/// <summary>
		/// Наименование действия.
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// Краткая информация о действии.
		/// </summary>
		public string Remark { get { return string.Empty; } }
		/// <summary>
		/// Первоначальный стадия документа.
		/// </summary>
		public State DocState { get { return m_typeof.States[0]; } }
		/// <summary>
		/// Система типов, описывающая действие.
		/// </summary>
		public DocumentType TypeOf { get { return m_typeof; } }
		/// <summary>
		/// Текст диалога действия.
		/// </summary>
		public string Text { get { return m_methodText; } }
		/// <summary>
		/// Бизнес-документ.
		/// </summary>
		public IDocumentInfo Parent { get { return _type; } }
		/// <summary>
		/// Подчиненные документы.
		/// </summary>
		public IDocumentInfo[] Children { get { return (IDocumentInfo[])Foo.MergeArrays(typeof(IDocumentInfo), _calculatedProperties, _actionRelations, _filterArguments); } }
		/// <summary>
		/// Связанные документы.
		/// </summary>
		public IDocumentInfo[] Related { get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), _basePattern, _filterAction, _targetState, _visualAction); } }
		/// <summary>
		/// Указывает, является ли действие необязательным свойством документа.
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
		public override string ToString()
		{
			// Convert.ToString returns an empty string for a null type, so this works before the
			// type is set.
			return "{ id=" + _sid + "; name=" + _name + "; proc=" + _procedure + "; type=" + Convert.ToString(_type) + " }";
		}
	}
}
