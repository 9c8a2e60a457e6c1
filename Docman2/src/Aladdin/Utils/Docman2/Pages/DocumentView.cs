using System;
using System.Windows.Forms;

using Docman2.Data;

using Aladdin.Services;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Представление документа
	/// </summary>
	internal class DocumentView
	{
		// код типа
		private	string 		m_typeCode;

		// порядок и название содержимого столбцов в списке
		private	int[] 		m_listOrdinals;
		private	string[] 	m_listColumns;
		private	int[] 		m_listColumnWidth;

		// порядок и название содержимого фильтров
		private	int[] 		m_filterOrdinals;
		private	string[] 	m_filterColumns;

		// значения для фильтрации
		private	string[] 	m_filterValues;

		// конфигурационный узел со списком столбцов
		private	ConfigNode 	m_viewConfig;
		// конфигурационный узел со списком фильтров
		private	ConfigNode	m_filterConfig;

		/// <summary>
		/// Конструктор
		/// </summary>
		public DocumentView( DataNode sample )
		{
			// код класса документа
			m_typeCode = sample.Type;

			// конфигурационные узлы со списком столбцов и фильтрами
			m_viewConfig = AppConfig.GetNode( @"DOCMAN\PRESENTATION\" + m_typeCode + @"\VIEW" );
			// Both configuration nodes must be read before Initialize, which falls back to name
			// and code columns when a node is null.
			m_filterConfig = AppConfig.GetNode( @"DOCMAN\PRESENTATION\" + m_typeCode + @"\FILTER" );

			Initialize( sample );
		}

		/// <summary>
		/// Получить смещение соответствующее коду поля
		/// </summary>
		private int GetOrdinal( DataNode sample, string propCode )
		{
			// -1 and -2 are sentinel ordinals for the display name and the code, kept apart from
			// value indexes, which start at 0. A property code that matches nothing also yields
			// -1, so it is shown and filtered as the display name.
			int result = -1;
			if ( "DisplayName" == propCode )
				result = -1;
			else if ( "Code" == propCode )
				result = -2;
			else
				for ( int i = 0; i < sample.Values.Length && result == -1; ++i )
					result = propCode == sample.Values[ i ].Property ? i : result;
			return result;
		}

		/// <summary>
		/// Инициализировать состояние
		/// </summary>
		private void Initialize( DataNode sample )
		{
			// представление по умолчанию
			if ( m_viewConfig == null )
			{
				// выбранные поля списка
				m_listColumns = new string[] { "Наименование", "Код документа" };
				// The sentinels match the column titles position by position: -1 is the name and
				// -2 is the code.
				m_listOrdinals = new int[] { -1, -2 };
				m_listColumnWidth = new int[] { 250, 200 };
			}
			else
			{
				// выбранные поля списка
				m_listOrdinals = new int[m_viewConfig.Nodes.Count];
				m_listColumns = new string[m_viewConfig.Nodes.Count];
				m_listColumnWidth = new int[m_viewConfig.Nodes.Count];
				for ( int i = 1; i <= m_viewConfig.Nodes.Count; ++i )
				{
					// Configuration entries are keyed "1" to "N", so i runs from 1 and the array
					// slot is i-1. Ordinals index the sample's Values, so every document of this
					// type is assumed to keep the same value layout.
					m_listOrdinals[i-1] = GetOrdinal( sample, m_viewConfig.GetString( i.ToString() ) );
					switch ( m_listOrdinals[ i - 1 ] )
					{
						case -1 : m_listColumns[i-1] = "Наименование"; break;
						case -2 : m_listColumns[i-1] = "Код документа"; break;
						default : m_listColumns[i-1] = sample.Values[m_listOrdinals[i-1]].Name; break;
					}
					// Configured columns all start at width 200; only the default name column gets
					// 250.
					m_listColumnWidth[i-1] = 200;
				}
			}

			// фильтр по умолчанию
			if ( m_filterConfig == null )
			{
				// выбранные поля фильтра
				m_filterColumns = new string[] { "Наименование", "Код документа" };
				m_filterOrdinals = new int[] { -1, -2 };
				m_filterValues = new string[] { null, null };
			}
			else
			{
				// выбранные поля фильтра
				m_filterOrdinals = new int[m_filterConfig.Nodes.Count];
				m_filterColumns = new string[m_filterConfig.Nodes.Count];
				for ( int i = 1; i <= m_filterConfig.Nodes.Count; ++i )
				{
					m_filterOrdinals[i-1] = GetOrdinal( sample, m_filterConfig.GetString( i.ToString() ) );
					switch ( m_filterOrdinals[ i - 1 ] )
					{
						case -1 : m_filterColumns[i-1] = "Наименование"; break;
						case -2 : m_filterColumns[i-1] = "Код документа"; break;
						default : m_filterColumns[i-1] = sample.Values[m_filterOrdinals[i-1]].Name; break;
					}
				}
				// The new array starts all null, so every configured filter is inactive until a
				// value is set.
				m_filterValues = new string[m_filterConfig.Nodes.Count];
			}

			// очистить фильтр
			Clear();
		}
		
		// Members

		/// <summary>
		/// Попадает ли документ под условия фильтрации
		/// </summary>
		public bool IsVisible( DataNode document )
		{
			string 	valueStr = null;
			bool 	isVisible = true;
			// A document of another type never passes, whatever the filter values are.
			if ( document.Type != m_typeCode )
				isVisible = false;
			else
				for ( int i = 0; i < m_filterOrdinals.Length && isVisible != false; ++i )
					if ( m_filterValues[i] != null )
					{
						switch ( m_filterOrdinals[ i ] )
						{
							case -2 : valueStr = document.Code; break;
							case -1 : valueStr = document.DisplayName; break;
							default : valueStr = Convert.ToString( document.Values[m_filterOrdinals[i]].Value ); break;
						}
						// Filter values are already lower-cased by SetFilterValue, so lower-casing
						// the field gives a case-insensitive substring test. An empty filter
						// string matches every document, because IndexOf of an empty string
						// returns 0.
						isVisible = ( valueStr.ToLower().IndexOf( m_filterValues[i] ) > -1 ) ? isVisible : false;
					}
			return isVisible;
		}

		/// <summary>
		/// Список полей для отображения списка документов
		/// </summary>
		public string[] GetListColumns()
		{
			// список полей для свойств образца документа
			return m_listColumns;
		}

		/// <summary>
		/// Список полей для фильтрации документов
		/// </summary>
		public string[] GetFilterFields()
		{
			// список полей для свойств образца документа
			return m_filterColumns;
		}

		/// <summary>
		/// Подготовить элемент списка для отображения документа
		/// </summary>
		public ListViewItem DisplayItem( DataNode document )
		{
			ListViewItem item = null;

			// подготовить строковое представление
			string[] 	itemvals = null;
			itemvals = new string[m_listColumns.Length];
			for ( int i = 0; i < itemvals.Length; ++i )
			{
				if ( -1 == m_listOrdinals[i] )
					itemvals[i] = document.DisplayName;
				else if ( -2 == m_listOrdinals[i] )				
					itemvals[i] = document.Code;
				else if ( document.Values[m_listOrdinals[i]].Value is string )
					itemvals[i] = document.Values[m_listOrdinals[i]].Value as string;
				else
					itemvals[i] = Convert.ToString( document.Values[m_listOrdinals[i]].Value );
			}

			// сформировать представление
			item = new ListViewItem( itemvals );
			// Tag keeps the source document, so the list item can be mapped back to it.
			item.Tag = document;
			return item;
		}

		/// <summary>
		/// Очистить значения фильтра
		/// </summary>
		public void Clear()
		{
			// A null entry means the filter at that index is skipped in IsVisible.
			for ( int i = 0; i < m_filterValues.Length; ++i )
				m_filterValues[i] = null;
		}
		
		/// <summary>
		/// Установить значение
		/// </summary>
		public void SetFilterValue( int index, string filterValue )
		{
			// A null value turns the filter at this index off; any other value is stored
			// lower-cased to suit IsVisible.
			m_filterValues[index] = filterValue == null ? null : filterValue.ToLower();
		}
		
		/// <summary>
		/// Значение фильтра по индексу
		/// </summary>
		public string GetFilterValue( int index )
		{
			return m_filterValues[index];
		}

		/// <summary>
		/// Установить ширину столбца
		/// </summary>
		public void SetColumnWidth( int column, int width )
		{
			// The width lives only in this object; nothing here writes it back to configuration.
			m_listColumnWidth[column] = width;
		}
		
		/// <summary>
		/// Получить ширину столбца
		/// </summary>
		public int GetColumnWidth( int column )
		{
			return m_listColumnWidth[column];
		}
	}
}
