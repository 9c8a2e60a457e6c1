/*
 * Reads documents from a database as DataNode trees and writes sets of documents back into a
 * target database inside a single transaction. On the read side, GetChildren, GetRequirements and
 * HasChildren work out queries from type relations through QueryBuilder and wrap the rows in
 * DbDataNode objects. GetKernel walks kernel types recursively into KrnDataNode records. On the
 * write side, BeginWrite resets every cache, prepares the simple-dictionary commands, opens the
 * transaction and writes the kernel. Each Append then maps the source ids of a document and of
 * everything it needs to target ids in m_sid2sid before writing it. EndWrite commits only when no
 * error was collected, and can then compile the collected methods; all of this runs on the shared
 * static Connection that Open selects.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;

using Aladdin.Kernel;
using Aladdin.Services;
using Aladdin.Utils.Docman2;
using Aladdin.Wizard;
using Aladdin.Kernel.Reflection;
using Kernel = Aladdin.Kernel;

namespace Docman2.Data
{
	/// <summary>
	/// Поставщик данных для базы данных.
	/// </summary>
	internal class DbDataProvider : DataProvider
	{
        #region fields
        
        /// <summary>
        /// Name of the connection entry in the application configuration; it is compared with
        /// Connection.CurrentConnection and used as the key under APPLICATION\CONNECTIONS.
        /// </summary>
        string m_connection;
		/// <summary>
		/// Code of the type whose documents GetChildren(null) lists at the root.
		/// </summary>
		string m_rootTypeCode;
        Hashtable m_code2system;
        /// <summary>
        /// The keys are source document ids and the values are the ids used in the target database;
        /// AppendInternal resolves every reference value through this table, so a referenced
        /// document must be registered here before anything that refers to it is written.
        /// </summary>
        Hashtable m_sid2sid;        // заменяет значение sid на другое sid с необходимым значением
        /// <summary>
        /// CheckProperty skips property records whose parent code is a key here; BeginWrite empties
        /// it for each session.
        /// </summary>
        Hashtable m_cancelled;      // кэш документов, запись которых была пропущена
        /// <summary>
        /// Keys are "Type - Code" strings built in AppendInternal, so a second record with the same
        /// type and code is not written again in the same session.
        /// </summary>
        Hashtable m_written;        // кэш записанных документов
        /// <summary>
        /// Same "Type - Code" keying as m_written, used only by AppendSimple.
        /// </summary>
        Hashtable m_writtenSimples; // кэш простых справочников
        /// <summary>
        /// Maps the source id of each placeholder registered by AppendDummy to its record;
        /// AppendInternal removes an entry once the real document is written, and EndWrite treats
        /// any entries left over as missing documents.
        /// </summary>
        Hashtable m_dummies;        // кэш документов, относительно которых возникла проблема
        /// <summary>
        /// Keyed by method record code with the record as value; CompileActions iterates the values
        /// after commit.
        /// </summary>
        Hashtable m_actions;        // Запись методов (ссылка, чтобы потом запустить компиляцию)
        /// <summary>
        /// Values are bool.TrueString or bool.FalseString, keyed by "code : product" type strings.
        /// </summary>
        Hashtable m_isItem;         // кэш признаков система/вариант для типов
        /// <summary>
        /// Keyed by configuration node name, which AppendInternal matches against record.Type; the
        /// values are the script texts read by InitEventScripts.
        /// </summary>
        Hashtable m_beforeScript;   // скрипты до обновления документа - кэш
        Hashtable m_afterScript;    // скрипты после обновления документа - кэш
        /// <summary>
        /// Rows of dbo.t_simples, loaded once and then reused until BeginWrite clears the list.
        /// </summary>
        ArrayList m_simples;
        ArrayList m_simplesTyped;   // простые справочники с типизацией (м.б. очень большой объем)
        /// <summary>
        /// The four simple-dictionary commands are created in BeginWrite and disposed in Close;
        /// their parameters are positional "?" markers, so the order in which they are added must
        /// match the SQL text.
        /// </summary>
        IDbCommand m_updateSimple;
		IDbCommand m_insertSimple;
		IDbCommand m_insertSimpleTyped;
		IDbCommand m_updateSimpleTyped;
		
		/// <summary>
		/// GetChildren, GetRequirements and HasChildren skip any relation whose target code is
		/// among this node's children.
		/// </summary>
		ConfigNode m_ignoreList;    // типы, записи которых игнорируются при загрузке
		/// <summary>
		/// Set by GetKernel and BeginWrite; the kernel walk and the write paths call Update and
		/// Next on it, so one of those two must run first.
		/// </summary>
		ProgressState m_state;      // для вывода визуальной информации о текущем состоянии
        
        /// <summary>
        /// Read by EndWrite only after a successful commit.
        /// </summary>
        bool m_compileActions;      // откомпилировать методы
        /// <summary>
        /// ProcessExternalData saves datawindow text through ORCA only when this is set.
        /// </summary>
        bool m_importDatawindow;    // перенести окна в библиотеку

        /// <summary>
        /// Set after the first run of SIMPLES records in an Append requirements list, so later
        /// Append calls do not repeat the batch loop for them.
        /// </summary>
        bool m_simplesWritten;      // все простые справочники успешно записаны
        bool m_simplesTypedWritten; // все простые справочники различные записаны

        /// <summary>
        /// Created in BeginWrite; BeginWrite and Append add each caught exception to it as a
        /// parameter named by the running error number, and EndWrite throws it when any error was
        /// counted.
        /// </summary>
        AladdinException m_writeErrors;   // ошибки записи
		/// <summary>
		/// Also counts leftover placeholders in EndWrite; a nonzero value turns a requested commit
		/// into a rollback.
		/// </summary>
		int m_errorCount;
        /// <summary>
        /// Collects non-critical messages such as datawindow and compile failures; Close writes the
        /// text to FILE_NONCRITICAL_LOG.
        /// </summary>
        StringBuilder m_errorLog=new StringBuilder();
 
        #endregion
		/// <summary> Конструктор. </summary>
		public DbDataProvider(string connection, string rootTypeCode)
		{
			// Only stores the connection name and root type code, creates empty caches and reads
			// the ignore list; no database work happens until Open.
			try
			{
				m_code2system = new Hashtable();
				m_connection = connection;
				m_rootTypeCode = rootTypeCode;
				m_cancelled = new Hashtable();
                m_sid2sid = new Hashtable();
				m_written = new Hashtable();
				m_writtenSimples = new Hashtable();
				m_dummies = new Hashtable();
				m_actions = new Hashtable();
				m_isItem = new Hashtable();
				// Read once here; later calls only look at its Nodes.
				m_ignoreList = AppConfig.GetNode("DOCMAN\\IGNORE_LIST");
				m_simples = new ArrayList();
				m_simplesTyped = new ArrayList();
                m_errorLog = new StringBuilder();

                m_beforeScript = new Hashtable();
                m_afterScript = new Hashtable();
			}
			catch (Exception ex)
			{
				throw new AladdinException("Поставщик данных БД не инициализирован.", ex);
			}
		}
		
		#region props
        /// <summary> строка подключения к бд</summary>
		public string Source
		{
			// Returns the configuration connection name given to the constructor.
			get { return m_connection; }
		}
		
		/// <summary>Использовать компилятор методов.</summary>
		public bool Compile
		{
			set { m_compileActions = value; }
			get { return m_compileActions; }
		}
		
		/// <summary>Переносить окна в библиотеку вместо сохранения в БД.</summary>
		public bool ImportDatawindow
		{
			set { m_importDatawindow = value; }
			get { return m_importDatawindow; }
		}
		
		/// <summary>Возвращает идентификатор поставщика.</summary>
		public override string Id
		{
			// For example, connection "MAIN" with root type "DOCS : ALD_SQL" gives "MAIN : DOCS :
			// ALD_SQL".
			get { return m_connection + " : " + m_rootTypeCode; }
		}
		
		/// <summary>Возвращает отображаемое имя поставщика.</summary>
		public override string DisplayName
		{
			// The display text comes from the DisplayName value of this connection's configuration
			// node.
			get { return "БД " + AppConfig.GetNode("APPLICATION\\CONNECTIONS\\" + m_connection).GetString("DisplayName"); }
		}
		
		/// <summary>Флаг открытия поставщика данных.</summary>
		public override bool Opened
		{
			// Connection is shared, so if another provider switches the current connection, this
			// one reports closed even though the link is up.
			get { return (Connection.IsConnected && (Connection.CurrentConnection == m_connection)); }
		}
		
		/// <summary> Метод открытия поставщика данных. </summary>
		public override void Open()
		{
			try
			{
				// When the shared connection is already open on this provider's name, nothing is
				// reset, so the error log and the ORCA session carry on.
				if (!Connection.IsConnected || Connection.CurrentConnection != m_connection)
				{
					// Close first drops any other connection, ends the ORCA session and flushes
					// the pending log before the switch.
					this.Close();
					Connection.CurrentConnection = m_connection;
					Connection.Open();
					
					// Подключается к сессии ORCA для переноса дв.
                    m_errorLog.Remove(0,m_errorLog.Length);
					// The error log was cleared just before this, so it collects only messages
					// from the new session, starting with those of SetLibraryList.
					ORCA.OpenSession();
					
					// The library list read from the ini file is handed to ORCA with the error
					// log, which receives any messages from loading it.
					ORCA.SetLibraryList(m_errorLog, ORCA_LoadLibraryList());
				}
			}
			catch (Exception ex)
			{
				throw new AladdinException("Поставщик данных БД не открыт.", ex);
			}
		}
		
		/// <summary> Метод закрытия поставщика данных. </summary>
		public override void Close()
		{
			// The order is disconnect, end the ORCA session, rewrite the log file, then dispose
			// the prepared commands; an exception at any step skips the steps after it.
			try
			{
				// Закрывает соединение с БД
				if (Connection.IsConnected)
					Connection.Close();
				
				// Закрывает сессию ORCA для переносы двс
				ORCA.CloseSession();
				
				// The old log is always deleted, so the file exists afterwards only when this
				// session logged something.
				if (File.Exists(Const.FILE_NONCRITICAL_LOG))
					File.Delete(Const.FILE_NONCRITICAL_LOG);
				if (m_errorLog.Length > 0)
				{
					using (StreamWriter sw = File.CreateText(Const.FILE_NONCRITICAL_LOG))
						sw.Write(m_errorLog.ToString());
				}

				// Each command is set to null after disposal, so a later write session needs
				// BeginWrite to create it again.
				if (m_insertSimple != null)
				{
					m_insertSimple.Dispose();
					m_insertSimple = null;
				}

				if (m_updateSimple != null)
				{
					m_updateSimple.Dispose();
					m_updateSimple = null;
				}

				if (m_insertSimpleTyped != null)
				{
					m_insertSimpleTyped.Dispose();
					m_insertSimpleTyped = null;
				}

				if (m_updateSimpleTyped != null)
				{
					m_updateSimpleTyped.Dispose();
					m_updateSimpleTyped = null;
				}
			}
			catch (Exception ex)
			{
				throw new AladdinException("Поставщик данных БД не закрыт.", ex);
			}
		}
		#endregion

        #region methods
		/// <summary>
		/// Загружает список всех библиотек двс1 (предварительное условие для переноса производится load)
		/// </summary>
		private string ORCA_LoadLibraryList()
		{
			// Scans the ini file named in DOCMAN\DATAWINDOW for the first line that begins with
			// "Library=" and returns what follows the prefix.
			StreamReader sr = null;
			try
			{
				string fileName = AppConfig.GetNode("DOCMAN\\DATAWINDOW").GetString("IniFile");
				string library = string.Empty;
				string line = string.Empty;
				
				using (sr = new StreamReader(fileName, Encoding.ASCII))
				{
					line = sr.ReadLine();
	
					// The match is case-sensitive and anchored at the start of the line; a file
					// without such a line reads to the end and leaves line null.
					while (line!=null && !line.StartsWith("Library="))
						line = sr.ReadLine();
	
					if (line != null)
						library = line.Remove(0,8);
					else
					{
						AladdinException error;
						error = new AladdinException("Список библиотек в ини-файле не найден.");
						error.AddParameter("ini - файл", fileName);
						// This error is caught below and wrapped once more, so the caller sees the
						// ini file name as an inner parameter.
						throw error;
					}
				}
				
				return library;
			}
			catch (Exception e)
			{
				throw new AladdinException("Список библиотек не загружен.", e);
			}
		}

		/// <summary> Проверяет, является ли тип системным или вариантом. </summary>
		private bool IsItem(string typeCode)
		{
			// The answer is cached per "code : product" string, so the database is queried at most
			// once per type code until the provider is rebuilt.
			string typeId = string.Empty;
			string sql = "select 1 from dbo.t_items where type_id = ?";
			IDbCommand cmd = null;
			IDataParameter param = null;
			
			try
			{
				if (!m_isItem.Contains(typeCode))
				{
					typeId = Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", typeCode);
					// An unknown type throws without caching anything, so every later call for it
					// repeats the lookup and throws again.
					if (typeId == null)
						throw new AladdinException("Тип документа не найден.");

					using (cmd = Connection.CreateCommand(sql))
					{
						param = cmd.CreateParameter();
						param.Value = typeId;
						cmd.Parameters.Add(param);

						// ExecuteScalar returns null when t_items has no row for the type id; any
						// row at all marks the type as stored in t_items.
						if (cmd.ExecuteScalar() == null)
							m_isItem.Add(typeCode, bool.FalseString);
						else
							m_isItem.Add(typeCode, bool.TrueString);
					}
				}

				// The cache holds strings, so the answer is a string comparison with TrueString.
				return bool.TrueString.Equals(m_isItem[typeCode]);
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Признак хранения документом записи в t_items не получен.", ex);
				e.AddParameter("Тип документа", typeCode);
				throw e;
			}
		}
		
		/// <summary> Загружает простые справочники. </summary>
		private void LoadSimples(ArrayList nodes)
		{
			// Loads every row of dbo.t_simples only while the cache is empty; later calls append
			// the same cached node objects to the caller's list.
			IDataReader sqlReader = null;
			DocumentType documentType = null;

			try
			{
				if (m_simples.Count == 0)
				{
					documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", "SIMPLES : ALD_SQL"));

					// Each row becomes a DbDataNode of the SIMPLES type with no parent and the
					// t_items flag off.
					sqlReader = Connection.ExecuteReader("select id, display_name = simple_name, type_id, simple_name, simple_code from dbo.t_simples");
					while (sqlReader.Read())
						m_simples.Add(new DbDataNode(documentType, null, sqlReader, false));

					// Initialization runs only after all rows are read and the reader is closed.
					sqlReader.Close();

					foreach (DbDataNode simple in m_simples)
						DbDataNode.Initialize(m_errorLog, simple);
				}
				
				nodes.AddRange(m_simples);
			}
			catch (Exception ex)
			{
				throw new AladdinException("Простые справочники не загружны.", ex);
			}
		}
		
		/// <summary> Загружает простые справочники. </summary>
		private void LoadSimplesTyped(ArrayList nodes)
		{
			// Works like LoadSimples, but reads dbo.t_block_simples into m_simplesTyped under the
			// SIMPLES_BLOCK1 type.
			IDataReader sqlReader = null;
			DocumentType documentType = null;

			try
			{
				if (m_simplesTyped.Count == 0)
				{
					documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", "SIMPLES_BLOCK1 : ALD_DALDAVAN"));

					sqlReader = Connection.ExecuteReader("select id, display_name = simple_name, type_id, simple_name, simple_code from dbo.t_block_simples");
					while (sqlReader.Read())
						m_simplesTyped.Add(new DbDataNode(documentType, null, sqlReader, false));

					sqlReader.Close();

					foreach (DbDataNode simple in m_simplesTyped)
						DbDataNode.Initialize(m_errorLog, simple);
				}
				
				nodes.AddRange(m_simplesTyped);
			}
			catch (Exception ex)
			{
				throw new AladdinException("Простые справочники настроек проводок не загружены.", ex);
			}
		}
		
		/// <summary> Загружает дочерние объекты. </summary>
		private void LoadNodes(DocumentType type, DataNode parent, Relation relation, ArrayList nodes)
		{
			// Builds one batch of select statements and queues the document type of each statement
			// in the same order, so the result sets of a single reader can be matched to their
			// types by dequeueing.
			StringBuilder query = new StringBuilder();
			string queryPart = string.Empty;
			IDataReader reader = null;
			DataNode node = null;
			DocumentType queryType = null;
			Queue dataTypes = new Queue();
			bool isItem = false;
			// New nodes start at this index; the list may already hold nodes from other relations,
			// and only the new ones are initialized at the end.
			int count = nodes.Count;
			
			try
			{
				// Without a parent, the method lists every document of the given type; this is the
				// root listing used by GetChildren(null).
				if (parent == null)
				{
					isItem = IsItem(type.Code + " : " + type.Product.Code);
					
					query.Append(QueryBuilder.BuildQueryForList(type, isItem));
					dataTypes.Enqueue(type);
				}
				else
				{
					// Simple dictionaries come from their caches instead of a query and return
					// before the initialization step, because the cached nodes are already
					// initialized.
					if ("SIMPLES" == relation.Target.Code)
					{
						LoadSimples(nodes);
						return;
					}
					
					if ("SIMPLES_BLOCK1" == relation.Target.Code)
					{
						LoadSimplesTyped(nodes);
						return;
					}
					
					// For a target of class 5, each of the target's own class-5 relations
					// contributes one statement; the statements are separated by new lines.
					if (relation.Target.ClassID == 5)
					{
						for (int i=0; i<relation.Target.Relations.Count; i++)
						{
							if (relation.Target.Relations[i].ClassID == 5)
							{
								isItem = IsItem(relation.Target.Relations[i].Target.Code + " : " + relation.Target.Relations[i].Target.Product.Code);
								
								if (0 != query.Length)
									query.Append(Environment.NewLine);
								
								queryPart = QueryBuilder.BuildQueryForRelated(relation, relation.Target.Relations[i], parent, isItem);
								// A type is queued only when its statement is non-empty, so the
								// queue stays aligned with the result sets.
								if (string.Empty != queryPart)
								{
									query.Append(queryPart);
									dataTypes.Enqueue(relation.Target.Relations[i].Target);
								}
							}
						}
					}
					else
					{
						isItem = IsItem(relation.Target.Code + " : " + relation.Target.Product.Code);
						
						queryPart = QueryBuilder.BuildQueryForRelated(relation, relation, parent, isItem);
						if (string.Empty != queryPart)
							query.Append(queryPart);
						
						// Here the type is queued even when the statement is empty; an empty batch
						// makes the method return before reading, so the queue is not used in that
						// case.
						dataTypes.Enqueue(relation.Target);
					}
				}
				
				// Ничего не найдено дв 5го вида, например nextProcDef : ALD_DALDAVAN : RELATION7
				if (query.Length == 0)
					return;
				
				// One reader serves every statement in the batch, advanced from set to set with
				// NextResult.
				using (reader = Connection.ExecuteReader(query.ToString()))
				{
					do
					{
						// Each result set takes the next queued type, and the t_items flag for
						// that type comes from the IsItem cache.
						queryType = (DocumentType)dataTypes.Dequeue();
						isItem = IsItem(queryType.Code + " : " + queryType.Product.Code);

						while (reader.Read())
						{
							node = new DbDataNode(queryType, parent, reader, isItem);
							nodes.Add(node);
						}
					} while (reader.NextResult());
				}
				
				// Initialization covers only the nodes added by this call.
				for (int i=count; i<nodes.Count; i++)
					DbDataNode.Initialize(m_errorLog, (DbDataNode)nodes[i]);
			}
			catch (Exception ex)
			{
				// Type, parent, relation and query text are all attached, and any of them may be
				// null depending on the branch that failed.
				AladdinException e = new AladdinException("Дочерние документы не загружены.", ex);
				e.AddParameter("Тип документа", type);
				e.AddParameter("Родительский документ", parent);
				e.AddParameter("Связь", relation);
				e.AddParameter("Текст запроса", query);
				throw e;
			}
		}
		
		/// <summary> Возвращает декларацию типа данных поля. </summary>
		private string GetSqlType(string type, int len, int scale, int prec)
		{
			// SQlServer 2000
			string typeDecl = type;

			// For example, numeric with precision 18 and scale 2 gives "numeric(18,2)", varchar
			// with length 50 gives "varchar(50)", and int stays "int".
			try
			{
				// Matching is case-sensitive, so any name not listed here, including an upper-case
				// "INT", falls to the default branch and gets a length suffix.
				switch (type)
				{
				case "numeric":
				case "decimal":
					typeDecl += "(";
					typeDecl += prec.ToString();
					typeDecl += ",";
					typeDecl += scale.ToString();
					typeDecl += ")";
					break;
					
				case "datetime":
				case "uniqueidentifier":
				case "smalldatetime":
				case "money":
				case "smallmoney":
				case "bit":
				case "timestamp":
				case "image":
				case "ntext":
				case "text":
				case "sql_variant":
				case "int":
				case "integer":
					break;

				default:
					typeDecl += "(";
					typeDecl += len.ToString();
					typeDecl += ")";
					break;
				}

				return typeDecl;
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Строка декларации типа данных не сформирована.", ex);
				e.AddParameter("Тип данных", type);
				e.AddParameter("Длина", len);
				e.AddParameter("Точность", prec);
				e.AddParameter("Шкала", scale);
				throw e;
			}
		}
		
		/// <summary> Проверяет наличие поля и совместимость типов данных. </summary>
		private void CheckField(string table, string field, string type, int len, int scale, int prec)
		{
			// Creates the table if it is missing, then either adds the column or compares the
			// existing column with the wanted type.
			string typeFrom = string.Empty;
			int lengthFrom = 0;
			int scaleFrom = 0;
			int precFrom = 0;
			int compat = 0;

			try
			{
				// Таблица при необходимости создаётся
				if (!Connection.TableExists("dbo", table))
					Connection.CreateTable("dbo", table);
				
				if (Connection.FieldExists("dbo", table, field))
				{
					Connection.GetColumnData("dbo", table, field, ref typeFrom, ref lengthFrom, ref scaleFrom, ref precFrom);
					// The compatibility codes are read the way the thrown messages below state: 0
					// is incompatible, 1 needs manual conversion, and 2 or 3 can be handled here.
					compat = Connection.GetTypeCompatibility(type, typeFrom);

					switch (compat)
					{
					case 0:
						throw new AladdinException("Текущий тип данных поля не совместим с новым.");

					case 1:
						throw new AladdinException("Требуется ручное преобразование типа данных поля.");

					case 2:
					case 3:
						// Only length is compared: an existing varchar(20) with a wanted length of
						// 50 is altered to varchar(50), a wanted length of 10 throws, and an equal
						// length leaves the column as it is; scale and precision are not compared.
						if (len > lengthFrom)
							Connection.AlterColumn("dbo", table, field, GetSqlType(type, len, scale, prec));
						else if (len < lengthFrom)
							throw new AladdinException("Преобразование типа колонки отменено из-за возможной потери данных.");
						
						break;
						
					default:
						throw new AladdinException("Получено неизвестное значение совместимости типов данных.");
					}
				}
				else
					Connection.AddColumn("dbo", table, field, GetSqlType(type, len, scale, prec));
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Проверка наличия поля и совместимости типов данных не прошла.", ex);
				e.AddParameter("Таблица", table);
				e.AddParameter("Имя поля", field);
				e.AddParameter("Тип данных", type);
				e.AddParameter("Длина", len);
				e.AddParameter("Точность", prec);
				e.AddParameter("Шкала", scale);
				// compat stays 0 in this report when the failure happened before the compatibility
				// was read.
				e.AddParameter("Совместимость", compat);
				throw e;
			}
		}

		/// <summary> Запись вспомогательной информации - методов и двс. </summary>
		private void ProcessExternalData(DataNode doc)
		{
			// A Tag carries a method text and datawindow data attached to the record; without one
			// there is nothing more to save.
			DataNode.ExternalData data = null;
			
			if(doc.Tag == null)
				return;
			
			data = doc.Tag;
			
			// The method text is saved under the record's target id, so the record must already be
			// in m_sid2sid, which AppendInternal ensures before calling here.
			if(data.ActionText != null && !string.Empty.Equals(data.ActionText))
				Segments.Save((string)(m_sid2sid[doc.Id]), data.ActionText);
			
			// Datawindow failures go to the error log instead of being thrown, so one bad window
			// does not fail the document write.
			if(data.dwText != null && !string.Empty.Equals(data.dwText) && m_importDatawindow) {
				try {
					ORCA.SaveEntry(data.dwLibrary, data.dwName, data.dwText, data.dwComment);
				} catch(Exception e) {
					DataHelper.LogDWError(m_errorLog, data.dwLibrary, data.dwName, e);
				}
			}
		}
		
		/// <summary>
		/// Writes one document under the given target id: an update when exists is true, an insert
		/// otherwise, plus a t_items row for item types; it also runs the configured scripts,
		/// clears any placeholder and queues methods for compilation.
		/// </summary>
		private void AppendInternal(DataNode record, string id, bool exists)
		{
			IDbCommand cmdSql = null;
			IDbCommand cmdSqlItem = null;
			IDataParameter param = null;
			string paramName = string.Empty;
			ValueData valData = null;
			AladdinException error = null;
			
			string debugKey = record.Type + " - " + record.Code;
			string sourceGUID = string.Empty;

			try
			{
				// Records marked NotCommited, such as the identify-only kernel entries, are
				// skipped entirely.
				if ((WriterBehavior.NotCommited & record.Processing) == WriterBehavior.NotCommited)
					return;
				
				// A second call for the same "Type - Code" returns at once, even if the source id
				// differs.
				if (m_written.Contains(debugKey))
				{
					return;
				}
				m_written.Add(debugKey, null);
				
				// Append and AppendKernel normally register the id first; this covers callers that
				// did not.
				if (!m_sid2sid.Contains(record.Id))
					m_sid2sid.Add(record.Id, id);

				if (exists) {
					cmdSql = QueryBuilder.BuildUpdateQuery(record);
					if (record.IsItem)
						cmdSqlItem = QueryBuilder.BuildUpdateItemQuery();
				}
				else {
					cmdSql = QueryBuilder.BuildInsertQuery(record);
					if (record.IsItem)
						cmdSqlItem = QueryBuilder.BuildInsertItemQuery();
				}

				for (int i = 0; i < record.Values.Length; i++)
				{
					valData = record.Values[i];
					// The parameter name joins table and field, so table t_x with field name is
					// looked up as "t_x_name" in the command from QueryBuilder.
					paramName = valData.Table + "_" + record.Values[i].Field;

					param = (IDataParameter)cmdSql.Parameters[paramName];

					// A reference value holds a source id, which is replaced by the mapped target
					// id; an id with no mapping fails the whole record, so referenced documents
					// must be written, found or registered as placeholders beforehand.
					if (DataHelper.IsReference(valData))
					{
						sourceGUID = Convert.ToString(valData.Value);
						if (m_sid2sid.Contains(sourceGUID))
							param.Value = m_sid2sid[sourceGUID];
						else
						{
							error = new AladdinException("Документ по ссылке не найден.");
							error.AddParameter("Значение", valData);
							throw error;
						}
					}
					else if (valData.Value == null)
						param.Value = DBNull.Value;
					else
						param.Value = valData.Value;
				}

				// A property record checks and, if needed, creates its column before its own row
				// is written.
				if ("PROPS : ALD_SQL".Equals(record.Type))
				{
					CheckProperty(record);
				}

				// у запроса каждой таблицы документа свой параметр id
				foreach (IDataParameter idParam in cmdSql.Parameters)
					if ("id" == idParam.ParameterName)
						idParam.Value = id;
				
				// The scripts are looked up by record type; a missing entry yields null, and
				// ExecEventScript then does nothing.
				ExecEventScript(record, m_beforeScript[record.Type] as string);
				cmdSql.ExecuteNonQuery();
				ExecEventScript(record, m_afterScript[record.Type] as string);

				// Запись в таблицу t_items, если документ является вариантом
				// или системным документом (у которого могут быть свои записи в t_items).
				if (record.IsItem)
				{
					((IDataParameter)cmdSqlItem.Parameters["id"]).Value = id;
					((IDataParameter)cmdSqlItem.Parameters["type_id"]).Value = Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", record.Type);
					((IDataParameter)cmdSqlItem.Parameters["item_name"]).Value = record.Name;
					((IDataParameter)cmdSqlItem.Parameters["state_id"]).Value = (string)m_sid2sid[record.State];
					((IDataParameter)cmdSqlItem.Parameters["item_remark"]).Value = record.Remark;
					
					// state_id goes through m_sid2sid using the record's State value, which
					// IdentifyKernel maps to a state-name id; the Hashtable indexer gives null for
					// an unmapped state.
					cmdSqlItem.ExecuteNonQuery();
				}

				// The real document has now replaced its placeholder, so EndWrite will no longer
				// report it as missing.
				if (m_dummies.Contains(record.Id))
					m_dummies.Remove(record.Id);

				ProcessExternalData(record);

				// Methods are collected by code, first record wins, for CompileActions to build
				// after commit.
				if("ACTIONS : ALD_SQL".Equals(record.Type) && !m_actions.Contains(record.Code))
					m_actions.Add(record.Code, record);
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Документ в БД не записан.", ex);
				e.AddParameter("Документ", record);
				e.AddParameter("Новый идентификатор", id);
				e.AddParameter("Существует в БД", exists);
				throw e;
			}
		}
		
		/// <summary>
		/// Works in three passes so that kernel records can refer to one another in any order: it
		/// first identifies each record and checks its property columns, then registers every
		/// target id, and only then writes the records.
		/// </summary>
		private void AppendKernel(DataNode[] kernel)
		{
			string[] ids = new string[kernel.Length];
			bool[] exist = new bool[kernel.Length];
			
			try
			{
				for (int i = 0; i < kernel.Length; ++i)
				{
					// The id and exists flag come back through the arrays, one slot per kernel
					// record.
					IdentifyKernel(kernel[i], ref ids[i], ref exist[i]);

					if ("PROPS : ALD_SQL".Equals(kernel[i].Type))
					{
						// Property columns are checked here before any row is written, and again
						// in AppendInternal for the same record.
						CheckProperty(kernel[i]);
					}

				}
						
				// All ids are registered before any write, so if record A refers to record B later
				// in the array, B's target id is already known when A is written.
				for (int i = 0; i < kernel.Length; ++i)
				{
					if (!m_sid2sid.Contains(kernel[i].Id))
						m_sid2sid.Add(kernel[i].Id, ids[i]);
				}

				for (int i = 0; i < kernel.Length; ++i)
				{
					// Progress is reported once per type record only.
					if ("TYPES : ALD_SQL".Equals(kernel[i].Type))
						m_state.Update(kernel[i].ToString());
					AppendInternal(kernel[i], ids[i], exist[i]);
				}
			}
			catch (Exception ex)
			{
				throw new AladdinException("Документы ядра в БД не записаны.", ex);
			}
		}

		/// <summary> Записывает простые справочники. </summary>
		private void AppendSimple(DataNode record)
		{
			// Writes one simple-dictionary row through the prepared commands, choosing the table
			// by record type; any type other than SIMPLES goes to the typed table.
			bool sExist = false;
			string debugKey = string.Empty;
			IDbCommand cmd = null;
			
			try
			{
				debugKey = record.Type + " - " + record.Code;
				if (m_writtenSimples.Contains(debugKey))
				{
					return;
				}
				m_writtenSimples.Add(debugKey, null);
				
				// Simple dictionaries keep their source id in the target database, so the id is
				// mapped to itself.
				if (!m_sid2sid.Contains(record.Id))
					m_sid2sid.Add(record.Id, record.Id);

				if ("SIMPLES : ALD_SQL".Equals(record.Type))
				{
					sExist = Kernel.Document.SimpleExists(record.Code);
					
					if (sExist)
						cmd = m_updateSimple;
					else
						cmd = m_insertSimple;
				}
				else
				{
					sExist = Kernel.Document.SimpleTypedExists(record.Code);
					
					if (sExist)
						cmd = m_updateSimpleTyped;
					else
						cmd = m_insertSimpleTyped;
				}

				// Each value's Field name must match one of the prepared parameter names, such as
				// type_id, simple_name or simple_code.
				for (int i = 0; i < record.Values.Length; ++i)
					((IDataParameter)cmd.Parameters[record.Values[i].Field]).Value = record.Values[i].Value;
				
				((IDataParameter)cmd.Parameters["id"]).Value = record.Id;
				// The id parameter is set after the value loop, so it always carries the record's
				// own id.
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Запись простого справочника не сохранена.", ex);
				e.AddParameter("Запись справочника", record);
				e.AddParameter("Текст запроса", DataHelper.GetCommandText(cmd));
				throw e;
			}
		}
		
		private void AppendDummy(DataNode record)
		{
			// Registers a placeholder: a fresh target id is mapped so references to this document
			// resolve now, and the record is remembered until its real write replaces it.
			string id = string.Empty;
			
			try
			{
				if (m_dummies.Contains(record.Id))
					return;

				id = Connection.NewId();
				m_dummies.Add(record.Id, record);
				// Append calls this only for ids not yet mapped, so the Add does not meet a
				// duplicate key there.
				m_sid2sid.Add(record.Id, id);
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Документ, чьё наличие необходимо, не зарегистрирован.", ex);
				e.AddParameter("Документ", record);
				throw e;
			}
		}
		
		private string FindDocument(DataNode record)
		{
			// Looks for an existing target document by code and returns its id, or null if there
			// is none.
			DocumentType documentType = null;
			string []codes = null;
			IDbCommand cmd = null;
			string id = string.Empty;
			IDataParameter p = null;
			bool isItem = false;
			
			try
			{
				documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", record.Type));
				isItem = IsItem(documentType.Code + " : " + documentType.Product.Code);
				
				using(cmd = QueryBuilder.BuildExistsQuery(documentType, isItem))
				{
	                // The code is split on colons and each trimmed part becomes one string
	                // parameter, so "ACTIONS : ALD_SQL" binds "ACTIONS" and then "ALD_SQL".
	                codes = record.Code.Split(':');
	                for(int i = 0; i < codes.Length; ++i)
	                {
	                    p = cmd.CreateParameter();
	                    p.Value = codes[i].Trim();
	                    p.DbType = DbType.String;
	                    cmd.Parameters.Add(p);
	                }
	                
	                // Convert.ToString turns both null and DBNull into an empty string, which the
	                // return statement below maps to null.
	                id = Convert.ToString(cmd.ExecuteScalar());
				}
				
				return (id == string.Empty ? null : id);
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Документ с указанным кодом в БД не найден.", ex);
				e.AddParameter("Документ", record);
				e.AddParameter("Текст запроса", DataHelper.GetCommandText(cmd));
				throw e;
			}
		}
		
		private void IdentifyKernel(DataNode record, ref string id, ref bool exists)
		{
			// Gets the target id and exists flag for a kernel record; for states it also makes
			// sure the state name has a row in t_states_list and maps the state's STATE_ID value
			// to that row's id.
			string foundState = null;
			string spid = null;
			IDbCommand cmd = null;
			IDataParameter param = null;

			try
			{
				id = Kernel.Document.FindSystemDocument(record.Type, record.Code);
				
				// Для состояний регистрируется имя состояния
				switch (record.Type) { 
				case "STATES : ALD_SQL":
					
					// State names are shared: an existing name is reused, and only an unknown one
					// gets a new id and a new row.
					foundState = Kernel.Document.FindSystemDocument("STATENAME : ALD_SQL", record.Name);
					if(foundState==null) {
						foundState = Connection.NewId();
						using (cmd = Connection.CreateCommand("insert dbo.t_states_list ( id, state_name ) values ( ?, ? )"))
						{
							param = cmd.CreateParameter();
							param.Value = foundState;
							cmd.Parameters.Add(param);
							param = cmd.CreateParameter();
							param.Value = record.Name;
							cmd.Parameters.Add(param);
							cmd.ExecuteNonQuery();
						}
					}
					
					// The first value whose Property is STATE_ID supplies the source key for the
					// state-name mapping that AppendInternal uses for state_id.
					for(int i=0; i<record.Values.Length; i++) {
						if("STATE_ID".Equals(Convert.ToString(record.Values[i].Property))) {
							spid = Convert.ToString(record.Values[i].Value);
							break;
						}
					}
					if(!m_sid2sid.Contains(spid))
						m_sid2sid.Add(spid, foundState);
					break;
				}
				
				// A record not found by FindSystemDocument gets a new id and will be inserted; a
				// found one is updated under its existing id.
				if (id == null)
				{
					id = Connection.NewId();
					exists = false;
				}
				else
					exists = true;
			}
			catch(Exception ex)
			{
				AladdinException e = new AladdinException("Документу ядра не присвоен идентификатор.", ex);
				e.AddParameter("Идентификатор", id);
				e.AddParameter("Документ", record);
				throw e;
			}
		}
		
		private void CheckProperty(DataNode property)
		{
            // Reads the six column attributes from a property record and makes the database column
            // match them.
            string tableName = string.Empty;
            string fieldName = string.Empty;
            string fieldType = string.Empty;
            int fieldLength = 0;
            int fieldScale = 0;
            int fieldPrec = 0;
            int parsedAttrsCount = 0;

			AladdinException e;
			
            try
            {
				// В случае, если поле относится к документу, который требует пропуска
				if (m_cancelled.Contains(property.Parent.Code))
					return;

				// В случае, если указанное поле относится не к самому типу,
				// а к одному из его документов, который нуждается в сохранении
				if(m_written.Contains(property.Parent.Id))
					return;
					
				// Each recognised attribute adds one to the count, and the loop stops as soon as
				// six have been counted.
				parsedAttrsCount = 0;
                for (int i = 0; i < property.Values.Length; ++i)
                {
                    switch (property.Values[i].Property)
                    {
                        case "TABLE_NAME":
                            tableName = Convert.ToString(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                            
                        case "FIELD_NAME":
                            fieldName = Convert.ToString(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                            
                        case "FIELD_TYPE":
                            fieldType = Convert.ToString(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                            
                        case "FIELD_LENGTH":
                            // An empty length, precision or scale becomes 0, so GetSqlType can
                            // still build the declaration.
                            if (string.Empty == Convert.ToString(property.Values[i].Value))
                                fieldLength = 0;
                            else
                                fieldLength = Convert.ToInt32(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                            
                        case "FIELD_PREC":
                            if (string.Empty == Convert.ToString(property.Values[i].Value))
                                fieldPrec = 0;
                            else
                                fieldPrec = Convert.ToInt32(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                            
                        case "FIELD_SCALE":
                            if (string.Empty == Convert.ToString(property.Values[i].Value))
                                fieldScale = 0;
                            else
                                fieldScale = Convert.ToInt32(property.Values[i].Value);
                        	++parsedAttrsCount;
                            break;
                    }

					if (parsedAttrsCount == 6)
						break;
				}

                // Все аттрибуты присутствовали в документе-свойстве
                if (parsedAttrsCount != 6)
                    throw new AladdinException("Не найдены все параметры поля типа документа.");

                // Проверяется наличие поля в таблице и совместимость типов данных
				CheckField(tableName, fieldName, fieldType, fieldLength, fieldScale, fieldPrec);
            }
            catch(Exception ex)
            {
            	e = new AladdinException("Проверка наличия в БД свойства документа не прошла.", ex);
            	e.AddParameter("Свойство", property);
            	throw e;
            }
		}
        #endregion
        
        #region required methods        
        /// <summary>
        /// Without a parent, returns the documents of the root type; with one, gathers children
        /// over every relation of class 1 or 7 that is not in the ignore list.
        /// </summary>
        public override DataNode[] GetChildren(DataNode parent)
        {
            DocumentType documentType = null;
            ArrayList nodes = null;

            try
            {
				nodes = new ArrayList();

                if (parent != null)
				{
					// Загрузка типов данных всех дочерних объектов
					documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", parent.Type));
					
					foreach (Relation rel in documentType.Relations)
	                {
	                    if (m_ignoreList.Nodes.Contains(rel.Target.Code))
	                        continue;
	                        
	                    switch (rel.ClassID)
	                    {
	                        case 1: // простое свойство
	                        case 7: // сложное свойство
	                            // LoadNodes receives no type here, because it takes the target
	                            // type from the relation when a parent is given.
	                            LoadNodes(null, parent, rel, nodes);
	                            break;
	                    }
	                }
				}
                else
				{
					documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", m_rootTypeCode));
                    LoadNodes(documentType, null, null, nodes);
				}

				// Children of all relations come back in one array, in relation order.
				return (DataNode[])nodes.ToArray(typeof(DataNode));
			}
            catch (Exception ex)
            {
				AladdinException e = new AladdinException("Дочерние документы для заданного не получены.", ex);
				e.AddParameter("Родительский документ", parent);
				throw e;
			}
        }

		/// <summary> Загрузка рекурсивный загрузки дочерних узлов. </summary>
		private void GetTypeRecursive(IDocumentInfo info, DataNode parent, ArrayList records, Hashtable processed, ArrayList related, WriterBehavior attr)
		{
			// Walks document infos depth-first into KrnDataNode records; processed stops repeats
			// and cycles, and related collects infos to be handled after the walk.
			IDocumentInfo[] children = null;
			DataNode record = null;

			try
			{
				if (processed.Contains(info))
					return;

				// The info with this group name is never expanded; it is only passed on to the
				// related list.
				if (info.Name == "Группа ВСЕХ документов")
				{
					related.Add(info);
					return;
				}
				
				// A type record starts a new tree, so its record gets no parent even when reached
				// as a child.
				if (info.TypeOf.Code.Equals("TYPES"))
				{
					m_state.Update(info.ToString());
					
					// разрыв типов между собой но нужна ссылка
					parent = null;
				}

				// The record is built before the exclusion check below, and the processing
				// attribute is combined into its flags.
				record = new KrnDataNode(info, parent, m_errorLog);
				record.Processing |= attr;
				
				// Связи методов и форм с блоками операций не загружаются
				if( "ACTIONS : ALD_SQL : TYPED_METHOD2OPERS_BLOCKS : ALD_DALDAVAN : REL4".Equals(record.Code) ||
				    "FORMS : ALD_SQL : TYPED_METHOD2OPERS_BLOCKS : ALD_DALDAVAN : REL9".Equals(record.Code)
				    )
					return;

				records.Add(record);
				processed.Add(info, null);

				children = info.Children;
				for (int i = 0; i < children.Length; ++i)
				{
					if (!processed.Contains(children[i]))
						GetTypeRecursive(children[i], record, records, processed, related, attr);
				}

				// The related infos are appended after all children are walked.
				related.AddRange(info.Related);
			}
			catch (AladdinException)
			{
				// Errors already wrapped deeper in the recursion pass through unchanged instead of
				// being wrapped at every level.
				throw;
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Одна из записей типа документа не загружена.", ex);
				e.AddParameter("Запись", info);
				e.AddParameter("Родительский документ", parent);
				throw e;
			}
		}
		
		/// <summary>
		/// Walks each requested type in full, then handles the related infos found during those
		/// walks, producing one flat list of kernel records.
		/// </summary>
		private DataNode[] GetTypeInternal(StringCollection types)
		{
			ArrayList records = null;
			Hashtable processed = null;
			ArrayList related = null;
			DocumentType rootType = null;
			IDocumentInfo info = null;
			DataNode record = null;
			int count = 0;
			AladdinException e = null;
			
			try
			{
				records = new ArrayList();
				processed = new Hashtable();
				related = new ArrayList();
				
				for (int i = 0; i < types.Count; ++i)
				{
					rootType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", types[i]));
					
					m_state.Update(rootType.ToString());
					GetTypeRecursive(rootType, null, records, processed, related, WriterBehavior.None);
				}

				// The count is fixed before the loop, so related infos added by the walks inside
				// this loop are not visited.
				count = related.Count;
				for (int i = 0; i < count; ++i)
				{
					info = (IDocumentInfo)related[i];

					if (processed.Contains(info))
						continue;

					// A PATTERN info is loaded in full, like a requested type.
					if ("PATTERN".Equals(info.TypeOf.Code))
					{
						m_state.Update(info.ToString());
						
						GetTypeRecursive(info, null, records, processed, related, WriterBehavior.None);
					}
					
					#region спец-обработка
					else if ("TYPES".Equals(info.TypeOf.Code))
					{
						m_state.Update(info.ToString());
						
						// Считается ид прикрепленного типа и типизированных записей констант, но без записи
						GetTypeRecursive(info, null, records, processed, related, WriterBehavior.IdentifyOnly);
					}
					#endregion
					else
					{
						// Any other related info becomes a single identify-only record with no
						// parent and no children walked.
						record = new KrnDataNode(info, null, m_errorLog);
						record.Processing |= WriterBehavior.IdentifyOnly;
						records.Add(record);
					}
				}

				return (DataNode[])records.ToArray(typeof(DataNode));
			}
			catch (Exception ex)
			{
				e = new AladdinException("Тип документа не загружен.", ex);
				e.AddParameter("Тип документа", rootType);
				e.AddParameter("Документ", info);
				throw e;
			}
		}
		
		/// <summary>
		/// Loads the documents this record refers to through relations of class 0, 2 or Link that
		/// are not in the ignore list, so Append can resolve them first.
		/// </summary>
		public override DataNode[] GetRequirements(DataNode record)
		{
			DocumentType type = null;
			ArrayList requirements = new ArrayList();
			bool simplesLoaded = false;
            bool simplesTypedLoaded = false;

			AladdinException e;
			
            try
            {
            	type = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", record.Type));
                foreach (Relation rel in type.Relations)
                {
                    if (m_ignoreList.Nodes.Contains(rel.Target.Code))
                        continue;

                    switch (rel.ClassID)
                    {
                        case 0:	// сложное свойство
                        case 2:	// простое ссылочное
                        case ClassID.Link:	// сложное ссылочное
                            // Simple dictionaries are loaded at most once per call, even when
                            // several relations point at them.
                            if ("SIMPLES".Equals(rel.Target.Code))
                            {
                            	if(simplesLoaded)
                            		continue;
                                
                                simplesLoaded = true;
                            }
                            else if ("SIMPLES_BLOCK1".Equals(rel.Target.Code))
                            {
                            	if(simplesTypedLoaded)
                            		continue;
                            	
                            	simplesTypedLoaded = true;
                            }
                                
                            LoadNodes(null, record, rel, requirements);
                            break;
                            
                        default:
                            continue;
                    }
                }
                
				return (DataNode[])requirements.ToArray(typeof(DataNode));
            }
            catch (Exception ex)
            {
            	e = new AladdinException("Документы по требованию не загружены.", ex);
            	e.AddParameter("Документ", record);
            	throw e;
            }
		}

        /// <summary>
        /// At the root, this defers to a full GetChildren(null); otherwise it counts rows relation
        /// by relation and stops at the first relation that has any.
        /// </summary>
        public override bool HasChildren(DataNode parent)
        {
            DocumentType documentType = null;
            string sql = string.Empty;
            bool recordExistsFlag = false;
            IDbCommand cmd = null;
            IDataParameter param = null;
			AladdinException e;
			
            try
            {
				if (parent != null)
					documentType = Kernel.Document.LoadType(Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", parent.Type));
				else
					// подчинённые корня - документы корневого типа, как их даёт GetChildren
					return 0 < GetChildren(null).Length;
				
                foreach (Relation rel in documentType.Relations)
                {
                    if (m_ignoreList.Nodes.Contains(rel.Target.Code))
                        continue;

                    // Only class 1 and class 7 relations count, the same ones GetChildren follows.
                    if (rel.ClassID != 1 && rel.ClassID != 7)
                        continue;

                    sql = "select count(*) ";
                    sql += "from dbo.{0} where {0}.{2} = ? and {0}.id not in ( {3} )";
            
                    // For table t_x and link column parent_id, the template becomes "select
                    // count(*) from dbo.t_x where t_x.parent_id = ? and t_x.id not in ( … )", with
                    // the filter text from GetUniquessFilter.
                    sql = sql.Replace("{0}", rel.Target.Properties[0].TableName);
                    sql = sql.Replace("{2}", QueryBuilder.SidAsNameConvert(rel.SIDAsName));
                    sql = sql.Replace("{3}", QueryBuilder.GetUniquessFilter(parent));
                    
                    using (cmd = Connection.CreateCommand(sql))
                    {
                        param = cmd.CreateParameter();
                        param.Value = parent.Id;
                        cmd.Parameters.Add(param);

                        // The count is read back as an int, and a positive count ends the search.
                        recordExistsFlag = (0 < (int)cmd.ExecuteScalar());
                    }
                    if (recordExistsFlag)
                        break;
                }
                
                return recordExistsFlag;
			}
            catch (Exception ex)
            {
				e = new AladdinException("Проверка наличия дочерних документов не прошла.", ex);
				e.AddParameter("Документ", parent);
				throw e;
			}
        }
        
		/// <summary>
		/// Adds the configured kernel types to the caller's collection, skipping names already
		/// present, then loads the whole kernel; the caller's collection is changed in place.
		/// </summary>
		public override DataNode[] GetKernel(ProgressState state, StringCollection types)
		{
			ConfigNode node = null;
			DataNode[] kernel = null;
			
			try
			{
				// m_state has to be set before GetTypeInternal, which reports progress through it.
				m_state = state;

				node = AppConfig.GetNode("DOCMAN\\KERNEL_TYPES");
				foreach (ConfigNode val in node.Nodes)
				{
					if (!types.Contains(val.Name))
						types.Add(val.Name);
				}

				kernel = GetTypeInternal(types);
				return kernel;
			}
			catch (Exception ex)
			{
				throw new AladdinException("Документы ядра не загружены.", ex);
			}
		}

		/// <summary> Метод передачи объекта документа. </summary>
		public override void BeginWrite(ProgressState state, DataNode[] kernel)
		{
			// Starts a write session: it resets every per-session cache, prepares the
			// simple-dictionary commands, begins the transaction and writes the kernel; a failure
			// is recorded for EndWrite instead of being thrown.
			IDataParameter param = null;
			
			try
			{
				// Объект класса выброса для хранения записей об ошибках, возникших при записи
				m_writeErrors = new AladdinException("При записи документов в БД произошли ошибки.");
				// Счётчик ошибок записи (для удобства анализа данных, сохраняемых в объекте m_writeErrors)
				m_errorCount = 0;

				// Сбрасываются значения кэшэй для повторной записи в нестандартном порядке
				m_state = state;
				m_state.Next();
				// All mappings and caches from a previous session are dropped, so ids from a
				// previous write are not reused.
				m_sid2sid.Clear();
				m_cancelled.Clear();
				m_written.Clear();
				m_writtenSimples.Clear();
				m_dummies.Clear();
				m_simples.Clear();
				m_simplesTyped.Clear();
				m_actions.Clear();
				m_simplesWritten = false;
                m_simplesTypedWritten = false;

                m_beforeScript.Clear();
                m_afterScript.Clear();
				
				// Инициализация базовых команд для записи
				m_insertSimple = Connection.CreateCommand("insert into dbo.t_simples (id, type_id, simple_name, simple_code) values (?, ?, ?, ?)");
				param = m_insertSimple.CreateParameter();
				param.ParameterName = "id";
				m_insertSimple.Parameters.Add(param);
				param = m_insertSimple.CreateParameter();
				param.ParameterName = "type_id";
				m_insertSimple.Parameters.Add(param);
				param = m_insertSimple.CreateParameter();
				param.ParameterName = "simple_name";
				m_insertSimple.Parameters.Add(param);
				param = m_insertSimple.CreateParameter();
				param.ParameterName = "simple_code";
				m_insertSimple.Parameters.Add(param);
				
				// Update parameters are added in the order simple_name, simple_code, id, type_id,
				// matching the order of markers in the SET and WHERE parts.
				m_updateSimple = Connection.CreateCommand("update dbo.t_simples set simple_name = ?, simple_code = ? where id = ? and type_id = ?");
				param = m_updateSimple.CreateParameter();
				param.ParameterName = "simple_name";
				m_updateSimple.Parameters.Add(param);
				param = m_updateSimple.CreateParameter();
				param.ParameterName = "simple_code";
				m_updateSimple.Parameters.Add(param);
				param = m_updateSimple.CreateParameter();
				param.ParameterName = "id";
				m_updateSimple.Parameters.Add(param);
				param = m_updateSimple.CreateParameter();
				param.ParameterName = "type_id";
				m_updateSimple.Parameters.Add(param);
				
				m_insertSimpleTyped = Connection.CreateCommand("insert into dbo.t_block_simples (id, type_id, simple_name, simple_code) values (?, ?, ?, ?)");
				param = m_insertSimpleTyped.CreateParameter();
				param.ParameterName = "id";
				m_insertSimpleTyped.Parameters.Add(param);
				param = m_insertSimpleTyped.CreateParameter();
				param.ParameterName = "type_id";
				m_insertSimpleTyped.Parameters.Add(param);
				param = m_insertSimpleTyped.CreateParameter();
				param.ParameterName = "simple_name";
				m_insertSimpleTyped.Parameters.Add(param);
				param = m_insertSimpleTyped.CreateParameter();
				param.ParameterName = "simple_code";
				m_insertSimpleTyped.Parameters.Add(param);
				
				m_updateSimpleTyped = Connection.CreateCommand("update dbo.t_block_simples set simple_name = ?, simple_code = ? where id = ? and type_id = ?");
				param = m_updateSimpleTyped.CreateParameter();
				param.ParameterName = "simple_name";
				m_updateSimpleTyped.Parameters.Add(param);
				param = m_updateSimpleTyped.CreateParameter();
				param.ParameterName = "simple_code";
				m_updateSimpleTyped.Parameters.Add(param);
				param = m_updateSimpleTyped.CreateParameter();
				param.ParameterName = "id";
				m_updateSimpleTyped.Parameters.Add(param);
				param = m_updateSimpleTyped.CreateParameter();
				param.ParameterName = "type_id";
				m_updateSimpleTyped.Parameters.Add(param);

				// Транзакция запускается здесь, чтобы последняя ошибка привела к откату
				Connection.ExecuteScalar("begin transaction");
				// The kernel is written while the script tables are still empty, so no before or
				// after scripts run for kernel records.
				AppendKernel(kernel);
				
				// Scripts are loaded only after the kernel, so they apply to documents written by
				// Append.
				InitEventScripts(); // Загружает скрипты перед добавлением в БД
			}
			catch (Exception ex)
			{
				// Nothing is rolled back here; EndWrite sees the nonzero count and rolls back.
				++m_errorCount;
				m_writeErrors.AddParameter(m_errorCount.ToString(), ex);
			}
		}

		/// <summary> Записывает отдельный документ с его зависимостями в БД. </summary>
		public override void Append(DataNode record, DataNode[] required)
		{
			// Registers everything the record needs, then decides the record's own target id and
			// whether it already exists, and writes it; failures are recorded rather than thrown.
			string typeId = string.Empty;
			string foundId = string.Empty;
			string newId = string.Empty;
			bool exists = false;
			
			#region Запись требуемых типов документов

			try
			{
				for (int i = 0; i < required.Length; ++i)
				{

					// Проверяет простые справочники
					if ("SIMPLES : ALD_SQL".Equals(required[i].Type) && (!m_simplesWritten))
					{
						#region Запись простых справочников

						// A consecutive run of SIMPLES records is written in one go and i is left
						// on the first record after the run, which then goes through the checks
						// below.
						while ((i < required.Length) && "SIMPLES : ALD_SQL".Equals(required[i].Type))
							AppendSimple(required[i++]);
						m_simplesWritten = true;

						#endregion
					}
					
					if (i >= required.Length)
						break;

					// Проверяет простые cправочники используемые настройками проводок
					if ("SIMPLES_BLOCK1 : ALD_DALDAVAN".Equals(required[i].Type) && (!m_simplesTypedWritten))
					{
						#region Запись простых cправочников

						// Typed simple records are handled the same way, but only when they come
						// directly at the current position.
						while ((i < required.Length) && "SIMPLES_BLOCK1 : ALD_DALDAVAN".Equals(required[i].Type))
							AppendSimple(required[i++]);
						m_simplesTypedWritten = true;

						#endregion
					}

					if (i >= required.Length)
						break;

					// Проверяет документы остальных обычных типов
					if (!m_sid2sid.Contains(required[i].Id))
					{
						typeId = Kernel.Document.FindSystemDocument("TYPES : ALD_SQL", required[i].Type);
						if (typeId == null)
						{
							AladdinException error = new AladdinException("Не найден тип требуемого документа.");
							error.AddParameter("Документ", required[i]);
							throw error;
						}

						// Определяется существование записи в целевой БД
						foundId = FindDocument(required[i]);
						
						// В случае, если документ не создан, создаётся заглушка,
						// которая будет заменена на полнофункциональную запись
						// если, конечно, таковая найдётся при работе
						if ((foundId == string.Empty) || (foundId == null))
							AppendDummy(required[i]);
						else
						{
							// An existing target document keeps its id, so references to it point
							// at the stored row.
							m_sid2sid.Add(required[i].Id, foundId);
						}
					}
				}

				// Проверяет наличие записи
				exists = m_sid2sid.Contains(record.Id);
				// If an earlier document needed this one, its id is already mapped and is reused.
				// For example, if X was registered as a placeholder with id N, appending X gives
				// newId N and exists false, so X is inserted as N and earlier references stay
				// valid.
				if (exists)
				{
					// Если она вдруг была создана как зависимость,
					// то её замещает реальный документ
					newId = (string)m_sid2sid[record.Id];
					exists = !m_dummies.Contains(record.Id);
				}
				else
				{
					// В случае, если запись не создана,
					// выясняется целевой идентификатор
					newId = FindDocument(record);
					// A document not found in the target is inserted under a new id.
					exists = !(null == newId);
					if (!exists)
						newId = Connection.NewId();
						
					m_sid2sid.Add(record.Id, newId);
				}
				#endregion

				AppendInternal(record, newId, exists);
			}
			catch (Exception ex)
			{
				++m_errorCount;
				// The document is attached to the error, and the numbered error joins the list
				// that EndWrite reports.
				if (ex is AladdinException)
					((AladdinException)ex).AddParameter("Документ", record);
				m_writeErrors.AddParameter(m_errorCount.ToString(), ex);
			}
		}
		
		/// <summary>Загружает скрипты, выполняемые до и после записи документов.</summary>
		private void InitEventScripts()
		{
            // Each child value of these configuration nodes holds a script file path, and the
            // child's name is the document type the script is for.
            ConfigNode beforeList = AppConfig.GetNode("DOCMAN\\SCRIPT\\BEFORE");  // скрипты до обновления документа
            ConfigNode afterList = AppConfig.GetNode("DOCMAN\\SCRIPT\\AFTER");    // скрипты после обновления документа

            string script=String.Empty;

            m_beforeScript.Clear();
            for (int i = 0; i < beforeList.Nodes.Count; i++)
            {
                script = Foo.ReadFile((beforeList.Nodes[i] as ConfigValue).GetString());
                // When reading gives null, that type simply has no script.
                if (script != null)
                {
                    m_beforeScript.Add(beforeList.Nodes[i].Name, script);
                }
            }

            m_afterScript.Clear();
            for (int i = 0; i < afterList.Nodes.Count; i++)
            {
                script = Foo.ReadFile((afterList.Nodes[i] as ConfigValue).GetString());
                if (script != null)
                {
                    m_afterScript.Add(afterList.Nodes[i].Name, script);
                }
            }
            
		}

        /// <summary> Выполнение произвольного кода </summary>
        /// <param name="sqlCode">код</param>
        private void ExecEventScript(DataNode document, string sqlCode)
        {           
            // Replaces each "%Property%" marker in the script with the document's value for that
            // property and runs the result on the current connection, so it takes part in the
            // write transaction.
            string v=string.Empty;            
            try
            {
                if (sqlCode == null)
                    return;

                for (int i = 0; i < document.Values.Length; i++)
                {
                    // A null value is inserted as the word null. Only varchar and char values are
                    // quoted, and their embedded quotes are doubled. For example O'Neil becomes
                    // 'O''Neil'. Every other value is inserted using its ToString form.
                    if (document.Values[i].Value == null || document.Values[i].Value is DBNull)
                        v = "null";
                    else if ("varchar".Equals(document.Values[i].Type) || "char".Equals(document.Values[i].Type))
                    {
                        v = "'"+(document.Values[i].Value as string).Replace("'","''")+"'";
                    }
                    else
                        v = Convert.ToString(document.Values[i].Value);

                    // For example, a value of property NAME replaces every "%NAME%" in the text;
                    // markers with no matching property stay as they are.
                    sqlCode = sqlCode.Replace("%" + document.Values[i].Property + "%", v);
                }
                Connection.ExecuteNonQuery(sqlCode);

            }
            catch (Exception e)
            {
				AladdinException error = new AladdinException("Скрипт не выполнен.", e);
                error.AddParameter("Документ", document);
                // The error propagates to AppendInternal, so a failing script fails that
                // document's write.
                throw error;
            }
        }
        /// <summary>
        /// Appends one separator-headed block with the method, the message and the compiler command
        /// line to the non-critical log.
        /// </summary>
        private void LogActionError(DataNode action, string commandLine, string message)
        {
            // Записать в m_errorLog файл
            m_errorLog.Append("===================================================");
            m_errorLog.Append(Environment.NewLine);
            m_errorLog.Append("Метод: ");
            m_errorLog.Append(action);
            m_errorLog.Append(Environment.NewLine);
            m_errorLog.Append("Ошибка: ");
            m_errorLog.Append(message);
            m_errorLog.Append(Environment.NewLine);
            m_errorLog.Append("Командная строка: ");
            m_errorLog.Append(commandLine);
            m_errorLog.Append(Environment.NewLine);
        }

        private void CompileActions()
		{
			// For each collected method, runs compiler.exe with the target ids of the method and
			// its type, reads the output file and executes the returned SQL; per-method failures
			// are logged and counted instead of stopping the loop.
			Process process = null;
			ProcessStartInfo psi = null;
			StringBuilder commandLine = null;
			
			StreamReader reader = null;
			string procStatus = string.Empty;
			string procName = string.Empty;
			string lineText = string.Empty;
			string accessOptions = string.Empty;
			
            int compilationErrs = 0;
            
			
			try
			{
				process = new Process();
				psi = new ProcessStartInfo("compiler.exe");
				psi.WorkingDirectory = System.Windows.Forms.Application.StartupPath;
				psi.CreateNoWindow = true;
				process.StartInfo = psi;
				
				commandLine = new StringBuilder();
				
				// With no user name, the compiler gets the Secure=1 option; otherwise it gets the
				// user name and password of the connection.
				if (null == Connection.Username)
					accessOptions = " /parm:Secure=1";
				else
					accessOptions = " /name:" + Connection.Username + " /pass:" + Connection.Password;
				
				Console.Write("actions count: "); Console.WriteLine(m_actions.Count);Console.WriteLine();
				foreach (DataNode action in m_actions.Values)
				{
					try {
					
						// Methods whose parent code is VERSION_SUPPORT : ALD_SQL are skipped.
						if(action.Parent.Code=="VERSION_SUPPORT : ALD_SQL")
							continue;
						
						procName = Convert.ToString(DataHelper.FindValue(action, "PROC_NAME").Value);
	                    m_state.Update(procName);

						commandLine.Remove(0, commandLine.Length);
						commandLine.Append(" /type_sid:");
						// Both sids are target ids taken from m_sid2sid, so only methods written
						// in this session can be compiled correctly.
						commandLine.Append(m_sid2sid[action.Parent.Id]);
						commandLine.Append(" /action_sid:");
						commandLine.Append(m_sid2sid[action.Id]);
						commandLine.Append(" /proc:");
						commandLine.Append(procName);
						commandLine.Append(" /dbms:");
						commandLine.Append("mss");
						commandLine.Append(" /srv:");
						commandLine.Append(Connection.Server);
						commandLine.Append(" /db:");
						commandLine.Append(Connection.Database);
						commandLine.Append(" /file:");
						commandLine.Append(Const.FILE_COMPILER_OUT);
	
	                    m_state.Update(action.ToString());
						
						// Проверяется наличие выходного файла
						// Используется не только для проверки,
						// но и для разницы во времени модификации с созданием файла системой
						if (File.Exists(Const.FILE_COMPILER_OUT))
							File.Delete(Const.FILE_COMPILER_OUT);
	
						process.StartInfo.Arguments = commandLine.ToString() + accessOptions;
						process.Start();

						// Each compile runs to completion before the next one starts, because
						// every run writes the same output file.
						process.WaitForExit();
	
						if (File.Exists(Const.FILE_COMPILER_OUT))
						{
							// The output is read in the 1251 code page; its first line is a
							// status, and "0" means the lines after it are SQL.
							using (reader = new StreamReader(Const.FILE_COMPILER_OUT, Encoding.GetEncoding(1251)))
							{
								procStatus = reader.ReadLine();
								switch (procStatus)
								{
									case "0":
		                                string createCommand = string.Empty;
		                                lineText = reader.ReadLine();
	
		                                while (lineText!=null)
		                                {
		                                    // Lines are gathered until a line that is "go" in any
		                                    // case, so "create proc p", "as select 1", "go" runs
		                                    // the first two lines as one batch; text after the
		                                    // last "go" runs as a final batch.
		                                    while (lineText!=null && lineText.ToLower().Trim() != "go")
		                                    {
		                                        createCommand += lineText;
		                                        createCommand += Environment.NewLine;
		                                        lineText = reader.ReadLine();
		                                    }
		
		                                    // Two "go" lines in a row give an empty batch, which
		                                    // throws and is logged for this method.
		                                    if (createCommand==string.Empty)
		                                    	throw new AladdinException("Текст метода не задан.");
		                                    	
											// These statements run after the commit, outside the
											// write transaction.
											Connection.ExecuteNonQuery(createCommand);
											
		                                    createCommand = string.Empty;
											lineText = reader.ReadLine();
		                                }
		                                break;
	
									default:
										// For a status other than "0", the next line of the file
										// is logged as the message.
										LogActionError(action, commandLine.ToString(), reader.ReadLine());
		                                ++compilationErrs;
										break;
								}
							}
						}
					} catch( AladdinException ex ) {
						LogActionError(action, commandLine.ToString(), ex.SourceMessage);
	                    ++compilationErrs;
					} catch (Exception ex) {
						LogActionError(action, commandLine.ToString(), ex.Message);
                        ++compilationErrs;
					}
				}
			}
			catch (Exception ex)
			{
				throw new AladdinException("Методы не скомпилированы.", ex);
        	}
		}
		
		/// <summary> Закрывает сессиию записи документов в БД. </summary>
		public override void EndWrite(bool commit)
		{
			// Ends the write session: leftover placeholders count as an error, and commit happens
			// only with no errors, after which methods may be compiled; otherwise the transaction
			// is rolled back.
			StringBuilder builder = null;
			
			try
			{
				if (commit)
				{
					if (m_dummies.Count != 0)
					{
						builder = new StringBuilder();
						foreach (DictionaryEntry entry in m_dummies)
						{
							// Each missing document is listed as "Type(Name), " in one parameter.
							builder.Append((entry.Value as DataNode).Type);
							builder.Append("(");
							builder.Append((entry.Value as DataNode).Name);
							builder.Append("), ");
						}
						++m_errorCount;
						m_writeErrors.AddParameter("Отсутствующие документы", builder);
					}

					// The commit happens only when no error was collected. Otherwise the whole write
					// is rolled back and the collected errors are thrown.
					if (m_errorCount == 0)
					{
						Connection.ExecuteNonQuery("commit transaction");
						
						if (m_compileActions)
						{
							m_state.Next();
							CompileActions();
						}
					}
					else
					{
						Connection.ExecuteNonQuery("rollback transaction");
						// The collected errors are thrown after the rollback.
						throw m_writeErrors;
					}
				}
				else
					Connection.ExecuteNonQuery("rollback transaction");
			}
			catch (AladdinException)
			{
				// The collected-errors object and other already-wrapped errors reach the caller
				// unchanged.
				throw;
			}
			catch (Exception ex)
			{
				AladdinException e = new AladdinException("Сессия записи в БД не закрыта.", ex);
				e.AddParameter("Подтверждена", commit);
				throw e;
			}
		}
		
		/// <summary> Возвращает строковое представление поставщика данных. </summary>
		public override string ToString()
		{
			// Shows the connection name, the root type and whether the shared Connection is
			// currently connected.
			return "{ conn=" + this.m_connection + "; type=" + this.m_rootTypeCode + "; state=" + (Connection.IsConnected ? "подключен" : "отключен") + " }";
		}
		#endregion
	}
}
