/*
 * Tests the wizard's transfer path from start to finish. Setup points the source and target
 * connections at a fresh temporary folder. The demo regions and their cities are then exported
 * from the source database into an xml package, or read straight from it, and DataWriter writes
 * them into the target through Transfer. Scalar SQL queries then check what reached the target.
 * Target and Count switch the one shared current connection to target through Use, so tests close
 * it between phases and again in finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Aladdin.Services;
using Aladdin.Wizard;
using Docman2.Data;
using Docman2.Workers;
using Xunit;

namespace Docman2.Tests
{
	/// <summary>
	/// Загрузка xml-пакета в БД, перенос из БД в БД и скрипты до и после записи - через DataWriter,
	/// как переносит мастер; базы source и target - в новой временной папке у каждого теста.
	/// </summary>
	public class ImportTests
	{
		#region Helpers
		/// <summary>
		/// Type code passed to the database providers of the region transfers; the types test
		/// passes "TYPES : ALD_SQL" instead.
		/// </summary>
		internal const string REGIONS = "REGIONS : DEMO";

		// Настройки программы: обе базы в новой папке, пароль целевой базы задан (не спрашивается),
		// скрипты до и после записи - файлы, поставляемые с программой
		internal static string Setup()
		{
			// A GUID name gives each call its own folder, so databases changed by one test are not
			// seen by another.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

			Directory.CreateDirectory(folder);
			// Loaded first because the following lines overwrite values in the loaded settings
			// tree.
			WizardTests.LoadShippedSettings();
			foreach(string name in new string[] { "source", "target" })
				AppConfig.GetNode(@"APPLICATION\CONNECTIONS\" + name).Nodes.Value("Data Source").Value = folder;
			new ConfigValue("Password", AppConfig.GetNode(@"APPLICATION\CONNECTIONS\target"), string.Empty);
			foreach(string name in new string[] { "BEFORE", "AFTER" })
				foreach(ConfigValue script in AppConfig.GetNode(@"DOCMAN\SCRIPT\" + name).Nodes)
					script.Value = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script.GetString());

			// Callers put package files such as regions.xml or types.xml into this folder.
			return folder;
		}

		// Все регионы поставщика, каждый - с подчинёнными городами (как отметка "\*" на странице списка)
		internal static ArrayList Regions(DataProvider provider)
		{
			ArrayList records = null;

			// The provider is opened before GetChildren; GetChildren(null) returns the root
			// records, here the regions or, for a types provider, the types.
			provider.Open();
			records = new ArrayList(provider.GetChildren(null));
			// WriteChildren makes the writer take each root together with its subordinate records,
			// so selecting three regions also carries their cities.
			foreach(DataNode record in records)
				record.Processing = WriterBehavior.WriteChildren;

			return records;
		}

		// Перенос записей рабочим потоком мастера; его ошибка выбрасывается здесь
		internal static void Transfer(DataProvider source, DataProvider target, ArrayList records)
		{
			// A fresh table means no wizard options such as DONT_SAVE_TYPES are set.
			Transfer(source, target, records, new Hashtable());
		}

		internal static void Transfer(DataProvider source, DataProvider target, ArrayList records, Hashtable wizardData)
		{
			Exception failure = null;
			DataWriter writer = null;

			// These keys are set on the caller's table before the writer is built, so a reused
			// table keeps them afterwards.
			wizardData["DATA_SOURCE"] = source;
			wizardData["DATA_TARGET"] = target;
			wizardData["SELECTED_RECORDS"] = records;
			writer = new DataWriter(wizardData);
			// The anonymous method captures failure; it stays null unless the writer reports a
			// reason when it terminates.
			writer.Terminated += delegate(object sender, AsyncWorker.TerminatedEventArgs e) { failure = e.Reason; };
			// The progress state gets a new Control that is never shown; the writer runs on a
			// worker thread.
			writer.Run(new ProgressState(new Control()));
			// Wait is needed before the check below; without it failure could be read while the
			// writer is still running.
			writer.Wait();
			if(null != failure)
				throw failure;
		}

		// Регионы исходной базы с городами - в новый пакет
		internal static string Export(string folder)
		{
			// The package always lands at regions.xml in the given folder, so a second Export into
			// the same folder uses the same file.
			string package = Path.Combine(folder, "regions.xml");
			DbDataProvider source = new DbDataProvider("source", REGIONS);

			// Regions opens the source before Transfer runs.
			Transfer(source, new XmlDataProvider(package, true), Regions(source));
			return package;
		}

		private static void Import(string package)
		{
			// Read with false, like every package that is only a source; packages written from
			// scratch are opened with true.
			XmlDataProvider source = new XmlDataProvider(package, false);

			Transfer(source, new DbDataProvider("target", REGIONS), Regions(source));
		}

		// Соединение name из настроек - открытым текущим
		internal static void Use(string name)
		{
			// If connected to source, Use("target") closes it and opens target; if already on
			// target, nothing happens and the open connection is reused.
			if(Connection.IsConnected && name != Connection.CurrentConnection)
				Connection.Close();
			if(!Connection.IsConnected)
			{
				Connection.CurrentConnection = name;
				Connection.Open();
			}
		}

		// Запрос к открытой базе со значениями параметров ?
		internal static System.Data.IDbCommand Command(string sql, params object[] values)
		{
			// Parameters get no names, so values bind to the ? marks by position: Count("... where
			// region_id = ?", moscow) binds moscow to the single mark.
			System.Data.IDbCommand command = Connection.CreateCommand(sql);
			System.Data.IDbDataParameter parameter = null;

			foreach(object value in values)
			{
				parameter = command.CreateParameter();
				parameter.Value = value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		// Значение запроса к целевой базе
		internal static object Target(string sql, params object[] values)
		{
			// Always switches to target and leaves that connection open for the next query.
			Use("target");
			return Command(sql, values).ExecuteScalar();
		}

		internal static int Count(string sql, params object[] values)
		{
			// Convert.ToInt32 takes the boxed count(*) result from ExecuteScalar.
			return Convert.ToInt32(Target(sql, values));
		}

		internal static void CloseConnection()
		{
			if(Connection.IsConnected)
				Connection.Close();
		}
		#endregion

		[Fact]
		public void ImportInsertsDocumentsAndTypesThenUpdatesThemOnSecondRun()
		{
			string package = Export(Setup());
			try
			{
				Import(package);
				// The Moscow id is read after the first import so that the second import can be
				// shown to update the same row rather than insert a new one.
				object moscow = Target("select id from dbo.t_demo_regions where region_code = 'MSK'");
				// Three regions arrive, and Moscow has two cities.
				Assert.Equal(3, Count("select count(*) from dbo.t_demo_regions"));
				Assert.Equal(2, Count("select count(*) from dbo.t_demo_cities where region_id = ?", moscow));
				Assert.Equal(1, Count("select count(*) from dbo.t_types where type_code = 'REGIONS'"));
				// The edit action of the regions type must have at least one segment row keyed by
				// its id as text.
				Assert.True(Count("select count(*) from dbo.t_segments where sid = convert(varchar, (select id from dbo.t_actions where proc_name = 'ap_demo_regions_edit'))") > 0);
				// скрипты до и после записи - у каждого города, с его значениями
				Assert.Equal(5, Count("select count(*) from dbo.t_demo_cities_log where event_name = 'before'"));
				Assert.Equal(5, Count("select count(*) from dbo.t_demo_cities_log where event_name = 'after'"));
				// Two rows, the before and the after entry for Balashikha, each carrying the
				// city's own code, name and population.
				Assert.Equal(2, Count("select count(*) from dbo.t_demo_cities_log where city_code = 'BLG' and city_name = 'Балашиха' and population = 521"));
				// Closes the shared connection before the writer runs again.
				CloseConnection();

				// The region is renamed in the package text only, so the second run brings a
				// changed value for an existing record.
				File.WriteAllText(package, File.ReadAllText(package).Replace("Московская область", "Подмосковье"));
				Import(package);

				// The counts are unchanged after the second run, so records and the type are
				// updated, not duplicated.
				Assert.Equal(3, Count("select count(*) from dbo.t_demo_regions"));
				Assert.Equal(5, Count("select count(*) from dbo.t_demo_cities"));
				Assert.Equal(1, Count("select count(*) from dbo.t_types where type_code = 'REGIONS'"));
				Assert.Equal("Подмосковье", Target("select region_name from dbo.t_demo_regions where id = ?", moscow));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void ScriptsTakeMissingValuesAsNull()
		{
			string folder = Setup();
			try
			{
				// у Искитима не заданы наименование и население
				Use("source");
				// The source is changed before Export, so the package carries Iskitim without
				// these two values.
				Connection.ExecuteNonQuery("update dbo.t_demo_cities set city_name = null, population = null where city_code = 'ISK'");
				// Export opens its own provider, so the shared connection is closed first.
				Connection.Close();
				Import(Export(folder));

				// Two rows, the before and the after entry, both with nulls for the missing
				// fields.
				Assert.Equal(2, Count("select count(*) from dbo.t_demo_cities_log where city_code = 'ISK' and city_name is null and population is null"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void TypeStoredInTwoTablesIsListedOnceAndCopiedIntoBothTables()
		{
			DbDataProvider source = null;
			ArrayList regions = null;

			Setup();
			try
			{
				// код ОКАТО регионов - в своей таблице
				Use("source");
				// The new table uses the region ids 10014, 10017 and 10019 as its keys, one row
				// per region.
				Connection.ExecuteNonQuery("create table dbo.t_demo_regions_okato (id numeric(18,0) not null primary key, okato varchar(10) null)");
				Connection.ExecuteNonQuery("insert dbo.t_demo_regions_okato (id, okato) values (10014, '46'), (10017, '41'), (10019, '50')");
				// Registers property 10030 on type 10002 with its column in the new table, so the
				// regions type now spans two tables.
				Connection.ExecuteNonQuery("insert dbo.t_props (id, type_id, prop_code, prop_name, table_name, field_name, field_type, field_length, field_prec, field_scale, is_unique, page_no, prop_order) " +
					"values (10030, 10002, 'OKATO', 'Код ОКАТО', 't_demo_regions_okato', 'okato', 'varchar', 10, 10, 0, 0, 1, 3)");
				Connection.Close();

				source = new DbDataProvider("source", REGIONS);
				regions = Regions(source);
				// Still three regions: the second table does not list any region twice.
				Assert.Equal(3, regions.Count);
				Assert.True(source.HasChildren(null));
				Transfer(source, new DbDataProvider("target", REGIONS), regions);
				Assert.Equal("46", Target("select okato from dbo.t_demo_regions_okato o, dbo.t_demo_regions r where o.id = r.id and r.region_code = 'MSK'"));

				// повторный перенос обновляет обе таблицы
				Use("source");
				// Only the second table changes in the source; the transfer below must carry that
				// change.
				Connection.ExecuteNonQuery("update dbo.t_demo_regions_okato set okato = '46000' where id = 10014");
				Connection.Close();
				// Regions is called again, so the records are read afresh and pick up the new
				// OKATO value.
				Transfer(source, new DbDataProvider("target", REGIONS), Regions(source));
				// Still three rows, so the second run updated the OKATO table instead of adding to
				// it.
				Assert.Equal(3, Count("select count(*) from dbo.t_demo_regions_okato"));
				Assert.Equal("46000", Target("select okato from dbo.t_demo_regions_okato o, dbo.t_demo_regions r where o.id = r.id and r.region_code = 'MSK'"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void ImportWritesItemRowsInTheirNewlyNamedState()
		{
			string folder = Setup();
			try
			{
				// в исходной базе регионы - записи оглавления (t_items) в новом статусе "Архивный"
				Use("source");
				// Adds a new state name and a state of type 10002 that uses it; the items below
				// point at that state.
				Connection.ExecuteNonQuery("insert dbo.t_states_list (id, state_name) values (20001, 'Архивный')");
				Connection.ExecuteNonQuery("insert dbo.t_states (id, type_id, state_code, state_name, state_id, class_id) values (20002, 10002, 'ARCHIVE', 'Архивный', 20001, 0)");
				Connection.ExecuteNonQuery("insert dbo.t_items (id, type_id, item_name, state_id, item_remark) values (10014, 10002, 'Московская область', 20002, 'MSK')");
				Connection.ExecuteNonQuery("insert dbo.t_items (id, type_id, item_name, state_id, item_remark) values (10017, 10002, 'Ленинградская область', 20002, 'SPB')");
				Connection.ExecuteNonQuery("insert dbo.t_items (id, type_id, item_name, state_id, item_remark) values (10019, 10002, 'Новосибирская область', 20002, 'NSK')");
				Connection.Close();
				string package = Export(folder);

				Import(package);
				// Importing twice must not double the item rows.
				Import(package);

				Assert.Equal(3, Count("select count(*) from dbo.t_items"));
				// All three items join to their regions and resolve to the ARCHIVE state and its
				// name in the target.
				Assert.Equal(3, Count("select count(*) from dbo.t_items i, dbo.t_demo_regions r, dbo.t_states s, dbo.t_states_list n, dbo.t_types t " +
					"where i.id = r.id and s.id = i.state_id and s.state_code = 'ARCHIVE' and n.id = s.state_id and n.state_name = 'Архивный' " +
					"and t.id = i.type_id and t.type_code = 'REGIONS'"));
				Assert.Equal("MSK", Target("select item_remark from dbo.t_items where item_name = 'Московская область'"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void TypesWithTheirPartsGoThroughPackageIntoFreshDatabaseAndTakeRegions()
		{
			string package = Path.Combine(Setup(), "types.xml");
			// The same Regions helper lists root types here, each with its parts marked for
			// writing.
			DbDataProvider source = new DbDataProvider("source", "TYPES : ALD_SQL");
			Hashtable wizardData = new Hashtable();
			try
			{
				// отмечены типы "Регионы" и "Города" (продукт DEMO), с частями
				ArrayList types = new ArrayList();
				// Of the root types, only those whose code ends with " : DEMO" are kept.
				foreach(DataNode type in Regions(source))
					if(type.Code.EndsWith(" : DEMO"))
						types.Add(type);
				Transfer(source, new XmlDataProvider(package, true), types);
				XmlDataProvider file = new XmlDataProvider(package, false);
				Transfer(file, new DbDataProvider("target", "TYPES : ALD_SQL"), Regions(file));

				// Six properties in all across the two types.
				Assert.Equal(6, Count("select count(*) from dbo.t_props p, dbo.t_types t where t.id = p.type_id and t.type_code in ('REGIONS', 'CITIES')"));
				Assert.Equal(2, Count("select count(*) from dbo.t_states s, dbo.t_types t where t.id = s.type_id and s.state_code = 'ACTIVE' and t.type_code in ('REGIONS', 'CITIES')"));
				Assert.Equal(2, Count("select count(*) from dbo.t_actions a, dbo.t_types t where t.id = a.type_id and a.action_code = 'EDIT' and t.type_code in ('REGIONS', 'CITIES')"));
				// One relation row named REL_REGION_ID, which links the REGION_ID property.
				Assert.Equal(1, Count("select count(*) from dbo.t_relation r, dbo.t_props p where p.id = r.prop_id and r.rel_code = 'REL_REGION_ID' and p.prop_code = 'REGION_ID'"));
				Assert.True(Count("select count(*) from dbo.t_segments where sid = convert(varchar, (select id from dbo.t_actions where proc_name = 'ap_demo_regions_edit'))") > 0);
				// The query takes schema, table and column; a count of 1 shows the population
				// column was created in the target.
				Assert.Equal(1, Count(Aladdin.Services.Const.QUERY_FIELD_EXISTS, "dbo", "t_demo_cities", "population"));
				CloseConnection();

				// затем регионы с городами из исходной базы (БД в БД) - без заливки типов
				wizardData["DONT_SAVE_TYPES"] = null;
				source = new DbDataProvider("source", REGIONS);
				Transfer(source, new DbDataProvider("target", REGIONS), Regions(source), wizardData);
				// Five cities, all linked to regions already in the target.
				Assert.Equal(5, Count("select count(*) from dbo.t_demo_cities c, dbo.t_demo_regions r where r.id = c.region_id"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void ImportWidensNarrowerColumnOfExistingTable()
		{
			string package = Export(Setup());
			string type = null;
			int length = 0, scale = 0, prec = 0;
			try
			{
				// A narrower table without region_code exists in the target before the import.
				Target("create table dbo.t_demo_regions (id numeric(18,0) not null primary key, region_name varchar(50) null)");
				CloseConnection();
				Import(package);

				Use("target");
				Connection.GetColumnData("dbo", "t_demo_regions", "region_name", ref type, ref length, ref scale, ref prec);
				Assert.Equal("varchar", type);
				// The column is now 100 long instead of 50.
				Assert.Equal(100, length);
				// region_code was added to the existing table and filled for all three regions.
				Assert.Equal(3, Count("select count(*) from dbo.t_demo_regions where region_code is not null"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void ImportRefusesIncompatibleColumnAndRollsEverythingBack()
		{
			string package = Export(Setup());
			try
			{
				// image cannot hold the region name, so the import must fail.
				Target("create table dbo.t_demo_regions (id numeric(18,0) not null primary key, region_name image null)");
				// The id counter is read before the failed import so that the rollback check can
				// compare it.
				object lastId = Target("select last_id from dbo.t_getid");
				CloseConnection();

				Assert.Throws<AladdinException>(() => Import(package));

				// An unchanged counter, no type, no rows and no cities table show that nothing
				// from the failed run remained.
				Assert.Equal(lastId, Target("select last_id from dbo.t_getid"));
				Assert.Equal(0, Count("select count(*) from dbo.t_types where type_code = 'REGIONS'"));
				Assert.Equal(0, Count("select count(*) from dbo.t_demo_regions"));
				Assert.Equal(0, Count("select count(*) from dbo.sysobjects where name = 't_demo_cities'"));
			}
			finally { CloseConnection(); }
		}

		[Fact]
		public void ImportWithoutTypesLeavesTargetTypesAsTheyAre()
		{
			string package = Export(Setup());
			Hashtable wizardData = new Hashtable();
			XmlDataProvider source = null;
			try
			{
				Import(package);
				CloseConnection();
				// Only the type name changes in the package.
				File.WriteAllText(package, File.ReadAllText(package).Replace("Регионы", "Области"));
				// флажок "Заливать типы документов" снят
				wizardData["DONT_SAVE_TYPES"] = null;
				source = new XmlDataProvider(package, false);
				Transfer(source, new DbDataProvider("target", REGIONS), Regions(source), wizardData);

				// With the option set, the target keeps its type name.
				Assert.Equal("Регионы", Target("select type_name from dbo.t_types where type_code = 'REGIONS'"));
				CloseConnection();
				Import(package);
				// A plain import, without the option, does write the new type name.
				Assert.Equal("Области", Target("select type_name from dbo.t_types where type_code = 'REGIONS'"));
			}
			finally { CloseConnection(); }
		}
	}
}
