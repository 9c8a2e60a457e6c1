using System;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о локальной/удаленной площадке
	/// </summary>
	public class Site : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Параметры площадки
		private string _sid;
		private string _name;
		private bool _local;

		/// <summary>
		/// Уникальный идентификатор площадки в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Признак локальной площадки
		/// </summary>
		public bool IsLocal
		{
			get { return _local; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			// Until this deferred step runs, m_typeof is null and DocState and TypeOf cannot be
			// used.
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.SITE);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Заполнить свойства объекта
		/// </summary>
		/// <param name="data">Текущая запись</param>
		private void Initialize(Tuple data)
		{
			// Получить свойства объекта
			_sid = data.SID;
			_name = data.Name;
			// A null local flag is treated as remote.
			_local = !data.IsNull(7) && data.GetBoolean(7);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="data">Запись таблицы площадок</param>
		internal Site(Tuple data)
		{
			// Заполнить свойства объекта
			this.Initialize(data);
		}

		/// <summary>
		/// Целочисленный идентификатор вида
		/// </summary>
		public decimal Id
		{
			// SID must parse as a decimal, otherwise Id throws.
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название вида
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Примечание к виду
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние вида
		/// </summary>
		public State DocState
		{
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип вида
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст вида
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект вида
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return null; }
		}
		/// <summary>
		/// Дочерние объекты вида
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты вида
		/// </summary>
		public IDocumentInfo[] Related
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Признак подчиненной записи вида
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
				"{ id=" + _sid + "; name=" + _name + " }"
			);
		}
	}
}
