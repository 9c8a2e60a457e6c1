/*
 * Tests for the Docman2 wizard: one walks page navigation through the logic object after loading
 * the shipped settings, the other checks that the progress page allows Next only once its current
 * worker has finished.
 */
using System;
using System.IO;
using System.Threading;
using Aladdin.Services;
using Aladdin.Utils.Docman2.Pages;
using Aladdin.Wizard;
using Xunit;

// Настройки приложения общие для процесса, поэтому тесты идут по одному.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Docman2.Tests
{
	public class WizardTests
	{
		internal static void LoadShippedSettings()
		{
			// A fresh GUID file name gives each load its own copy, so the shipped docman2.xml
			// beside the test binaries is never loaded directly.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "docman2.xml"), path);
			AppConfig.Load(path);
		}

		[Fact]
		public void PagesFollowInWizardOrder()
		{
			LoadShippedSettings();
			Aladdin.Utils.Docman2.Docman2 logic = new Aladdin.Utils.Docman2.Docman2();
			FWizard wizard = new FWizard(logic);
			// The wizard's current page is private, so it is read by field name.
			object first = PackageTests.Field(wizard, "m_currentPage");

			Assert.IsType<PWelcome>(first);
			Assert.IsType<PDataSource>(logic.Next());
			Assert.IsType<PDataList>(logic.Next());
			// Two Back calls after this third Next still make the following Next return PDataList.
			Assert.IsType<PDataSource>(logic.Next());
			logic.Back();
			logic.Back();
			Assert.IsType<PDataList>(logic.Next());
			wizard.Dispose();
		}

		// Работа, которая заканчивается по знаку теста
		private class GatedWorker : AsyncWorker
		{
			internal readonly ManualResetEvent Gate = new ManualResetEvent(false);

			protected override void Execute()
			{
				// Blocking here keeps the worker running while the test asserts that Next is still
				// off.
				Gate.WaitOne();
				OnCompleted(EventArgs.Empty);
			}
		}

		[Fact]
		public void ProgressPageGoesOnOnlyWhenItsCurrentWorkerCompletes()
		{
			PProgress page = new PProgress("", "", null);

			// страница снова показана с новой работой после завершения прежней
			foreach(GatedWorker worker in new GatedWorker[] { new GatedWorker(), new GatedWorker() })
			{
				page.SetWorker(worker);
				page.OnShow();
				Assert.False(page.Next);
				worker.Gate.Set();
				// Waiting before reading Next keeps the assertion from racing the worker's
				// completion.
				worker.Wait();
				Assert.True(page.Next);
				page.OnHide(true);
			}
			page.Dispose();
		}
	}
}
