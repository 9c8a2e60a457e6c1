// Заместитель (stand-in) Блокнота Windows - программы notepad.exe.
// Используется потому, что Блокнота здесь нет: программа на странице результатов (PResultView)
// открывает им список записанных типов (types.txt) и журнал сообщений (docman.log):
//   Process.Start(new ProcessStartInfo("notepad.exe", <файл>))
// Собирается в notepad.exe рядом с Docman2.exe; Mono запускает управляемый .exe из рабочей папки
// сам (через mono). Показывает текст файла, имя которого передано первым аргументом, только для
// чтения; без аргумента - пустое окно, для отсутствующего файла - сообщение об ошибке.

using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Stubs.Notepad
{
	/// <summary>
	/// Окно просмотра текстового файла.
	/// </summary>
	internal class FNotepad : Form
	{
		private TextBox tbText;

		public FNotepad(string fileName)
		{
			tbText = new TextBox();
			tbText.Multiline = true;
			tbText.ReadOnly = true;
			tbText.WordWrap = false;
			tbText.ScrollBars = ScrollBars.Both;
			tbText.Dock = DockStyle.Fill;
			tbText.Font = new Font(FontFamily.GenericMonospace, 9.75F);
			Controls.Add(tbText);
			ClientSize = new Size(600, 400);

			if (fileName == null)
			{
				Text = "Безымянный - Блокнот";
			}
			else
			{
				Text = Path.GetFileName(fileName) + " - Блокнот";
				// как Блокнот: текст с меткой порядка байт читается в её кодировке, без метки - в UTF-8
				tbText.Text = File.ReadAllText(fileName, Encoding.UTF8);
				tbText.Select(0, 0);
			}
		}

		[STAThread]
		private static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			try
			{
				Application.Run(new FNotepad(args.Length > 0 ? args[0] : null));
				return 0;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Блокнот", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}
		}
	}
}
