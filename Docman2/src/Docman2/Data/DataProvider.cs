using System.Collections.Specialized;

using Aladdin.Services;
using Aladdin.Kernel;
using Aladdin.Kernel.Reflection;
using Aladdin.Wizard;
using Aladdin.Utils.Docman2;

namespace Docman2.Data
{
	/// <summary>
	/// Представляет базовый обработчик данных
	/// </summary>
	internal abstract class DataProvider
	{
		/// <summary>
		/// Идентификатор
		/// </summary>
		public abstract string Id { get; }
		/// <summary>
		/// Название
		/// </summary>
		public abstract string DisplayName { get; }
		/// <summary>
		/// Доступен
		/// </summary>
		public abstract bool Opened { get; }
		/// <summary>
		/// Открывает обработчик
		/// </summary>
		public abstract void Open();
		/// <summary>
		/// Закрывает обработчик
		/// </summary>
		public abstract void Close();
		/// <summary>
		/// Проверяет наличие подчиненных
		/// </summary>
		public abstract bool HasChildren( DataNode parent );
		/// <summary>
		/// Возвращает подчиненные
		/// </summary>
		public abstract DataNode[] GetChildren( DataNode parent );
		/// <summary>
		/// Возвращает связанные документы
		/// </summary>
		public abstract DataNode[] GetRequirements( DataNode record );
		/// <summary>
		/// Возвращает документы заданных типов
		/// </summary>
		public abstract DataNode[] GetKernel( ProgressState state, StringCollection types );
		/// <summary>
		/// Устанавливает параметры записи
		/// </summary>
		public abstract void BeginWrite( ProgressState state, DataNode[] kernel );
		/// <summary>
		/// Добавляет запись
		/// </summary>
		public abstract void Append( DataNode record, DataNode[] required );
		/// <summary>
		/// Завершает запись
		/// </summary>
		public abstract void EndWrite( bool commit );
	}
}
