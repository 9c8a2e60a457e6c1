/*
 * Tests the ORCA wrapper on datawindow libraries and the PerformanceTimer start and stop pair.
 * Each library test gets a fresh folder from ImportTests.Setup and a copy of the shipped
 * docman.pbl, with backups pointed at a subfolder. It then opens a session and library list, calls
 * SaveEntry or LoadEntry, and closes the session in finally, so a failed call does not leave the
 * session open. Library bytes read before the calls are compared afterwards to show what changed.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Aladdin.Services;
using Aladdin.Utils.Docman2;
using Xunit;

namespace Docman2.Tests
{
	/// <summary>
	/// Библиотеки datawindow через ORCA (заглушка orca.dll) и таймер PerformanceTimer (заглушка Kernel32).
	/// </summary>
	public class NativeTests
	{
		#region Helpers
		// Папка теста с копией поставляемой библиотеки docman.pbl; резервные копии - в её папке backup
		private static string PrepareLibraries()
		{
			// Setup also loads the shipped settings, whose BackupPath is overwritten below.
			string folder = ImportTests.Setup();

			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "docman.pbl"), Path.Combine(folder, "docman.pbl"));
			AppConfig.GetNode(@"DOCMAN\DATAWINDOW").Nodes.Value("BackupPath").Value = Path.Combine(folder, "backup");
			return folder;
		}

		// Открывает сессию и список библиотек, как DbDataProvider.Open, из папки программы
		// (рядом с ней лежит папка c:\aladdin\304\)
		private static void OpenSession(string libraryList)
		{
			// SetLibraryList depends on the current directory, as the failing-list test shows, so
			// it is set before the session opens.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			ORCA.OpenSession();
			ORCA.SetLibraryList(new StringBuilder(), libraryList);
		}
		#endregion

		[Fact]
		public void SaveEntryThenLoadEntryGivesTextAndCommentAndBacksUpLibraryOnce()
		{
			string folder = PrepareLibraries();
			string library = Path.Combine(folder, "docman.pbl");
			// Kept for a byte-for-byte comparison with the backup copy.
			byte[] original = File.ReadAllBytes(library);
			string text = "release 10;\r\ndatawindow(units=0 )\r\ntext(band=header text=\"Город\" )";
			string name = "docman.pbl";
			string loaded, comment;

			OpenSession(library);
			try
			{
				// Two saves of the same entry: the second text and comment replace the first, and
				// the library is backed up only once.
				ORCA.SaveEntry("docman.pbl", "d_cities_list", "release 10;\r\ndatawindow(units=1 )", "Черновик");
				ORCA.SaveEntry("docman.pbl", "d_cities_list", text, "Список городов");
				// name is passed by ref and afterwards holds the library where the entry was
				// found.
				ORCA.LoadEntry(ref name, "d_cities_list", out loaded, out comment);
			}
			finally { ORCA.CloseSession(); }

			Assert.Equal(text, loaded);
			Assert.Equal("Список городов", comment);
			Assert.Equal("docman.pbl", name);
			string copy = Assert.Single(Directory.GetFiles(Path.Combine(folder, "backup"), "*", SearchOption.AllDirectories));
			Assert.Equal("docman.pbl", Path.GetFileName(copy));
			Assert.Equal(original, File.ReadAllBytes(copy));
		}

		[Fact]
		public void LoadEntryFindsEntryInAnotherListedLibraryAndNamesIt()
		{
			string folder = PrepareLibraries();
			string empty = Path.Combine(folder, "empty.pbl");
			string name = "empty.pbl";
			string text, comment;

			// A zero-length file comes first in the list, so the entry must be found in the second
			// library.
			File.WriteAllBytes(empty, new byte[0]);
			OpenSession(empty + "," + Path.Combine(folder, "docman.pbl"));
			try
			{
				ORCA.LoadEntry(ref name, "d_regions_edit", out text, out comment);
				// An entry that exists in no listed library raises AladdinException.
				Assert.Throws<AladdinException>(() => { string other = "docman.pbl"; string t, c; ORCA.LoadEntry(ref other, "d_missing", out t, out c); });
			}
			finally { ORCA.CloseSession(); }

			Assert.Equal("docman.pbl", name);
			Assert.StartsWith("release", text);
			Assert.Contains("t_demo_regions", text);
			Assert.Equal("Карточка региона", comment);
		}

		[Fact]
		public void SaveEntryRefusesTextTheCompilerRejectsAndKeepsLibrary()
		{
			string folder = PrepareLibraries();
			string library = Path.Combine(folder, "docman.pbl");
			byte[] original = File.ReadAllBytes(library);
			AladdinException error;

			OpenSession(library);
			try
			{
				// Text without the release header is rejected when saved.
				error = Assert.Throws<AladdinException>(() => ORCA.SaveEntry("docman.pbl", "d_regions_edit", "datawindow(units=0 )", "Без заголовка"));
			}
			finally { ORCA.CloseSession(); }

			Assert.Contains("d_regions_edit", error.SourceMessage);
			// The library file is byte-for-byte the same after the refused save.
			Assert.Equal(original, File.ReadAllBytes(library));
		}

		[Fact]
		public void SetLibraryListFailsWithoutFixedLibraryFolder()
		{
			string folder = PrepareLibraries();

			// в рабочей папке нет папки c:\aladdin\304\
			Environment.CurrentDirectory = folder;
			ORCA.OpenSession();
			try
			{
				Assert.Throws<AladdinException>(() => ORCA.SetLibraryList(new StringBuilder(), Path.Combine(folder, "docman.pbl")));
			}
			finally
			{
				ORCA.CloseSession();
				// Restores the application folder as current directory for later tests in the same
				// process.
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		[Fact]
		public void PerformanceTimerMeasuresIntervalInSeconds()
		{
			PerformanceTimer.Start();
			Thread.Sleep(200);
			double seconds = PerformanceTimer.Stop();

			// The lower bound sits just under the 200 ms sleep; the upper bound is wide.
			Assert.InRange(seconds, 0.19, 5.0);
		}

		[Fact]
		public void PerformanceTimerRefusesSecondStartAndStopWithoutStart()
		{
			PerformanceTimer.Start();
			Assert.Throws<ApplicationException>(() => PerformanceTimer.Start());
			// Stop still ends the first interval after the refused second Start, so the Stop below
			// has no Start to match.
			PerformanceTimer.Stop();

			Assert.Throws<ApplicationException>(() => PerformanceTimer.Stop());
		}
	}
}
