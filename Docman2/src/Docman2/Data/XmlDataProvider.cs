/*
 * Stores documents in an XML registry file with four top-level folders: documents, kernel types,
 * required records and external tag data. Reads turn registry nodes into cached XmlDataNode
 * objects, resolving each node's type description from the kernel folder. A write session runs
 * BeginWrite, then any number of Append calls, then EndWrite. It works on a cloned registry,
 * collects errors instead of throwing them, rewrites the "^" reference values of written documents
 * into registry paths of required records, and then either keeps and saves the clone or restores
 * the original. Open clears the per-session caches, and Close saves the registry.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using Aladdin.Wizard;
using Aladdin.Services;

namespace Docman2.Data {
internal class XmlDataProvider : DataProvider {
	/// <summary>
	/// Names of the four top-level registry folders; the constructor creates them in a new file and
	/// every transaction method looks them up again.
	/// </summary>
	private sealed class RegKeys {
		public const string FOLDER_TYPES							= "KERNEL";
		public const string FOLDER_DOCUMENTS							= "DOCUMENTS";
		public const string FOLDER_REQUIRED							= "RELATED";
		public const string FOLDER_EXTERNAL							= "TAGS";
	}

	/// <summary>
	/// Current registry; inside a write transaction this is a clone, and the original waits on
	/// m_transaction.
	/// </summary>
	private XmlRegistry							m_storage;
	private ConfigNode							m_types;
	private ConfigNode							m_requirements;
	private ConfigNode							m_documents;
	private ConfigNode							m_external;
	/// <summary>
	/// Keys of records written in the current session; AppendRecord uses it to skip duplicates, and
	/// EndWrite uses it to pick the written documents.
	/// </summary>
	private Hashtable							m_written;
	/// <summary>
	/// Cache from node path to DataNode, so repeated reads of one node return the same object until
	/// Open clears it.
	/// </summary>
	private Hashtable							m_loaded;
	/// <summary>
	/// Registries saved by BeginTransaction; the depth is shown by ToString.
	/// </summary>
	private Stack								m_transaction;
	private ProgressState 							m_state;
	/// <summary>
	/// Aggregate for write errors; each failure is added as a parameter numbered by m_errorCount,
	/// and EndWrite throws it when the count is non-zero.
	/// </summary>
	private AladdinException						m_writeErrors;
	private int								m_errorCount;

	public override string						Id					{ get { return m_storage.Path; } }
	public override bool						Opened					{ get { return true; } }
	public override string						DisplayName				{ get { return "ФАЙЛ " + m_storage.Path; } }

	/// <summary>
	/// Loads the file only when it exists and overwrite is false; otherwise it builds the four
	/// empty folders and saves them to filename at once. Any failure is rethrown as an
	/// AladdinException carrying the file name.
	/// </summary>
	public XmlDataProvider(string filename, bool overwrite) {
		try {
			if(!overwrite && System.IO.File.Exists(filename)) {
				m_storage = new XmlRegistry(filename);
			}
			else {
				m_storage = new XmlRegistry();
				// создает базовые узлы
				m_storage.Nodes.Add(new ConfigNode(RegKeys.FOLDER_DOCUMENTS));
				m_storage.Nodes.Add(new ConfigNode(RegKeys.FOLDER_TYPES));
				m_storage.Nodes.Add(new ConfigNode(RegKeys.FOLDER_REQUIRED));
				m_storage.Nodes.Add(new ConfigNode(RegKeys.FOLDER_EXTERNAL));
				// cохраняет пустые данные
				m_storage.Save(filename);
			}
			// сохраняет ссылки на папки
			m_documents						= m_storage.Nodes[RegKeys.FOLDER_DOCUMENTS];
			// The folder fields point into this registry instance, so they must be looked up again
			// whenever m_storage is replaced.
			m_types							= m_storage.Nodes[RegKeys.FOLDER_TYPES];
			m_requirements						= m_storage.Nodes[RegKeys.FOLDER_REQUIRED];
			m_external						= m_storage.Nodes[RegKeys.FOLDER_EXTERNAL];
			// создает коллекции
			m_written						= new Hashtable();
			m_loaded						= new Hashtable();
			m_transaction						= new Stack();
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Провайдер данных xml не инициализирован.", exception);
			error.AddParameter("Имя файла", filename);
			throw error;
		}
	}

	/// <summary>
	/// Returns the cached node for recordNode.Path when there is one, otherwise wraps the node in a
	/// new XmlDataNode and caches it. A node already cached keeps its first type and parent,
	/// whatever is passed later.
	/// </summary>
	private DataNode CreateRecord(ConfigNode where, ConfigNode type, DataNode parent, ConfigNode recordNode) {
		DataNode record							= null;
		string path							= string.Empty;

		try {
			path							= recordNode.Path;
			if(m_loaded.Contains(path)) {
				record						= m_loaded[path] as DataNode;
			}
			else {
				record						= new XmlDataNode(type, parent, recordNode);
				m_loaded.Add(path, record);
			}
			return							record;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Документ не получен.", exception);
			error.AddParameter("Папка", where);
			error.AddParameter("Узел типа", type);
			error.AddParameter("Родительский документ", parent);
			error.AddParameter("Узел документа", recordNode);
			throw error;
		}
	}

	/// <summary>
	/// Pushes the record and all its ancestors onto a stack and pops them root first. For each one
	/// it descends into the folder named by its Type, then into the child named by its Code. The
	/// result is the node for the last record, or null when that final step finds no match.
	/// </summary>
	private ConfigNode FindNode(ConfigNode where, DataNode record) {
		Stack path							= new Stack();
		ConfigNode folder						= null;
		ConfigNode node							= null;

		try {
			// построить путь до узла
			while(record != null) {
				path.Push(record);
				record						= record.Parent;
			}
			// меняет контекст на вложенную папку
			while(path.Count > 0) {
				// получить очередную точку пути
				record						= (DataNode)path.Pop();
				// A step whose type folder or code is absent leaves where unchanged, so the next
				// ancestor is searched from the same level.
				if(where.Nodes.Contains(record.Type)) {
					// папка вложенного класса
					folder						= where.Nodes[record.Type];
					// если есть вложенный документ - перейти к документу
					if(folder.Nodes.Contains(record.Code)) {
						where					= folder.Nodes[record.Code];
						// если в пути больше нет элементов - найден корень
						if(path.Count == 0) {
							node				= where;
						}
					}
				}
			}
			return							node;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Соответствующий документу узел не найден.", exception);
			error.AddParameter("Документ", record);
			error.AddParameter("Узел документа", where);
			throw error;
		}
	}

	/// <summary>
	/// Sums the entries of every section under the parent's node to size the array, then fills it
	/// in order. Each child's type description is taken from the kernel "TYPES : ALD_SQL" folder
	/// under the name of the child's section. A null parent lists the top level of where.
	/// </summary>
	private DataNode[] GetChildren(ConfigNode where, DataNode parent) {
		int count							= 0;
		int index							= 0;
		ConfigNode node							= null;
		ConfigNode type							= null;
		DataNode[] children						= null;

		try {
			// найти узел
			node							= (parent != null) ? FindNode(where, parent) : where;
			// получить общее количество дочерних элементов
			foreach(ConfigNode typeNode in node.Nodes) {
				// Only sections are type folders; plain values under a document node are its own
				// fields and are not counted.
				if(ConfigNodeType.Section == typeNode.NodeType) {
					count					+= typeNode.Nodes.Count;
				}
			}
			// создать коллекцию
			children					= new DataNode[count];
			// загрузить документы
			foreach(ConfigNode typeNode in node.Nodes) {
				if(ConfigNodeType.Value == typeNode.NodeType) {
					continue;
				}
				foreach(ConfigNode fileNode in typeNode.Nodes) {
					// found type node
					type					= m_types.Nodes["TYPES : ALD_SQL"].Nodes[fileNode.Parent.Name];
					// create record and add to collection
					children[index]				= CreateRecord(where, type, parent, fileNode);
					index++;
				}
			}
			return							children;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Дочерние документы не загружены.", exception);
			error.AddParameter("Родительский документ", parent);
			error.AddParameter("Папка", where);
			throw error;
		}
	}

	/// <summary>
	/// Does nothing when doc.Tag is null. Otherwise it creates the TAGS/type/code node if needed,
	/// clears it and writes the five tag values again, so that node always holds the latest tag
	/// only.
	/// </summary>
	private void SaveExternalData(DataNode doc) {
		ConfigNode types						= null;
		ConfigNode node							= null;

		if(doc.Tag != null) {
			// get folder of type
			if(!m_external.Nodes.Contains(doc.Type)) {
				m_external.Nodes.Add(new ConfigNode(doc.Type));
			}
			types							= m_external.Nodes[doc.Type];
			// get node of document
			if(!types.Nodes.Contains(doc.Code)) {
				types.Nodes.Add(new ConfigNode(doc.Code));
			}
			node							= types.Nodes[doc.Code];
			// clear node content
			node.Nodes.Clear();
			// write new content
			node.Nodes.Add(new ConfigValue("actionText", doc.Tag.ActionText));
			node.Nodes.Add(new ConfigValue("dwLibrary", doc.Tag.dwLibrary));
			node.Nodes.Add(new ConfigValue("dwName", doc.Tag.dwName));
			node.Nodes.Add(new ConfigValue("dwComment", doc.Tag.dwComment));
			node.Nodes.Add(new ConfigValue("dwText", doc.Tag.dwText));
		}
	}

	/// <summary>
	/// Writes one record under the node of its parent, or directly under where for required records
	/// and root records. The record node is built in full and then replaces any node with the same
	/// code. A record already written in this session under the same path is skipped.
	/// </summary>
	private void AppendRecord(ConfigNode where, DataNode record) {
		ConfigNode parent						= null;
		ConfigNode type							= null;
		ConfigNode item							= null;
		ConfigValue value						= null;
		string path							= string.Empty;
		bool references							= false;

		try {
			// find parent record
			if((where != m_requirements) && (record.Parent != null)) {
				parent						= FindNode(where, record.Parent);
			}
			// A parent that cannot be found in the file falls back to the folder itself, so the
			// record is stored at the top level.
			if(parent == null) {
				parent						= where;
			}
			// дубли не пишутся
			path							= parent.Path + "\\" + record.Type + "\\" + record.Code;
			// The key is built in the same form as ConfigNode.Path because EndWrite compares it
			// with node paths and looks nodes up by it.
			if(m_written.Contains(path)) {
				return;
			}
			m_written.Add(path, null);
			// create class folder if need
			if(parent.Nodes.Contains(record.Type)) {
				type						= parent.Nodes[record.Type];
			}
			else {
				type						= new ConfigNode(record.Type);
				parent.Nodes.Add(type);
			}
			// create record node
			item							= new ConfigNode(record.Code);
			// Only records in the documents folder get reference placeholders.
			references						= (where == m_documents);
			foreach(ValueData data in record.Values) {
				// create data node
				if(data.Value is DateTime) {
					// Dates are stored as text in one fixed sortable format with milliseconds.
					item.Nodes.Add(value = new ConfigValue(data.Property, ((DateTime)data.Value).ToString("yyyy-MM-dd HH:mm:ss.fff")));
				}
				else {
					item.Nodes.Add(value = new ConfigValue(data.Property, data.Value));
				}
				// create reference
				if(references && DataHelper.IsReference(data)) {
					// For a reference field "x", a copy named "^x" with a null value is added next
					// to it; EndWrite later fills it with the registry path of the required record
					// whose id equals x.
					value					= (ConfigValue)value.Clone();
					value.Name				= "^" + value.Name;
					value.Value				= null;
					item.Nodes.Add(value);
				}
			}
			item.Nodes.Add(new ConfigValue("id", record.Id));
			item.Nodes.Add(new ConfigValue("item_name", record.Name));
			// обязательные атрибуты документа
			if(record.IsItem) {
				// Remark and state are written only for item records; id, name, processing and
				// display name are written for every record.
				item.Nodes.Add(new ConfigValue("item_remark", record.Remark));
				item.Nodes.Add(new ConfigValue("item_state", record.State));
			}
			item.Nodes.Add(new ConfigValue("#processing", record.Processing));
			item.Nodes.Add(new ConfigValue("#display_name", record.DisplayName));
			// replace old node
			if(type.Nodes.Contains(record.Code)) {
				// Removing the old node first keeps a single node per code, so rewriting a record
				// replaces its data instead of duplicating it.
				type.Nodes.Remove(record.Code);
			}
			// save record node
			type.Nodes.Add(item);
			SaveExternalData(record);
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Документ в файл не записан.", exception);
			error.AddParameter("Документ", record);
			error.AddParameter("Папка", where);
			throw error;
		}
	}

	/// <summary>
	/// True as soon as the record's node has any section, because child documents live in type
	/// sections. An unfound record surfaces as an AladdinException.
	/// </summary>
	private bool HasChildren(ConfigNode where, DataNode parent) {
		try {
			ConfigNode node						= FindNode(where, parent);
			// дочерние документы лежат в папках типов; значения самого документа не в счёт
			foreach(ConfigNode typeNode in node.Nodes) {
				if(ConfigNodeType.Section == typeNode.NodeType) {
					return					true;
				}
			}
			return							false;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Проверка наличия дочерних документов не прошла.", exception);
			error.AddParameter("Родительский документ", parent);
			error.AddParameter("Папка", where);
			throw error;
		}
	}

	/// <summary>
	/// Adds the record where/typeCode/code and then its whole subtree to storage, breadth first,
	/// and reports the first record to the progress state.
	/// </summary>
	private void GetCompleteDocument(ConfigNode where, string typeCode, string code, ArrayList storage, WriterBehavior behavior) {
		DataNode record 						= null;
		ConfigNode type							= null;

		try {
			type							= where.Nodes[typeCode];
			storage.Add(CreateRecord(where, m_types.Nodes["TYPES : ALD_SQL"].Nodes[typeCode], null, type.Nodes[code]));
			m_state.Update(storage[storage.Count - 1].ToString());
			// The loop starts at the record just added while storage keeps growing, so every
			// appended child is visited in turn. For example, a root with two children, each with
			// one child, adds five entries in total.
			for(int index = storage.Count - 1; index < storage.Count; index++) {
				record					= (DataNode)storage[index];
				if(HasChildren(where, record)) {
					storage.AddRange(GetChildren(where, record));
				}
			}
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Тип документа из xml не загружен.", exception);
			error.AddParameter("Папка", where);
			error.AddParameter("Код типа документа", typeCode);
			throw error;
		}
	}

	/// <summary>
	/// Adds every record of the RELATED folder named after the type, not only those referenced by
	/// one document.
	/// </summary>
	private void LoadSimples(ConfigNode type, ArrayList list) {
		ConfigNode folder						= null;

		try {
			folder							= m_requirements.Nodes[type.Name];
			foreach(ConfigNode item in folder.Nodes) {
				list.Add(CreateRecord(m_requirements, type, null, item));
			}
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Простые справочники не загружны.", exception);
			error.AddParameter("Узел типа", type);
			throw error;
		}
	}

	/// <summary>
	/// Returns the name of the first kernel type whose "id" value equals id.
	/// </summary>
	private string TypeCodeById(ConfigNode where, string id) {
		ConfigNode folder						= null;

		try {
			folder							= where.Nodes["TYPES : ALD_SQL"];
			foreach(ConfigNode item in folder.Nodes) {
				if(item.GetString("id") == id) {
					return					item.Name;
				}
			}
			// Thrown inside the try, so the caller receives it wrapped with the id and folder as
			// parameters.
			throw new AladdinException("Тип с заданным идентификатором не существует.");
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Код типа документа по идентификатору не найден.", exception);
			error.AddParameter("Идентификатор", id);
			error.AddParameter("Папка", where);
			throw error;
		}
	}

	public override bool HasChildren(DataNode parent) {
		return HasChildren(m_documents, parent);
	}

	public override DataNode[] GetChildren(DataNode parent) {
		return GetChildren(m_documents, parent);
	}

	/// <summary>
	/// Collects the records that the document's "^" values point to. Each value holds a registry
	/// path filled in by EndWrite, and its type is taken from the name of the folder that holds the
	/// target.
	/// </summary>
	public override DataNode[] GetRequirements(DataNode record) {
		ArrayList list							= null;
		ConfigNode item							= null;
		ConfigNode reference						= null;
		ConfigNode type							= null;
		ConfigNode simples						= null;
		ConfigNode simplesTyped						= null;
		ConfigValue value						= null;
		DataNode require						= null;
		bool hasSimples							= false;
		bool hasSimplesTyped						= false;

		try {
			list							= new ArrayList();
			item							= FindNode(m_documents, record);
			foreach(ConfigNode data in item.Nodes) {
				if(ConfigNodeType.Value == data.NodeType) {
					value					= data as ConfigValue;
					if(value.Name.StartsWith("^")) {
						// создать ссылку на требуемый докумнт
						reference			= m_storage.Nodes[value.GetString()];
						// A path that no longer resolves, such as a placeholder still null, fails
						// the whole call.
						if(reference == null) {
							AladdinException error	= new AladdinException("Документ по ссылке не найден.");
							error.AddParameter("Ссылочное значение", value);
							throw error;
						}
						type				= m_types.Nodes["TYPES : ALD_SQL"].Nodes[reference.Parent.Name];
						// простые справочники
						if(type.Name == "SIMPLES : ALD_SQL") {
							// Simple directories are not added per reference; their whole folder
							// is loaded once after the loop.
							hasSimples		= true;
							simples			= type;
						}
						// простые справочники настроек проводок
						else if(type.Name == "SIMPLES_BLOCK1 : ALD_CUSTOM") {
							hasSimplesTyped		= true;
							simplesTyped		= type;
						}
						// case else - document
						else {
							require			= CreateRecord(m_requirements, type, null, reference);
							list.Add(require);
						}
					}
				}
			}
			// Loading after the loop means that each simple folder is added at most once, however
			// many references point into it.
			if(hasSimples) {
				LoadSimples(simples, list);
			}
			if(hasSimplesTyped) {
				LoadSimples(simplesTyped, list);
			}
			return (DataNode[])list.ToArray(typeof(DataNode));
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Документы по ссылочным полям документы не загружены.", exception);
			error.AddParameter("Документ", record);
			throw error;
		}
	}

	/// <summary>
	/// Clears both caches, so later reads build new nodes and a new write session starts without
	/// duplicate keys.
	/// </summary>
	public override void Open() {
		m_loaded.Clear();
		m_written.Clear();
	}

	public override void Close() {
		m_storage.Save();
	}

	/// <summary>
	/// Loads every section in each kernel folder together with its subtree, in folder order, into
	/// one flat array. The state is kept for progress reports made by GetCompleteDocument.
	/// </summary>
	public override DataNode[] GetKernel(ProgressState state, StringCollection types) {
		ArrayList list							= null;
		WriterBehavior behavior						= WriterBehavior.None;

		try {
			list							= new ArrayList();
			m_state							= state;
			foreach(ConfigNode typeFolder in m_types.Nodes) {
				foreach(ConfigNode typeNode in typeFolder.Nodes) {
					if(ConfigNodeType.Section == typeNode.NodeType) {
						if(typeFolder.Name == "TYPES : ALD_SQL") {
							// Only types listed in the types collection get Append, and only in
							// the "TYPES : ALD_SQL" folder; all other kernel data gets None.
							behavior	= (types.Contains(typeNode.Name) ? WriterBehavior.Append : WriterBehavior.None);
						}
						else {
							behavior	= WriterBehavior.None;
						}
						GetCompleteDocument(m_types, typeFolder.Name, typeNode.Name, list, behavior);
					}
				}
			}
			return (DataNode[])list.ToArray(typeof(DataNode));
		}
		catch(Exception exception) {
			throw new AladdinException("Документы ядра из xml файла не загружены.", exception);
		}
	}

	/// <summary>
	/// Pushes the current registry and continues on a clone, so the original stays untouched until
	/// commit or rollback.
	/// </summary>
	private void BeginTransaction() {
		try {
			m_transaction.Push(m_storage);
			m_storage						= m_storage.Clone() as XmlRegistry;
			// ссылки на узлы
			m_documents						= m_storage.Nodes[RegKeys.FOLDER_DOCUMENTS];
			// The folder fields must follow the clone, or writes would land in the saved original.
			m_types							= m_storage.Nodes[RegKeys.FOLDER_TYPES];
			m_requirements						= m_storage.Nodes[RegKeys.FOLDER_REQUIRED];
			m_external						= m_storage.Nodes[RegKeys.FOLDER_EXTERNAL];
		}
		catch(Exception exception) {
			throw new AladdinException("Транзакция не начата.", exception);
		}
	}

	/// <summary>
	/// Puts the registry saved by BeginTransaction back and drops the clone with all writes made
	/// since then.
	/// </summary>
	private void RollbackTransaction() {
		try {
			m_storage						= m_transaction.Pop() as XmlRegistry;
			m_documents						= m_storage.Nodes[RegKeys.FOLDER_DOCUMENTS];
			m_types							= m_storage.Nodes[RegKeys.FOLDER_TYPES];
			m_requirements						= m_storage.Nodes[RegKeys.FOLDER_REQUIRED];
			m_external						= m_storage.Nodes[RegKeys.FOLDER_EXTERNAL];
			GC.Collect();					// to enhance xml node destructor calls
			GC.WaitForPendingFinalizers();	// to enhance xml node destructor calls
			GC.Collect();					// to enhance xml node destructor calls
		}
		catch(Exception exception) {
			throw new AladdinException("Транзакция не откачена.", exception);
		}
	}

	/// <summary>
	/// Keeps the clone as the current registry and discards the saved original; saving is left to
	/// the caller.
	/// </summary>
	private void CommitTransaction() {
		try {
			m_transaction.Pop();
			GC.Collect();					// to enhance xml node destructor calls
			GC.WaitForPendingFinalizers();	// to enhance xml node destructor calls
			GC.Collect();					// to enhance xml node destructor calls
		}
		catch(Exception exception) {
			throw new AladdinException("Транзакция не подтверждена.", exception);
		}
	}

	/// <summary>
	/// Starts a write session: it resets the error list, opens a transaction, clears the duplicate
	/// keys and writes the kernel records into the types folder. A failure here is recorded rather
	/// than thrown, so it surfaces only in EndWrite.
	/// </summary>
	public override void BeginWrite(ProgressState state, DataNode[] kernel) {
		try {
			// обнуление ошибок записи
			m_writeErrors					= new AladdinException("При записи документов в БД произошли ошибки.");
			m_errorCount					= 0;
			// начало транзакции
			m_state							= state;
			BeginTransaction();
			m_written.Clear();
			// запись ядра в файл
			m_state.Next();
			// Only records of type "TYPES : ALD_SQL" update the progress text, while every kernel
			// record is written.
			for(int i = 0; i < kernel.Length; i++) {
				if("TYPES : ALD_SQL" == kernel[i].Type) {
					m_state.Update(kernel[i].ToString());
				}
				AppendRecord(m_types, kernel[i]);
			}
		}
		catch(Exception exception) {
			// The loop stops at the first failing kernel record; the rest of the kernel is not
			// written.
			m_errorCount++;
			m_writeErrors.AddParameter(m_errorCount.ToString(), exception);
		}
	}

	public override void Append(DataNode record, DataNode[] required) {
		try {
			// записать данные документа в файл
			for(int i = 0; i < required.Length; i++) {
				// Required records are written before the document. One failure skips the rest of
				// this call, and the error is numbered and collected.
				AppendRecord(m_requirements, required[i]);
			}
			AppendRecord(m_documents, record);
		}
		catch(Exception exception) {
			// AladdinException errors get the document added as a parameter before being
			// collected; other exceptions are stored as they are.
			m_errorCount++;
			if(exception is AladdinException) {
				(exception as AladdinException).AddParameter("Документ", record);
			}
			m_writeErrors.AddParameter(m_errorCount.ToString(), exception);
		}
	}

	/// <summary>
	/// Turns the reference placeholders of documents written in this session into registry paths of
	/// required records. It commits and saves when no error has been collected, and otherwise rolls
	/// back and throws the collected errors. The commit argument appears only in the error raised
	/// for an unexpected failure.
	/// </summary>
	public override void EndWrite(bool commit) {
		Hashtable requirements					= null;
		ICollection paths						= null;
		ConfigNode node							= null;
		ConfigValue value						= null;
		string parent							= string.Empty;
		string key							= string.Empty;

		try {
			// создать коллекцию ид - пути внешних документов
			requirements						= new Hashtable();
			// Maps the id of each required record written in this session to its path; when two
			// records share an id, the first one found is kept.
			foreach(ConfigNode typeNode in m_requirements.Nodes) {
				foreach(ConfigNode recordNode in typeNode.Nodes) {
					if(m_written.Contains(recordNode.Path) && !requirements.Contains(recordNode.GetString("id"))) {
						requirements.Add(recordNode.GetString("id"), recordNode.Path);
					}
				}
			}
			// заменить ид на пути в записанных документах
			paths							= m_written.Keys;
			// m_written also holds kernel and required paths; the prefix test keeps only nodes
			// under the documents folder.
			parent							= m_documents.Path;
			foreach(string path in paths) {
				if(path.StartsWith(parent)) {
					node					= m_storage.Nodes[path];
					foreach(ConfigNode item in node.Nodes) {
						if(ConfigNodeType.Value == item.NodeType) {
							// работа с ключами ссылок
							value			= item as ConfigValue;
							key				= "^" + value.Name;
							// если есть ключ внешнего файла
							if(node.Nodes.ContainsValue(key) && !value.IsNull()) {
								// A non-null value with a "^" sibling must match an id written in
								// this session; if it does not, an integrity error is collected
								// and the transaction is rolled back.
								if(requirements.Contains(value.GetString())) {
									(node.Nodes[key] as ConfigValue).Value = (string)requirements[value.GetString()];
								}
								else {
									AladdinException error = new AladdinException("Целостность файла нарушена.");
									error.AddParameter("Значение", value);
									error.AddParameter("Родительский узел", value.Parent);
									// вывод ошибки
									m_errorCount++;
									m_writeErrors.AddParameter(m_errorCount.ToString(), error);
								}
							}
						}
					}
				}
			}
			// подтвердить транзакцию
			if(0 == m_errorCount) {
				// Committing before saving makes Save write the clone that holds this session's
				// changes.
				CommitTransaction();
				m_storage.Save();
			}
			// откатить транзакцию
			else {
				RollbackTransaction();
				throw m_writeErrors;
			}
		}
		catch(AladdinException) {
			// AladdinException errors, including the collected write errors, pass through without
			// being wrapped again.
			throw;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Сессия записи xml файла не закрыта.", exception);
			error.AddParameter("Подтверждена", commit);
			throw error;
		}
	}

	/// <summary>
	/// Shows the file path and the number of open transactions.
	/// </summary>
	public override string ToString() {
		return "{ file=" + m_storage.Path + "; tranlevel=" + Convert.ToString(m_transaction.Count) + " }";
	}
}

/// <summary>
/// One field value of a record from the XML file: the value lives in a ConfigValue, and its
/// metadata comes from the property description in the type's "PROPS : ALD_SQL" folder.
/// </summary>
public class XmlValueData : ValueData {
	private class RegKeys {
		public const string PROP_NAME							= "PROP_NAME";
		public const string PROP_CODE							= "PROP_CODE";
		public const string PROP_TABLE							= "TABLE_NAME";
		public const string PROP_FIELD							= "FIELD_NAME";
		public const string PROP_TYPE							= "FIELD_TYPE";
		public const string PROP_SCALE							= "FIELD_SCALE";
		public const string PROP_LENGTH							= "FIELD_LENGTH";
		public const string PROP_PRECISION						= "FIELD_PREC";
		public const string PROP_UNIQUE							= "UNIQUE_INDEX_NO";
		public const string PROP_TARGET_TABLE						= "REF_TABLE_NAME";
		public const string PROP_FOLDER							= "PROPS : ALD_SQL";
	}

	private ConfigNode						m_property;
	private ConfigValue						m_value;

	public override string					Name			{ get { return m_property.GetString(RegKeys.PROP_NAME); } }
	public override string					Property		{ get { return m_property.GetString(RegKeys.PROP_CODE); } }
	/// <summary>
	/// The setter stores the string form of the value, so a number read back through Value comes
	/// back as text.
	/// </summary>
	public override object					Value			{ get { return m_value.Value; } set { m_value.Value = (value == null) ? null : value.ToString(); } }
	public override string					Table			{ get { return m_property.GetString(RegKeys.PROP_TABLE); } }
	public override string					Field			{ get { return m_property.GetString(RegKeys.PROP_FIELD); } }
	public override string					Type			{ get { return m_property.GetString(RegKeys.PROP_TYPE); } }
	public override int						Length			{ get { return m_property.GetInt32(RegKeys.PROP_LENGTH); } }
	public override int						Scale			{ get { return m_property.GetInt32(RegKeys.PROP_SCALE); } }
	public override int						Precision		{ get { return m_property.GetInt32(RegKeys.PROP_PRECISION); } }
	public override int						Unique			{ get { return m_property.GetInt32(RegKeys.PROP_UNIQUE); } }

	/// <summary>
	/// Finds the property description by the type name plus the upper-cased value name; a value
	/// "code" of type "T" looks up "T : CODE". A missing description is rethrown as an
	/// AladdinException with the value and type as parameters.
	/// </summary>
	public XmlValueData(ConfigNode type, ConfigValue value) {
		try {
			m_property						= type.Nodes[RegKeys.PROP_FOLDER].Nodes[type.Name + " : " + value.Name.ToUpper()];
			m_value							= value;
		}
		catch(Exception exception) {
			AladdinException error					= new AladdinException("Значение поля документа из xml файла не загружено.", exception);
			error.AddParameter("Значение", value);
			error.AddParameter("Узел типа", type);
			throw error;
		}
	}

	public override string	ToString() {
		return "{ name=" + Name + "; value=" + Convert.ToString(Value) + "; table=" + Table + "; field=" + Field + " }";
	}
}
}
