using System;
using System.Data;

using Aladdin.Services;
using Aladdin.Services.Errors;
using Aladdin.Kernel.Interaction;

namespace Aladdin.Kernel.Reflection
{
	/// <summary> Описывает метод курсора документа.
	/// </summary>
	/// <version> $Revision: 1.6 $
	/// </version>
	/// <link> UO09</link>
	/// \ingroup Kernel
	/// <summary> 
	/// Компонента работы с метаинформацией типов документов
	/// </summary> 
	public class FilterArgument: IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof;

		private string
			_sid,
			_filterCode,
			_fieldCode,
			_fieldType,
			_propertyId,
			_formula,
			_formulaEnd,
			_name;

		private int
			_filterType,
			_length,
			_precision,
			_scale,
			_initOrder;

		private Action _action;
		private Property _property;
		private VersionInfo _version;
		
		/// <summary> Идентификатор </summary>
		public string SID		{ get { return _sid; } }

		/// <summary> Метод, которому принадлежат аргументы. </summary>
		public Action Action	{ get { return _action; } }
		
		/// <summary> Код типа параметра. </summary>
		public int FilterType	{ get { return _filterType; } }

		/// <summary> Поле документа, определяющее значение
		/// параметра. </summary>
		public Property Property { get { return _property; } }

		/// <summary> Наименование поля, в которое будет занесено
		/// значение аргумента фильтра. </summary>
		public string FieldCode { get { return _fieldCode; } }

		/// <summary> Тип поля, в которое будет занесено
		/// значение аргумента. Числовые буфера всегда
		/// передаются по ссылке, за исключением случая,
		/// когда аргумент является обязательным. В этом
		/// случае буфер передаётся по значению, и значение
		/// замещается переданным хранимой процедурой.
		/// </summary>
		public string FieldType { get { return _fieldType; } }

		/// <summary> Длина выходного буфера. </summary>
		public int Length { get { return _length; } }

		/// <summary> Точность числового выходного буфера. </summary>
		public int Precision { get { return _precision; } }

		/// <summary> Масштаб числового выходного буфера. </summary>
		public int Scale { get { return _scale; } }

		/// <summary> Порядок инициализации аргумента. </summary>
		public int InitializationOrder { get { return _initOrder; } }

		/// <summary> Синтаксический шаблон аргумента. </summary>
		public string Formula { get { return _formula; } }

		/// <summary> Дополнение шаблона. </summary>
		public string FormulaEnd { get { return _formulaEnd; } }

		/// <summary> Код аргумента, который используется для доступа к значению параметра. </summary>
		public string FilterCode { get { return _filterCode; } }

		/// <summary> Информация о верии </summary>
		public VersionInfo Version { get { return _version; } }
		
		// Автоматически выполняемый при первичном обращении к
		// типу документа сценарий, загружающий ссылку на
		// родительский тип

		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument(
				"TYPES : ALD_SQL", "FILTER2ACTION : ALD_SQL");
			// The property is looked up by id on the owning method's type; a NULL property id
			// leaves Property null instead of failing. This needs the type's properties to be
			// built before the request runs.
			_property = (_propertyId == null) ? null : _action.Type.Properties[_propertyId];
			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(Action action, Tuple data)
		{
			_sid = data.SID;
			_action = action;
			_name = data.Name;
			// In every nullable integer column here, NULL is read as -1, so -1 means unset rather
			// than zero length, precision or order.
			_filterType = data.IsNull(FILTER2ACTION.FILTER_TYPE) ? -1 : data.GetInt32(FILTER2ACTION.FILTER_TYPE);
			_fieldCode = data.GetString(FILTER2ACTION.FIELD_CODE);
			_fieldType = data.GetString(FILTER2ACTION.FIELD_TYPE);
			_length = data.IsNull(FILTER2ACTION.KLEN) ? -1 : data.GetInt32(FILTER2ACTION.KLEN);
			_precision = data.IsNull(FILTER2ACTION.KPREC) ? -1 : data.GetInt32(FILTER2ACTION.KPREC);
			_scale = data.IsNull(FILTER2ACTION.KSCALE) ? -1 : data.GetInt32(FILTER2ACTION.KSCALE);
			_initOrder = data.IsNull(FILTER2ACTION.INITORDER) ? -1 : data.GetInt32(FILTER2ACTION.INITORDER);
			_formula = data.GetString(FILTER2ACTION.FORMULA);
			_formulaEnd = data.GetString(FILTER2ACTION.FORMULA_END);
			_filterCode = data.GetString(FILTER2ACTION.FILTER_CODE);
			_propertyId = data.GetString(FILTER2ACTION.PROP_SELECT_ID);

			// Property and TypeOf stay null until the deferred request runs.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
			_version = new VersionInfo(data);
		}

		internal FilterArgument(Action action, Tuple data)
		{
			Initialize(action, data);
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
			get { return String.Empty; }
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
			// Родитель - метод, которому принадлежит аргумент.
			get { return _action; }
		}

		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[] {}; }
		}

		public IDocumentInfo[] Related
		{
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), _property); }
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
			return "{ id=" + _sid + "; name=" + _name + "; action=" + Convert.ToString(_action) + " }";
		}
	}
}
