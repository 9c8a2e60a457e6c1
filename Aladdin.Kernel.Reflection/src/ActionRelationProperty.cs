using System;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс описания свойства по связи действия.
	/// </summary>
	public class ActionRelationProperty : IDisposable, IDocumentInfo
	{
		private DocumentType   m_typeof;
		// Связь действия, к которой относится свойство
		private ActionRelation m_actionRelation;
		// SID связанного свойства
		private string         m_propertyId;
		// Связанное свойство
		private Property       m_property;
		// Имя алиаса
		private string         m_fieldAlias;
		// Порядок следования в механизме всех свойств механизма
		private int            m_orderIndex;
		// Уникальный идентификатор
		private string         m_sid;



		/// <summary>
		/// Уникальный идентификатор.
		/// </summary>
		public string SID { get { return m_sid; } }
		/// <summary>
		/// Связь действия, к которой относится свойство.
		/// </summary>
		public ActionRelation ActionRelation { get { return m_actionRelation; } }
		/// <summary>
		/// Связанное свойство.
		/// </summary>
		public Property Property { get { return m_property; } }
		/// <summary>
		/// Имя алиаса.
		/// </summary>
		public string FieldAlias { get { return m_fieldAlias; } }
		/// <summary>
		/// Порядок свойств механизма.
		/// </summary>
		public int OrderIndex { get { return m_orderIndex; } }

		/// <summary>
		/// Needs Relation of the owning action relation to be resolved first, since the property is
		/// found in the properties of the relation target.
		/// </summary>
		private void DefferedInitialize()
		{
			// The system type describing relation properties; TypeOf and DocState depend on it.
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "ACTION2RELATION2PROPS : ALD_SQL");
			
			m_property	 = m_actionRelation.Relation.Target.Properties[m_propertyId];

			m_typeof	 = Document.LoadType(sDoc);
		}

		private void Initialize(ActionRelation actionRelation, Tuple data)
		{
			// The SID is read from column 0 directly, not through data.SID.
			m_sid            = data.GetString(0);
			m_actionRelation = actionRelation;

			m_fieldAlias = data.GetString(8);
			// A missing order index becomes -1.
			m_orderIndex = data.IsNull(9) ? -1 : data.GetInt32(9);
			
			m_propertyId = data.GetString(7);

			// Queued after the property id and owner are stored, because the deferred step reads
			// both.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));
		}
		
        /// <summary>
        /// Создает новый экземпляр класса ActionRelationProperty на основе документа.
        /// </summary>
        /// <param name="actionRelation">Экземпляр класса, описывающий связь действия.</param>
        /// <param name="data">Результирующий набор полей из документа.</param>
        public ActionRelationProperty(ActionRelation actionRelation, Tuple data)
		{
			Initialize(actionRelation, data);
		}

		#region IDocumentInfo Members
        /// <summary>
        /// Уникальный учетный номер.
        /// </summary>
		public decimal Id { get { return decimal.Parse(m_sid); } }
        /// <summary>
        /// Наименование.
        /// </summary>
		public string Name { get { return "Поле по связи - " + m_sid; } }
        /// <summary>
        /// Краткая информация о документе.
        /// </summary>
		public string Remark { get { return string.Empty; } }
        /// <summary>
        /// Первоначальный стадия документа.
        /// </summary>        
		public State DocState { get { return m_typeof.States[0]; } }
        /// <summary>
        /// Ссылка на тип документа.
        /// </summary>
		public DocumentType TypeOf { get { return m_typeof; } }
        /// <summary>
        /// Текст документа.
        /// </summary>     
		public string Text { get { return string.Empty; } }
        /// <summary>
        /// Ссылка на владельца документа.
        /// </summary>
		public IDocumentInfo Parent { get { return m_actionRelation; } }
        /// <summary>
        /// Дочерние документы.
        /// </summary>
		public IDocumentInfo[] Children { get { return new IDocumentInfo[0]; } }
        /// <summary>
        /// Связанные документы.
        /// </summary>
		public IDocumentInfo[] Related { get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), m_property); } }
        /// <summary>
        /// Обязательный документ.
        /// </summary>
		public bool Item { get { return false; } }
		#endregion

		#region IDisposable Members
        /// <summary>
        /// Освобождает неуправляемые ресурсы, занятые объектом.
        /// </summary>
		public void Dispose()
		{
		}
		#endregion
		
        /// <summary>
        /// Строковое представление объекта.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
		public override string ToString()
		{
			// Convert.ToString gives an empty string while the property is still unresolved.
			return "{ id=" + m_sid + "; actionrel=" + Convert.ToString(m_actionRelation) + "; prop=" + Convert.ToString(m_property) + " }";
		}
	}
}
