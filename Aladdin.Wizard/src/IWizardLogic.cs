using System.Windows.Forms;

namespace Aladdin.Wizard
{
	/// <summary>
	/// Логика работы ассистента.
	/// </summary>
	public interface IWizardLogic
	{
		/// <summary>
		/// Получает заголовок ассистента.
		/// </summary>
		string Title { get; }
		
		/// <summary>
		/// Переход к следующей странице ассистента.
		/// </summary>
		IPageLogic Next();

		/// <summary>
		/// Переход к предыдущей странице ассистента.
		/// </summary>
		void Back();

		/// <summary>
		/// Запрос на отмену выполнения ассистента.
		/// </summary>
		bool Cancel();
	}
}
