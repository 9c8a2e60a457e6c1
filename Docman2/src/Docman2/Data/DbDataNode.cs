using System;
using System.Data;
using System.Collections;
using System.Text;

using Aladdin.Kernel;
using Aladdin.Kernel.Reflection;
using Aladdin.Services;
using Aladdin.Utils.Docman2;

namespace Docman2.Data
{
	/// <summary>
	/// Представляет экземпляр документа из базы данных
	/// </summary>
	internal class DbDataNode : DataNode
	{
		/// <summary>
		/// Идентификатор
		/// </summary>
		private string m_id;
		/// <summary>
		/// Код
		/// </summary>
		private string m_code;
		/// <summary>
		/// Наименование
		/// </summary>
		private string m_name;
		/// <summary>
		/// Признак записи оглавления
		/// </summary>
		private bool m_isItem;
		/// <summary>
		/// Родитель
		/// </summary>
		private DbDataNode m_parent;
		/// <summary>
		/// Код типа
		/// </summary>
		private string m_typeCode;
		/// <summary>
		/// Название типа
		/// </summary>
		private string m_typeName;
		/// <summary>
		/// Обработка данных
		/// </summary>
		private WriterBehavior m_processing;
		/// <summary>
		/// Значения
		/// </summary>
		private ValueData[] m_values;
		/// <summary>
		/// Состояние документа
		/// </summary>
		private string m_itemStateId;
		/// <summary>
		/// Примечание к документу
		/// </summary>
		private string m_itemRemark;
		/// <summary>
		/// Название документа
		/// </summary>
		private string m_displayName;
		/// <summary>
		/// Дополнительные данные
		/// </summary>
		private DataNode.ExternalData m_tag;

		/// <summary>
		/// Дополняет информацию об узле
		/// </summary>
		public static void Initialize( StringBuilder errorLog, DbDataNode doc )
		{
			string	actionText = null;
			string	dwLibrary = null;
			string	dwName = null;
			string	dwText = null;
			string	dwComment = null;

			// Инициализация
			try
			{
				// Код
				string code = string.Empty;
				// Инициализация кода для типов простого текста
				if ("SIMPLES_BLOCK1 : ALD_DALDAVAN" == doc.Type || "SIMPLES : ALD_SQL" == doc.Type)
				{
					code = doc.Id;
					code += " : ";
					code += Convert.ToString(doc.Values[0].Value);
				}
				else
				{
					// Other types go through a database query per node, and any failure aborts
					// initialization of the whole node.
					code = DataHelper.CreateCode(doc.Type, doc.Id);
				}
				
				// The code is assigned before the text and report are loaded, so it stays set even
				// if a later step throws.
				doc.m_code = code;

				// Текст
				actionText = doc.LoadText();
				
				// Библиотека и отчет
				if( "ACTIONS : ALD_SQL" == doc.Type )
				{
					// Вызов
					dwName = DataHelper.FindValue( doc, "DW_NAME" ).Value.ToString();
					// Both values must exist and be non-null, otherwise FindValue or ToString
					// throws and the node fails to initialize.
					dwLibrary = DataHelper.FindValue( doc, "DW_LIB_0" ).Value.ToString();
					
					// Загрузка
					if( string.Empty != dwName )
					{
						// A report load failure is only appended to errorLog, so one bad report
						// does not stop the node; dwText then stays null.
						try
						{
							// dwLibrary is passed by ref, so the logged and stored library is the
							// value after the call.
							ORCA.LoadEntry( ref dwLibrary, dwName, out dwText, out dwComment );
						}
						catch( Exception ex )
						{
							DataHelper.LogDWError( errorLog, dwLibrary, dwName, ex );
						}
					}
				}

				// Дополнительные данные
				if (("ACTIONS : ALD_SQL" == doc.Type) || ("PATTERN : ALD_SQL" == doc.Type))
				{
					// A null actionText or dwText differs from empty here, so the tag is created
					// in that case too.
					if (actionText != string.Empty || dwText != string.Empty)
					{
						doc.m_tag = new DataNode.ExternalData(actionText, dwLibrary, dwName, dwComment, dwText);
					}
					else
					{
						doc.m_tag = null;
					}
				}
			}
			catch( Exception ex )
			{
				// Неудача
				AladdinException aex = new AladdinException( "Документ не проинициализирован.", ex );
				// doc is attached through its ToString, which prints id, name, code, type and
				// state.
				aex.AddParameter( "Документ", doc );
				throw aex;
			}
		}
		/// <summary>
		/// Получает текст, привязанный к узлу
		/// </summary>
		private string LoadText()
		{
			try
			{
				// Any load error is wrapped with a message naming the bound text, so Initialize's
				// log shows where it failed.
				return Segments.Load( m_id );
			}
			catch( Exception ex )
			{
				throw new AladdinException( "Привязанный к документу текст не загружен.", ex );
			}
		}

		/// <summary>
		/// Название
		/// </summary>
		public override string DisplayName
		{
			get { return m_displayName; }
		}
		/// <summary>
		/// Наименование
		/// </summary>
		public override string Name
		{
			get { return m_name; }
		}
		/// <summary>
		/// Признак записи оглавления
		/// </summary>
		public override bool IsItem
		{
			get { return m_isItem; }
		}
		/// <summary>
		/// Примечание к документу
		/// </summary>
		public override string Remark
		{
			get { return m_itemRemark; }
		}
		/// <summary>
		/// Состояние
		/// </summary>
		public override string State
		{
			get { return m_itemStateId; }
		}
		/// <summary>
		/// Идентификатор
		/// </summary>
		public override string Id
		{
			get { return m_id; }
		}
		/// <summary>
		/// Код
		/// </summary>
		public override string Code
		{
			get { return m_code; }
		}
		/// <summary>
		/// Родитель
		/// </summary>
		public override DataNode Parent
		{
			get { return m_parent; }
		}
		/// <summary>
		/// Код типа
		/// </summary>
		public override string Type
		{
			get { return m_typeCode; }
		}
		/// <summary>
		/// Имя типа
		/// </summary>
		public override string TypeName
		{
			get { return m_typeName; }
		}
		/// <summary>
		/// Обработка документа
		/// </summary>
		public override WriterBehavior Processing
		{
			get { return m_processing; }
			set { m_processing = value; }
		}
		/// <summary>
		/// Значения
		/// </summary>
		public override ValueData[] Values
		{
			get { return m_values; }
		}
		/// <summary>
		/// Дополнительные данные
		/// </summary>
		public override DataNode.ExternalData Tag
		{
			get { return m_tag; }
		}

		/// <summary>
		/// Создает экземпляр класса для редактора документов
		/// </summary>
		/// <param name="type">Тип</param>
		/// <param name="parent">Вышестоящий узел</param>
		/// <param name="reader">Текущая запись</param>
		/// <param name="isItem">Признак записи оглавления</param>
		public DbDataNode( DocumentType type, DataNode parent, IDataReader reader, bool isItem )
		{
			ArrayList	values = new ArrayList();
			int			index = -1;

			try
			{
				// Основная информация
				m_id = reader.GetValue(0).ToString();
				m_parent = (DbDataNode)parent;
				m_typeCode = type.Code + " : " + type.Product.Code;
				m_typeName = type.Name;
				m_isItem = isItem;
				
				// Заполнение значений свойств
				for( int i = 0; i < type.Properties.Count; i++ )
				{
					// Every property field must be present in the result set, otherwise GetOrdinal
					// throws and the node is not created.
					index = reader.GetOrdinal( type.Properties[i].FieldName );
					values.Add( new DbValueData(type.Properties[i], reader.GetValue(index)) );
				}

				// Название
				m_displayName = Convert.ToString( reader[ "display_name" ] );
				
				// Привязка значений
				m_values = (ValueData[])values.ToArray( typeof(ValueData) );

				// Поиск глобальных значений
				if( m_isItem )
				{
					// Table-of-contents records read name, remark and state from fixed columns;
					// other records derive the name from their values.
					m_name = Convert.ToString( reader[ reader.GetOrdinal( "item_name" ) ] );
					m_itemRemark = Convert.ToString( reader[ reader.GetOrdinal( "item_remark" ) ] );
					m_itemStateId = Convert.ToString( reader[ reader.GetOrdinal( "state_id" ) ] );
				}
				else
					FindName();
			}
			catch( Exception ex )
			{
				// Неудача
				AladdinException aex = new AladdinException( "Документ из БД не загружен.", ex );
				aex.AddParameter( "Тип документа", type );
				aex.AddParameter( "Родительский документ", parent );
				// this is partly built here, so its ToString may show null fields.
				aex.AddParameter( "Документ", this );
				throw aex;
			}
		}
		/// <summary>
		/// Находит главное свойство
		/// </summary>
		private void FindName()
		{
			try
			{
				// Поиск по окончанию названия поля
				for( int i = 0; i < m_values.Length; i++ )
				{
					// The first field ending in "_name" supplies the name; order of type
					// properties decides which.
					if( m_values[i].Field.EndsWith( "_name" ) )
					{
						m_name = Convert.ToString( m_values[i].Value );
						break;
					}
				}

				// Подстановка названия типа
				if( m_name == null || string.Empty == m_name )
					m_name = m_typeName + " : " + m_id;
			}
			catch( Exception ex )
			{
				throw new AladdinException( "Наименование документа не получено.", ex );
			}
		}

		/// <summary>
		/// Возвращает строку сведений об узле
		/// </summary>
		public override string ToString()
		{
			return "{ id=" + m_id + "; name=" + m_name + "; code=" + m_code +
				"; type=" + m_typeCode + "; state=" + m_itemStateId + " }";
		}
	}
}
