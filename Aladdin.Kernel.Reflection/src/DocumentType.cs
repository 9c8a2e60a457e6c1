using System;
using System.Data;
using System.Collections;

using Aladdin.Services;
using Aladdin.Services.Errors;

namespace Aladdin.Kernel.Reflection
{
	/// <summary> Описывает тип документа.
	/// </summary>
	/// <version> $Revision: 1.22 $
	/// </version>
	/// <link> UO09</link>
	/// \ingroup Kernel
	/// <summary> 
	/// Компонента работы с метаинформацией типов документов
	/// </summary> 
	public sealed class DocumentType: IDisposable, IDocumentInfo
	{
		/// <summary>
		/// Set only by DefferedInitialize; until the deferred request runs it is null, and DocState
		/// and TypeOf fail or return null.
		/// </summary>
		private DocumentType m_typeof;

		private string 
			_sid,
			_productId,
			_remarkFormula,
			_defaultRemark,
			_nameFormula,
			_defaultName = null,
			_code,
			_name;

		private int _classId;

		private Product _product;
		private VersionInfo _version;

		private PropertyCollection
			_properties = null;
		private ActionCollection
			_actions = null;
		private StateCollection
			_states = null;
		private State
			_defaultState = null;
		private RelationCollection
			_relations = null;
		private AliasesCollection
			m_aliases = null;
		private StateActionCollection
			_stateActions = null;
		private StatePropertyCollection
			_stateProperties = null;
		
		/// <summary> Идентификатор </summary>
		public string SID		{ get { return _sid; } }

		/// <summary> Класс по умолчанию для документов, созданных
		/// по администрируемому типу. Если программа Мастер не предусматривает
		/// средств задания класса объекта типа в более явном виде, класс по
		/// умолчанию автоматически сопоставляется генерируемому в процессе
		/// работы документу.</summary>
		public int ClassID { get { return _classId; } }

		/// <summary> Продукт, базой которого для хранения типа служит
		/// родительский документ. </summary>
		public Product Product { get { return _product; } }

		/// <summary> Формула, генерирующая примечание (по умолчанию пустая строка),
		/// назначаемое создаваемому типом документу. </summary>
		public string RemarkFormula { get { return _remarkFormula; } }

		/// <summary> Примечание по умолчанию документов, созданных по типу
		/// (в случае отсутствия формулы или в случае, если результат
		/// вычисления формулы не определён). </summary>
		public string DefaultRemark { get { return _defaultRemark; } }

		/// <summary> Формула генерирующая наименование (по умолчанию пустая строка),
		/// назначаемое создаваемому типом документу. </summary>
		public string NameFormula { get { return _nameFormula; } }

		/// <summary> Наименование по умолчанию документов, созданных по типу
		/// (в случае отсутствия формулы, или в случае, если результат
		/// вычисления формулы не определён). </summary>
		public string DefaultName { get { return _defaultName; } }

		/// <summary> Код, по которому субтипы расширений сопоставляются
		/// базовым типам документов. </summary>
		public string Code { get { return _code; } }

		/// <summary> Поля курсора. </summary>
		public PropertyCollection Properties { get { return _properties; } }

		/// <summary> Методы курсора. </summary>
		public ActionCollection Actions { get { return _actions; } }

		/// <summary> Состояния курсора. </summary>
		public StateCollection States { get { return _states; } }

		/// <summary> Состояние курсора по умолчанию. </summary>
		public State DefaulState { get { return _defaultState; } }

		/// <summary> Связи курсова с другими объектами. </summary>
		public RelationCollection Relations { get { return _relations; } }

		/// <summary> Синонимы типа документа. </summary>
		public AliasesCollection Aliases { get { return m_aliases; } }

		/// <summary> Методы, допускаемые в состояниях курсора. </summary>
		public StateActionCollection StateActions { get { return _stateActions; } }

		/// <summary> Поля курсора, допускаемые в состояниях. </summary>
		public StatePropertyCollection StateProperties { get { return _stateProperties; } }

		/// <summary> Информация о верии типа документа. </summary>
		public VersionInfo Version { get { return _version; } }

		// Автоматически выполняемый при первичном обращении к
		// типу документа сценарий, загружающий ссылку на
		// родительский тип, а также список продуктов.

		private void DefferedInitialize()
		{
			// The same string is given as both the type and the code, so the system document
			// describing types is its own type.
			string sDoc = Document.FindSystemDocument(
				"TYPES : ALD_SQL", // тип документа
				"TYPES : ALD_SQL"); // код
			m_typeof = Document.LoadType(sDoc);
			// Products is read here, in the deferred step, rather than in Initialize, since the
			// product list may not be loaded yet while the type is still being built.
			_product = Document.Products[_productId];
		}
		
		

		private void Initialize(Tuple data)
		{
			// Every collection below reads from the same tuple and moves this shared cursor
			// forward, so their construction order must follow the order the data was laid out;
			// reordering them shifts each reader onto another collection's rows.
			int index = 0;
			_sid = data.SID;
			_name = data.Name;
			_code = data.GetString(TYPES.CODE);
			_nameFormula = data.GetString(TYPES.NAME_QUERY);
			// A NULL class id becomes -1, so -1 means no default class.
			_classId = data.IsNull(TYPES.CLASS_ID) ? -1 : data.GetInt32(TYPES.CLASS_ID);
			_remarkFormula = data[TYPES.REMARK_QUERY].ToString();
			_productId = data.GetString(TYPES.PRODUCT_ID);

			// Registered before the collections are built; m_typeof and _product stay null until
			// the request is processed.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));

			_properties = new PropertyCollection(this, data, ref index); 
			_states = new StateCollection(this, data, ref index); 
			_actions = new ActionCollection(this, data, ref index); 
			_relations = new RelationCollection(this, data, ref index); 
			m_aliases = new AliasesCollection(this, data, ref index); 
			_stateProperties = new StatePropertyCollection(this,data,ref index); 
			_stateActions = new StateActionCollection(this, data, ref index); 
			_version = new VersionInfo(data);

			// These are always empty after loading; DefaultName's field initializer is overwritten
			// here.
			_defaultName = String.Empty;
			_defaultRemark = String.Empty;

			// The first loaded state is the default; with no states the default stays null.
			if (_states.Count > 0)
				_defaultState = _states[0];
		}

		internal DocumentType(Tuple data)
		{
			Initialize(data);
		}

		#region IDocumentInfo Members

		public decimal Id
		{
			// Throws when the SID is not a decimal string.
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
			// Uses the first state of the meta type, so it throws when that type has no states or
			// has not been loaded yet.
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
			get { return null; }
		}

		public IDocumentInfo[] Children
		{
			get
			{
				// Collections are merged in this fixed order regardless of the order in which they
				// were loaded.
				return (IDocumentInfo[])Foo.MergeArrays(typeof(IDocumentInfo), 
					new ICollection[] {_actions, _properties, _relations, _stateActions, _stateProperties, _states, m_aliases});
			}
		}

		public IDocumentInfo[] Related
		{
			// Returns an empty array while the product is still unresolved.
			get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), _product); }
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
			return "{ id=" + _sid + "; name=" + _name + "; product=" + Convert.ToString(_product) + " }";
		}
	}
}
