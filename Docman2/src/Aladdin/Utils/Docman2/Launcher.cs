namespace Aladdin.Utils.Docman2
{
	using System;
	using System.Threading;
	using System.Windows.Forms;

	using Aladdin.Services;
	using Aladdin.Wizard;

	/// <summary>
	/// Класс, содержащий точку входа для запуска приложения.
	/// </summary>
	public class Launcher
	{
		/// <summary>
		/// Точка входа. 
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			XmlRegistry registry = null;
			string cfgname = "docman2.xml";
			string[] keyval = null;
			bool edit = false;
			for(int i=0; i<args.Length; i++) 
			{
				// The split limit of 2 keeps any later colons in the value. For example
				// "/cfg:C:\a\b.xml" gives "/cfg" and "C:\a\b.xml".
				keyval = args[i].Split(new char[] {':'}, 2);
				// IsInterned returns null for text that was never interned, and null matches no
				// case, so unknown switches are skipped. Matching is case-sensitive.
				switch(string.IsInterned(keyval[0]))
				{
					// A bare "/cfg" with no value keeps the default file name.
					case "/cfg": if(keyval.Length > 1) cfgname = keyval[1]; break;
					case "/edit": edit = true; break;
				}
			}
			// Необработанные ошибки потока окон, и в редакторе тоже, показывает окно ошибки.
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			AladdinException.ApplicationName = Const.TXT_WIZARD_CAPTION;
			// Edit mode opens the configuration editor and returns. It never loads AppConfig or
			// starts the wizard.
			if(edit)
			{
				registry = new XmlRegistry(cfgname);
				registry.Edit(true);
				return;
			}
			// The configuration has to be loaded before the wizard is built, because the pages and
			// workers are created from it.
			try
			{
				AppConfig.Load(cfgname);
			}
			catch(AladdinException exc)
			{
				// Настройки не прочитаны, окон еще нет: причину показывает окно ошибки.
				exc.ShowDialog();
				return;
			}
			Docman2 logic = new Docman2();
			WizardFacade.Run(logic);
            // Settings are saved only after Run returns. If Run throws, they are not saved.
            AppConfig.Save();
		}

		/// <summary>
		/// Обработка необработанных ошибок в приложении.
		/// </summary>
		/// <param name="sender">Отправитель.</param>
		/// <param name="e">Параметры ошибки.</param>
		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			AladdinException exception = null;
            try
			{
				// The exception is thrown and caught straight away only so the error dialog of
				// AladdinException shows it, with the original exception as the inner one.
				exception = new AladdinException(Const.ERR_UNHANDLED_EXCEPTION, e.Exception);
				throw exception;
			}
			catch(AladdinException exc)
			{
				exc.ShowDialog();
			}
		}
	}
}
