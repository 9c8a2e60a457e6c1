// Заместитель SQL Server (см. OleDbConnection.cs): хранимые процедуры ядра, выполняемые
// запросами к таблицам SQLite. Наборы записей построены так, как их читает
// Aladdin.Kernel.Document.RestoreHierarchy: столбец 0 - идентификатор (строка), 1 - родитель,
// 2 - связь, 3 - состояние, 4 - наименование, 5 - примечание, далее - свои столбцы
// (номера - в классах отражения и в Columns.cs сборки Aladdin.Kernel.Reflection); у записей
// с версией последние 9 столбцов - блок версии.

using System;
using System.Collections;

namespace Stubs.SqlServer
{
	internal static class Procedures
	{
		#region Тексты запросов

		// идентификатор корневой записи загрузчиков списков (реальные идентификаторы больше 0)
		private const string ROOT = "0";

		// блок версии записи x
		private const string V =
			", x.crc, cast(x.create_site_id as text), x.create_date, x.created_by_login, x.created_by_name" +
			", x.edit_date, x.edited_by_login, x.edited_by_name, cast(x.edit_site_id as text)";

		// ap_type_load: 13 наборов, параметр - идентификатор типа
		private static readonly string[] g_typeSets =
		{
			// 1 тип (TYPES.*)
			"select cast(x.id as text), null, 'type', null, x.type_name, null, x.type_code, x.name_parm_formula, " +
			"x.class_id, x.remark_formula, cast(x.product_id as text)" + V + " from t_types x where x.id = ?",
			// 2 свойства
			"select cast(x.id as text), cast(x.type_id as text), 'prop', null, x.prop_name, null, cast(x.type_id as text), " +
			"x.prop_code, x.table_name, x.field_name, x.field_type, x.field_length, x.field_prec, x.ref_field_name, " +
			"x.ref_table_name, x.disp_field_name, x.is_unique, x.unique_index_no, x.field_as_name, x.ref_field_as_name, " +
			"x.page_no, x.ref_where, x.initial_formula, cast(x.default_gen_id as text), x.init_class_id, x.init_order, " +
			"x.prop_code, x.field_scale, x.prop_order" + V + " from t_props x where x.type_id = ? order by x.prop_order, x.id",
			// 3 статусы (первый - по умолчанию)
			"select cast(x.id as text), cast(x.type_id as text), 'state', null, x.state_name, null, cast(x.type_id as text), " +
			"x.state_name, cast(x.state_id as text), x.class_id, x.state_code" + V +
			" from t_states x where x.type_id = ? order by x.id",
			// 4 методы
			"select cast(x.id as text), cast(x.type_id as text), 'action', null, x.action_name, null, cast(x.type_id as text), " +
			"x.action_code, x.action_name, x.class_id, cast(x.vaction_id as text), cast(x.faction_id as text), x.uo_name, " +
			"x.dw_name, x.proc_name, cast(x.state_id as text), cast(x.pat_id as text), x.user_define, x.isvisible, " +
			"x.x, x.y, x.width, x.height, x.is_tab, x.dw_lib_0" + V + " from t_actions x where x.type_id = ? order by x.id",
			// 5 связи
			"select cast(x.id as text), cast(x.s_type_id as text), 'relation', null, x.rel_code, null, x.class_id, " +
			"cast(x.s_type_id as text), cast(x.t_type_id as text), cast(x.action_id as text), cast(x.prop_id as text), " +
			"x.sid_asname, x.rel_order, x.rel_code" + V + " from t_relation x where x.s_type_id = ? order by x.rel_order, x.id",
			// 6 псевдонимы
			"select cast(x.id as text), cast(x.doc_type_id as text), 'alias', null, x.alias_name, x.alias_comment, " +
			"cast(x.doc_type_id as text), x.alias_formula, x.alias_name, x.alias_order_no, x.alias_type, x.alias_type_length, " +
			"x.alias_type_precision, x.alias_type_scale from t_aliases x where x.doc_type_id = ? order by x.alias_order_no, x.id",
			// 7 допуски к свойствам
			"select cast(x.id as text), cast(s.type_id as text), 'state2prop', null, null, null, cast(x.state_id as text), " +
			"cast(x.prop_id as text), x.is_visible, x.is_enable, x.is_mandatory from t_state2prop x " +
			"join t_states s on s.id = x.state_id where s.type_id = ? order by x.id",
			// 8 допуски к методам
			"select cast(x.id as text), cast(s.type_id as text), 'state2action', null, null, null, cast(x.state_id as text), " +
			"cast(x.action_id as text), coalesce(x.is_available, 0) from t_state2action x " +
			"join t_states s on s.id = x.state_id where s.type_id = ? order by x.id",
			// 9 связи методов (родитель - метод)
			"select cast(x.id as text), cast(x.action_id as text), 'action2relation', null, null, null, cast(x.rel_id as text), " +
			"cast(x.action_id as text), x.where_syntax" + V + " from t_action2relation x " +
			"join t_actions a on a.id = x.action_id where a.type_id = ? order by x.action_id, x.id",
			// 10 привязки методов (родитель - метод-источник)
			"select cast(x.id as text), cast(x.s_action_id as text), 'bind', null, x.bind_code, null, cast(x.s_action_id as text), " +
			"cast(x.t_action_id as text), x.class_id, x.bind_order, x.sid_asname, x.bind_code, " +
			"(select cast(t.type_id as text) from t_actions t where t.id = x.t_action_id)" + V + " from t_binds x " +
			"join t_actions a on a.id = x.s_action_id where a.type_id = ? order by x.s_action_id, x.bind_order, x.id",
			// 11 вычисляемые свойства
			"select cast(x.id as text), cast(x.action_id as text), 'calcprop', null, x.calc_name, x.calc_comment, " +
			"cast(x.action_id as text), null, x.calc_type, x.calc_length, x.calc_prec, x.calc_scale, x.calc_formula, null, " +
			"x.calc_class_id, x.prop_order, x.calc_code" + V + " from t_calcprop x " +
			"join t_actions a on a.id = x.action_id where a.type_id = ? order by x.action_id, x.prop_order, x.id",
			// 12 аргументы фильтров (FILTER2ACTION.*)
			"select cast(x.id as text), cast(x.action_id as text), 'filter2action', null, x.filter_label, null, x.filter_type, " +
			"x.arg_field_code, x.arg_field_type, x.arg_field_length, x.arg_field_prec, x.arg_field_scale, x.init_order, " +
			"x.filter_formula, x.filter_formula_end, x.filter_code, cast(x.prop_id as text)" + V + " from t_filter2action x " +
			"join t_actions a on a.id = x.action_id where a.type_id = ? order by x.action_id, x.init_order, x.id",
			// 13 поля связей методов (родитель - связь метода)
			"select cast(x.id as text), cast(x.action2rel_id as text), 'action2relation2props', null, null, null, " +
			"cast(x.action2rel_id as text), cast(x.prop_id as text), x.field_as_name, x.prop_order " +
			"from t_action2relation2props x join t_action2relation r on r.id = x.action2rel_id " +
			"join t_actions a on a.id = r.action_id where a.type_id = ? order by x.action2rel_id, x.prop_order, x.id",
		};

		// наборы ap_type_load с блоком версии
		private static readonly bool[] g_typeVersioned =
			{ true, true, true, true, true, false, false, false, true, true, true, true, false };

		#endregion

		#region Вызов

		public static void Run(Batch batch, string name, ArrayList positional, Hashtable named)
		{
			switch (name)
			{
				case "ap_getid":
					GetId(batch, positional[0]);
					break;
				case "ap_type_load":
					TypeLoad(batch, positional[0]);
					break;
				case "ap_products_load":
					List(batch, "Продукты", "select cast(id as text), '0', 'product', null, product_name, null, product_code, null, " +
						"coalesce(is_actual, 0) from t_aladdin_products order by id", false);
					break;
				case "ap_sites_load":
					List(batch, "Площадки", "select cast(id as text), '0', 'site', null, site_name, null, null, " +
						"coalesce(is_local, 0) from t_sites order by id", false);
					break;
				case "ap_statenames_load":
					List(batch, "Наименования статусов", "select cast(id as text), '0', 'statename', null, state_name, null " +
						"from t_states_list order by id", false);
					break;
				case "ap_numgens_load":
					List(batch, "Генераторы номеров", "select cast(id as text), '0', 'numgen', cast(state_id as text), " +
						"generator_name, null, generator_code, cast(generator_value as text) from t_numgen order by id", false);
					break;
				case "ap_patterns_load":
					List(batch, "Шаблоны", "select cast(x.id as text), '0', 'pattern', null, x.pat_name, x.pat_comment, " +
						"x.class_id, cast(x.product_id as text)" + V + " from t_patterns x order by x.id", true);
					// PATTERNARG.*
					AddSet(batch, batch.Sqlite("select cast(x.id as text), cast(x.pat_id as text), 'patternarg', null, x.arg_name, " +
						"x.arg_comment, x.arg_id, x.arg_label, x.is_needed, x.default_value, x.choose_field_name, " +
						"cast(x.choose_type_id as text), (select cast(a.id as text) from t_actions a where a.type_id = x.choose_type_id " +
						"and a.action_code = x.choose_action_code)" + V + " from t_patternarg x " +
						"order by x.pat_id, x.arg_id, x.id"), true);
					break;
				case "apt_segments_view":
					batch.AddSet(batch.Sqlite("select seg_num, coalesce(seg_text, '') as seg_text from t_segments " +
						"where sid = ? order by seg_num", Text(named["@sid"])));
					break;
				case "apt_segments_any":
					Segments(batch, named);
					break;
				// This method serves only the procedure names listed above and raises
				// OleDbException for any other, whereas SQL Server runs any procedure the database
				// defines.
				default:
					throw new OleDbException("Хранимая процедура не найдена: " + name);
			}
		}

		#endregion

		#region Процедуры

		/// <summary> ap_getid @id out: новый идентификатор из счётчика. </summary>
		private static void GetId(Batch batch, object argument)
		{
			Batch.OutArgument output = (Batch.OutArgument)argument;
			batch.Sqlite("update t_getid set last_id = last_id + 1");
			ResultSet set = batch.Sqlite("select cast(last_id as integer) from t_getid");
			batch.SetVariable(output.Name, Convert.ToDecimal(((object[])set.Rows[0])[0]));
		}

		/// <summary> ap_type_load ?: тип документа со всеми подчинёнными записями. </summary>
		private static void TypeLoad(Batch batch, object sid)
		{
			string id = Text(sid);
			for (int i = 0; i < g_typeSets.Length; i++)
				AddSet(batch, batch.Sqlite(g_typeSets[i], id), g_typeVersioned[i]);
		}

		/// <summary> Загрузчик списка: корневая запись и записи списка. </summary>
		private static void List(Batch batch, string rootName, string query, bool versioned)
		{
			ResultSet root = new ResultSet("id", "parent_id", "relation", "state", "name", "remark");
			root.Add(ROOT, null, "root", null, rootName, null);
			batch.AddSet(root);
			AddSet(batch, batch.Sqlite(query), versioned);
		}

		/// <summary> apt_segments_any @action = 1 (добавить) | 3 (удалить все) строки @sid. </summary>
		private static void Segments(Batch batch, Hashtable named)
		{
			int action = Convert.ToInt32(named["@action"]);
			string sid = Text(named["@sid"]);
			switch (action)
			{
				case 1:
					batch.Sqlite("insert into t_segments (sid, seg_num, seg_text) values (?, ?, ?)",
						sid, named["@seg_num"], Text(named["@seg_text"]));
					break;
				case 3:
					batch.Sqlite("delete from t_segments where sid = ?", sid);
					break;
				default:
					throw new OleDbException("apt_segments_any: неизвестное действие " + action + ".");
			}
		}

		#endregion

		#region Вспомогательные

		private static string Text(object value)
		{
			return value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Добавляет набор; в блоке версии пустые даты и площадки заменяются значениями по
		/// умолчанию (дата 01.01.2000, локальная площадка), как их заполнил бы сервер.
		/// </summary>
		private static void AddSet(Batch batch, ResultSet set, bool versioned)
		{
			if (versioned && set.Rows.Count > 0)
			{
				ResultSet local = batch.Sqlite("select cast(id as text) from t_sites order by coalesce(is_local, 0) desc, id");
				object site = local.Rows.Count > 0 ? ((object[])local.Rows[0])[0] : (object)ROOT;
				foreach (object[] row in set.Rows)
				{
					int n = row.Length;
					row[n - 7] = Date(row[n - 7]);
					row[n - 4] = Date(row[n - 4]);
					if (row[n - 8] is DBNull) row[n - 8] = site;
					if (row[n - 1] is DBNull) row[n - 1] = site;
				}
			}
			batch.AddSet(set);
		}

		private static object Date(object value)
		{
			return value is DateTime ? value : new DateTime(2000, 1, 1);
		}

		#endregion
	}
}
