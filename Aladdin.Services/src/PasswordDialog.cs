/*
 * Static wrapper over a single FPassword form that is created once and reused. Entered values
 * therefore persist between calls.
 */
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно запроса пароля
	public class PasswordDialog
	{
		// данные состояния
		public static string	UserID { get { return g_dialog.UserID; } set { g_dialog.UserID = value; } }
		public static string	Password { get { return g_dialog.Password; } set { g_dialog.Password = value; } }

		///////////////////////////////////////////////////////////////////////
		// методы управления окном
		public static void ShowDialog()
		{
			// Blocks until OK, the only button, closes the form. The entered values stay readable
			// through UserID and Password.
			g_dialog.ShowDialog();
		}

		///////////////////////////////////////////////////////////////////////
		// диалог запроса пароля
		private static FPassword g_dialog = new FPassword();
	}
}
