/*
 * Tests both the export path and the wizard's page flow. The first test marks records as the list
 * page would and passes them to ImportTests.Transfer with an XmlDataProvider as target. It then
 * reopens the written package, both as a data source and as an XmlRegistry, to check the
 * documents, their children, kernel type descriptions, related records and types.txt. The other
 * tests drive the page logic directly: a restart from the results page must rebuild the wizard's
 * state, and PDataSource must raise Updated when its Next changes.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Aladdin.Services;
using Aladdin.Utils.Docman2.Pages;
using Aladdin.Wizard;
using Docman2.Data;
using Docman2.Workers;
using Xunit;

namespace Docman2.Tests
{
	/// <summary>
	/// Выгрузка из БД в xml-пакет рабочим потоком мастера и страница результатов.
	/// </summary>
	public class ExportTests
	{
		[Fact]
		public void DataWriterExportsTickedRecordsTheirChildrenAndKernelTypes()
		{
			// Setup returns the temporary folder, and the package is written there.
			string package = Path.Combine(ImportTests.Setup(), "regions.xml");
			DbDataProvider source = null;
			DataNode[] regions = null;
			ArrayList selected = new ArrayList();

			try
			{
				// как после страницы списка: МО отмечена с подчинёнными ("\*"), НСО - одна
				source = new DbDataProvider("source", "REGIONS : DEMO");
				source.Open();
				regions = source.GetChildren(null);
				// Only MSK is marked to write its children. NSK is passed on its own.
				PackageTests.Find(regions, "MSK").Processing = WriterBehavior.WriteChildren;
				selected.Add(PackageTests.Find(regions, "MSK"));
				selected.Add(PackageTests.Find(regions, "NSK"));

				// The file is deleted first, so the later check proves that this export wrote it.
				File.Delete(Path.Combine(Application.StartupPath, "types.txt"));
				// как страница прогресса: поток с состоянием, конец - событием
				ImportTests.Transfer(source, new XmlDataProvider(package, true), selected);
			}
			finally { ImportTests.CloseConnection(); }

			// пакет читается программой как источник
			XmlDataProvider read = new XmlDataProvider(package, false);
			read.Open();
			DataNode[] documents = read.GetChildren(null);
			Assert.Equal(new string[] { "MSK", "NSK" }, PackageTests.Codes(documents));
			Assert.Equal(new string[] { "MSK : BLG", "MSK : PDL" }, PackageTests.Codes(read.GetChildren(documents[0])));
			// NSK was not marked for children, so it comes back with none.
			Assert.Empty(read.GetChildren(documents[1]));
			Assert.Equal("Подольск", PackageTests.Find(read.GetChildren(documents[0]), "MSK : PDL").DisplayName);

			XmlRegistry registry = new XmlRegistry(package);
			// The KERNEL section stores each written type's property descriptions, such as the
			// field name and field type.
			Assert.Equal("region_code", registry.Nodes[@"KERNEL\TYPES : ALD_SQL\REGIONS : DEMO\PROPS : ALD_SQL\REGIONS : DEMO : REGION_CODE"].GetString("FIELD_NAME"));
			Assert.Equal("int", registry.Nodes[@"KERNEL\TYPES : ALD_SQL\CITIES : DEMO\PROPS : ALD_SQL\CITIES : DEMO : POPULATION"].GetString("FIELD_TYPE"));
			// города ссылаются на свой регион, записанный среди связанных
			Assert.Equal("10014", registry.Nodes[@"RELATED\REGIONS : DEMO\MSK"].GetString("id"));
			Assert.Equal(@"XmlConfig\RELATED\REGIONS : DEMO\MSK",
				registry.Nodes[@"DOCUMENTS\REGIONS : DEMO\MSK\CITIES : DEMO\MSK : BLG"].GetString("^REGION_ID"));
			// список записанных типов - рядом с программой, для кнопки страницы результатов
			Assert.Contains("Регионы (REGIONS : DEMO)", File.ReadAllText(Path.Combine(Application.StartupPath, "types.txt")));
		}

		[Fact]
		public void ResultsPageRestartGoesBackToAFreshWelcomePage()
		{
			WizardTests.LoadShippedSettings();
			Aladdin.Utils.Docman2.Docman2 logic = new Aladdin.Utils.Docman2.Docman2();
			IPageLogic welcome = logic.Next();
			IPageLogic page = welcome;

			// задача, источник и приёмник - по умолчанию, как их оставляют страницы выбора
			for(int step = 1; step <= 5; step++)
			{
				// Only the welcome and source pages are shown and hidden, which stores their
				// default task, source and target. After five Next calls the results page is
				// reached.
				if(page is PWelcome || page is PDataSource)
				{
					page.OnShow();
					page.OnHide(true);
				}
				page = logic.Next();
			}
			Assert.IsType<PResultView>(page);
			Hashtable oldData = (Hashtable)PackageTests.Field(logic, "m_wizardData");
			Assert.NotNull(oldData["DATA_TARGET"]);

			((CheckBox)PackageTests.Field(page, "cbRestart")).Checked = true;
			page.OnShow();
			page.OnHide(true);
			// With restart checked, Next returns a new welcome page and a new wizard data table.
			// In that table the source and target are cleared, the restart flag is absent, and the
			// task is back to DOCTYPE_IMPORT.
			IPageLogic restarted = logic.Next();

			Assert.IsType<PWelcome>(restarted);
			Assert.NotSame(welcome, restarted);
			Hashtable data = (Hashtable)PackageTests.Field(logic, "m_wizardData");
			Assert.NotSame(oldData, data);
			Assert.False(data.Contains("RESTART_AFTER_FINISHED"));
			Assert.Null(data["DATA_SOURCE"]);
			Assert.Null(data["DATA_TARGET"]);
			Assert.Equal("DOCTYPE_IMPORT", data["CURRENT_TASK_ID"]);
			Assert.IsType<PDataSource>(logic.Next());
		}

		[Fact]
		public void ChoosingAFileTargetAsksTheWizardToCheckNextAgain()
		{
			WizardTests.LoadShippedSettings();
			PDataSource page = new PDataSource(new Hashtable(), "DATA_TARGET");
			int updates = 0;

			page.Updated += delegate { updates++; };
			page.OnShow();
			Assert.True(page.Next);
			// The counter is reset after OnShow, so only the switch to a package target is
			// counted. Without a chosen file that switch makes Next false.
			updates = 0;

			// без выбранного файла дальше идти нельзя, и мастер должен об этом узнать
			((RadioButton)PackageTests.Field(page, "rbSourceIsPackage")).Checked = true;
			Assert.False(page.Next);
			Assert.True(updates > 0);
		}
	}
}
