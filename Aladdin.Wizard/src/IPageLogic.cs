using System;
using System.Windows.Forms;

namespace Aladdin.Wizard
{
	/// <summary>
	/// Логика отдельной страницы ассистента.
	/// </summary>
	public interface IPageLogic
	{
		/// <summary>
		/// Получает заголовок страницы ассистента.
		/// </summary>
		string Header { get; }
		
		/// <summary>
		/// Получает описание страницы ассистента.
		/// </summary>
		string Description { get; }
		
		/// <summary>
		/// Получает визуальное представление страницы ассистента.
		/// </summary>
		Control View { get; }
		
		/// <summary>
		/// Признак изменяемого размера страницы.
		/// </summary>
		bool Resizeable { get; }

		/// <summary>
		/// Признак возможности возврата к предыдущей странице ассистента.
		/// </summary>
		bool Back { get; }

		/// <summary>
		/// Признак возможности перехода к следующей странице ассистента.
		/// </summary>
		bool Next { get; }

		/// <summary>
		/// Признак возможности завершения работы с ассистентом.
		/// </summary>
		bool Done { get; }

		/// <summary>
		/// Признак возможности отмены работы с ассистентом.
		/// </summary>
		bool Cancel { get; }
		
		/// <summary>
		/// Наступает когда изменяется хоть одно из свойств страницы.
		/// </summary>
		event EventHandler Updated;

		/// <summary>
		/// Вызывается когда страница будет показана на экране.
		/// </summary>
		void OnShow();

		/// <summary>
		/// Вызывается, когда страница скрыта с экрана.
		/// </summary>
		/// <param name="commit">
		/// Признак фиксирования действий на странице.
		/// </param>
		void OnHide(bool commit);
	}
}
