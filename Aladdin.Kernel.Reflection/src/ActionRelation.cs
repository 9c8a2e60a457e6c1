using System;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс описания связи по действию.
	/// </summary>
	public class ActionRelation: IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof;
		// Уникальный идентификатор связи
		private string _sid;
		private string _relationId;
		
		// Описание связи
		private Relation _relation;
		// Действие, к которому относится связь
		private Action _action;
		// Условие SQL-выборки для связи
		private string _whereSyntax;
		
		// Описания свойств, используемых в выборке
		private ActionRelationPropertyCollection m_actionRelationProperties;
		private VersionInfo				_version;

		/// <summary>
		/// Уникальный идентификатор связи по действию.
		/// </summary>
		public string SID { get { return _sid; } }

		/// <summary>
		/// Описание связи.
		/// </summary>
		public Relation Relation { get { return _relation; } }

		/// <summary>
		/// Действие, связанное описанием.
		/// </summary>
		public Action Action { get { return _action; } }

		/// <summary>
		/// SQL-условия связи.
		/// </summary>
		public string WhereSyntax { get { return _whereSyntax; } }

		/// <summary>
		/// Версия связи.
		/// </summary>
		public VersionInfo Version { get { return _version; } }

		/// <summary>
		/// Resolves the relation through the document type of the owning action, which Action sets
		/// before it creates this object.
		/// </summary>
		private void DefferedInitialize()
		{
			// The system type describing action relations; TypeOf and DocState depend on it.
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "ACTION2RELATION : ALD_SQL");
			
			// The relation id is read in Initialize; an unknown id is handled by the Relations
			// indexer.
			_relation = _action.Type.Relations[_relationId];
			
			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(Action action, Tuple data)
		{
			// The property collection starts reading at position 0.
			int index = 0;

			_sid            = data.SID;
			_action         = action;
			
			_whereSyntax    = data.GetString(8);
			_relationId     = data.GetString(6);

			// The relation queues its deferred step before it creates its properties, so if
			// requests run in queue order Relation is set when theirs run.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));

			m_actionRelationProperties = new ActionRelationPropertyCollection(this, data, ref index);
			_version               = new VersionInfo(data);
		}
		
		internal ActionRelation(Action action, Tuple data)
		{
			Initialize(action, data);
		}
		
		#region IDocumentInfo Members
		/// <summary>
		/// Первичный идентификатор связи по действию.
		/// </summary>
		public decimal Id { get { return decimal.Parse(_sid); } }
		/// <summary>
		/// Наименование связи по действию.
		/// </summary>
		public string Name { get { return "Связь в методе - " + _sid; } }

		/// <summary>
		/// Не используется.
		/// </summary>
		public string Remark { get { return string.Empty; } }
		/// <summary>
		/// Начальное состояние документа.
		/// </summary>
		public State DocState { get { return m_typeof.States[0]; } }
		/// <summary>
		/// Система типов, описывающая связь.
		/// </summary>
		public DocumentType TypeOf { get { return m_typeof; } }
		/// <summary>
		/// Не используется.
		/// </summary>
		public string Text { get { return string.Empty; } }
		/// <summary>
		/// Документ, описывающий действие.
		/// </summary>
		public IDocumentInfo Parent { get { return _action; } }
		/// <summary>
		/// Подчиненные документы.
		/// </summary>
		public IDocumentInfo[] Children
		{
			get
			{
				// A fresh array is built on every call, so callers cannot change the inner
				// collection through it.
				IDocumentInfo[] items = new IDocumentInfo[m_actionRelationProperties.Count];

				m_actionRelationProperties.CopyTo(items);

				return items;
			}
		}
		/// <summary>
		/// Связанные документы.
		/// </summary>
		public IDocumentInfo[] Related { get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), _relation); } }
		/// <summary>
		/// Указывает, является ли описание связи обязательным свойством документа.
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
			// Convert.ToString gives an empty string for a null action or relation.
			return "{ id=" + _sid + "; action=" + Convert.ToString(_action) + "; relation=" + Convert.ToString(_relation) + " }";
		}
	}
}
