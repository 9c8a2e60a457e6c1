namespace Docman2.Data
{
	using Aladdin.Services;

	/// <summary>
	/// Поведение при записи в БД/XML
	/// </summary>
	public enum WriterBehavior
	{
		/// <summary>
		/// обычная запись документа и не записывать каскадно дочерние документы
		/// </summary>
		None,
		/// <summary>
		/// при записи документа в БД, записать при этом его дочерние документы
		/// </summary>
		WriteChildren,
		/// <summary>
		/// добавить документ в список, простооо проверяем наличие в целевой БД, если документа в БД нет и WB = IdentifyOnly => документ записынается в lists.cs#lstMissingDocs 
		/// </summary>
		IdentifyOnly,
		/// <summary>
		/// документ не записывается в целевую БД, только учитывается его идентификатор: так
		/// при записи читается IdentifyOnly
		/// </summary>
		NotCommited = IdentifyOnly,
		/// <summary>
		/// тип ядра из xml дописывается к записываемым
		/// </summary>
		Append = 8
	}
}
