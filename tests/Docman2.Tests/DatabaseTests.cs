/*
 * Tests the kernel database layer against a new source database that Open prepares through the
 * import tests' setup. Each test inserts rows with ImportTests.Command, which takes positional "?"
 * parameters, and uses Connection.NewId for keys. It then reads the rows back through Doc (types,
 * system documents, number generators, patterns), Segments, or Connection's schema calls. Every
 * test that calls Open closes the connection in finally, so the next Open starts from a closed
 * Connection. KrnDataNode is reached by name through reflection on the Docman2 assembly.
 * TypeCompatibilityByGroups needs no database.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Aladdin.Kernel.Reflection;
using Aladdin.Services;
using Docman2.Data;
using Xunit;
using Doc = Aladdin.Kernel.Document;

namespace Docman2.Tests
{
	/// <summary>
	/// БД ядра через Connection с настройками программы; у каждого теста своя новая база.
	/// </summary>
	public class DatabaseTests
	{
		#region Helpers
		// Открывает соединение source из настроек программы, с папкой баз во временном каталоге
		private static void Open()
		{
			// Setup has to run before Use, because Use opens the "source" connection from the
			// settings that Setup loads.
			ImportTests.Setup();
			ImportTests.Use("source");
		}
		#endregion

		[Fact]
		public void LoadTypeReadsPropertiesStatesActionsAndRelations()
		{
			Open();
			try
			{
				// FindSystemDocument takes the code of a kernel type and the code of a document in
				// it, and returns the document's id as a string. The inserted action gets this id
				// as its type_id.
				string sid = Doc.FindSystemDocument("TYPES : ALD_SQL", "RELATION : ALD_SQL");
				string action = Connection.NewId();
				ImportTests.Command("insert dbo.t_actions (id, type_id, action_code, action_name, class_id, isvisible) values (?, ?, ?, ?, ?, ?)",
					action, sid, "EDIT", "Карточка связи", 0, 1).ExecuteNonQuery();
				// метод запрещён в статусе "Действует"
				ImportTests.Command("insert dbo.t_state2action (id, state_id, action_id, is_available) values (?, ?, ?, ?)",
					Connection.NewId(), 110, action, 0).ExecuteNonQuery();
				// LoadType is called only after both rows are inserted, so the action and its
				// availability row are part of the loaded type.
				DocumentType type = Doc.LoadType(sid);

				Assert.Equal("RELATION", type.Code);
				Assert.Equal("ALD_SQL", type.Product.Code);
				// Cast adapts the type's collections to LINQ. The property must be found by code
				// and must report a field length of 9.
				Assert.Contains(type.Properties.Cast<Property>(), p => p.Code == "S_TYPE_ID" && p.FieldLength == 9);
				Assert.Equal("ACTIVE", type.DefaulState.Code);
				Assert.Equal("Действует", type.DefaulState.StateName.Name);
				// Assert.Single checks that the type has exactly one action and returns it for the
				// Code check. Action is written in full because using System also brings
				// System.Action into scope.
				Assert.Equal("EDIT", Assert.Single(type.Actions.Cast<Aladdin.Kernel.Reflection.Action>()).Code);
				// The state-to-action row was inserted with is_available = 0. The loader must
				// therefore leave the pair out in both directions: the default state offers no
				// actions, and the action lists no states.
				Assert.Empty(type.DefaulState.GetAvaliableActions());
				Assert.Empty(type.Actions[0].GetStatesAvailable());
				// Order matters here, not only membership. The codes and the target codes pair up
				// by position, so REL_ACTION_ID targets ACTIONS.
				Assert.Equal(new[] { "REL_S_TYPE_ID", "REL_T_TYPE_ID", "REL_ACTION_ID", "REL_PROP_ID" }, type.Relations.Cast<Relation>().Select(r => r.Code));
				Assert.Equal(new[] { "TYPES", "TYPES", "ACTIONS", "PROPS" }, type.Relations.Cast<Relation>().Select(r => r.Target.Code));
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void FindSystemDocumentFindsByCodeInAnyCaseAndGivesNullForMissing()
		{
			Open();
			try
			{
				// Both spellings must give the same id. The next assert is needed because Equal
				// would also pass if both lookups returned null.
				Assert.Equal(Doc.FindSystemDocument("TYPES : ALD_SQL", "REGIONS : DEMO"), Doc.FindSystemDocument("TYPES : ALD_SQL", "regions : demo"));
				Assert.NotNull(Doc.FindSystemDocument("TYPES : ALD_SQL", "REGIONS : DEMO"));
				Assert.Null(Doc.FindSystemDocument("TYPES : ALD_SQL", "NO_SUCH_TYPE : DEMO"));
				// части кода свойства, связи и допуска к свойству - тоже в любом регистре
				Assert.Equal("102", Doc.FindSystemDocument("PROPS : ALD_SQL", "RELATION : ald_sql : S_TYPE_ID"));
				// The last part is the relation code, REL_S_TYPE_ID, whose target is the TYPES
				// type. Its type parts are matched in lowercase just as for properties.
				Assert.Equal("205", Doc.FindSystemDocument("RELATION : ALD_SQL", "RELATION : ALD_SQL : types : ALD_SQL : REL_S_TYPE_ID"));
				string access = Connection.NewId();
				// prop_id 102 is the id that the S_TYPE_ID lookup above returned. The access row
				// is found by a code built from the type, the state code (here "active") and the
				// property code, and the lookup must give back the inserted id.
				ImportTests.Command("insert dbo.t_state2prop (id, state_id, prop_id, is_visible, is_enable, is_mandatory) values (?, ?, ?, ?, ?, ?)",
					access, 110, 102, 1, 1, 0).ExecuteNonQuery();
				Assert.Equal(access, Doc.FindSystemDocument("STATE2PROP : ALD_SQL", "RELATION : ALD_SQL : active : RELATION : ALD_SQL : S_TYPE_ID"));
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void NumberGeneratorAndBindBecomeDataNodesOfTheirTypes()
		{
			Open();
			try
			{
				ImportTests.Command("insert dbo.t_numgen (id, generator_code, generator_name, generator_value, state_id) values (?, ?, ?, ?, ?)",
					Connection.NewId(), "NG1", "Номера договоров", 41, 178).ExecuteNonQuery();
				// Index 0 relies on NG1 being the only generator in this test's database.
				Numgen numgen = Doc.NumberGenerators[0];
				Type nodeType = typeof(Aladdin.Utils.Docman2.Docman2).Assembly.GetType("Docman2.Data.KrnDataNode");
				// The data node is built from the kernel object with a null second argument and a
				// new StringBuilder. The Code and Type properties are then read by reflection.
				object node = Activator.CreateInstance(nodeType, numgen, null, new StringBuilder());

				Assert.Equal("NG1", nodeType.GetProperty("Code").GetValue(node));
				Assert.Equal("NUMGEN : ALD_SQL", nodeType.GetProperty("Type").GetValue(node));

				// привязка карточки города к карточке региона - со всеми шестью свойствами типа
				ImportTests.Command("insert dbo.t_binds (id, s_action_id, t_action_id, bind_code, bind_order, class_id, sid_asname) values (?, ?, ?, ?, ?, ?, ?)",
					Connection.NewId(), 10023, 10022, "REGION", 1, 0, "region_id_s").ExecuteNonQuery();
				// The test expects the bind just inserted to be the first bind of the first action
				// of CITIES : DEMO.
				Bind bind = Doc.LoadType(Doc.FindSystemDocument("TYPES : ALD_SQL", "CITIES : DEMO")).Actions[0].Binds[0];
				node = Activator.CreateInstance(nodeType, bind, null, new StringBuilder());

				Docman2.Data.ValueData[] values = (Docman2.Data.ValueData[])nodeType.GetProperty("Values").GetValue(node);
				// T_ACTION_ID was inserted as an int but comes back as the decimal 10022m, so the
				// comparison uses decimal.
				Assert.Equal(new object[] { 10022m, "region_id_s" }, new object[] { values.Single(v => v.Property == "T_ACTION_ID").Value, values.Single(v => v.Property == "SID_ASNAME").Value });

				Connection.Close();

				// после переподключения к другой базе - её генераторы, а не прежние
				Open();
				ImportTests.Command("insert dbo.t_numgen (id, generator_code, generator_name, generator_value, state_id) values (?, ?, ?, ?, ?)",
					Connection.NewId(), "NG2", "Номера счетов", 7, 178).ExecuteNonQuery();
				// The second Open works on another database. NumberGenerators must be read again
				// after reconnecting, or index 0 would still be NG1.
				Assert.Equal("NG2", Doc.NumberGenerators[0].Code);
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void PatternArgumentBecomesDataNodeWithChooseTypeAndMethod()
		{
			Open();
			try
			{
				string type = Doc.FindSystemDocument("TYPES : ALD_SQL", "RELATION : ALD_SQL");
				string pattern = Connection.NewId();
				// The CHOOSE action is added first so that the argument's choose_action_code names
				// an existing method of the chosen type.
				ImportTests.Command("insert dbo.t_actions (id, type_id, action_code, action_name, class_id, isvisible) values (?, ?, ?, ?, ?, ?)",
					Connection.NewId(), type, "CHOOSE", "Выбор связи", 0, 1).ExecuteNonQuery();
				ImportTests.Command("insert dbo.t_patterns (id, pat_name, product_id, class_id) values (?, ?, ?, ?)",
					pattern, "Выбор", 1, 0).ExecuteNonQuery();
				ImportTests.Command("insert dbo.t_patternarg (id, arg_name, pat_id, arg_id, arg_label, choose_type_id, choose_action_code) values (?, ?, ?, ?, ?, ?, ?)",
					Connection.NewId(), "REL", pattern, 1, "Связь", type, "CHOOSE").ExecuteNonQuery();
				PatternArgument argument = Doc.Patterns[0].Arguments[0];
				Type nodeType = typeof(Aladdin.Utils.Docman2.Docman2).Assembly.GetType("Docman2.Data.KrnDataNode");
				DataNode node = (DataNode)Activator.CreateInstance(nodeType, argument, null, new StringBuilder());

				// CHOOSE_TYPE_ID is kept as a decimal, so the string id is parsed before
				// comparing.
				Assert.Equal(decimal.Parse(type), node.Values.Single(v => v.Property == "CHOOSE_TYPE_ID").Value);
				Assert.Equal("CHOOSE", node.Values.Single(v => v.Property == "CHOOSE_ACTION_CODE").Value);
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void SegmentsSaveAndLoadKeepLinesAndQuotes()
		{
			Open();
			try
			{
				Segments.Save("12345", "select 'a'" + Environment.NewLine + "from t_types");
				Segments.Save("12345", "select 'O''Neil'" + Environment.NewLine + "from t_props");

				// The second Save for the same sid replaces the first text. Line breaks and the
				// doubled quote in 'O''Neil' come back exactly as written.
				Assert.Equal("select 'O''Neil'" + Environment.NewLine + "from t_props", Segments.Load("12345"));
				// повторное сохранение загруженного текста его не меняет
				Segments.Save("12345", Segments.Load("12345"));
				Assert.Equal("select 'O''Neil'" + Environment.NewLine + "from t_props", Segments.Load("12345"));
				// A sid with no segments loads as an empty string, not null.
				Assert.Equal(string.Empty, Segments.Load("54321"));
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void NewIdGivesDistinctIds()
		{
			Open();
			try
			{
				string first = Connection.NewId();
				string second = Connection.NewId();

				Assert.NotEqual(first, second);
				// Ids are numeric strings, and a later id is larger than an earlier one.
				Assert.True(decimal.Parse(second) > decimal.Parse(first));
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void TableAndColumnCallsOfCheckProperty()
		{
			// The ref arguments must be assigned before GetColumnData can receive them.
			string type = null;
			int length = 0, scale = 0, prec = 0;

			Open();
			try
			{
				Assert.True(Connection.TableExists("dbo", "t_types"));
				Assert.False(Connection.TableExists("dbo", "t_test"));
				Connection.CreateTable("dbo", "t_test");
				Assert.True(Connection.TableExists("dbo", "t_test"));

				Assert.False(Connection.FieldExists("dbo", "t_test", "code"));
				Connection.AddColumn("dbo", "t_test", "code", "varchar(10)");
				Assert.True(Connection.FieldExists("dbo", "t_test", "code"));
				// The insert gives an id as well as code, so the table created by CreateTable
				// already has an id column.
				ImportTests.Command("insert dbo.t_test (id, code) values (?, ?)", 1, "Москва").ExecuteNonQuery();

				Connection.AlterColumn("dbo", "t_test", "code", "nvarchar(20)");
				Connection.GetColumnData("dbo", "t_test", "code", ref type, ref length, ref scale, ref prec);
				// For nvarchar(20), length is 40 (two bytes per character) and precision is 20.
				// The Cyrillic value survives the change from varchar(10).
				Assert.Equal(new object[] { "nvarchar", 40, 0, 20 }, new object[] { type, length, scale, prec });
				Assert.Equal("Москва", Connection.ExecuteScalar("select code from dbo.t_test where id = 1"));

				Connection.GetColumnData("dbo", "t_test", "id", ref type, ref length, ref scale, ref prec);
				// The id column reports numeric with length 9, scale 0 and precision 18.
				Assert.Equal(new object[] { "numeric", 9, 0, 18 }, new object[] { type, length, scale, prec });
				// A column that does not exist raises AladdinException instead of leaving the ref
				// values unchanged.
				Assert.Throws<AladdinException>(() => Connection.GetColumnData("dbo", "t_test", "name", ref type, ref length, ref scale, ref prec));
			}
			finally { Connection.Close(); }
		}

		[Fact]
		public void TypeCompatibilityByGroups()
		{
			// The score falls from 3 for identical types through 2 and 1 down to 0 for image
			// against varchar.
			Assert.Equal(3, Connection.GetTypeCompatibility("varchar", "varchar"));
			Assert.Equal(2, Connection.GetTypeCompatibility("nvarchar", "varchar"));
			Assert.Equal(1, Connection.GetTypeCompatibility("int", "varchar"));
			Assert.Equal(0, Connection.GetTypeCompatibility("image", "varchar"));
			// An unknown type name raises AladdinException, and the reason sits in its inner
			// exception's message.
			AladdinException failure = Assert.Throws<AladdinException>(() => Connection.GetTypeCompatibility("geography", "varchar"));
			Assert.Equal("Неизвестный тип данных sql.", failure.InnerException.Message);
		}
	}
}
