namespace Aladdin.Utils.Docman2
{
	/// <summary>
	/// Константы, определяющие параметры работы приложения.
	/// </summary>
	internal sealed class Const
	{
		/// <summary>
		/// Запрос для проверки признака хранения документом записи в t_items.
		/// </summary>
		public const string QUERY_ISITEM_CHECK = 
			"select 1 from dbo.t_items where type_id = ";
		/// <summary>
		/// Запрос для получения записей простых справочников не настроек проводок.
		/// </summary>
		public const string QUERY_LOAD_SIMPLES = 
			"select id, display_name = simple_name, type_id, simple_name, simple_code from dbo.t_simples";
		/// <summary>
		/// Запрос для получения записей простых справочников настроек проводок.
		/// </summary>
		public const string QUERY_LOAD_SIMPLE_TYPED = 
			"select id, display_name = simple_name, type_id, simple_name, simple_code from dbo.t_block_simples";
		/// <summary>
		/// Запрос для проверки наличия дочерних документов у того, который выбран к удалению.
		/// </summary>
		public const string QUERY_CHECK_CHILDREN = 
			"select count(*) from dbo.{0} where {0}.{1} = {2} and {0}.id not in ( {3} )";

		/// <summary>
		/// Фиктивный запрос для отслеживания открытых транзакций.
		/// </summary>
		public const string QUERY_BEGIN_TRAN = "begin transaction";
		/// <summary>
		/// Фиктивный запрос для отслеживания открытых транзакций.
		/// </summary>
		public const string QUERY_ROLLBACK_TRAN = "rollback transaction";
		/// <summary>
		/// Фиктивный запрос для отслеживания открытых транзакций.
		/// </summary>
		public const string QUERY_COMMIT_TRAN = "commit transaction";
		/// <summary>
		/// Фиктивный запрос, используемый для проверки целостности структуры xml.
		/// </summary>
		public const string QUERY_IS_SINGLE_ROW = "if @@rowcount > 1 begin raiserror 40000 'Запрос вернул более одной записи.' end";
		/// <summary>
		/// Запрос добавления записи в t_items.
		/// </summary>
		public const string QUERY_INSERT_ITEM = 
			"insert into dbo.t_items (id, type_id, item_name, state_id, item_remark) values( ?, ?, ?, ?, ? )";
		/// <summary>
		/// Запрос обновления записи в t_items.
		/// </summary>
		public const string QUERY_UPDATE_ITEM = 
			"update dbo.t_items set item_name = ?, state_id = ?, item_remark = ?, type_id = ? where id = ?";

		/// <summary>
		/// Раздел реестра, в котором хранятся пути ini-файлов, задающих строки соединения с БД.
		/// </summary>
		public const string APPKEY_CONNECTIONS = "APPLICATION\\CONNECTIONS";
		/// <summary>
		/// Раздел реестра, в котором хранятся имена документов, коды которых игнорируются при разборе запроса.
		/// </summary>
		public const string APPKEY_INGONRE_LIST = "DOCMAN\\IGNORE_LIST";
		/// <summary>
		/// Раздел реестра, в котором хранятся имена документов, коды которых игнорируются при разборе запроса.
		/// </summary>
		public const string APPKEY_KERNEL_TYPES = "DOCMAN\\KERNEL_TYPES";
		/// <summary>
		/// Раздел реестра, в котором хранятся конфигурации списков документов.
		/// </summary>
		public const string APPKEY_DATA_VIEW = "DOCMAN\\PRESENTATION";
		/// <summary>
		/// Имя подраздела с настройками списка документов, которые должны применяться по умолчанию.
		/// </summary>
		public const string APPKEY_DATA_VIEW_DEFAULT = "__DEFAULT";
		/// <summary>
		/// Имя подраздела с настройками списка документов, которые должны применяться к папкам.
		/// </summary>
		public const string APPKEY_DATA_VIEW_FOLDER = "__FOLDER";
		/// <summary>
		/// Раздел реестра, в котором хранится список библиотек с datawindows.
		/// </summary>
		public const string APPKEY_DATAWINDOW = "DOCMAN\\DATAWINDOW";
		
		/// <summary>
		/// Имя параметра, значение которого определяет порядок отображения документов.
		/// </summary>
		public const string APPVAL_DATA_VIEW_SORT = "SortBy";
		/// <summary>
		/// Имя параметра, значение которого определяет иконку документов.
		/// </summary>
		public const string APPVAL_DATA_VIEW_ICON = "Icon";
		/// <summary>
		/// Имя параметра, значение которого определяет отображаемое имя документов.
		/// </summary>
		public const string APPVAL_DATA_VIEW_NAME = "DisplayName";
		/// <summary>
		/// Имя параметра, значение которого определяет имя документа - источника или приёмника.
		/// </summary>
		public const string APPVAL_CONNECTION_DISPLAY_NAME = "DisplayName";
		/// <summary>
		/// Имя параметра, значение которого определяет путь к файлу инициализации для конекта.
		/// </summary>
		public const string APPVAL_INIFILE_PATH = "IniFile";
		/// <summary>
		/// Имя параметра, значение которого определяет путь каталога, в котором должен располагаться datawindow.
		/// </summary>
		public const string APPVAL_BACKUP_PATH = "BackupPath";

		/// <summary>
		/// Имя параметра, значение которого задаёт задачу, выводимую первой страницей мастера.
		/// </summary>
		public const string WIZARD_TASK_ID = "CURRENT_TASK_ID";
		/// <summary>
		/// Имя параметра, в котором хранится объект провайдера источника данных.
		/// </summary>
		public const string WIZARD_SOURCE = "DATA_SOURCE";
		/// <summary>
		/// Имя параметра, в котором хранится объект провайдера приёмника данных.
		/// </summary>
		public const string WIZARD_TARGET = "DATA_TARGET";
		/// <summary>
		/// Имя параметра, в котором хранится список переносимых записей.
		/// </summary>
		public const string WIZARD_SELECTED_RECORDS = "SELECTED_RECORDS";
		/// <summary>
		/// Имя параметра, определяющего поведение мастера после завершения работы с страницей результатов.
		/// </summary>
		public const string WIZARD_RESTART = "RESTART_AFTER_FINISHED";
		/// <summary>
		/// Имя параметра, определяющего необходимость выполнения компиляции после перезаписи данных.
		/// </summary>
		public const string WIZARD_COMPILE = "COMPILATION_ON";
		/// <summary>
		/// Имя параметра, определяющего необходимость игнорировать запись типов методов документов.
		/// </summary>
		public const string WIZARD_DONT_SAVE_TYPES = "DONT_SAVE_TYPES";

		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_UNHANDLED_EXCEPTION = "В приложении произошла не обработанная ошибка.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PAGE_MISSING = "Отсутствует страница, соответствующая текущему состоянию мастера.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PAGE_NOT_GET = "Текущая страница не получена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_NEXT_FAILED = "Переход к следующему шагу мастера не произведён.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PREV_FAILED = "Переход к предыдущему шагу мастера не произведён.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCMAN_NOT_INITIALIZED = "Менеджер документов не инициализирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_WRITER_NOT_INITIALIZED = "Переносчик данных не инициализирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CHILDREN_NOT_RETRIEVED = "Дочерние документы для заданного не получены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DATA_NOT_LOADED = "Данные из источника не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TARGET_NOT_OPENED = "Приёмник данных не открыт.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DATA_NOT_WRITTEN = "Данные в приёмник не записаны.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_UNIQUE_FIELD_IS_NULL = "Одно из полей уникальности документа имеет значение NULL.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CODE_EMPTY = "Запрос для кода документа не вернул записей.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CODE_NOT_BUILT = "Код документа не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_INITIALIZED = "Документ не проинициализирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_BY_CODE_NOT_EXISTS = "Свойство с заданным кодом не найдено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_BY_CODE_NOT_FOUND = "Значение по коду свойства не найдено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_LOADED = "Документ из БД не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_LOADED_XML = "Документ из Xml файла не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCNAME_NOT_CREATED = "Наименование документа не получено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCTEXT_NOT_LOADED = "Привязанный к документу текст не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DBPROVIDER_NOT_OPENED = "Поставщик данных БД не открыт.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DBPROVIDER_NOT_CLOSED = "Поставщик данных БД не закрыт.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DBPROVIDER_NOT_INITIALIZED = "Поставщик данных БД не инициализирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ISITEM_NOT_CHECK = "Признак хранения документом записи в t_items не получен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCTYPE_NOTFOUND = "Тип документа не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SIMPLES_NOT_LOADED = "Простые справочники не загружны.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SIMPLES_TYPED_NOT_LOADED = "Простые справочники настроек проводок не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CHILDREN_NOT_LOADED = "Дочерние документы не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SQL_TYPE_NOT_FORMED = "Строка декларации типа данных не сформирована.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FIELD_TYPE_NOT_COMPATIBLE = "Текущий тип данных поля не совместим с новым.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FIELD_MANUAL_CAST_REQUIRED = "Требуется ручное преобразование типа данных поля.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FIELD_DATA_MAY_LOST = "Преобразование типа колонки отменено из-за возможной потери данных.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FIELD_COMPATIBILITY_INVALID = "Получено неизвестное значение совместимости типов данных.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FIELD_CHECK_FAILED = "Проверка наличия поля и совместимости типов данных не прошла.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_REFERENCE_NOT_FOUND = "Документ по ссылке не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_WRITTEN = "Документ в БД не записан.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_KERNEL_NOT_WRITTEN = "Документы ядра в БД не записаны.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SIMPLE_NOT_WRITTEN = "Запись простого справочника не сохранена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DUMMY_NOT_REGISTERED = "Документ, чьё наличие необходимо, не зарегистрирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_FOUND_DB = "Документ с указанным кодом в БД не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_KERNEL_DOC_NOT_IDENTIFIED = "Документу ядра не присвоен идентификатор.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PROPERTY_PARAMS_NOT_FOUND = "Не найдены все параметры поля типа документа.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PROPERTY_CHECK_FAILED = "Проверка наличия в БД свойства документа не прошла.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TYPE_RECORD_NOT_LOADED = "Одна из записей типа документа не загружена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_REQUIRED_DOCS_NOT_LOADED = "Документы по требованию не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CHILDREN_CHECK_FAILED = "Проверка наличия дочерних документов не прошла.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_KERNEL_NOT_LOADED = "Документы ядра не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_BEGIN_WRITE_FAILED_DB = "Сессия записи в БД не открыта.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_ADDED = "Документ не добавлен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ACTIONS_NOT_COMPILED = "Методы не скомпилированы.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_END_WRITE_FAILED_DB = "Сессия записи в БД не закрыта.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PROPERTY_CODE_NOT_SET = "Код свойства документа не задан.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_NOT_LOADED = "Значение свойства документа не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ACTION_NOT_LOADED = "Метод не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ACTIONRELATION_NOT_LOADED = "Метод по связи докумена не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ACTIONRELATIONPROP_NOT_LOADED = " не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ALIAS_NOT_LOADED = "Алиас не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_BIND_NOT_LOADED = "Связь методов не загружена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CALCPROP_NOT_LOADED = "Вычисляемое поле метода не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_TYPE_NOT_LOADED = "Тип документа не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_FILTER_ARGUMENT_NOT_LOADED = "Поле фильтра не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_NUMGEN_NOT_LOADED = "Генератор номеров не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PATTERN_NOT_LOADED = "Шаблон не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PATTERN_ARG_NOT_LOADED = "Аргумент шаблона не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PRODUCT_NOT_LOADED = "Продукт не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_PROPERTY_NOT_LOADED = "Свойство документа не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_RELATION_NOT_LOADED = "Связь типов документов не загружена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SITE_NOT_LOADED = "Площадка не загружена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_STATE_NOT_LOADED = "Статус типа документа не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_STATEACTION_NOT_LOADED = "Допуск к методу не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_STATE_NAME_NOT_LOADED = "Наименование статуса не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_STATEPROP_NOT_LOADED = " не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_TYPE_INVALID = "Данный тип документов не поддерживается.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_NOT_FOUND = "Значение по имени поля не найдено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_BY_FIELD_FAILED = "Поиск значения по имени поля завершён по ошибке.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SIDASNAME_INVALID = "Имя поля в t_relation.sid_asname не оканчивается на _id_s или _sid.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SIDASNAME_CONVERT_FAILED = "Алиас поля в имя не преобразован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_UNIQUESS_CHAIN_NOT_COLLECTED = "Фильтр уникальности для загрузки документов не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_LIST_NOT_BUILT = "Запрос для получения списка документов не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_RELATION_NOT_BUILT = "Запрос для получения документов по связи не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_CODE_NOT_BUILT = "Запрос для получения кода документа не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_UNIQUE_FIELD_MISSING = "Поля уникальности первой группы не найдены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_CODE_NOT_GET = "Запрос для получения кода документа не получен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_AUTO_RELATION_NOT_FOUND = "Автоматическая связь по полю уникальности не найдена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_EXISTS_NOT_BUILT = "Запрос проверки наличия документа по коду не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_EXISTS_NOT_GET = "Запрос проверки наличия документа по коду не получен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_INSERT_NOT_BUILT = "Запрос вставки документа не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_INSERT_ITEM_NOT_BUILT = "Запрос вставки документа в t_items не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_UPDATE_NOT_BUILT = "Запрос обновления документа не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_QUERY_UPDATE_ITEM_NOT_BUILT = "Запрос обновления документа в t_items не собран.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_XMLPROVIDER_NOT_INITIALIZED = "Провайдер данных xml не инициализирован.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_GET = "Документ не получен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NODE_NOT_FOUND = "Соответствующий документу узел не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_NOT_ADDED_XML = "Документ в файл не записан.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TYPE_NOT_LOADED_XML = "Тип документа из xml не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TYPE_NOT_EXISTS_XML = "Тип с заданным идентификатором не существует.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TYPE_CODE_NOT_FOUND = "Код типа документа по идентификатору не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TARGET_DOCUMENT_NOT_FOUND = "Документ по ссылке не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_RELATED_DOCS_NOT_LOADED = "Документы по ссылочным полям документы не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TYPE_NOT_RETRIVED_XML = "Тип заданного документа из xml файла не получен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_KERNEL_NOT_LOADED_XML = "Документы ядра из xml файла не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TRANSACTION_NOT_BEGUN = "Транзакция не начата.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TRANSACTION_NOT_ROLLED = "Транзакция не откачена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_TRANSACTION_NOT_COMMITTED = "Транзакция не подтверждена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_XML_INVALID_STRUCTURE = "Целостность файла нарушена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_END_WRITE_FAILED_XML = "Сессия записи xml файла не закрыта.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_VALUE_NOT_LOADED_XML = "Значение поля документа из xml файла не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_REQUIRED_TYPE_NOT_FOUND = "Не найден тип требуемого документа.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_CHILDREN_NOT_DISPLAYED = "Дочерние документы в дерево не отображены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_COMPILER_TIMEOUT_EXPIRED = "Время ожидания компиляции истекло.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DUMMIES_REMAINS = "В базе отсутствуют некоторые из требуемых документов.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SQL_CODE_EMPTY = "Текст метода не задан.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_SESSION_NOT_OPEN = "Сессия работы с ORCA не открыта.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_SESSION_NOT_CLOSE = "Сессия работы с ORCA не закрыта.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_LIBRARYLIST_NOT_SET = "Список библиотек не установлен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_PBL_NOT_FOUND = "Библиотека pbl, содержащая указанный datawindow, не найдена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_ENTRY_NOT_LOADED = "Данные datawindow не загружены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORCA_ENTRY_NOT_SAVED = "Данные datawindow не сохранены.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DATAWINDOW_NOT_FOUND = "Библиотека, содержащая указанный datawindow, в списке не найдена.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_LIBRARYLIST_NOT_FOUND = "Список библиотек в ини-файле не найден.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_LIBRARYLIST_NOT_LOADED = "Список библиотек не загружен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DATAWINDOW_NOT_LOADED = "Datawindow для формы не загружено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_DOCUMENT_LIST_NOT_DISPLAYED = "Список документов не отображен.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_ORDINAL_NOT_FOUND = "Свойство документа не найдено.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_WRITING_FAILED = "При записи документов в БД произошли ошибки.";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string ERR_SCRIPT_FAILED = "Скрипт не выполнен.";

		/// <summary>
		/// Сообщение об ошибке.
        /// </summary>
        public const string PARM_WIZARD_STATE = "Состояние мастера";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DATASOURCE = "Источник данных";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DATARECIEVER = "Приёмник данных";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_PARENT = "Родительский документ";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_PARENT_NODE = "Родительский узел";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_FIELD_NAME = "Имя поля";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_QUERY_TEXT = "Текст запроса";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DOC_ID = "Идентификатор";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DOC_TYPE = "Тип документа";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DOCUMENT = "Документ";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_PROPERTY_CODE = "Код свойства";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_RELATION = "Связь";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_SQL_TYPE = "Тип данных";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_TYPE_LENGTH = "Длина";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_TYPE_PRECISION = "Точность";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_TYPE_SCALE = "Шкала";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_TABLE_NAME = "Таблица";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_COMPATIBILITY = "Совместимость";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_VALUE = "Значение";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_NEW_ID = "Новый идентификатор";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_EXISTS_DB = "Существует в БД";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_SIMPLE = "Запись справочника";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_PROPERTY = "Свойство";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_RECORD = "Запись";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DOC_TYPE_CODE = "Код типа документа";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
		public const string PARM_COMMIT = "Подтверждена";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_SIDASNAME = "Алиас поля";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_FROM = "Секция from";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_WHERE = "Секция where";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_FIELDS = "Список полей";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_START_RELATION = "Первая связь цепочки";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
		public const string PARM_END_RELATION = "Последняя связь цепочки";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_DOCUMENT_NODE = "Узел документа";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_FILENAME = "Имя файла";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
		public const string PARM_NODE_WHERE = "Папка";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
		public const string PARM_NODE_PARENT = "Родительский узел";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_TYPE_NODE = "Узел типа";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_REF_VALUE = "Ссылочное значение";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
		public const string PARM_MISSING_DOCS = "Отсутствующие документы";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string PARM_MISSING_COUNT = "Количество";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string PARM_LIBRARY_LIST = "Список библиотек";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string PARM_LIBRARY = "Библиотека";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_ENTRY = "Запись";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string PARM_INIFILE = "ini - файл";
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public const string PARM_COMMANDLINE = "Командная строка";
        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public const string PARM_PROP_CODE = "Код свойства.";

		/// <summary>
		/// Главная часть текста заголовка страницы вывода данных.
		/// </summary>
		public const string TXT_PLEASE_WAIT = "Пожалуйста, подождите";
		/// <summary>
		/// Текст заголовка страницы вывода данных.
		/// </summary>
		public const string TXT_DATA_TRANSFER = "Идёт передача данных от источника к приёмнику";
		/// <summary>
		/// Заголовок мастера
		/// </summary>
		public const string TXT_WIZARD_CAPTION = "Менеджер документов 2";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_LOAD_KERNEL = "Загрузка документов ядра";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_LOAD_DOCUMENTS = "Загрузка документов";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_INITIALIZATION = "Подготовка к записи";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_WRITE_KERNEL = "Сохранение документов ядра";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_WRITE_DOCUMENTS = "Сохранение документов";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_COMMIT = "Подтверждение записи";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string TASKNAME_COMPILATION = "Компиляция методов";

		/// <summary>
		/// Код свойства, в котором хранится имя библиотеки, содержащей datawindow.
		/// </summary>
		public const string PROP_CODE_DWLIB = "DW_LIB_0";
		/// <summary>
		/// Код свойства, в котором хранится имя datawindow.
		/// </summary>
		public const string PROP_CODE_DWNAME = "DW_NAME";
		/// <summary>
		/// Имя задачи, выводимой первой страницей мастера.
		/// </summary>
		public const string DEFAULT_WIZARD_TASK = "DOCTYPE_IMPORT";
		/// <summary>
		/// Разделитель частей кода документа.
		/// </summary>
		public const string CODE_SEPARATOR = " : ";
		/// <summary>
		/// Владелец таблиц в БД.
		/// </summary>
		public const string DEFAULT_OWNER = "dbo";
		/// <summary>
		/// Текст, вставляемый в документы, имена которых построены на связи, для значения которого нет результата.
		/// </summary>
		public const string NOT_DEFINED_M = "(не задан)";
		/// <summary>
		/// Текст, вставляемый в документы, имена которых построены на связи, для значения которого нет результата.
		/// </summary>
		public const string NOT_DEFINED_F = "(не задана)";
		/// <summary>
		/// Текст, вставляемый в документы, имена которых построены на связи, для значения которого нет результата.
		/// </summary>
		public const string NOT_DEFINED_N = "(не задано)";
		/// <summary>
		/// Формат сериализации дат для записи документов в xml и SQL.
		/// </summary>
		public const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
		/// <summary>
		/// Префикс, определяющий ссылочные документы.
		/// </summary>
		public const string REF_PREFIX = "^";

		/// <summary>
		/// Связь методов и операционных блоков, по которой строится промежуточное звено в графе связей.
		/// </summary>
		public const string RELATION_ACTIONS_OPERBLOCKS = "ACTIONS : ALD_SQL : TYPED_METHOD2OPERS_BLOCKS : ALD_FARID : REL4";
		/// <summary>
		/// Связь форм и операционных блоков, по которой строится промежуточное звено в графе связей.
		/// </summary>
		public const string RELATION_FORMS_OPERBLOCKS = "FORMS : ALD_SQL : TYPED_METHOD2OPERS_BLOCKS : ALD_FARID : REL9";

		/// <summary>
		/// Заголовок сообщения, выводимого на страницах просмотра результатов.
		/// </summary>
		public const string HEADER_RESULT_VIEW = "Перенос данных завершён.";
		/// <summary>
		/// Описание сообщения, выводимого на страницах просмотра результатов.
		/// </summary>
		public const string DESCRIPTION_RESULT_VIEW = "(не задано)";
		/// <summary>
		/// Текст отчёта об ошибках компилирования.
		/// </summary>
		public const string TEXT_COMPILATION_ERRORS = "Компиляция {0} методов завершена с ошибками.";

		/// <summary>
		/// Интервал конроля над процессом компилирования, мс.
		/// </summary>
		public const int COMPILER_WAIT_INTERVAL = 10000;
		/// <summary>
		/// Время ожидания завершения компилирования, мс.
		/// </summary>
		public const int COMPILER_WAIT_MAXIMUM = 600000;

		/// <summary>
		/// Расположение файла, используемого для вывода результатов компилирования в несерьёзный лог.
		/// </summary>
		public static string FILE_TYPES_LIST {get{
				// This path is built from the folder of the executable, not the current working
				// directory, so it does not depend on where the program was started from.
				return System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "types.txt");
			}}
		/// <summary>
		/// Расположение файла, используемого для вывода результатов компилирования в несерьёзный лог.
		/// </summary>
		public static string FILE_NONCRITICAL_LOG {get{
				// The log sits next to the executable, so the process needs write access to that
				// folder.
				return System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "docman.log");
			}}
		/// <summary>
		/// Расположение файла, в который сохраняется список id, по которым затем необходимо обновить список документов.
		/// </summary>
		public static string FILE_TEMP_LIST {get{
				// The file name starts with "~" and sits in the startup folder. Every run of the
				// program from this folder uses the same path.
				return System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "~refresh.lst");
			}}
		/// <summary>
		/// Расположение файла, в который сохраняется скрипт перед передачей компилятору.
		/// </summary>
		public static string FILE_COMPILER_OUT {get{
				// The script is written to a fixed file name, so each compilation overwrites the
				// previous one.
				return System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "compiler.sql");
			}}
	}
}
