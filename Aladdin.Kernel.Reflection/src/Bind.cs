using System;
using System.Data;

using Aladdin.Services;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Класс описания связи методов.
	/// </summary>
	public class Bind: IDisposable, IDocumentInfo
	{
		private DocumentType m_typeof;
		private string _sid;
		// Действие, в котором содержится связь
		private Action _source;

		// Идентификатор целевого метода
		private string _targetId;
		// Класс связи методов данных
		private int _classId;
		// Порядковый номер связи в действии
		private int _orderIndex;
		
		// Код действия
		private string _sidAsName;
		// Код данных в методе данных
		private string _code;
		// Идентификатор системы типов целевого метода
		private string _targetTypeId;
		private VersionInfo				_version;

		/// <summary>
		/// Уникальный идентификатор связи методов.
		/// </summary>
		public string SID { get { return _sid; } }
		/// <summary>
		/// Порядковый номер связи в действии.
		/// </summary>
		public int OrderIndex { get { return _orderIndex; } }
		/// <summary>
		/// Код данных в методе данных.
		/// </summary>
		public string Code { get { return _code; } }
		/// <summary>
		/// Класс связи методов данных.
		/// </summary>
		public int ClassID { get { return _classId; } }
		/// <summary>
		/// Код действия.
		/// </summary>
		public string SidAsName { get { return _sidAsName; } }
		/// <summary>
		/// Источник данных.
		/// </summary>
		public Action Source { get { return _source; } }
		/// <summary>
		/// Целевой метод.
		/// </summary>
		public Action Target { get { return TargetType.Actions[_targetId]; } }
		/// <summary>
		/// Система типов, описывающая целевые данные.
		/// </summary>
		public DocumentType TargetType { get { return Document.LoadType(_targetTypeId); } }
		/// <summary>
		/// Версия действия.
		/// </summary>
		public VersionInfo Version { get { return _version; } }

		/// <summary>
		/// Only the describing type is deferred; the target action is looked up on each call to
		/// Target.
		/// </summary>
		private void DefferedInitialize()
		{
			string sDoc = Document.FindSystemDocument("TYPES : ALD_SQL", "BINDS : ALD_SQL");

			m_typeof = Document.LoadType(sDoc);
		}

		private void Initialize(Action action, Tuple data)
		{
			_sid       = data.SID;
				
			_source    = action;

			// Missing class id and order index become -1.
			_classId   = data.IsNull(8) ? -1 : data.GetInt32(8);
			_orderIndex= data.IsNull(9) ? -1 : data.GetInt32(9);
			
			_sidAsName = data.GetString(10);
			_code      = data.GetString(11);

			// The target may belong to another document type, so its type id is kept and loaded on
			// demand by TargetType.
			_targetTypeId = data.GetString(12);

			// Only the target action id is kept; Target resolves it in the target type on each
			// call.
			_targetId  = data.GetString(7);
			
			// Queued after the fields are set; TypeOf and DocState stay null until it runs.
			Document.DefferRequest(new DefferedRequestDelegate(DefferedInitialize));

			_version   = new VersionInfo(data);
		}
		
		internal Bind(Action action, Tuple data)
		{
			Initialize(action, data);
		}
		
		#region IDocumentInfo Members
		/// <summary>
		/// Уникальный учетный номер связи в действии.
		/// </summary>
		public decimal Id { get { return decimal.Parse(_sid); } }

		/// <summary>
		/// Наименование документа.
		/// </summary>
		public string Name { get { return "Связь методов - " + _code; } }
		
		/// <summary>
		/// Краткая информация о документе.
		/// </summary>
		public string Remark { get { return string.Empty; } }

		/// <summary>
		/// Первоначальный стадия документа.
		/// </summary>
		public State DocState { get { return m_typeof.States[0]; } }
		
		/// <summary>
		/// Ссылка на описание системы типов, которая использована при создании документа.
		/// </summary>
		public DocumentType TypeOf { get { return m_typeof; } }
		
		/// <summary>
		/// Текст документа.
		/// </summary>
		public string Text { get { return string.Empty; } }

		/// <summary>
		/// Ссылка на владелец документа.
		/// </summary>
		public IDocumentInfo Parent { get { return _source; } }

		/// <summary>
		/// Коллекция объектов документов, которые принадлежат текущему документу.
		/// </summary>
		public IDocumentInfo[] Children { get { return new IDocumentInfo[0]; } }

		/// <summary>
		/// Коллекция объектов, на которые имеется ссылка из документа.
		/// </summary>
		public IDocumentInfo[] Related { get { return (IDocumentInfo[])Foo.CreateNotNullArray(typeof(IDocumentInfo), Target); } }

		/// <summary>
		/// Указывает, является ли данный документ частью другого документа.
		/// </summary>
		public bool Item { get { return false; } }
		#endregion
		
		/// <summary>
		/// Освобождает неуправляемые ресурсы, занятые объектом.
		/// </summary>
		public void Dispose()
		{
		}
		
		/// <summary>
		/// Строковое представление объекта.
		/// </summary>
		/// <returns>Строковое представление объекта.</returns>
		public override string ToString()
		{
			// Target loads the target type on each call, so ToString performs that lookup too.
			return "{ id=" + _sid + "; source=" + Convert.ToString(_source) + "; target=" + Convert.ToString(Target) + " }";
		}
	}
}
