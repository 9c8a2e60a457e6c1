using System;
using System.Data;

using Aladdin.Services;
using Aladdin.Services.Errors;
using Aladdin.Kernel.Interaction;

namespace Aladdin.Kernel.Reflection
{
	/// <summary> Описывает шаблон.
	/// </summary>
	/// <version> $Revision: 1.21 $
	/// </version>
	/// <link> UO09</link>
	/// \ingroup Kernel
	/// <summary> 
	/// Компонента работы с метаинформацией типов документов
	/// </summary> 
	public sealed class Pattern: IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof = null;
		private string
			_sid,
			_text = null,
			_name,
			_remark,
			_productId;

		private int _classId;

		private Product _product;
		private VersionInfo _version;
		private PatternArgumentCollection _arguments;
	
		/// <summary> Идентификатор </summary>
		public string SID		{ get { return _sid; } }

		/// <summary> Продукт. </summary>
		public Product Product	{ get { return _product; } }

		/// <summary> Аргументы шаблона. </summary>
		public PatternArgumentCollection Arguments { get { return _arguments; } }

		/// <summary> Класс объекта метода. </summary>
		public int Class { get { return _classId; } }

		/// <summary> Информация о верии </summary>
		public VersionInfo Version { get { return _version; } }

		// Автоматически выполняемый при первичном обращении к
		// типу документа сценарий, загружающий ссылку на
		// родительский тип, а также список продуктов.

		private void DefferedInitlialize()
		{
			string sDoc = Document.FindSystemDocument(
				"TYPES : ALD_SQL", // тип документа
				"PATTERN : ALD_SQL"); // код
			// Product and segment text are resolved in the deferred step, so Text returns null and
			// Product stays null until the request runs.
			_product = Document.Products[_productId];
			_text = Segments.Load(_sid);
			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(Tuple data)
		{
			_sid = data.SID;
			_name = data.Name;
			_classId = data.IsNull(PATTERN.PAT_CLASS_ID) ? -1 : data.GetInt32(PATTERN.PAT_CLASS_ID);
			_remark = data.Remark;
			_productId = data.GetString(PATTERN.PRODUCT_ID);

			// Registered before the arguments are built, so each argument's own deferred request
			// is queued after this one.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitlialize));

			// Unlike DocumentType, the arguments take the tuple without a shared cursor.
			_arguments = new PatternArgumentCollection(this, data);
			_version = new VersionInfo(data);
		}

		internal Pattern(Tuple data)
		{
			Initialize(data);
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
			get { return _text; }
		}

		public IDocumentInfo Parent
		{
			get { return null; }
		}

		public IDocumentInfo[] Children
		{
			get
			{
				// Returns a copy, so callers that change the array do not alter the collection.
				IDocumentInfo[] items = new IDocumentInfo[_arguments.Count];
				_arguments.CopyTo(items);
				return items;
			}
		}

		public IDocumentInfo[] Related
		{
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
