using System;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о продукте
	/// </summary>
	public class Product : IDisposable, IDocumentInfo
	{
		// Внутренние данные
		private DocumentType m_typeof = null;

		// Параметры продукта
		private string _sid;
		private string _code;
		private string _name;
		private bool _actual;

		/// <summary>
		/// Уникальный идентификатор продукта в текстовом формате
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Признак актуального состояния продукта
		/// </summary>
		public bool IsActual
		{
			get { return _actual; }
		}

		/// <summary>
		/// Строковое кодовое слово продукта
		/// </summary>
		public string Code
		{
			get { return _code; }
		}

		/// <summary>
		/// Инициализация объекта в фоновом режиме
		/// </summary>
		private void DefferedInitialize()
		{
			// The type description is resolved only when the deferred request runs; until then
			// m_typeof is null and DocState and TypeOf cannot be used.
			string guid = Document.FindSystemDocument(TypeCodes.TYPE, TypeCodes.PRODUCT);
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
			// Columns 6 and 8 are read without a null check, so the product record is expected to
			// always carry a code and an actual flag.
			_code = data.GetString(6);
			_name = data.Name;
			_actual = data.GetBoolean(8);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferedInitialize));
		}

		/// <summary>
		/// Конструктор для внутреннего использования
		/// </summary>
		/// <param name="data">Запись таблицы ALADDIN_PRODUCT.Данные</param>
		internal Product(Tuple data)
		{
			// Заполнить свойства объекта
			this.Initialize(data);
		}

		/// <summary>
		/// Целочисленный идентификатор продукта
		/// </summary>
		public decimal Id
		{
			// SID must hold a decimal number; a non-numeric or null SID makes Id throw on every
			// read.
			get { return decimal.Parse(_sid); }
		}
		/// <summary>
		/// Название продукта
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
		/// <summary>
		/// Примечание к продукту
		/// </summary>
		public string Remark
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Текущее состояние продукта
		/// </summary>
		public State DocState
		{
			// DocState is always the first state of the product type, so every product reports the
			// same state.
			get { return m_typeof.States[0]; }
		}
		/// <summary>
		/// Тип продукта
		/// </summary>
		public DocumentType TypeOf
		{
			get { return m_typeof; }
		}
		/// <summary>
		/// Текст продукта
		/// </summary>
		public string Text
		{
			get { return string.Empty; }
		}
		/// <summary>
		/// Родительский объект продукта
		/// </summary>
		public IDocumentInfo Parent
		{
			get { return null; }
		}
		/// <summary>
		/// Дочерние объекты продукта
		/// </summary>
		public IDocumentInfo[] Children
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Связанные объекты продукта
		/// </summary>
		public IDocumentInfo[] Related
		{
			get { return new IDocumentInfo[0]; }
		}
		/// <summary>
		/// Признак подчиненной записи продукта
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
				"{ id=" + _sid + "; name=" + _name + "; actual=" + _actual.ToString() + " }"
			);
		}
	}
}
