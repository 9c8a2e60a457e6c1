using System;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о названии состояния
	/// </summary>
	public class StateName : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Атрибуты объекта
		private string _sid;
		private string _name;

		/// <summary>
		/// Уникальный идентификатор записи об именовании состояния документа в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			// m_typeof is null until this deferred step has run.
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.STATE_NAME);
			m_typeof = Document.LoadType(guid);
		}

		/// <summary>
		/// Присвоить переменным объекта поля таблицы STATENAMES_ALLOWANCE
		/// </summary>
		/// <param name="data">Tuple-представление записи</param>
		private void Initialize(Tuple data)
		{
			// Заполнить св-ва объекта
			_sid	= data.SID;
			_name	= data.Name;

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="data">Tuple-представление записи</param>
		public StateName(Tuple data)
		{
			// Заполнить св-ва объекта
			this.Initialize(data);
		}

		/// <summary>
		/// Целочисленный идентификатор записи статуса
		/// </summary>
		public decimal Id
		{
			// SID must parse as a decimal, otherwise Id throws.
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название записи статуса
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Примечание к записи статуса
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние записи статуса
		/// </summary>
		public State DocState
		{
			// DocState is read from the type description each time and fails before deferred
			// initialization.
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип записи статуса
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст записи статуса
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект записи статуса
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return null; }
		}
		/// <summary>
		/// Дочерние объекты записи статуса
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты записи статуса
		/// </summary>
		public IDocumentInfo[] Related
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Признак подчиненной записи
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
