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
	/// Перенос из xml-пакета в xml-пакет и выбор записей на странице списка.
	/// Исходный пакет у каждого теста свой: регионы с городами, выгруженные из базы source.
	/// </summary>
	public class PackageTests
	{
		#region Helpers
		private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		// Закрытое поле объекта; для типа (owner - Type) - его статическое поле
		internal static object Field(object owner, string name)
		{
			Type type = owner as Type ?? owner.GetType();
			return type.GetField(name, ANY).GetValue(owner is Type ? null : owner);
		}

		internal static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, ANY).Invoke(owner, args);
		}

		internal static DataNode Find(DataNode[] records, string code)
		{
			return Array.Find(records, delegate(DataNode record) { return record.Code == code; });
		}

		internal static string[] Codes(DataNode[] records)
		{
			return Array.ConvertAll(records, delegate(DataNode record) { return record.Code; });
		}

		// Пункт страницы списка с записью code
		private static ListViewItem Item(ListView list, string code)
		{
			foreach(ListViewItem item in list.Items)
				if(item.Tag is DataNode && ((DataNode)item.Tag).Code == code)
					return item;
			return null;
		}

		// Двойной щелчок по пункту, как его передаёт Mono: нажатия - в область пунктов списка
		private static void DoubleClick(ListView list, ListViewItem item)
		{
			Control items = (Control)typeof(ListView).GetField("item_control", ANY).GetValue(list);
			IntPtr point = (IntPtr)(((item.Bounds.Y + 2) << 16) | (item.Bounds.X + 40));

			foreach(int message in new int[] { 0x0201, 0x0202, 0x0203, 0x0202 })
				Call(items, "WndProc", Message.Create(items.Handle, message, (IntPtr)(message == 0x0202 ? 0 : 1), point));
		}

		private static string[] Selected(PDataList page)
		{
			return (string[])((ArrayList)Field(page, "m_selected")).ToArray(typeof(string));
		}

		// Отмеченные записи источника: каждая - с подчинёнными (отметка "\*")
		private static ArrayList Select(DataProvider source, params string[] codes)
		{
			ArrayList records = new ArrayList();
			DataNode[] roots = null;

			source.Open();
			roots = source.GetChildren(null);
			foreach(string code in codes)
			{
				Find(roots, code).Processing = WriterBehavior.WriteChildren;
				records.Add(Find(roots, code));
			}
			return records;
		}

		// Все регионы исходной базы с городами - в новый пакет во временной папке
		private static string Package()
		{
			try
			{
				return ImportTests.Export(ImportTests.Setup());
			}
			finally { ImportTests.CloseConnection(); }
		}
		#endregion

		[Fact]
		public void CopyAndMergeBetweenPackages()
		{
			string package = Package();
			string copy = Path.Combine(Path.GetDirectoryName(package), "copy.xml");
			string merged = Path.Combine(Path.GetDirectoryName(package), "merged.xml");

			// копия двух регионов в новый пакет
			XmlDataProvider original = new XmlDataProvider(package, false);
			ImportTests.Transfer(original, new XmlDataProvider(copy, true), Select(original, "MSK", "SPB"));
			XmlDataProvider read = new XmlDataProvider(copy, false);
			DataNode[] regions = read.GetChildren(null);
			Assert.Equal(new string[] { "MSK", "SPB" }, Codes(regions));
			Assert.Equal(new string[] { "MSK : BLG", "MSK : PDL" }, Codes(read.GetChildren(regions[0])));
			Assert.Equal("Города", read.GetChildren(regions[1])[0].TypeName);

			// в новом источнике МО - с другим именем и без Подольска, и НСО
			File.WriteAllText(package, File.ReadAllText(package).Replace("Московская область</v:REGION_NAME>", "Подмосковье</v:REGION_NAME>"));
			XmlRegistry source = new XmlRegistry(package);
			source.Nodes[@"DOCUMENTS\REGIONS : DEMO\MSK\CITIES : DEMO"].Nodes.Remove("MSK : PDL");
			source.Save(merged);

			// слияние с копией (ответ "Нет" - дополнить): МО заменена, ЛО сохранена, НСО добавлена
			XmlDataProvider from = new XmlDataProvider(merged, false);
			ImportTests.Transfer(from, new XmlDataProvider(copy, false), Select(from, "MSK", "NSK"));
			read = new XmlDataProvider(copy, false);
			regions = read.GetChildren(null);
			Assert.Equal(new string[] { "MSK", "NSK", "SPB" }, Codes(regions));
			Assert.Equal("Подмосковье", Array.Find(regions[0].Values, delegate(ValueData v) { return v.Property == "REGION_NAME"; }).Value);
			Assert.Equal(new string[] { "MSK : BLG" }, Codes(read.GetChildren(regions[0])));
			Assert.Equal(new string[] { "NSK : BRD", "NSK : ISK" }, Codes(read.GetChildren(regions[1])));
			Assert.Equal(new string[] { "SPB : GTN" }, Codes(read.GetChildren(regions[2])));
			// ссылки добавленных городов ведут на записанные связанные регионы
			XmlRegistry result = new XmlRegistry(copy);
			Assert.Equal(@"XmlConfig\RELATED\REGIONS : DEMO\NSK",
				result.Nodes[@"DOCUMENTS\REGIONS : DEMO\NSK\CITIES : DEMO\NSK : ISK"].GetString("^REGION_ID"));
			Assert.NotNull(result.Nodes[@"KERNEL\TYPES : ALD_SQL\CITIES : DEMO\PROPS : ALD_SQL\CITIES : DEMO : POPULATION"]);
		}

		[Fact]
		public void DataListCollectsTickedPathsWithAllBelowUnopenedRecords()
		{
			string package = Package();
			Hashtable wizardData = new Hashtable();
			wizardData["DATA_SOURCE"] = new XmlDataProvider(package, false);
			wizardData["CURRENT_TASK_ID"] = @"DOCMAN\TASKS\REGIONS_IMPORT";
			PDataList page = new PDataList(wizardData);
			ListView list = (ListView)Field(page, "lvData");
			DataNode[] roots = null;

			page.OnShow();
			roots = (DataNode[])Field(page, "m_rootDocuments");
			Assert.False(page.Next);

			// МО отмечена не раскрытой - со всем, что под ней
			list.Items[0].Checked = true;
			Assert.Equal("MSK", ((DataNode)list.Items[0].Tag).Code);
			Assert.True(page.Next);
			// в НСО открыта папка городов, отмечен Бердск; у города подчинённых нет
			Call(page, "ListFolders", Find(roots, "NSK"));
			Assert.False(((XmlDataProvider)wizardData["DATA_SOURCE"]).HasChildren(((DataNode[])((Hashtable)Field(page, "m_treeData"))[Find(roots, "NSK")])[0]));
			Call(page, "ListDocuments", Find(roots, "NSK"), "CITIES : DEMO");
			Assert.Equal("..", list.Items[0].Text);
			list.Items[1].Checked = true;
			Assert.Equal(new string[] { @"MSK\*", @"NSK\CITIES : DEMO\NSK : BRD\*" }, ((ArrayList)Field(page, "m_selected")).ToArray(typeof(string)));

			page.OnHide(true);
			ArrayList selection = (ArrayList)wizardData["SELECTED_RECORDS"];
			Assert.Equal(new string[] { "MSK", "NSK : BRD" }, Codes((DataNode[])selection.ToArray(typeof(DataNode))));
			Assert.Equal(WriterBehavior.WriteChildren, ((DataNode)selection[0]).Processing);
			Assert.Equal(WriterBehavior.None, ((DataNode)selection[1]).Processing);

			// раскрытая после отметки МО: "\*" заменяется путями её городов
			Call(page, "ListFolders", Find(roots, "MSK"));
			Assert.Equal(new string[] { "MSK", @"MSK\CITIES : DEMO\MSK : BLG", @"MSK\CITIES : DEMO\MSK : PDL", @"NSK\CITIES : DEMO\NSK : BRD\*" },
				((ArrayList)Field(page, "m_selected")).ToArray(typeof(string)));
			Assert.True(list.Items[1].Checked);
			page.OnHide(true);
			selection = (ArrayList)wizardData["SELECTED_RECORDS"];
			Assert.Equal(new string[] { "MSK", "MSK : BLG", "MSK : PDL", "NSK : BRD" }, Codes((DataNode[])selection.ToArray(typeof(DataNode))));
			Assert.Equal(WriterBehavior.None, ((DataNode)selection[0]).Processing);

			// Обновить список: корневой уровень заново, с флажками по сохранённой выборке
			Call(page, "RefreshList");
			Assert.Equal("MSK", ((DataNode)list.Items[0].Tag).Code);
			Assert.True(list.Items[0].Checked);
			Assert.False(list.Items[1].Checked);
			Assert.Equal(4, ((ArrayList)Field(page, "m_selected")).Count);
		}

		[Fact]
		public void DataListTicksWholeRecordKeepsSiblingsAndStartsAfreshForAnotherSource()
		{
			string package = Package();
			string other = Path.Combine(Path.GetDirectoryName(package), "other.xml");
			Hashtable wizardData = new Hashtable();
			ListView list = null;
			DataNode[] roots = null;

			// у Ленинградской области код, который начинается кодом Московской
			File.WriteAllText(package, File.ReadAllText(package).Replace("SPB", "MSKA"));
			File.Copy(package, other);
			wizardData["DATA_SOURCE"] = new XmlDataProvider(package, false);
			wizardData["CURRENT_TASK_ID"] = @"DOCMAN\TASKS\REGIONS_IMPORT";
			PDataList page = new PDataList(wizardData);
			list = (ListView)Field(page, "lvData");
			page.OnShow();
			roots = (DataNode[])Field(page, "m_rootDocuments");

			// в раскрытой МО отмечена Балашиха; отметка всей МО добавляет Подольск
			Call(page, "ListFolders", Find(roots, "MSK"));
			Call(page, "ListDocuments", Find(roots, "MSK"), "CITIES : DEMO");
			Item(list, "MSK : BLG").Checked = true;
			Call(page, "ListDocuments", null, "REGIONS : DEMO");
			Item(list, "MSK").Checked = true;
			Assert.Equal(new string[] { "MSK", @"MSK\CITIES : DEMO\MSK : BLG\*", @"MSK\CITIES : DEMO\MSK : PDL\*" }, Selected(page));

			// двойной щелчок мимо пунктов, как его получает список в Windows (ни один пункт не выбран),
			// следующую отметку не отменяет
			list.SelectedItems.Clear();
			Call(list, "WndProc", Message.Create(list.Handle, 0x0203, IntPtr.Zero, IntPtr.Zero));
			Item(list, "MSKA").Checked = true;
			// снятая с МО отметка не снимает отметку области с кодом MSKA
			Item(list, "MSK").Checked = false;
			Assert.Equal(new string[] { @"MSKA\*" }, Selected(page));
			Assert.True(page.Next);
			// двойной щелчок по МО с отмеченной Балашихой открывает МО, не меняя отметок
			Call(page, "ListDocuments", Find(roots, "MSK"), "CITIES : DEMO");
			Item(list, "MSK : BLG").Checked = true;
			Call(page, "ListDocuments", null, "REGIONS : DEMO");
			DoubleClick(list, Item(list, "MSK"));
			Assert.Equal("..", list.Items[0].Text);
			Assert.Equal(new string[] { @"MSK\CITIES : DEMO\MSK : BLG\*", @"MSKA\*" }, Selected(page));

			// другой источник: выборка, раскрытые уровни и виды прежнего к нему не переходят
			wizardData["DATA_SOURCE"] = new XmlDataProvider(other, false);
			page.OnShow();
			Assert.Empty(Selected(page));
			Assert.False(page.Next);
			Assert.False(Item(list, "MSK").Checked);
			Assert.Empty((Hashtable)Field(page, "m_treeData"));
		}

		[Fact]
		public void FilterMatchesEveryFilledFieldAsCaseInsensitivePart()
		{
			string package = Package();
			XmlDataProvider source = new XmlDataProvider(package, false);
			DataNode[] regions = source.GetChildren(null);
			DataNode moscow = Find(regions, "MSK");
			DocumentView view = new DocumentView(moscow);

			// поля фильтра - из DOCMAN\PRESENTATION\REGIONS : DEMO\FILTER
			Assert.Equal(new string[] { "Наименование", "Код региона" }, view.GetFilterFields());
			Assert.Equal(new string[] { "Наименование", "Код региона", "Код документа" }, view.GetListColumns());
			Assert.All(regions, delegate(DataNode region) { Assert.True(view.IsVisible(region)); });

			view.SetFilterValue(0, "ОБЛАСТЬ");
			view.SetFilterValue(1, "s");
			Assert.True(view.IsVisible(moscow));
			Assert.True(view.IsVisible(Find(regions, "SPB")));
			Assert.True(view.IsVisible(Find(regions, "NSK")));
			view.SetFilterValue(1, "sk");
			Assert.False(view.IsVisible(Find(regions, "SPB")));
			view.SetFilterValue(0, "новосиб");
			Assert.False(view.IsVisible(moscow));
			Assert.True(view.IsVisible(Find(regions, "NSK")));
			// фильтр, которому не отвечает ни одна запись
			view.SetFilterValue(1, "xyz");
			Assert.DoesNotContain(regions, delegate(DataNode region) { return view.IsVisible(region); });
			// пустое поле (null) фильтр снимает, Очистить - все поля
			view.SetFilterValue(1, null);
			Assert.True(view.IsVisible(Find(regions, "NSK")));
			view.Clear();
			Assert.True(view.IsVisible(moscow));
			// запись другого типа в этот вид не попадает
			Assert.False(view.IsVisible(source.GetChildren(moscow)[0]));
		}
	}
}
