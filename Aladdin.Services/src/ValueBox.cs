using System.Collections.Specialized;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно ввода имени и значения параметра
	public class ValueBox
	{
		#region Данные состояния

		/// <summary>
		/// Имя параметра, введенное в последний раз.
		/// </summary>
		public static string	ValueName { get { return g_dialog.ValueName; } }
		/// <summary>
		/// Значение параметра, введенное в последний раз.
		/// </summary>
		public static string	Value { get { return g_dialog.Value; } }

		#endregion

		#region Методы управления окном

		/// <summary>
		/// Показывает окно с заданными именем и значением параметра.
		/// </summary>
		/// <param name="caption">Заголовок окна.</param>
		/// <param name="valueName">Начальное имя параметра.</param>
		/// <param name="possibleNames">Имена, предлагаемые в списке.</param>
		/// <param name="value">Начальное значение параметра.</param>
		/// <returns>OK, если пользователь подтвердил ввод, Cancel в противном случае.</returns>
		public static DialogResult Show(
			string				caption,
			string				valueName,
			StringCollection	possibleNames,
			string				value
		)
		{
			// окно общее для всех вызовов, поля заполняются перед каждым показом
			g_dialog.Text = caption;
			g_dialog.SetPossibleNames( possibleNames);
			g_dialog.ValueName = valueName;
			g_dialog.Value = value;

			return g_dialog.ShowDialog();
		}

		#endregion

		#region Окно ввода

		private static FValueBox g_dialog = new FValueBox();

		#endregion
	}
}
