/*
 * Holds, as compile-time string constants, the SQL texts for looking up metadata identifiers, the
 * Russian error message texts and the Russian parameter display names for the document-type
 * reflection component. Every find query selects an id column and compares each code
 * case-insensitively by wrapping both sides in upper(). Most of them join through dbo.t_types and
 * dbo.t_aladdin_products so that a type is named by its type code plus its product code. Values go
 * in through positional ? placeholders, so a caller must bind them in exactly the order the where
 * clause lists them. The class has only const members, so it holds no state and needs no call
 * order.
 */
namespace Aladdin.Kernel.Reflection
{
	/// <summary> Определяет класс констант для компоненты отражения типов Документа.
	/// </summary>
	/// <version> $Revision: 1.38 $
	/// </version>
	internal sealed class Const
	{
		// Запросы
		public const string QUERY_FIND_ACTION = "select t_actions.id from dbo.t_actions" + ", dbo.t_types, dbo.t_aladdin_products where t_aladdin_products.id = t_types.product_id and t_types.id = t_actions.type_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?) and upper(t_actions.action_code) = upper(?)";
		/// <summary>
		/// Parameters bind by position in this order: source type code and product, target type
		/// code and product, relation code, method type code and product, method code.
		/// </summary>
		public const string QUERY_FIND_ACTIONRELATION = "select ar.id from dbo.t_action2relation ar, dbo.t_relation r" + ", dbo.t_actions a, dbo.t_types t1, dbo.t_types t2, dbo.t_types t3, dbo.t_aladdin_products ap1, dbo.t_aladdin_products ap2, dbo.t_aladdin_products ap3 where r.id = ar.rel_id and a.id = ar.action_id and t1.id = r.s_type_id and t2.id = r.t_type_id and t3.id = a.type_id and ap1.id = t1.product_id and ap2.id = t2.product_id and ap3.id = t3.product_id and upper(t1.type_code) = upper(?) and upper(ap1.product_code) = upper(?) and upper(t2.type_code) = upper(?) and upper(ap2.product_code) = upper(?) and upper(r.rel_code) = upper(?) and upper(t3.type_code) = upper(?) and upper(ap3.product_code) = upper(?) and upper(a.action_code) = upper(?)";
		/// <summary>
		/// Takes eleven values in this order: the relation's source type code and product, its
		/// target type code and product, the relation code, the method's type code and product, the
		/// method code, then the property's own type code and product, and the property code.
		/// Aliases t2 and t3 are the relation ends, and t1 is the property's type.
		/// </summary>
		public const string QUERY_FIND_ACTIONRELATIONPROPERTY = "select arp.id from dbo.t_action2relation2props arp" + ", dbo.t_props p, dbo.t_action2relation ar, dbo.t_relation r, dbo.t_actions a" + ", dbo.t_types t1, dbo.t_types t2, dbo.t_types t3, dbo.t_types t4, dbo.t_aladdin_products ap1" + ", dbo.t_aladdin_products ap2, dbo.t_aladdin_products ap3, dbo.t_aladdin_products ap4 where p.id = arp.prop_id and ar.id = arp.action2rel_id" + "\tand r.id = ar.rel_id and a.id = ar.action_id and t1.id = p.type_id and t2.id = r.s_type_id and t3.id = r.t_type_id and t4.id = a.type_id and ap1.id = t1.product_id and ap2.id = t2.product_id and ap3.id = t3.product_id and ap4.id = t4.product_id and upper(t2.type_code) = upper(?) and upper(ap2.product_code) = upper(?) and upper(t3.type_code) = upper(?) and upper(ap3.product_code) = upper(?) and upper(r.rel_code) = upper(?) and upper(t4.type_code) = upper(?) and upper(ap4.product_code) = upper(?) and upper(a.action_code) = upper(?) and upper(t1.type_code) = upper(?) and upper(ap1.product_code) = upper(?) and upper(p.prop_code) = upper(?)";
		/// <summary>
		/// Binds alias name first, then the owning type code and its product code.
		/// </summary>
		public const string QUERY_FIND_ALIAS = "select a.id from dbo.t_aliases a, dbo.t_types t, dbo.t_aladdin_products ap where t.id = a.doc_type_id and ap.id = t.product_id and upper(a.alias_name) = upper(?) and upper(t.type_code) = upper(?) and upper(ap.product_code) = upper(?)";
		/// <summary>
		/// Takes six values: the source method's type code, product and method code, then the same
		/// three for the target method.
		/// </summary>
		public const string QUERY_FIND_BIND = "select t_binds.id from dbo.t_binds, dbo.t_actions a1, dbo.t_types t1, dbo.t_aladdin_products p1" + ",\tdbo.t_actions a2, dbo.t_types t2, dbo.t_aladdin_products p2 where a1.id = t_binds.s_action_id and t1.id = a1.type_id and p1.id = t1.product_id and a2.id = t_binds.t_action_id and t2.id = a2.type_id and p2.id = t2.product_id and upper(t1.type_code) = upper(?) and upper(p1.product_code) = upper(?) and upper(a1.action_code) = upper(?) and upper(t2.type_code) = upper(?) and upper(p2.product_code) = upper(?) and upper(a2.action_code) = upper(?)";
		/// <summary>
		/// Binds type code, product code, method code, then the calculated field code, four values
		/// in all.
		/// </summary>
		public const string QUERY_FIND_CALCPROP = "select t_calcprop.id from dbo.t_calcprop, dbo.t_actions, dbo.t_types, dbo.t_aladdin_products" + " where t_aladdin_products.id = t_types.product_id and t_types.id = t_actions.type_id and t_actions.id = t_calcprop.action_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?) and upper(t_actions.action_code) = upper(?) and upper(t_calcprop.calc_code) = upper(?)";
		/// <summary>
		/// Binds type code, product code, method code, then the filter argument code; the returned
		/// id is a t_filter2action row.
		/// </summary>
		public const string QUERY_FIND_FILTER = "select t_filter2action.id from dbo.t_filter2action, dbo.t_actions, dbo.t_types" + ", dbo.t_aladdin_products where t_aladdin_products.id = t_types.product_id and t_types.id = t_actions.type_id and t_actions.id = t_filter2action.action_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?) and upper(t_actions.action_code) = upper(?) and upper(t_filter2action.filter_code) = upper(?)";
		/// <summary>
		/// Binds type code, product code, then the property code.
		/// </summary>
		public const string QUERY_FIND_PROPERTY = "select t_props.id from dbo.t_props, dbo.t_types, dbo.t_aladdin_products" + " where t_aladdin_products.id = t_types.product_id and t_types.id = t_props.type_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?) and upper(t_props.prop_code) = upper(?)";
		/// <summary>
		/// Takes five values: source type code and product, target type code and product, then the
		/// relation code.
		/// </summary>
		public const string QUERY_FIND_RELATION = "select t_relation.id from dbo.t_relation, dbo.t_types t1, dbo.t_aladdin_products p1" + ", dbo.t_types t2, dbo.t_aladdin_products p2 where p1.id = t1.product_id and t1.id = t_relation.s_type_id and p2.id = t2.product_id and t2.id = t_relation.t_type_id and upper(t1.type_code) = upper(?) and upper(p1.product_code) = upper(?) and upper(t2.type_code) = upper(?) and upper(p2.product_code) = upper(?) and upper(t_relation.rel_code) = upper(?)";
		/// <summary>
		/// Binds type code, product code, then the state code.
		/// </summary>
		public const string QUERY_FIND_STATE = "select t_states.id from dbo.t_states, dbo.t_types, dbo.t_aladdin_products" + " where t_aladdin_products.id = t_types.product_id and t_types.id = t_states.type_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?) and upper(t_states.state_code) = upper(?)";
		/// <summary>
		/// The state side comes first (its type code, product and state code), then the method side
		/// (its type code, product and method code), because the state and the method may belong to
		/// different types.
		/// </summary>
		public const string QUERY_FIND_STATEACTION = "select t_state2action.id from dbo.t_state2action, dbo.t_actions, dbo.t_types t1" + ", dbo.t_aladdin_products p1, dbo.t_states, dbo.t_types t2, dbo.t_aladdin_products p2 where t_actions.id = t_state2action.action_id and t1.id = t_actions.type_id and p1.id = t1.product_id and t_states.id = t_state2action.state_id and t2.id = t_states.type_id and p2.id = t2.product_id and upper(t2.type_code) = upper(?) and upper(p2.product_code) = upper(?) and upper(t_states.state_code) = upper(?) and upper(t1.type_code) = upper(?) and upper(p1.product_code) = upper(?) and upper(t_actions.action_code) = upper(?)";
		/// <summary>
		/// Same shape as the state-method query: state type code, product and state code, then the
		/// property's type code, product and property code.
		/// </summary>
		public const string QUERY_FIND_STATEPROPERTY = "select t_state2prop.id from dbo.t_state2prop, dbo.t_props, dbo.t_types t1" + ", dbo.t_aladdin_products p1, dbo.t_states, dbo.t_types t2, dbo.t_aladdin_products p2 where t_props.id = t_state2prop.prop_id and t1.id = t_props.type_id and p1.id = t1.product_id and t_states.id = t_state2prop.state_id and t2.id = t_states.type_id and p2.id = t2.product_id and upper(t2.type_code) = upper(?) and upper(p2.product_code) = upper(?) and upper(t_states.state_code) = upper(?) and upper(t1.type_code) = upper(?) and upper(p1.product_code) = upper(?) and upper(t_props.prop_code) = upper(?)";
		/// <summary>
		/// Needs only two values, type code then product code, which makes it the base lookup the
		/// other queries extend.
		/// </summary>
		public const string QUERY_FIND_TYPE = "select t_types.id from dbo.t_types, dbo.t_aladdin_products" + " where t_aladdin_products.id = t_types.product_id and upper(t_types.type_code) = upper(?) and upper(t_aladdin_products.product_code) = upper(?)";
		/// <summary>
		/// Binds pattern name and then product code; patterns link to a product directly, with no
		/// type in between.
		/// </summary>
		public const string QUERY_FIND_PATTERN = "select p.id from dbo.t_patterns p" + ", dbo.t_aladdin_products ap where ap.id = p.product_id and upper(p.pat_name) = upper(?) and upper(ap.product_code) = upper(?)";
		/// <summary>
		/// Binds argument name, then pattern name, then product code.
		/// </summary>
		public const string QUERY_FIND_PATTERNARG = "select pa.id from dbo.t_patternarg pa" + ", dbo.t_patterns p, dbo.t_aladdin_products ap where p.id = pa.pat_id and ap.id = p.product_id and upper(pa.arg_name) = upper(?) and upper(p.pat_name) = upper(?) and upper(ap.product_code) = upper(?)";
		/// <summary>
		/// Unlike the other queries, this matches on product_name rather than product_code and
		/// takes a single value.
		/// </summary>
		public const string QUERY_FIND_PRODUCT = "select id from dbo.t_aladdin_products where upper(product_name) = upper(?)";
		/// <summary>
		/// Looks up a state name on its own, with no type or product qualifier.
		/// </summary>
		public const string QUERY_FIND_STATENAME = "select t_states_list.id from dbo.t_states_list where upper(state_name) = upper(?)";
		/// <summary>
		/// Binds id then type_id. It yields a single row holding 1 when the pair exists in
		/// dbo.t_simples and no row otherwise, so callers test for presence rather than read a
		/// value.
		/// </summary>
		public const string QUERY_SIMPLE_EXISTS = "select 1 from dbo.t_simples where id = ? and type_id = ?";
		/// <summary>
		/// Same presence test as the query above, against dbo.t_block_simples instead.
		/// </summary>
		public const string QUERY_SIMPLE_TYPED_EXISTS = "select 1 from dbo.t_block_simples where id = ? and type_id = ?";
		/// <summary>
		/// The load statements execute stored procedures that take no parameters, so nothing is
		/// bound before running them.
		/// </summary>
		public const string QUERY_LOAD_NUMGENS = "exec dbo.ap_numgens_load";
		public const string QUERY_LOAD_STATENAMES = "exec dbo.ap_statenames_load";
		public const string QUERY_LOAD_SITES = "exec dbo.ap_sites_load";
		public const string QUERY_LOAD_PRODUCTS = "exec dbo.ap_products_load";
		public const string QUERY_LOAD_PATTERNS = "exec dbo.ap_patterns_load";

		// Сообщения об ошибках
		public const string ERR_TYPE_NOT_LOADED = "Тип документа не загружен.";
		/// <summary>
		/// Says a deferred call can only be placed in scenarios started by non-private methods of
		/// the Document class.
		/// </summary>
		public const string ERR_DEFFERED_REQUEST_INVALID = "Отложенный вызов может быть размещён только" + " в сценария, инициируемых не private методами класса Document.";
		/// <summary>
		/// The three deferred-call messages cover an invalid placement, a failed placement and a
		/// call left unprocessed.
		/// </summary>
		public const string ERR_DEFFERED_REQUEST_NOT_PLACED = "Отложенный вызов не может быть размещён.";
		public const string ERR_DEFFERED_REQUEST_NOT_PROCESSED = "Отложенный вызов не обработан.";
		/// <summary>
		/// Each *_NOT_LOADED text pairs with a QUERY_LOAD_* statement above: number generators,
		/// state names, sites, patterns and products.
		/// </summary>
		public const string ERR_NUMGEN_NOT_LOADED = "Генераторы номеров незагружены.";
		public const string ERR_STATENAMES_NOT_LOADED = "Наименования статусов не загружены.";
		public const string ERR_SITES_NOT_LOADED = "Список площадок не загружен.";
		public const string ERR_PATTERNS_NOT_LOADED = "Шаблоны методов не загружены.";
		public const string ERR_PRODUCTS_NOT_LOADED = "Список установленных продуктов не загружен.";
		/// <summary>
		/// Says the hierarchy of the document's records was not restored.
		/// </summary>
		public const string ERR_HIERARCHY_NOT_RESTORED = "Иерархия записей документа не восстановлена.";
		/// <summary>
		/// Says connection-level caches were not cleared.
		/// </summary>
		public const string ERR_CACHES_NOT_CLEARED = "Кэши уровня соединения не очищены.";
		/// <summary>
		/// The name mentions an event connected, but the text says the connection is not
		/// initialized.
		/// </summary>
		public const string ERR_EVENT_CONNECTED = "Подключение не проинициализировано.";
		/// <summary>
		/// The *_NOT_RETRIEVED texts say the corresponding list was not obtained, as opposed to not
		/// loaded.
		/// </summary>
		public const string ERR_NUMGEN_NOT_RETRIEVED = "Список генераторов номеров не получен.";
		public const string ERR_STATENAMES_NOT_RETRIEVED = "Список наименований состояний не получен.";
		public const string ERR_SITES_NOT_RETRIEVED = "Список площадок не получен.";
		public const string ERR_PATTERNS_NOT_RETRIEVED = "Список шаблонов не получен.";
		public const string ERR_PRODUCTS_NOT_RETRIEVED = "Список продуктов не получен.";
		public const string ERR_SYSTEM_DOC_NOT_FOUND = "Системный документ не найден.";
		/// <summary>
		/// Says the number of parts in a document code differs from the number of parameters of the
		/// matching query. For example, QUERY_FIND_TYPE has two placeholders and
		/// QUERY_FIND_ACTIONRELATIONPROPERTY has eleven, so a code must split into exactly that
		/// many parts.
		/// </summary>
		public const string ERR_CODE_QUERY_DONT_MATCH = "Количество частей кода документа" + " не совпадает с количеством параметров соответствующего запроса.";
		/// <summary>
		/// Each find query above returns no row when a code does not match, and each has a matching
		/// *_NOT_FOUND text from here down.
		/// </summary>
		public const string ERR_ACTION_NOT_FOUND = "Метод документа не найден.";
		public const string ERR_ACTIONRELATION_NOT_FOUND = "Метод по связи документа не найден.";
		public const string ERR_ACTIONRELATIONPROP_NOT_FOUND = "Поле метода по связи документа не найдено.";
		public const string ERR_ALIAS_NOT_FOUND = "Алиас документа не найден.";
		public const string ERR_BIND_NOT_FOUND = "Связь методов не найдена.";
		public const string ERR_CALCPROP_NOT_FOUND = "Вычисляемое поле метода не найдено.";
		public const string ERR_FILTER_ARG_NOT_FOUND = "Параметр фильтра не найден.";
		public const string ERR_NUMGEN_NOT_FOUND = "Генератор номеров не найден.";
		public const string ERR_PATTERN_ARG_NOT_FOUND = "Аргумент шаблона не найден.";
		public const string ERR_PATTERN_NOT_FOUND = "Шаблон не найден.";
		/// <summary>
		/// The product message covers two cases in one text: the product was not found, or it was
		/// found but not activated.
		/// </summary>
		public const string ERR_PRODUCT_NOT_FOUND = "Продукт не найден или не активирован.";
		public const string ERR_PROPERTY_NOT_FOUND = "Поле документа не найдено.";
		public const string ERR_RELATION_NOT_FOUND = "Связь документов не найден.";
		public const string ERR_SITE_NOT_FOUND = "Площадка не найден.";
		public const string ERR_STATEACTION_NOT_FOUND = "Допуск к методу не найден.";
		public const string ERR_STATE_NOT_FOUND = "Статус документа не найден.";
		public const string ERR_STATENAME_NOT_FOUND = "Наименование статуса не найдено.";
		public const string ERR_STATEPROPERTY_NOT_FOUND = "Допуск к свойству не найден.";
		/// <summary>
		/// Says the value cannot be converted to the required type.
		/// </summary>
		public const string ERR_TYPE_CAST_INVALID = "Преобразование значения к требуемому типу невозможно.";
		public const string ERR_VALUE_NOT_RETRIEVED = "Значение не получено.";
		/// <summary>
		/// Generic text for a query that returned no data at all.
		/// </summary>
		public const string ERR_QUERY_NO_DATA = "Запрос не вернул данных.";

		// Имена параметров
		public const string PARM_TYPE = "Тип документа";
		/// <summary>
		/// Has the same text as PARM_ID, so the two names cannot be told apart in a message by
		/// their text alone.
		/// </summary>
		public const string PARM_TYPE_ID = "Идентификатор";
		/// <summary>
		/// Display name for the call-delegate argument, as used for deferred requests.
		/// </summary>
		public const string PARM_REQUEST = "Делегат вызова";
		public const string PARM_TYPE_CODE = "Код типа документа";
		public const string PARM_DOC_CODE = "Код документа";
		public const string PARM_ID = "Идентификатор";
		/// <summary>
		/// PARM_TYPE_SRC and PARM_TYPE_TRG name the value's type and the target type in a
		/// conversion, alongside PARM_VALUE.
		/// </summary>
		public const string PARM_TYPE_SRC = "Тип значения";
		public const string PARM_TYPE_TRG = "Целевой тип";
		public const string PARM_VALUE = "Значение";
		public const string PARM_INDEX = "Индекс";
		public const string PARM_NAME = "Наименование";
	}
}
