/*
 * Builds SQL text and IDbCommand objects for reading and writing documents, using the metadata of
 * a DocumentType and the values of a DataNode. The list and relation queries share a
 * table-to-alias map from GetTablesAliases4List and a common select/from body from
 * BuildQueryForListInternal. Each caller then appends the id-equality joins between the type's
 * tables and its own filter. The code and existence lookups walk unique-index properties
 * recursively, joining the tables of referenced types and sharing one alias counter passed by
 * reference. The insert and update builders emit one statement per table in a single command text,
 * adding positional parameters in the same order as their question marks.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Aladdin.Kernel;
using Aladdin.Kernel.Reflection;
using Aladdin.Services;

namespace Docman2.Data
{
	/// <summary> 
	/// Формирует запросы для получения данных из базы. 
	/// </summary>
	internal class QueryBuilder
	{
		/// <summary>
		/// Возвращает элемент массива value по переданному имени поля.
		/// </summary>
		/// <param name="field">Имя поля.</param>
		/// <param name="values">Массив из которого выбирать значения.</param>
		/// <returns>Элемент массива value по переданному имени поля.</returns>
		public static ValueData GetValueByField(string field, ValueData[] values)
		{
			try
			{
				// Linear search with case-sensitive string equality; the first value whose Field
				// matches wins, so a duplicated field name hides any later entries.
				for (int i = 0; i < values.Length; i++)
					if (values[i].Field == field)
						return values[i];
				// Thrown inside the try on purpose, so the catch below wraps it like any other
				// failure (including a null values array) and attaches the field name.
				throw new ApplicationException("Значение по имени поля не найдено.");
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Поиск значения по имени поля завершён по ошибке.", exception);
				aladdinException.AddParameter("Имя поля", field);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Преобразует имя поля t_relation.sid_asname в имя поля в таблице t_records.
		/// </summary>
		/// <param name="sidAsName">Имя поля t_relation.sid_asname.</param>
		/// <returns>Имя поля в таблице t_records. Формат: *_id</returns>
		public static string SidAsNameConvert(string sidAsName)
		{
			try
			{
				// Null and empty both map to the plain "id" column. Otherwise "_s" is stripped,
				// e.g. "ref_id_s" becomes "ref_id", and "_sid" is replaced wherever it occurs,
				// e.g. "doc_sid" becomes "doc_id".
				if (sidAsName == null || sidAsName == string.Empty)
					return "id";
				else if (sidAsName.EndsWith("_s"))
					return sidAsName.Substring(0, sidAsName.Length - 2);
				else if (sidAsName.EndsWith("_sid"))
					return sidAsName.Replace("_sid", "_id");
				else
					throw new AladdinException("Имя поля в t_relation.sid_asname не оканчивается на _id_s или _sid.");
			}
			catch (Exception exception)
			{
				// The AladdinException thrown in the else branch is also caught here and wrapped a
				// second time, together with the alias that could not be converted.
				AladdinException aladdinException = new AladdinException("Алиас поля в имя не преобразован.", exception);
				aladdinException.AddParameter("Алиас поля", sidAsName);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Собирает фильтр WHERE для таблицы t_items на основе родительского документа.
		/// </summary>
		/// <param name="doc">Родительский документ.</param>
		/// <remarks>
		/// Предотвращает зацикливание при рекурсивной загрузке документов.
		/// Пример:
		/// если parent = 3, parent-1 = 2, parent-2 = 1, parent-3 = 4, то
		/// итоговый селект должен быть: 
		/// select id, type_id, item_name, state_id from t_items where parent = 3 and parentReferenceID not in ( 3, 2, 1, 4 ) 
		/// </remarks>
		/// <returns>Фильтр WHERE.</returns>
		public static string GetUniquessFilter(DataNode doc)
		{
			// Declared outside the try only so it stays in scope; doc itself is walked up in
			// place, so the catch reports the ancestor reached at the moment of failure rather
			// than the original node.
			StringBuilder uniqueness = null;

			try
			{
				uniqueness = new StringBuilder();

				// The result is a comma-separated list for an SQL "not in ( ... )". For example, a
				// node with Id 3 whose ancestors have Ids 2, 1 and 4 yields "'3', '2', '1', '4'".
				uniqueness.Append(QuoteLiteral(doc.Id));
				// Stops at the root, whose Parent is null; the node passed in is always the first
				// element of the list.
				while (doc.Parent != null)
				{
					doc = doc.Parent;
					uniqueness.Append(", ");
					uniqueness.Append(QuoteLiteral(doc.Id));
				}

				return uniqueness.ToString();
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Фильтр уникальности для загрузки документов не собран.", exception);
				aladdinException.AddParameter("Документ", doc);
				throw aladdinException;
			}
		}

		/// <summary> Возвращает значение в виде строкового литерала SQL. </summary>
		private static string QuoteLiteral(string value)
		{
			// A null id becomes the bare SQL keyword null, not a quoted string.
			if (value == null)
				return "null";
			// Embedded single quotes are doubled, so "a'b" becomes "'a''b'", and the value stays
			// one literal.
			return "'" + value.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Fills aliases with each table of the type mapped to " t0", " t1" and so on, by position
		/// in Properties.Tables. The leading space lets callers append an alias directly after a
		/// table name. The Hashtable must be empty, because Add throws on a key that is already
		/// present.
		/// </summary>
		private static void GetTablesAliases4List(DocumentType type, out string[] tables, Hashtable aliases)
		{
			// retrieve tables from properties
			tables = type.Properties.Tables;
			// Because tables is an out parameter, the caller receives the very array that the
			// alias numbers were derived from, so tables[i] always has alias " ti".
			for (int i = 0; i < tables.Length; i++)
				// bind alias to the table in hash
				aliases.Add(tables[i], " t" + i.ToString());

			// Связи не используются, т.к. для связи есть отдельный метод BuildQueryForRelated.
		}

		/// <summary>
		/// Produces "select ... from ..." with the tables listed comma-separated and no join
		/// conditions. A missing key in aliases yields null, and StringBuilder appends nothing for
		/// null. When isItem is true, the query already ends in a where clause, so callers must
		/// continue it with "and".
		/// </summary>
		private static string BuildQueryForListInternal(DocumentType itemType, string[] tables, Hashtable aliases, bool isItem)
		{
			StringBuilder select = null;
			StringBuilder from = null;
			StringBuilder query = null;

			try
			{
				select = new StringBuilder();
				from = new StringBuilder();
				query = new StringBuilder();

				// The sid column is the first table's id converted to varchar, placed ahead of the
				// type's own columns.
				select.Append(Environment.NewLine);
				select.Append("    ");
				select.Append("sid = convert(varchar,");
				select.Append(aliases[tables[0]]);
				select.Append(".id),");
				select.Append(Environment.NewLine);
				select.Append("    ");
				select.Append("display_name = ");
				// The display_name expression is read from view configuration keyed by "<type
				// code> : <product code>" and inserted into the SQL text as is.
				select.Append(DataHelper.GetViewConfigValue(itemType.Code + " : " + itemType.Product.Code, "DisplayName"));
				select.Append(',');
				select.Append(Environment.NewLine);
				select.Append("   ");
				select.Append(aliases[tables[0]]);
				select.Append(".id");

				from.Append("dbo.");
				from.Append(tables[0]);
				from.Append(aliases[tables[0]]);

				// Each property is qualified by the alias of its own table, so properties spread
				// across several tables of the type all resolve through the same map.
				for (int i = 0; i < itemType.Properties.Count; i++)
				{
					select.Append(',');
					select.Append(Environment.NewLine);
					select.Append("    ");
					select.Append(aliases[itemType.Properties[i].TableName]);
					select.Append('.');
					select.Append(itemType.Properties[i].FieldName);
				}

				// The joins between these tables are not written here: BuildQueryForList and
				// BuildQueryForRelated add the id equalities to the WHERE clause themselves.
				for (int i = 1; i < tables.Length; i++)
				{
					from.Append(", dbo.");
					from.Append(tables[i]);
					from.Append(aliases[tables[i]]);
				}

				// Item documents also carry name, remark and state from t_items, so t_items is
				// added to the from list.
				if (isItem)
				{
					select.Append(',');
					select.Append(Environment.NewLine);
					select.Append("    t_items.item_name,");
					select.Append(Environment.NewLine);
					select.Append("    t_items.item_remark,");
					select.Append(Environment.NewLine);
					select.Append("    t_items.state_id");

					from.Append(", dbo.t_items");
				}

				query.Append("select");
				query.Append(select);
				query.Append(Environment.NewLine);
				query.Append("from ");
				query.Append(from);

				// t_items is tied to the table of the first property, restricted to this type's
				// SID, and limited to rows whose state belongs to class 0.
				if (isItem)
				{
					query.Append(Environment.NewLine);
					query.Append("where t_items.id = ");
					query.Append(aliases[itemType.Properties[0].TableName]);
					query.Append(".id");
					query.Append(Environment.NewLine);
					query.Append("	and t_items.type_id = ");
					query.Append(itemType.SID);
					query.Append(Environment.NewLine);
					query.Append("	and exists (select 1 from dbo.t_states where id = t_items.state_id and class_id = 0)");
				}

				return query.ToString();
			}
			catch (Exception exception)
			{
				// The partially built select and from sections are attached to the exception to
				// show how far construction got.
				AladdinException aladdinException = new AladdinException("Запрос для получения списка документов не собран.", exception);
				aladdinException.AddParameter("Тип документа", itemType);
				aladdinException.AddParameter("Секция from", from);
				aladdinException.AddParameter("Список полей", select);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Возвращает зарпос для селекта строк из БД по переданному типу.
		/// </summary>
		/// <param name="itemType">Тип документов.</param>
		/// <param name="isItem">Тип документа при создании (Запись или информационный документ).</param>
		/// <returns>Запрос для селекта строк из БД по переданному типу.</returns>
		public static string BuildQueryForList(DocumentType itemType, bool isItem)
		{
			// Each table after the first is joined to the previous one by id. For tables A, B and
			// C without items, the query gets "where t1.id = t0.id" and then "and t2.id = t1.id".
			// With isItem, every join starts with "and" because the internal builder already
			// opened the where clause.
			string[] tables = null;
			Hashtable aliases = null;
			string query = string.Empty;

			// this part of code just retrieve tables names and aliases for it's
			GetTablesAliases4List(itemType, out tables, aliases = new Hashtable());

			// build query from table and aliases
			query = BuildQueryForListInternal(itemType, tables, aliases, isItem);

			// каждая следующая таблица типа связывается с предыдущей по id
			for (int i = 1; i < tables.Length; i++)
				query += Environment.NewLine + ((isItem || i > 1) ? "	and" : "where") + aliases[tables[i]] + ".id = " + aliases[tables[i - 1]] + ".id";
			
			// No catch here: failures in the two helpers already arrive as AladdinException.
			return query;
		}

		/// <summary>
		/// Возвращает зарпос для селекта строк из БД по переданной цепочке связей.		
		/// </summary>
		/// <param name="start">Связь родительского документа.</param>
		/// <param name="end">Связь дочернего документа.</param>
		/// <param name="parent">Родительский документ.</param>
		/// <param name="isItem">Флаг информационного документа.</param>
		/// <returns>
		/// Зарпос для селекта строк из БД по переданной цепочке связей.		
		/// </returns>
		public static string BuildQueryForRelated(Relation start, Relation end, DataNode parent, bool isItem)
		{
			// The list body and the conditions are built for end.Target, the type of the child
			// documents. start decides how the child rows are tied to the parent.
			StringBuilder where = null;
			StringBuilder query = null;
			Hashtable aliases = null;
			string[] tables = null;
			// for ref_id_s
			string referenceId = string.Empty;

			
			// The where builder is created inside the try so the catch can attach whatever part of
			// the clause was built.
			try
			{
				where = new StringBuilder();
				query = new StringBuilder();

				// Same alias scheme as BuildQueryForList, so the join conditions below and the
				// select body agree on aliases.
				GetTablesAliases4List(end.Target, out tables, aliases = new Hashtable());
						
				// add first condition
				if (isItem)
					where.Append("	and");
				where.Append(aliases[tables[0]]);
				where.Append(".");
				// if last relation is by id_s, id_sid, id
				switch (start.ClassID)
				{
					// Reference classes. The parent holds the child's id in the field of
					// start.Property, so the child is selected by "id = '<value>'".
					case 0:
					case 2:
					case ClassID.Link://link_id
					case 8://link_s
						// ref_id_s or ref_s
						// take value offs parent record
						referenceId = Convert.ToString(GetValueByField(start.Property.FieldName, parent.Values).Value);
						// Convert.ToString turns a null value into an empty string. An empty
						// reference means there is no child to load, so the method returns an
						// empty string instead of a query.
						if (referenceId == null || string.Empty == referenceId)
							return string.Empty;
						where.Append("id = ");
						where.Append(QuoteLiteral(referenceId));
						break;

					// Back-reference classes. The child table holds the parent's id in a column
					// named from SIDAsName, e.g. "ref_id_s" gives ref_id. The ancestor-id filter
					// from GetUniquessFilter then keeps the parent and its ancestors out of the
					// result, so recursive loading cannot cycle.
					case 1:
					case 5://mul_id_sid
					case 7://mul_id_s
						// id_s or ref_s
						// id here from parent
						where.Append(SidAsNameConvert(start.SIDAsName));
						where.Append(" = ");
						where.Append(QuoteLiteral(parent.Id));
						where.Append(Environment.NewLine);
						where.Append("    and");
						where.Append(aliases[tables[0]]);

						// build uniq filter here, id should not occur here
						where.Append(".id not in ( ");
						where.Append(GetUniquessFilter(parent));
						where.Append(" )");
						break;
					// The ArgumentException is caught below and wrapped with both relations, the
					// parent and the partial where clause.
					default:
						throw new ArgumentException("Передана связь некорректного класса.", "relation");
				}

				// Same id chaining between the target type's tables as in BuildQueryForList,
				// emitted as "and" terms after the first condition.
				for (int i = 1; i < tables.Length; i++)
				{
					where.Append(Environment.NewLine);
					where.Append("	and");
					where.Append(aliases[tables[i]]);
					where.Append(".id = ");
					where.Append(aliases[tables[i - 1]]);
					where.Append(".id");
				}

				// With isItem, the internal body already ends in a where clause and the condition
				// above starts with "and". Otherwise "where " is supplied here before the
				// condition.
				query.Append(BuildQueryForListInternal(end.Target, tables, aliases, isItem));
				query.Append(Environment.NewLine);

				if (!isItem)
					query.Append("where ");
				query.Append(where);

				return query.ToString();
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Запрос для получения документов по связи не собран.", exception);
				aladdinException.AddParameter("Последняя связь цепочки", end);
				aladdinException.AddParameter("Первая связь цепочки", start);
				aladdinException.AddParameter("Родительский документ", parent);
				aladdinException.AddParameter("Секция where", where);
				throw aladdinException;
			}
		}
		
		/// <summary>
		/// Recursive step. For each property in unique group 1, it either selects the column or
		/// follows it as an id reference into another type. Table aliases are "t" followed by the
		/// alias number and the table's position, e.g. t01 for this type's second table at alias 0.
		/// aliasString is captured on entry, so this level's columns keep that prefix even after
		/// alias is advanced.
		/// </summary>
		private static void BuildQueryForCode(DocumentType type, StringBuilder select, StringBuilder from,
			StringBuilder where, ref int alias)
		{
			string aliasString = alias.ToString();
			string[] tables;
			int index;
			int j;
			int k;

			try
			{
				for (index = 0; index < type.Properties.Count; index++)
				{
					if (type.Properties[index].UniqueIndexNumber != 1)
						continue;

					// A numeric field of length 9 is treated as an id reference and needs a
					// Link-class relation on the same property object; reference equality is used.
					if (type.Properties[index].FieldType == "numeric" && // ссылка по идентификатору
						type.Properties[index].FieldLength == 9)
					{
						// найти по полю связь в описании типа
						for (j = 0; j < type.Relations.Count; j++)
							if (type.Properties[index] == type.Relations[j].Property
								&& type.Relations[j].ClassID == ClassID.Link)
								break;

						// по свойству связь в описании типа не найдена
						if (j == type.Relations.Count)
						{
							// Thrown when a reference field has no matching Link relation. It is
							// rethrown unchanged by the AladdinException catch below.
							AladdinException exception
								= new AladdinException("Автоматическая связь по полю уникальности не найдена.");
							exception.AddParameter("Тип документа", type);
							exception.AddParameter("Свойство", type.Properties[index]);
							throw exception;
						}

						// соединяем только таблицы не SIMPLES и SIMPLES_BLOCK1
						if (type.Relations[j].Target.Code != "SIMPLES"
							&& type.Relations[j].Target.Code != "SIMPLES_BLOCK1")
						{
							tables = type.Relations[j].Target.Properties.Tables;
							// alias is shared by reference across the whole recursion, so each
							// expanded reference gets a fresh number. From the root at 0, the
							// first reference becomes 1 (t10, t11, ...), a reference nested inside
							// it becomes 2, and the next root-level reference becomes 3.
							alias++;
							for (k = 0; k < tables.Length; k++)
							{
								from.Append(Environment.NewLine);
								from.Append("	inner join dbo.");
								from.Append(tables[k]);
								from.Append(" as t");
								from.Append(alias);
								from.Append(k);
								from.Append(" on t");
								from.Append(alias);
								from.Append(k);
								from.Append(".id = t");
								from.Append(aliasString);
								// Array.BinarySearch returns the table's position only when
								// Properties.Tables is in sorted order. That position is the
								// second digit of the alias assigned to the referencing table.
								from.Append(Array.BinarySearch(type.Properties.Tables, type.Properties[index].TableName));
								from.Append(".");
								from.Append(type.Properties[index].FieldName);
							}

							// After the joins, the referenced type's unique fields are collected
							// instead of the reference column; continue skips selecting the column
							// itself.
							BuildQueryForCode(type.Relations[j].Target, select, from, where, ref alias);
							continue;
						}
					}

					// The comma goes before every column except the first, so the select list has
					// no trailing separator.
					if (select.Length > 0)
						select.Append(',');
					select.Append(Environment.NewLine);
					select.Append('	');
					select.Append('t');
					select.Append(aliasString);
					select.Append(Array.BinarySearch(type.Properties.Tables, type.Properties[index].TableName));
					select.Append('.');
					select.Append(type.Properties[index].FieldName);
				}
			}
			catch (AladdinException)
			{
				// Exceptions already built here, or in a deeper recursion level, pass through
				// without being wrapped again at each level.
				throw;
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException(
					"Запрос для получения кода документа не собран.", exception);
				aladdinException.AddParameter("Тип документа", type);
				aladdinException.AddParameter("Список полей", select);
				aladdinException.AddParameter("Секция from", from);
				aladdinException.AddParameter("Секция where", where);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Returns a command selecting the group-1 unique fields of one document. Its id is bound
		/// to the single "?" in "t00.id = ?". No parameter object is added here, so the caller must
		/// add it.
		/// </summary>
		public static IDbCommand BuildQueryForCode(DocumentType type)
		{
			string[] tables = null;

			StringBuilder select = new StringBuilder();
			StringBuilder from = new StringBuilder();
			StringBuilder where = new StringBuilder();
			StringBuilder query = new StringBuilder();

			int alias = 0;
			int i;

			try
			{
				where.Append("t00.id = ?");

				tables = type.Properties.Tables;

				from.Append("dbo.");
				from.Append(tables[0]);
				from.Append(" as t00");
				// This type's own tables are chained by id as t00, t01, ... under alias 0, the
				// same prefix the recursive step uses for level 0.
				for (i = 1; i < tables.Length; i++)
				{
					from.Append(Environment.NewLine);
					from.Append("	inner join dbo.");
					from.Append(tables[i]);
					from.Append(" as t");
					from.Append('0');
					from.Append(i);
					from.Append(" on t");
					from.Append('0');
					from.Append(i);
					from.Append(".id = t");
					from.Append('0');
					from.Append(i - 1);
					from.Append(".id");
				}

				// The recursive step appends reference joins to from and fills select; alias
				// starts at 0, so the first referenced type gets 1.
				BuildQueryForCode(type, select, from, where, ref alias);

				// по свойствам первой группы уникальности поля не найдены
				if (select.Length == 0)
					throw new AladdinException("Поля уникальности первой группы не найдены.");

				// собрать запрос целиком
				query.Append("select");
				// select already begins with a newline, one per column, so no separator is needed
				// after "select".
				query.Append(select);
				query.Append(Environment.NewLine);
				query.Append("from ");
				query.Append(from);
				query.Append(Environment.NewLine);
				query.Append("where ");
				query.Append(where);

				return Connection.CreateCommand(query.ToString());
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Запрос для получения кода документа не получен.", exception);
				aladdinException.AddParameter("Тип документа", type);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Mirrors the code-query walk but uses left joins. For each leaf unique field it appends a
		/// case-insensitive "upper(col) = upper(?)" term to where. The "?" markers appear in
		/// recursion order, and callers must supply parameter values in that same order. select is
		/// only passed through for the error report.
		/// </summary>
		private static void BuildExistsQuery(DocumentType type, StringBuilder select, StringBuilder from,
			StringBuilder where, ref int alias)
		{
			string aliasString = alias.ToString();
			string[] tables;
			int index;
			int j;
			int k;

			try
			{
				for (index = 0; index < type.Properties.Count; index++)
				{
					if (type.Properties[index].UniqueIndexNumber != 1)
						continue;

					// ссылка по идентификатору
					if (type.Properties[index].FieldType == "numeric" && type.Properties[index].FieldLength == 9)
					{
						// найти по полю связь в описании типа
						for (j = 0; j < type.Relations.Count; j++)
							if (type.Properties[index] == type.Relations[j].Property
								&& type.Relations[j].ClassID == ClassID.Link)
								break;

						// по свойству связь в описании типа не найдена
						if (j == type.Relations.Count)
						{
							AladdinException exception
								= new AladdinException("Автоматическая связь по полю уникальности не найдена.");
							exception.AddParameter("Свойство", type.Properties[index]);
							throw exception;
						}

						// SIMPLES и SIMPLES_BLOCK1 не соединяем
						if (type.Relations[j].Target.Code != "SIMPLES"
							&& type.Relations[j].Target.Code != "SIMPLES_BLOCK1")
						{
							tables = type.Relations[j].Target.Properties.Tables;
							alias++;
							for (k = 0; k < tables.Length; k++)
							{
								from.Append(Environment.NewLine);
								from.Append("	left join dbo.");
								from.Append(tables[k]);
								from.Append(" as t");
								from.Append(alias);
								from.Append(k);
								from.Append(" on t");
								from.Append(alias);
								from.Append(k);
								from.Append(".id = t");
								from.Append(aliasString);
								from.Append(Array.BinarySearch(type.Properties.Tables, type.Properties[index].TableName));
								from.Append(".");
								from.Append(type.Properties[index].FieldName);
							}

							BuildExistsQuery(type.Relations[j].Target, select, from, where, ref alias);
							continue;
						}
					}

					// Terms after the first are joined with "and", so where holds one condition
					// per unique field.
					if (where.Length > 0)
					{
						where.Append(Environment.NewLine);
						where.Append("	and");
					}
					where.Append(" upper(t");
					where.Append(aliasString);
					where.Append(Array.BinarySearch(type.Properties.Tables, type.Properties[index].TableName));
					where.Append('.');
					where.Append(type.Properties[index].FieldName);
					where.Append(") = upper(?)");
				}
			}
			catch (AladdinException)
			{
				throw;
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException(
					"Запрос проверки наличия документа по коду не собран.", exception);
				aladdinException.AddParameter("Тип документа", type);
				aladdinException.AddParameter("Список полей", select);
				aladdinException.AddParameter("Секция from", from);
				aladdinException.AddParameter("Секция where", where);
				throw aladdinException;
			}
		}
		
		/// <summary>
		/// Looks up an existing document's id by its group-1 unique field values. The where terms
		/// come from the recursive builder.
		/// </summary>
		public static IDbCommand BuildExistsQuery(DocumentType type, bool isItem)
		{
			string[] tables = null;

			StringBuilder select = new StringBuilder();
			StringBuilder from = new StringBuilder();
			StringBuilder where = new StringBuilder();
			StringBuilder query = new StringBuilder();
			int alias = 0;
			int i;

			try
			{
				select.Append("	t00.id");

				tables = type.Properties.Tables;

				from.Append("dbo.");
				from.Append(tables[0]);
				from.Append(" as t00");

				// The type's own tables use inner joins chained by id, as in BuildQueryForCode.
				for (i = 1; i < tables.Length; i++)
				{
					from.Append(Environment.NewLine);
					from.Append("	inner join dbo.");
					from.Append(tables[i]);
					from.Append(" as t");
					from.Append('0');
					from.Append(i);
					from.Append(" on t");
					from.Append('0');
					from.Append(i);
					from.Append(".id = t");
					from.Append('0');
					from.Append(i - 1);
					from.Append(".id");
				}

				BuildExistsQuery(type, select, from, where, ref alias);

				// Item documents must also exist in t_items with a state of class 0. Other rows
				// are excluded through the inner joins.
				if (isItem)
				{
					from.Append(Environment.NewLine);
					from.Append("	inner join dbo.t_items on t_items.id = t00.id");
					from.Append(Environment.NewLine);
					from.Append("	inner join dbo.t_states on t_states.id = t_items.state_id");
					from.Append(Environment.NewLine);
					from.Append("		and t_states.class_id = 0");
				}

				query.Append("select");
				query.Append(Environment.NewLine);
				query.Append(select);
				query.Append(Environment.NewLine);
				query.Append("from ");
				query.Append(from);
				query.Append(Environment.NewLine);
				query.Append("where ");
				query.Append(where);
				query.Append(Environment.NewLine);
				// Appended to the same batch: raises error 40000 when the select matched more than
				// one row, so a code must identify at most one document.
				query.Append(
					"if @@rowcount > 1 begin raiserror 40000 'Запрос вернул более одной записи.' end");

				return Connection.CreateCommand(query.ToString());
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Запрос проверки наличия документа по коду не получен.", exception);
				aladdinException.AddParameter("Тип документа", type);
				throw aladdinException;
			}
		}

		/// <summary>
		/// Формирует запрос для добавления документа в БД.
		/// </summary>
		/// <param name="record"> Документ. </param>
		public static IDbCommand BuildInsertQuery(DataNode record)
		{
			// The command is created up front so parameters can be added while the text is still
			// being built; CommandText is assigned at the end.
			IDbCommand command = Connection.CreateCommand(string.Empty);
			IDataParameter parameter = null;

			StringBuilder query = new StringBuilder();
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// обеспечивает: 
			// - в запрос вносить параметры в том порядке, в котором определены таблицы
			// - не вносить в один запрос параметры из разных таблиц
			Queue queue = new Queue();
			// таблицы, запрос для которых уже собран
			ArrayList done = new ArrayList();
			string table = string.Empty;
			int i;

			try
			{
				// The first value's table is processed first. Other tables follow in the order
				// they first appear in Values. An empty Values array fails here with an index
				// error, which is wrapped below.
				queue.Enqueue(record.Values[0].Table);

				// One insert per table. For values [A.x, B.y, A.z] this produces "insert into
				// dbo.A (id, x, z)" and then "insert into dbo.B (id, y)", with parameters id, A_x,
				// A_z, id, B_y matching the "?" markers by position.
				while (queue.Count > 0)
				{
					// таблица для очередного параметра
					table = (string) queue.Dequeue();
					// Marking the table done before scanning prevents it from being queued again
					// by its own later values.
					done.Add(table);

					// очистить StringBuilder под очередной запрос
					values.Remove(0, values.Length);
					fields.Remove(0, fields.Length);

					fields.Append("	id");
					values.Append("	?");

					// для обычного документа параметр id всегда есть
					// для информационного же он есть только в t_items, но не есть в [table]
					// поэтому в запросе обрабатывается случай добавления в t_items и в  [table]
					parameter = command.CreateParameter();
					// Every statement starts with its own id parameter, so a command spanning
					// several tables has several parameters named "id". Only their position
					// distinguishes them.
					parameter.ParameterName = "id";
					command.Parameters.Add(parameter);

					for (i = 0; i < record.Values.Length; i++)
						// текущая таблица
						if (record.Values[i].Table == table)
						{
							fields.Append(',');
							fields.Append(Environment.NewLine);
							fields.Append('	');
							fields.Append(record.Values[i].Field);

							values.Append(',');
							values.Append(Environment.NewLine);
							values.Append("	?");

							parameter = command.CreateParameter();
							// The name is "<table>_<field>", which stays unique across tables,
							// unlike the repeated "id".
							parameter.ParameterName = record.Values[i].Table + "_" + record.Values[i].Field;
							// это TYPE Кернелла, а не TypeName, нужно преобразовать
							parameter.DbType = DataHelper.GetDbType(record.Values[i].Type);

							command.Parameters.Add(parameter);
						}
						// следующая таблица, в которую необходимо добавить документ
						else if (!queue.Contains(record.Values[i].Table) && !done.Contains(record.Values[i].Table))
							queue.Enqueue(record.Values[i].Table);

					// Statements are separated by a blank line within one batch text.
					if (query.Length > 0)
					{
						query.Append(Environment.NewLine);
						query.Append(Environment.NewLine);
					}

					query.Append("insert into dbo.");
					query.Append(table);
					query.Append(Environment.NewLine);
					query.Append('(');
					query.Append(Environment.NewLine);
					query.Append(fields);
					query.Append(Environment.NewLine);
					query.Append(')');
					query.Append(Environment.NewLine);
					query.Append("values");
					query.Append(Environment.NewLine);
					query.Append('(');
					query.Append(Environment.NewLine);
					query.Append(values);
					query.Append(Environment.NewLine);
					query.Append(')');
				}

				command.CommandText = query.ToString();

				return command;
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Запрос вставки документа не собран.", exception);
				aladdinException.AddParameter("Документ", record);
				throw aladdinException;
			}
		}
		
		public static IDbCommand BuildInsertItemQuery()
		{
			// Fixed five-column insert into t_items. The parameters below are added in the same
			// order as the columns, because the "?" markers are bound by position.
			IDbCommand command = Connection.CreateCommand(
				"insert into dbo.t_items " +
				"(id, type_id, item_name, state_id, item_remark) values( ?, ?, ?, ?, ? )");
			IDataParameter parameter;

			try
			{
				parameter = command.CreateParameter();
				parameter.ParameterName = "id";
				parameter.DbType = DbType.String;
				command.Parameters.Add(parameter);

				parameter = command.CreateParameter();
				parameter.ParameterName = "type_id";
				parameter.DbType = DbType.String;
				command.Parameters.Add(parameter);

				parameter = command.CreateParameter();
				parameter.ParameterName = "item_name";
				parameter.DbType = DbType.String;
				command.Parameters.Add(parameter);

				parameter = command.CreateParameter();
				parameter.ParameterName = "state_id";
				parameter.DbType = DbType.String;
				command.Parameters.Add(parameter);

				parameter = command.CreateParameter();
				parameter.ParameterName = "item_remark";
				// No DbType is set for item_remark, unlike the other four parameters.
				command.Parameters.Add(parameter);

				return command;
			}
			catch (Exception exception)
			{
				throw new AladdinException("Запрос вставки документа в t_items не собран.", exception);
			}
		}
		
		/// <summary>
		/// Builds one "update ... set ... where id = ?" per table, using the same table ordering
		/// and queueing as BuildInsertQuery. For values [A.x, B.y, A.z] the parameters are A_x,
		/// A_z, id, B_y, id.
		/// </summary>
		public static IDbCommand BuildUpdateQuery(DataNode record)
		{
			IDbCommand command = null;
			IDataParameter parameter = null;

			StringBuilder query = null;
			StringBuilder fields = null;

			Queue queue = null;
			ArrayList done = null;
			string table;
			int i;

			try
			{
				command = Connection.CreateCommand(string.Empty);
				query = new StringBuilder();
				fields = new StringBuilder();
				queue = new Queue();
				done = new ArrayList();
				table = string.Empty;

				queue.Enqueue(record.Values[0].Table);

				while (queue.Count > 0)
				{
					table = (string) queue.Dequeue();
					done.Add(table);
					// Clearing fields lets "set " be emitted again for the first field of each
					// table.
					fields.Remove(0, fields.Length);

					for (i = 0; i < record.Values.Length; i++)
						if (record.Values[i].Table == table)
						{
							if (fields.Length == 0)
								fields.Append("	set ");
							else
							{
								fields.Append(',');
								fields.Append(Environment.NewLine);
								fields.Append('	');
							}
							fields.Append(record.Values[i].Field);
							fields.Append(" = ?");

							parameter = command.CreateParameter();
							parameter.ParameterName = record.Values[i].Table + "_" + record.Values[i].Field;
							// это TYPE Кернелла, а не TypeName, нужно преобразовать
							parameter.DbType = DataHelper.GetDbType(record.Values[i].Type);
							command.Parameters.Add(parameter);
						}
						else if (! queue.Contains(record.Values[i].Table) && ! done.Contains(record.Values[i].Table))
							queue.Enqueue(record.Values[i].Table);

					// The id parameter is added after the table's field parameters because its "?"
					// comes last, in the where clause.
					parameter = command.CreateParameter();
					parameter.ParameterName = "id";
					parameter.DbType = DbType.String;
					command.Parameters.Add(parameter);

					if (query.Length > 0)
					{
						query.Append(Environment.NewLine);
						query.Append(Environment.NewLine);
					}

					query.Append("update dbo.");
					query.Append(table);
					query.Append(Environment.NewLine);
					query.Append(fields);
					query.Append(Environment.NewLine);
					query.Append("where id = ?");
				}

				command.CommandText = query.ToString();

				return command;
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Запрос обновления документа не собран.", exception);
				aladdinException.AddParameter("Документ", record);
				throw aladdinException;
			}
		}
		
		/// <summary>
		/// Fixed update of t_items by id.
		/// </summary>
		public static IDbCommand BuildUpdateItemQuery()
		{
			IDbCommand command = null;
			IDataParameter nameParameter = null;
			IDataParameter stateParameter = null;
			IDataParameter remarkParameter = null;
			IDataParameter idParameter = null;
			IDataParameter typeParameter = null;

			try
			{
				command = Connection.CreateCommand("update dbo.t_items " +
					"set item_name = ?, state_id = ?, item_remark = ?, type_id = ? where id = ?");

				// The parameters are created in one order but added below in statement order:
				// name, state, remark, type, id. The order of Parameters.Add is what must match
				// the "?" positions.
				nameParameter = command.CreateParameter();
				stateParameter = command.CreateParameter();
				remarkParameter = command.CreateParameter();
				idParameter = command.CreateParameter();
				typeParameter = command.CreateParameter();

				nameParameter.ParameterName = "item_name";
				stateParameter.ParameterName = "state_id";
				remarkParameter.ParameterName = "item_remark";
				idParameter.ParameterName = "id";
				typeParameter.ParameterName = "type_id";

				nameParameter.DbType = DbType.String;
				stateParameter.DbType = DbType.String;
				remarkParameter.DbType = DbType.String;
				idParameter.DbType = DbType.String;
				typeParameter.DbType = DbType.String;

				command.Parameters.Add(nameParameter);
				command.Parameters.Add(stateParameter);
				command.Parameters.Add(remarkParameter);
				// type_id is added before id because "type_id = ?" precedes "where id = ?" in the
				// statement text.
				command.Parameters.Add(typeParameter);
				command.Parameters.Add(idParameter);

				return command;
			}
			catch (Exception exception)
			{
				throw new AladdinException("Запрос обновления документа в t_items не собран.", exception);
			}
		}
	}
}
