using System;

namespace Aladdin.Kernel.Reflection
{
	/// <summary>
	/// Информация о версии объекта Reflection
	/// </summary>
	public class VersionInfo : IDisposable
	{
		// Внутренние данные
		private string _sid;
		private int _crc;

		// Источник создания записи
		private string _createSiteId;
		private Site _createSite;

		// Информация о создании записи
		private DateTime _createDate;
		private string _createdByLogin;
		private string _createdByName;

		// Информация о последнем редактировании записи
		private DateTime _editDate;
		private string _editedByLogin;
		private string _editedByName;

		// Источник последнего редактирования записи
		private string _editSiteId;
		private Site _editSite;

		// СВОЙСТВА

		/// <summary>
		/// Уникальный идентификатор записи с информацией о версии
		/// </summary>
		public string SID
		{
			get { return _sid; }
		}

		/// <summary>
		/// Контрольная сумма последнего внесения изменений
		/// </summary>
		public int CRC
		{
			get { return _crc; }
		}

		/// <summary>
		/// Логин создателя записи
		/// </summary>
		public string CreatedByLogin
		{
			get { return _createdByLogin; }
		}

		/// <summary>
		/// ФИО создателя записи
		/// </summary>
		public string CreatedByName
		{
			get { return _createdByName; }
		}

		/// <summary>
		/// Дата и время создания записи
		/// </summary>
		public DateTime CreateDate
		{
			get { return _createDate; }
		}

		/// <summary>
		/// Площадка, на которой находилась запись в момент создания
		/// </summary>
		public Site CreationSite
		{
			get { return _createSite; }
		}

		/// <summary>
		/// Логин пользователя, внесшего последние изменения в запись
		/// </summary>
		public string EditedByLogin
		{
			get { return _editedByLogin; }
		}

		/// <summary>
		/// ФИО пользователя, внесшего последние изменения в запись
		/// </summary>
		public string EditedByName
		{
			get { return _editedByName; }
		}

		/// <summary>
		/// Дата и время последних изменений в запись
		/// </summary>
		public DateTime EditDate
		{
			get { return _editDate; }
		}

		/// <summary>
		/// Площадка, на которой вносились последние изменения в запись
		/// </summary>
		public Site EditSite
		{
			get { return _editSite; }
		}

		/// <summary>
		/// Отложенная инициализация атрибутов класса
		/// </summary>
		private void DefferredInitialize()
		{
			// Sites are resolved later because the site table may load after the versioned records
			// that refer to them.
			_createSite = Document.Sites[_createSiteId];
			_editSite = Document.Sites[_editSiteId];
		}

		/// <summary>
		/// Инициализация атрибутов класса
		/// </summary>
		/// <param name="data">Массив данных аннотации</param>
		private void Initialize(Tuple data)
		{
			_sid = data.SID;
			// The version block is the last nine columns of any versioned record, counted from the
			// end so tables of different width share one layout; with 20 fields, CRC is column 11
			// and the edit site column 19.
			_crc = data.GetInt32(data.FieldCount - 9);
			// These columns are cast directly, so a null date or a null login or name column
			// throws here.
			_createDate = (DateTime)data[data.FieldCount - 7];
			_createdByLogin = data[data.FieldCount - 6].ToString();
			_createdByName = data[data.FieldCount - 5].ToString();
			_editDate = (DateTime)data[data.FieldCount - 4];
			_editedByLogin = data[data.FieldCount - 3].ToString();
			_editedByName = data[data.FieldCount - 2].ToString();
			_createSiteId = data.GetString(data.FieldCount - 8);
			_editSiteId = data.GetString(data.FieldCount - 1);

			// Отложенная инициализация
			Document.DefferRequest(new DefferedRequestDelegate(this.DefferredInitialize));
		}

		/// <summary>
		/// Конструктор для внутреннего использования. Инициализирует класс данными,
		/// поступившими в виде Tuple-представления записи той таблицы, в которой
		/// записи поддерживают версии.
		/// </summary>
		/// <param name="data">Tuple-представление записи таблицы документов,
		/// поддерживающие мультиверсионность.</param>
		internal VersionInfo(Tuple data)
		{
			this.Initialize(data);
		}

		/// <summary>
		/// Освободить ресурсы
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Текстовое описание
		/// </summary>
		/// <returns>Строка</returns>
		public override string ToString()
		{
			return (
				"{ id=" + _sid + "; created=" + _createDate.ToString() + "; modified=" +
				_editDate.ToString() + " }"
			);
		}
	}
}
