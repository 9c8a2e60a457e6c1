namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Объявление делегата для отложенной инициализации свойств объектов
	/// </summary>
	internal delegate void DefferedRequestDelegate();


	/// <summary>
	/// Интерфейс, который должны поддерживать все классы и структуры данных
	/// при добавлении сборки в Klient.
	/// </summary>
	public interface IDocumentInfo
	{
		/// <summary>
		/// Идентификатор документа
		/// </summary>
		decimal Id { get; }

		/// <summary>
		/// Название документа
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Описание документа
		/// </summary>
		string Remark { get; }

		/// <summary>
		/// Состояние документа
		/// </summary>
		State DocState { get; }

		/// <summary>
		/// Тип документа
		/// </summary>
		DocumentType TypeOf { get; }

		/// <summary>
		/// Текст документа
		/// </summary>
		string Text { get; }

		/// <summary>
		/// Родительский документ
		/// </summary>
		IDocumentInfo Parent { get; }

		/// <summary>
		/// Подчиненные документы
		/// </summary>
		IDocumentInfo[] Children { get; }

		/// <summary>
		/// Связанные документы
		/// </summary>
		IDocumentInfo[] Related { get; }

		/// <summary>
		/// Признак записи внутри документа (true - внутри, false - не внутри)
		/// </summary>
		bool Item { get; }
	}

}
