using System;
using System.Data;

using Aladdin.Services;
using Aladdin.Services.Errors;
using Aladdin.Kernel.Interaction;

namespace Aladdin.Kernel.Reflection
{
	/// <summary> Описывает аргумент шаблона.
	/// </summary>
	/// <version> $Revision: 1.10 $
	/// </version>
	/// <link> UO09</link>
	/// \ingroup Kernel
	/// <summary> 
	/// Компонента работы с метаинформацией типов документов
	/// </summary> 
	public class PatternArgument: IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof;

		private string
			_sid,
			_name,
			_label,
			_remark,
			_defaultValue,
			_chooseTypeId,
			_chooseActionId,
			_chooseFieldName;

		private int _orderIndex;

		private Pattern _pattern;
		private DocumentType _chooseType;
		private Action _chooseAction;
		private bool _required;
		private VersionInfo _version;
		
		/// <summary> Идентификатор </summary>
		public string SID		{ get { return _sid; } }

		/// <summary> Шаблон, которому принадлежит аргумент. </summary>
		public Pattern Pattern	{ get { return _pattern; } }
		
		/// <summary> Порядковый номер аргумента. </summary>
		public int OrderIndex { get { return _orderIndex; } }

		/// <summary> Метка аргумента. </summary>
		public string Label	{ get { return _label; } }

		/// <summary> Генерируемый метод, определяющий выпадающий список
		/// для выбора первичного ключа объекта. </summary>
		public Action ActionChooseList { get { return _chooseAction; } }

		/// <summary> Поле форматной строки, из которого извлекается код. </summary>
		public string ChooseFieldName { get { return _chooseFieldName; } }
		
		/// <summary> Тип документа, задающий список для отбора первичного
		/// ключа объекта, например, набор связанных записей. </summary>
		public DocumentType ChooseType { get { return _chooseType; } }

		/// <summary> Значение аргумента по умолчанию, используемое при
		/// создании записи. </summary>
		public string DefaultValue { get { return _defaultValue; } }

		/// <summary> Автоматическое формирование шаблона метода. </summary>
		public bool IsRequired { get { return _required; } }

		/// <summary> Информация о верии типа документа. </summary>
		public VersionInfo Version { get { return _version; } }
		
		
		// Автоматически выполняемый при первичном обращении к
		// типу документа сценарий, загружающий ссылку на
		// родительский тип

		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument(
				"TYPES : ALD_SQL",
				"PATTERN_ARGS : ALD_SQL");
			// Метод списка выбора ищется среди методов типа выбора
			_chooseType = (_chooseTypeId == null) ? null : Document.LoadType(_chooseTypeId);
			_chooseAction = (_chooseActionId == null) ? null : _chooseType.Actions[_chooseActionId];
			m_typeof = Document.LoadType(sDoc);
		}
		
		private void Initialize(Pattern pattern, Tuple data)
		{
			_sid = data.SID;
			_pattern = pattern;
			// A NULL order index becomes -1 and a NULL required flag becomes false.
			_orderIndex = data.IsNull(PATTERNARG.ORDER_INDEX) ? -1 : data.GetInt32(PATTERNARG.ORDER_INDEX);
			_name = data.Name;
			_label = data.GetString(PATTERNARG.ARG_LABEL);
			_remark = data.Remark;
			_required = data.IsNull(PATTERNARG.ARG_REQ) ? false : data.GetBoolean(PATTERNARG.ARG_REQ);
			_defaultValue = data.GetString(PATTERNARG.DEFVAL);

			_chooseFieldName = data.GetString(PATTERNARG.TYPE_CHOOSE_FIELD_NAME);
			// ChooseType и ActionChooseList разрешаются по этим идентификаторам в отложенной
			// инициализации.
			_chooseTypeId = data.GetString(PATTERNARG.TYPE_CHOOSE_ID);
			_chooseActionId = data.GetString(PATTERNARG.ACTION_CHOOSE_ID);

			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
			_version = new VersionInfo(data);
		}

		internal PatternArgument(Pattern pattern, Tuple data)
		{
			Initialize(pattern, data);
		}

		#region IDocumentInfo Members

		public decimal Id
		{
			get { return decimal.Parse(_sid); }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Remark
		{
			get { return _remark; }
		}

		public State DocState
		{
			get { return m_typeof.States[0]; }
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
			// Родитель - шаблон, которому принадлежит аргумент.
			get { return _pattern; }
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
			get { return false; }
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		public override string ToString()
		{
			return "{ id=" + _sid + "; label=" + _label + "; name=" + _name + "; pattern=" + Convert.ToString(_pattern) + " }";
		}
	}
}
