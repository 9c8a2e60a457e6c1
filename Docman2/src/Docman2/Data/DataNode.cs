using System;

namespace Docman2.Data
{
	/// <summary>
	/// Представляет базовый узел форматированных данных
	/// </summary>
	internal abstract class DataNode
	{
		/// <summary>
		/// Внешние данные документа
		/// </summary>
		public class ExternalData
		{
			/// <summary>
			/// Привязанный к документу текст
			/// </summary>
			public string ActionText;
			/// <summary>
			/// Библиотека ОТЧЕТА
			/// </summary>
			public string dwLibrary;
			/// <summary>
			/// Имя ОТЧЕТА
			/// </summary>
			public string dwName;
			/// <summary>
			/// Комментарий ОТЧЕТА
			/// </summary>
			public string dwComment;
			/// <summary>
			/// Синтаксис ОТЧЕТА
			/// </summary>
			public string dwText;

			/// <summary>
			/// Создает экземпляр для дополнительных данных
			/// </summary>
			public ExternalData( string actionText, string dwLibrary,
				string dwName, string dwComment, string dwText )
			{
				// Fields are stored as given; null and empty values are kept unchanged.
				this.ActionText = actionText;
				this.dwLibrary = dwLibrary;
				this.dwName = dwName;
				this.dwComment = dwComment;
				this.dwText = dwText;
			}
		}

		/// <summary>
		/// Название документа
		/// </summary>
		public abstract string DisplayName { get; }
		/// <summary>
		/// Наименование документа (только для оговоренных типов)
		/// </summary>
		public abstract string Name { get; }
		/// <summary>
		/// Состояние документа (только для оговоренных типов)
		/// </summary>
		public abstract string State { get; }
		/// <summary>
		/// Примечание к документу (только для оговоренных типов)
		/// </summary>
		public abstract string Remark { get; }
		/// <summary>
		/// Признак записи оглавления (только для оговоренных типов)
		/// </summary>
		public abstract bool IsItem { get; }
		/// <summary>
		/// Идентификатор
		/// </summary>
		public abstract string Id { get; }
		/// <summary>
		/// Код
		/// </summary>
		public abstract string Code { get; }
		/// <summary>
		/// Родитель
		/// </summary>
		public abstract DataNode Parent { get; }
		/// <summary>
		/// Код типа
		/// </summary>
		public abstract string Type { get; }
		/// <summary>
		/// Имя типа
		/// </summary>
		public abstract string TypeName { get; }
		/// <summary>
		/// Обработка данных
		/// </summary>
		public abstract WriterBehavior Processing { get; set; }
		/// <summary>
		/// Значения
		/// </summary>
		public abstract ValueData[] Values { get; }
		/// <summary>
		/// Дополнительные данные для записи
		/// </summary>
		public abstract DataNode.ExternalData Tag { get; }
	}
}
