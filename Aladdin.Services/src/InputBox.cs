using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно ввода строки
	public class InputBox
	{
		#region Данные состояния

		/// <summary>
		/// Строка, введенная в последний раз.
		/// </summary>
		public static string	Value { get { return g_dialog.Value; } }

		#endregion

		#region Методы управления окном

		/// <summary>
		/// Показывает окно с пустым полем ввода.
		/// </summary>
		/// <param name="caption">Заголовок окна.</param>
		/// <param name="prompt">Подсказка над полем ввода.</param>
		/// <returns>OK, если пользователь подтвердил ввод, Cancel в противном случае.</returns>
		public static DialogResult Show( string caption, string prompt)
		{
			// окно общее для всех вызовов, поле ввода очищается перед каждым показом
			g_dialog.Text = caption;
			g_dialog.Prompt = prompt;
			g_dialog.Value = string.Empty;

			return g_dialog.ShowDialog();
		}

		#endregion

		#region Окно ввода

		private static FInputBox g_dialog = new FInputBox();

		#endregion
	}
}
