/*
 * Shows a wizard page where the user ticks records from a data provider to take from the source,
 * browsing them level by level. The list has two modes. A documents list shows the children of one
 * type under a parent, with columns and a filter kept in a per-type DocumentView. A folders list
 * groups a record's children by type. Children are fetched lazily and cached in m_treeData. Ticks
 * are not stored on nodes but as a sorted list of path strings in m_selected, searched with
 * BinarySearch, where a trailing \* marks a record taken with all its unloaded descendants. OnHide
 * with commit walks the tree to turn those paths into the DataNode list stored under
 * SELECTED_RECORDS.
 */
using Docman2.Data;

namespace Aladdin.Utils.Docman2.Pages
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Resources;

	using Aladdin.Wizard;
	using Aladdin.Services;
	
	/// <summary>
	/// Implements IPageLogic, so a host can query its header, description and button states and
	/// call OnShow and OnHide; the control itself is returned as View.
	/// </summary>
	public class PDataList : UserControl, IPageLogic
	{
		private ToolBar tbList;
		private ToolBarButton tbbUp;
		private ToolBarButton tbbSeparator1;
		private ToolBarButton tbbFilter;
		private ToolBarButton tbbSeparator2;
		private ToolBarButton tbbSeparator3;
		private ToolBarButton tbbSeparator4;
		private ToolBarButton tbbRefresh;
		private ToolBarButton tbbSelectAll;
		private ToolBarButton tbbDeselectAll;
		private ToolBarButton tbbInverse;
		private ToolBarButton tbbSaveSelection;
		private ToolBarButton tbbLoadSelection;
		private System.Windows.Forms.ImageList ilToolIcons;
		private System.Windows.Forms.Label lFilterHeader;
		private System.Windows.Forms.Button bApply;
		private System.Windows.Forms.Panel pFilter;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Button bClear;
		private System.Windows.Forms.Label lFieldsNotSet;
		private System.Windows.Forms.SaveFileDialog sfSaveChecked;
		private System.Windows.Forms.OpenFileDialog ofLoadChecked;
		/// <summary>
		/// Rows are either records (Tag is the DataNode), type folders (Tag is the type code
		/// string) or the bold ".." row (Tag null), and every handler branches on that Tag.
		/// </summary>
		private CustomListView lvData;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Provider the page reads from; OnShow replaces it when DATA_SOURCE holds a provider with
		/// a different Id.
		/// </summary>
		private DataProvider m_provider				= null;
		/// <summary>
		/// DocumentView objects keyed by type code, created on the first display of a type; they
		/// keep column widths and filter values across navigation and refreshes, and are cleared
		/// only when the provider changes.
		/// </summary>
		private Hashtable m_documentViews			= null;
		/// <summary>
		/// Maps each DataNode whose children were fetched to its child array; the presence of a key
		/// is what the code treats as expanded, and ListDocuments, CollectFolders and SelectFolder
		/// read children only from here.
		/// </summary>
		private Hashtable m_treeData				= null;
		private Hashtable m_wizardData				= null;
		/// <summary>
		/// Sorted path strings built by GetDocumentPath; every lookup uses BinarySearch, so every
		/// change must keep the order (insert at ~index, or Sort after loading). A path ending in
		/// \* means the record plus all descendants whose children are not loaded yet.
		/// </summary>
		private ArrayList m_selected;
		/// <summary>
		/// Parallel lists of filter labels and text boxes, grown on demand by PrepareFilter and
		/// never shrunk; index i in both belongs to the same field, and the visible pairs form a
		/// prefix.
		/// </summary>
		private ArrayList m_filterLabels			= null;
		private ArrayList m_filterFields			= null;
		/// <summary>
		/// Top-level records from GetChildren(null); they are the listed records when m_parent is
		/// null and the roots of the walk in CollectSelection.
		/// </summary>
		private DataNode[] m_rootDocuments	= null;
		private DataNode m_parent					= null;
		/// <summary>
		/// Type code of the documents list on screen; an empty string means the folders list is
		/// shown, which Up, ApplyFilter, bClear_Click and LoadSelection test.
		/// </summary>
		private string m_typeCode					= null;
		/// <summary>
		/// Set around each programmatic Items.Add so lvData_ItemCheck ignores the check event
		/// raised by adding a checked row; otherwise rebuilding the list would feed its own ticks
		/// back into SelectDocument.
		/// </summary>
		private bool m_addingItem					= true;

		/// <summary>
		/// The table is shared with the host: this page reads DATA_SOURCE and CURRENT_TASK_ID from
		/// it and writes SELECTED_RECORDS.
		/// </summary>
		public PDataList(Hashtable wizardData)
		{
			InitializeComponent();
			m_wizardData		= wizardData;
			m_documentViews		= new Hashtable();
			m_selected			= new ArrayList();
			m_treeData			= new Hashtable();
			m_filterLabels		= new ArrayList();
			m_filterFields		= new ArrayList();
			m_addingItem		= true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PDataList));
			this.tbList = new System.Windows.Forms.ToolBar();
			this.tbbUp = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.tbbFilter = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.tbbSelectAll = new System.Windows.Forms.ToolBarButton();
			this.tbbDeselectAll = new System.Windows.Forms.ToolBarButton();
			this.tbbInverse = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator3 = new System.Windows.Forms.ToolBarButton();
			this.tbbSaveSelection = new System.Windows.Forms.ToolBarButton();
			this.tbbLoadSelection = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator4 = new System.Windows.Forms.ToolBarButton();
			this.tbbRefresh = new System.Windows.Forms.ToolBarButton();
			this.ilToolIcons = new System.Windows.Forms.ImageList(this.components);
			this.pFilter = new System.Windows.Forms.Panel();
			this.bClear = new System.Windows.Forms.Button();
			this.bApply = new System.Windows.Forms.Button();
			this.lFilterHeader = new System.Windows.Forms.Label();
			this.lFieldsNotSet = new System.Windows.Forms.Label();
			this.splitter = new System.Windows.Forms.Splitter();
			this.sfSaveChecked = new System.Windows.Forms.SaveFileDialog();
			this.ofLoadChecked = new System.Windows.Forms.OpenFileDialog();
			this.lvData = new Aladdin.Utils.Docman2.Pages.CustomListView();
			this.pFilter.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbList
			// 
			this.tbList.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbList.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					  this.tbbUp,
																					  this.tbbSeparator1,
																					  this.tbbFilter,
																					  this.tbbSeparator2,
																					  this.tbbSelectAll,
																					  this.tbbDeselectAll,
																					  this.tbbInverse,
																					  this.tbbSeparator3,
																					  this.tbbSaveSelection,
																					  this.tbbLoadSelection,
																					  this.tbbSeparator4,
																					  this.tbbRefresh});
			this.tbList.ButtonSize = new System.Drawing.Size(23, 22);
			this.tbList.DropDownArrows = true;
			this.tbList.ImageList = this.ilToolIcons;
			this.tbList.Location = new System.Drawing.Point(0, 0);
			this.tbList.Name = "tbList";
			this.tbList.ShowToolTips = true;
			this.tbList.Size = new System.Drawing.Size(472, 28);
			this.tbList.TabIndex = 1;
			this.tbList.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbList_ButtonClick);
			// 
			// tbbUp
			// 
			this.tbbUp.ImageIndex = 0;
			this.tbbUp.Tag = "10";
			this.tbbUp.ToolTipText = "Уровень вверх";
			// 
			// tbbSeparator1
			// 
			this.tbbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbFilter
			// 
			this.tbbFilter.ImageIndex = 1;
			this.tbbFilter.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbFilter.Tag = "20";
			this.tbbFilter.ToolTipText = "Фильтровать";
			// 
			// tbbSeparator2
			// 
			this.tbbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbSelectAll
			// 
			this.tbbSelectAll.ImageIndex = 2;
			this.tbbSelectAll.Tag = "30";
			this.tbbSelectAll.ToolTipText = "Выделить всё";
			// 
			// tbbDeselectAll
			// 
			this.tbbDeselectAll.ImageIndex = 3;
			this.tbbDeselectAll.Tag = "40";
			this.tbbDeselectAll.ToolTipText = "Очистить выборку";
			// 
			// tbbInverse
			// 
			this.tbbInverse.ImageIndex = 4;
			this.tbbInverse.Tag = "50";
			this.tbbInverse.ToolTipText = "Инвертировать выборку";
			// 
			// tbbSeparator3
			// 
			this.tbbSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.tbbSeparator3.Tag = "";
			// 
			// tbbSaveSelection
			// 
			this.tbbSaveSelection.ImageIndex = 5;
			this.tbbSaveSelection.Tag = "60";
			this.tbbSaveSelection.ToolTipText = "Сохранить выборку";
			// 
			// tbbLoadSelection
			// 
			this.tbbLoadSelection.ImageIndex = 6;
			this.tbbLoadSelection.Tag = "70";
			this.tbbLoadSelection.ToolTipText = "Загрузить выборку";
			// 
			// tbbSeparator4
			// 
			this.tbbSeparator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbbRefresh
			// 
			this.tbbRefresh.ImageIndex = 7;
			this.tbbRefresh.Tag = "80";
			this.tbbRefresh.ToolTipText = "Обновить список";
			// 
			// ilToolIcons
			// 
			this.ilToolIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilToolIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilToolIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilToolIcons.ImageStream")));
			this.ilToolIcons.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// pFilter
			// 
			this.pFilter.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.pFilter.Controls.Add(this.bClear);
			this.pFilter.Controls.Add(this.bApply);
			this.pFilter.Controls.Add(this.lFilterHeader);
			this.pFilter.Controls.Add(this.lFieldsNotSet);
			this.pFilter.Dock = System.Windows.Forms.DockStyle.Left;
			this.pFilter.Location = new System.Drawing.Point(0, 28);
			this.pFilter.Name = "pFilter";
			this.pFilter.Size = new System.Drawing.Size(168, 220);
			this.pFilter.TabIndex = 2;
			this.pFilter.Visible = false;
			this.pFilter.Resize += new System.EventHandler(this.pFilter_Resize);
			// 
			// bClear
			// 
			this.bClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.bClear.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bClear.Location = new System.Drawing.Point(10, 192);
			this.bClear.Name = "bClear";
			this.bClear.Size = new System.Drawing.Size(72, 24);
			this.bClear.TabIndex = 5;
			this.bClear.Text = "Очистить";
			this.bClear.Click += new System.EventHandler(this.bClear_Click);
			// 
			// bApply
			// 
			this.bApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.bApply.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bApply.Location = new System.Drawing.Point(90, 192);
			this.bApply.Name = "bApply";
			this.bApply.Size = new System.Drawing.Size(72, 24);
			this.bApply.TabIndex = 4;
			this.bApply.Text = "Применить";
			this.bApply.Click += new System.EventHandler(this.bApply_Click);
			// 
			// lFilterHeader
			// 
			this.lFilterHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lFilterHeader.BackColor = System.Drawing.SystemColors.Highlight;
			this.lFilterHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lFilterHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lFilterHeader.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.lFilterHeader.Location = new System.Drawing.Point(0, 0);
			this.lFilterHeader.Name = "lFilterHeader";
			this.lFilterHeader.Size = new System.Drawing.Size(168, 16);
			this.lFilterHeader.TabIndex = 0;
			this.lFilterHeader.Text = "Фильтр";
			// 
			// lFieldsNotSet
			// 
			this.lFieldsNotSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lFieldsNotSet.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lFieldsNotSet.Location = new System.Drawing.Point(0, 24);
			this.lFieldsNotSet.Name = "lFieldsNotSet";
			this.lFieldsNotSet.Size = new System.Drawing.Size(168, 16);
			this.lFieldsNotSet.TabIndex = 6;
			this.lFieldsNotSet.Text = "(поля для фильтра не заданы)";
			this.lFieldsNotSet.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splitter
			// 
			this.splitter.BackColor = System.Drawing.SystemColors.Control;
			this.splitter.Location = new System.Drawing.Point(168, 28);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(3, 220);
			this.splitter.TabIndex = 3;
			this.splitter.TabStop = false;
			this.splitter.Visible = false;
			// 
			// sfSaveChecked
			// 
			this.sfSaveChecked.DefaultExt = "*.lst";
			this.sfSaveChecked.Filter = "Файлы списка|*.lst|Все файлы|*.*";
			this.sfSaveChecked.Title = "Сохранить выборку";
			// 
			// ofLoadChecked
			// 
			this.ofLoadChecked.DefaultExt = "*.lst";
			this.ofLoadChecked.Filter = "Файлы списка|*.lst|Все файлы|*.*";
			this.ofLoadChecked.Title = "Загрузить выборку";
			// 
			// lvData
			// 
			this.lvData.CheckBoxes = true;
			this.lvData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvData.FullRowSelect = true;
			this.lvData.Location = new System.Drawing.Point(171, 28);
			this.lvData.Name = "lvData";
			this.lvData.Size = new System.Drawing.Size(301, 220);
			this.lvData.TabIndex = 4;
			this.lvData.View = System.Windows.Forms.View.Details;
			this.lvData.DoubleClick += new System.EventHandler(this.lvData_DoubleClick);
			this.lvData.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvData_ItemCheck);
			// 
			// PDataList
			// 
			this.Controls.Add(this.lvData);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.pFilter);
			this.Controls.Add(this.tbList);
			this.Name = "PDataList";
			this.Size = new System.Drawing.Size(472, 248);
			this.pFilter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Raised after the selection changes so subscribers can reread Next; an exception from a
		/// handler is rethrown wrapped in an ApplicationException.
		/// </summary>
		private void OnUpdated()
		{
			if (this.Updated == null)
				return;
			try
			{
				Updated(this, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(
					"Событие обновления страницы не обработано.", ex);
			}
		}

		#region IPageLogic Members

		public bool Cancel
		{
			get
			{
				return true;
			}
		}

		public string Description
		{
			get
			{
				return "Отметьте в списке галочками объекты для выгрузки из источника.";
			}
		}

		public bool Done
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// On first show, or when DATA_SOURCE holds a provider with another Id, the old provider is
		/// closed and the new one opened. All cached levels, views and ticks are dropped, and the
		/// root list is shown with the task's RootTypeCode. With the same provider the state is
		/// kept and the page's own provider object is stored back under DATA_SOURCE.
		/// </summary>
		public void OnShow()
		{
			DataProvider prevProvider	= null;
			string taskId				= string.Empty;
			string rootType				= string.Empty;

			prevProvider	= m_wizardData["DATA_SOURCE"] as DataProvider;
			taskId			= m_wizardData["CURRENT_TASK_ID"] as string;
			rootType		= AppConfig.GetNode(taskId).GetString("RootTypeCode");
			if (m_provider == null || m_provider.Id != prevProvider.Id)
			{
				if (m_provider != null)
					if (m_provider.Opened)
						m_provider.Close();
				if (prevProvider.Opened == false)
					prevProvider.Open();
				m_provider			= prevProvider;
				// Выборка, загруженные уровни и виды прежнего источника к новому не относятся.
				m_selected.Clear();
				m_treeData.Clear();
				m_documentViews.Clear();
				m_rootDocuments		= m_provider.GetChildren(null);
				ListDocuments(null, rootType);
			}
			else
			{
				m_wizardData["DATA_SOURCE"] = m_provider;
			}
		}
	
		public Control View
		{
			get
			{
				return this;
			}
		}

		public bool Resizeable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Only a committed hide publishes a result; CollectSelection may load children and expand
		/// \* entries on the way, and the capacity given to the list is only a hint.
		/// </summary>
		public void OnHide(bool commit)
		{
			ArrayList selection = null;
		
			if (commit)
			{
				selection = new ArrayList(m_selected.Count);
				CollectSelection(selection, m_rootDocuments);
				m_wizardData["SELECTED_RECORDS"] = selection;
			}
		}

		public string Header
		{
			get
			{
				return "Выбор данных для импорта";
			}
		}

		public bool Back
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Next is enabled as soon as any path is selected; OnUpdated signals when this may have
		/// changed.
		/// </summary>
		public bool Next
		{
			get
			{
				return (m_selected.Count > 0);
			}
		}

		public event EventHandler Updated;

		#endregion

		/// Переходит на уровень назад, если это возможно.
		private void Up()
		{
			// From a documents list, Up opens the folders list of the same parent. From a folders
			// list it shows the list the parent sits in, that is, the grandparent's children of
			// the parent's type. At the top that is the root list, shown with the type of the
			// first root record. With m_parent null there is nowhere to go.
			if (m_parent == null)
				return;
			if (m_typeCode.Length > 0)
				ListFolders(m_parent);
			else
				if (m_parent.Parent == null)
					ListDocuments(null, m_rootDocuments[0].Type);
				else
					ListDocuments(m_parent.Parent, m_parent.Type);
		}

		/// Показывает или скрывает панель фильтра.
		private void ShowFilter()
		{
			// BringToFront puts the Fill-docked list last in docking order, so it takes only the
			// space left beside the panel and splitter.
			splitter.Visible = tbbFilter.Pushed;
			pFilter.Visible = tbbFilter.Pushed;
			lvData.BringToFront();
		}

		/// Устанавливает флажки всем документам в текущем списке.
		private void SelectAll()
		{
			int i;

            // The ".." row (null Tag) is skipped; each changed Checked raises lvData_ItemCheck,
            // which does the actual selection update.
            for (i = 0; i < lvData.Items.Count; i++)
				if (!lvData.Items[i].Checked && lvData.Items[i].Tag != null)
					lvData.Items[i].Checked = true;
		}

		/// Снимает флажки всем документам в текущем списке.
		private void DeselectAll()
		{
			int i;

            for (i = 0; i < lvData.Items.Count; i++)
				if (lvData.Items[i].Checked && lvData.Items[i].Tag != null)
					lvData.Items[i].Checked = false;
		}

		/// Меняет состояние флажков в текущем списке.
		private void InverseSelection()
		{
			int i;

			// Flips every data row, folder rows included, through the same ItemCheck path.
			for (i = 0; i < lvData.Items.Count; i++)
				if (lvData.Items[i].Tag != null)
					lvData.Items[i].Checked = !lvData.Items[i].Checked;
		}
		
		/// Просит пользователя указать имя файла и сохраняет выборку в файле.
		private void SaveSelection()
		{
			// An empty selection writes no file and shows no dialog.
			if (m_selected.Count == 0)
				return;
			if (DialogResult.OK == sfSaveChecked.ShowDialog())
				SaveSelection(sfSaveChecked.FileName);
		}
		
		/// Просит пользователя указать имя файла и загружает выборку из файла.
		private void LoadSelection()
		{
			DialogResult res = DialogResult.No;
			bool append = false;

			if (DialogResult.OK == ofLoadChecked.ShowDialog())
			{
				// With ticks already present the user chooses Yes to merge, No to replace or
				// Cancel to abort; with none, the file simply replaces the empty selection.
				if (m_selected.Count > 0)
				{
					res = MessageBox.Show(
						this,
						"Добавить документы из файла к текущей выборке?" + Environment.NewLine +
						"Да - добавить," + Environment.NewLine + "Нет - очистить текущую выборку.",
						"Менеджер документов 2",
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Question);
					switch(res)
					{
					case DialogResult.Yes:
						append = true;
						break;
					case DialogResult.No:
						append = false;
						break;
					case DialogResult.Cancel:
						return;
					}
				}
				LoadSelection(ofLoadChecked.FileName, append);
				// флажки текущего списка - по загруженной выборке
				if (m_typeCode.Length > 0)
					ListDocuments(m_parent, m_typeCode);
				else
					ListFolders(m_parent);
				// Next depends on the selection count, so the change is signalled.
				OnUpdated();
			}
		}

		/// Обновляет список с сохранением выборки.
		private void RefreshList()
		{
			// Ticks survive the reload as path strings written to Const.FILE_TEMP_LIST and read
			// back; they match reloaded records only through their codes and types, not as
			// objects.
			string taskId		= string.Empty;
			string rootType		= string.Empty;

			// Сохраняем выборку.
			SaveSelection(Const.FILE_TEMP_LIST);
			// Очищаем данные.
			m_treeData.Clear();
			// m_parent is reset, so the view returns to the top level; m_documentViews is not
			// cleared, which keeps filters and column widths.
			m_parent		= null;
			m_selected.Clear();
			// Загружаем корневой уровень.
			m_rootDocuments	= m_provider.GetChildren(null);
			taskId		= m_wizardData["CURRENT_TASK_ID"] as string;
			rootType	= AppConfig.GetNode(taskId).GetString("RootTypeCode");
			// Восстанавливаем выборку: флажки списка ставятся по ней.
			LoadSelection(Const.FILE_TEMP_LIST, false);			
			ListDocuments(null, rootType);
		}
		
		/// Запускает функцию, соответствующую нажатой кнопке панели инструментов.
		private void tbList_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			int action = 0;

			// Each button's Tag holds its action number as a string, set in InitializeComponent;
			// for example tbbRefresh carries "80" and leads to RefreshList.
			action = int.Parse(e.Button.Tag as string);
			switch(action)
			{
			case 10:
				Up();
				break;
			case 20:
				ShowFilter();
				break;
			case 30:
				SelectAll();
				break;
			case 40:
				DeselectAll();
				break;
			case 50:
				InverseSelection();
				break;
			case 60:
				SaveSelection();
				break;
			case 70:
				LoadSelection();
				break;
			case 80:
				RefreshList();
				break;
			}
		}

		private void lvData_DoubleClick(object sender, EventArgs e)
		{
			DataNode doc	= null;

			if (1 == lvData.SelectedItems.Count)
			{
				// The double-clicked row has its tick flipped and the list repainted before any
				// navigation.
				lvData.SelectedItems[0].Checked = !lvData.SelectedItems[0].Checked; lvData.Refresh();
				if (lvData.SelectedItems[0].Tag is DataNode)
				{
					doc = lvData.SelectedItems[0].Tag as DataNode;
					// Widths the user set are stored in this type's DocumentView before the list
					// is replaced; a record opens as a folders list only if its children are
					// cached or the provider reports some.
					SaveColumnsWidth(doc.Type);
					if (m_treeData.Contains(doc) || m_provider.HasChildren(doc))
						ListFolders(lvData.SelectedItems[0].Tag as DataNode);
				}
				else
				{
					// A string Tag is a folder row holding a type code, which opens the records of
					// that type under the current parent; the remaining case is the ".." row,
					// which goes up.
					if (lvData.SelectedItems[0].Tag is string)
						ListDocuments(m_parent, lvData.SelectedItems[0].Tag as string);
					else
						Up();
				}
			}
		}
		
		/// <summary>
		/// Collects the distinct child types of document in order of first appearance: children of
		/// types A, B, A give typeCodes A, B, with folders holding their TypeName values at the
		/// same indexes. The children must already be in m_treeData; folders may be null when only
		/// the codes are needed.
		/// </summary>
		private void CollectFolders(DataNode document, StringCollection folders, StringCollection typeCodes)
		{
			DataNode [] docs = null;
			int i = 0;

 			docs = m_treeData[document] as DataNode [];
			for (i = 0; i < docs.Length; i++)
			{
				if (false == typeCodes.Contains(docs[i].Type))
				{
					if (folders != null)
						folders.Add(docs[i].TypeName);
					typeCodes.Add(docs[i].Type);
				}
			}
		}

		/// Отображает список документов.
		private void ListDocuments(DataNode parent, string typeCode)
		{
			DocumentView docView= null;
			DataNode [] docs	= null;
			int i				= 0;
			string [] columns	= null;
			ListViewItem item	= null;

			try
			{
				if (parent == null)
					docs = m_rootDocuments;
				else
					docs = m_treeData[parent] as DataNode [];
				/// Создаём DocumentView и заполняем дерево.
				if (m_documentViews.Contains(typeCode) == false)
				{
					// A new type's DocumentView is built from the first record in docs whose Type
					// matches typeCode.
					i = 0;
					while(typeCode != docs[i].Type) i++;
					docView = new DocumentView(docs[i]);
					m_documentViews.Add(typeCode, docView);
				}
				docView = m_documentViews[typeCode] as DocumentView;
				/// Запускаем переотображение.
				lvData.BeginUpdate();
				lvData.Items.Clear();
				lvData.Columns.Clear();
				columns = docView.GetListColumns();
				for (i = 0; i < columns.Length; i++)
					lvData.Columns.Add(columns[i], docView.GetColumnWidth(i), HorizontalAlignment.Left);
				// The ".." row appears only below the top level and has no Tag, so ItemCheck and
				// the selection tools ignore it.
				if (parent != null)
				{
					item = new ListViewItem("..");
					item.Font = new Font(this.Font, FontStyle.Bold);
					lvData.Items.Add(item);
				}
				for (i = 0; i < docs.Length; i++)
				{
					if (docView.IsVisible(docs[i]))
					{
						item = docView.DisplayItem(docs[i]);
						// Ticks come from m_selected, so a record listed by exact path or by its
						// own \* entry shows checked.
						item.Checked = IsDocumentSelected(docs[i]);
						m_addingItem = true;
						lvData.Items.Add(item);
						m_addingItem = false;
					}
				}
				lvData.EndUpdate();
				// The current level and type are recorded only after the list is filled, so a
				// failure leaves the previous values in place.
				m_parent		= parent;
				m_typeCode		= typeCode;
				/// Показываем фильтр для текущего вида.
				PrepareFilter(docView);
				ResizeFilterControls();
			}
			catch(Exception error)
			{
				// The failure is rethrown with the parent and type code attached as parameters.
				AladdinException e = new AladdinException(
					"Список документов не отображен.", error);
				e.AddParameter("Родительский документ", parent);
				e.AddParameter("Код типа документа", typeCode);
				throw e;
			}
		}

		/// Отображает список папок.
		private void ListFolders(DataNode parent)
		{
			StringCollection folders	= null;
			StringCollection typeCodes	= null;
			DataNode [] docs	= null;
			ListViewItem item	= null;

 			// Если дочерние документы уже были загружены и сохранены в m_treeData, ...
			if (m_treeData.Contains(parent))
				// ... запрашиваем их из списка, ...
				docs = m_treeData[parent] as DataNode[];
			else
			{
				// ... если нет - вызываем поставщика данных, ...
				docs = m_provider.GetChildren(parent);
				// Caching must come before ExpandSelection, which reads these children back from
				// m_treeData.
				m_treeData.Add(parent, docs);
				// ... разворачиваем выделение и складываем в m_treeData.
				ExpandSelection(parent);
			}
			folders = new StringCollection();
			typeCodes = new StringCollection();
			CollectFolders(parent, folders, typeCodes);
			/// Запускаем перестроение списка.
			m_parent = parent;
			// The empty type code marks the folders list for Up, ApplyFilter and the other mode
			// checks.
			m_typeCode	= string.Empty;
			lvData.BeginUpdate();
			lvData.Items.Clear();
			lvData.Columns.Clear();
			lvData.Columns.Add("Наименование", 300, HorizontalAlignment.Left);
			// The ".." row is always present here, because a folders list always has a parent
			// record.
			lvData.Items.Add("..");
			lvData.Items[0].Font = new Font(this.Font, FontStyle.Bold);
			for (int i = 0; i < folders.Count; i++)
			{
				item = new ListViewItem(folders[i]);
				// The type code as Tag is what lets lvData_ItemCheck and the double-click handler
				// tell a folder row from a record row.
				item.Tag = typeCodes[i];
				// A folder shows checked when its parent is taken whole with \* or when at least
				// one record of that type is selected.
				item.Checked = IsFolderSelected(parent, typeCodes[i]);
				m_addingItem = true;
				lvData.Items.Add(item);
				m_addingItem = false;
			}
			lvData.EndUpdate();
			// Скрываем фильтр.
			PrepareFilter(null);
		}

		/// Сохраняет ширину столбцов в DocumentView.
		private void SaveColumnsWidth(string typeCode)
		{
			// Copies the list's current column widths into typeCode's DocumentView by position, so
			// it must run while that type's columns are still on screen.
			DocumentView docView = null;
			docView = (m_documentViews[typeCode] as DocumentView);
			for (int i = 0; i < lvData.Columns.Count; i++)
				docView.SetColumnWidth(i, lvData.Columns[i].Width);
		}
		
		/// Подготавливает и отображает фильтр для текущего вида, либо скрывает фильтр.
		private void PrepareFilter(DocumentView view)
		{
			string [] labels		= null;
			Label	 label			= null;
			TextBox	 field			= null;
			int i					= 0;

			// Очищаем старый фильтр.
			for (i = 0; i < m_filterLabels.Count; i++)
			{
				(m_filterLabels[i] as Label).Visible = false;
				(m_filterFields[i] as TextBox).Visible = false;
			}
			// Если задан вид, готовим поля фильтра для него, иначе показываем сообщение.
			if (view != null)
			{
				/// Загружаем новый.
				lFieldsNotSet.Visible = false;
				// Pairs beyond the new view's field count stay hidden; ResizeFilterControls and
				// ApplyFilter treat the visible pairs as the active fields.
				labels = view.GetFilterFields();
				for (i = 0; i < labels.Length; i++)
				{
					/// Если объект есть, используем существующий.
					if (i < m_filterLabels.Count)
					{
						label			= m_filterLabels[i] as Label;
						field			= m_filterFields[i] as TextBox;
					}
					/// Если объекта нет, создаём новый.
					else
					{
						// A new pair is added to the panel once and reused by every later view;
						// Enter in its text box applies the filter.
						label = new Label();
						label.TextAlign = ContentAlignment.MiddleLeft;
						label.Height = 20;
						field = new TextBox();
						field.BorderStyle = BorderStyle.FixedSingle;
						field.KeyPress +=new KeyPressEventHandler(FilterField_KeyPress);
						pFilter.Controls.Add(label);
						pFilter.Controls.Add(field);
						m_filterLabels.Add(label);
						m_filterFields.Add(field);
					}
					/// В любом случае, отображаем объекты с нужными данными.
					label.Text = labels[i];
					// The text comes from the view, so a filter typed earlier is shown again when
					// the list returns to this type.
					field.Text = view.GetFilterValue(i);
					label.Visible = true;
					field.Visible = true;
				}
			}
			else
				lFieldsNotSet.Visible = true;
		}

		/// Измеряет и выравнивает элементы управления фильтра.
		private void ResizeFilterControls()
		{
			Graphics	GObj	= null;
			Label		LCurr	= null;
			TextBox		FCurr	= null;
			int width = 0, maxWidth = 0;
			int fieldWidth;
			int fieldLeft;
			int top;
			int i;

			GObj		= this.CreateGraphics();
			for (i = 0; i < m_filterLabels.Count; i++)
			{
				// Visible pairs form a prefix, so the first hidden label ends the scan.
				if (false == (m_filterLabels[i] as Label).Visible)
					break;
				LCurr		= (m_filterLabels[i] as Label);
				width = (int) (GObj.MeasureString(LCurr.Text, Font).Width + 4);
				maxWidth = (width > maxWidth) ? width : maxWidth;
			}
			GObj.Dispose();
			// Fields fill the width after a 4 px margin, the label column and two more 4 px gaps,
			// but never go below 64 px; for a 168 px panel and a widest label of 60 px, fieldWidth
			// = 168 - 4 - 60 - 4 - 4 = 96 and fieldLeft = 68.
			fieldWidth = pFilter.Width - 4 - maxWidth - 4 - 4;
			if (fieldWidth < 64)
				fieldWidth = 64;
			fieldLeft = 4 + maxWidth + 4;
			// Rows start 4 px under the header and are 24 px apart: 20, 44, 68 with the 16 px
			// header.
			top = lFilterHeader.Height + 4;
			for (i = 0; i < m_filterLabels.Count; i++)
			{
				LCurr		= (m_filterLabels[i] as Label);
				FCurr		= (m_filterFields[i] as TextBox);
				if (false == LCurr.Visible)
					break;
				LCurr.Top		= top;
				LCurr.Width		= maxWidth;
				LCurr.Left		= 4;
				FCurr.Width		= fieldWidth;
				FCurr.Top		= top;
				FCurr.Left		= fieldLeft;
				top				+= 24;
			}
		}

		/// Применяет фильтр, введённый в текущую DocumentView, и обновляет список.
		private void ApplyFilter()
		{
			DocumentView view	= null;
			string value		= string.Empty;

			// A folders list has no view to filter.
			if (m_typeCode == string.Empty)
				return;
			view = m_documentViews[m_typeCode] as DocumentView;
			for (int i = 0; i < m_filterFields.Count; i++)
				if ((m_filterLabels[i] as Label).Visible)
				{
					value = (m_filterFields[i] as TextBox).Text;
					// An empty box is stored as null, not as an empty string.
					if (value == string.Empty)
						value = null;
					view.SetFilterValue(i, value);
				}
			// Relisting runs IsVisible again with the new values.
			ListDocuments(m_parent, m_typeCode);
		}

		#region Events

		private void bClear_Click(object sender, System.EventArgs e)
		{
			// Resets every filter value of the current view and relists; in a folders list nothing
			// happens.
			if (m_typeCode != string.Empty)
			{
				(m_documentViews[m_typeCode] as DocumentView).Clear();
				ListDocuments(m_parent, m_typeCode);
			}
		}

		private void bApply_Click(object sender, System.EventArgs e)
		{
			ApplyFilter();
		}

		/// <summary>
		/// Realigns the filter fields whenever the splitter or the control changes the panel's
		/// size.
		/// </summary>
		private void pFilter_Resize(object sender, System.EventArgs e)
		{
			ResizeFilterControls();
		}

		///	Считает нажатие Enter в полях фильтра командой Применить.
		private void FilterField_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ('\r' == e.KeyChar)
			{
				// Handled keeps the text box from processing the Enter character; focus then
				// returns to the list.
				e.Handled = true;
				ApplyFilter();
				lvData.Focus();
			}
		}
		#endregion

		#region Selection data access
		
		///	Возвращает путь к документу по его типу и коду.
		private string GetDocumentPath(DataNode document)
		{
			string	path		= string.Empty;
			DataNode	currDoc		= null;

			// Paths alternate record codes and type codes, leaving out the root's own type. A root
			// coded R1 gives "R1", its child of type T coded C1 gives "R1\T\C1", and a grandchild
			// of type U coded G gives "R1\T\C1\U\G". So all entries of one folder share the prefix
			// of the parent path, "\" and the type code.
			path = document.Code;
			if (document.Parent != null)
			{
				path = document.Type + "\\" + path;
				for (	currDoc = document.Parent;
						currDoc != null;
						currDoc = currDoc.Parent)
				{
					path = currDoc.Code + "\\" + path;
					if (currDoc.Parent != null)
						path = currDoc.Type + "\\" + path;
				}
			}
			return path;
		}

		/// Показывает, отмечен ли документ флажком.
		private bool IsDocumentSelected(DataNode document)
		{
			string path		= string.Empty;
			bool result	= false;

			if (m_selected.Count == 0)
				return false;
			path = GetDocumentPath(document);
			// A record counts as ticked when its exact path or its own \* entry is listed; a \*
			// entry on an ancestor alone does not tick it here.
			result = (m_selected.BinarySearch(path) > -1);
			result = result || (m_selected.BinarySearch(path + "\\*") > -1);	
			return result;
		}

		/// Показывает, отмечены ли все документы папки.
		private bool IsFolderSelected(DataNode parent, string typeCode)
		{
			string path		= string.Empty;
			bool result	= false;
			int index		= 0;

			if (m_selected.Count == 0)
				return false;
			path	= GetDocumentPath(parent);
			// A parent taken whole with \* ticks every folder under it.
			result	= (m_selected.BinarySearch(path + "\\*") > -1);
			// No exact entry for path\typeCode means the search returns a negative index; ~index
			// is the first entry sorting after that key, and when it starts with path\typeCode\ at
			// least one document of the type is selected.
			index	= m_selected.BinarySearch(path + "\\" + typeCode);
			if (index < 0)
				if (~index < m_selected.Count)
					result	= result || (m_selected[~index] as string).StartsWith(path + "\\" + typeCode + "\\");
			return result;
		}

		/// Отмечает документ флажком.
		private void SelectDocument(DataNode document)
		{
			string path						= string.Empty;
			int index						= 0;
			StringCollection typeCodes		= null;

			bool isExpanded					= false;

			// Whether the children are cached decides the entry form. An unloaded record gets
			// path\* for its whole subtree. A loaded one gets its plain path, and then each of its
			// type folders is selected, recursing through SelectFolder into all loaded
			// descendants.
			isExpanded						= m_treeData.Contains(document);
			if (!IsDocumentSelected(document))
			{
				path = GetDocumentPath(document);
				if ( ! isExpanded )
				    path += "\\*";
				index = m_selected.BinarySearch(path);
				// With neither form present, BinarySearch returns the complement of the insertion
				// point, so Insert at ~index keeps the list sorted.
				m_selected.Insert(~index, path);
			}
			if (isExpanded)
			{
				typeCodes = new StringCollection();
				CollectFolders(document, null, typeCodes);
				for (int i = 0; i < typeCodes.Count; i++)
					SelectFolder(document, typeCodes[i]);
			}
		}
		
		/// Отмечает все имеющиеся документы папкой.
		private void SelectFolder(DataNode parent, string typeCode)
		{
			DataNode [] docs	= null;
			int i				= 0;

			// Частично отмеченная папка дополняется остальными документами типа (уже отмеченные
			// SelectDocument пропускает); пропускается только папка документа, отмеченного со всем
			// нижележащим.
			if (m_selected.BinarySearch(GetDocumentPath(parent) + "\\*") < 0)
			{
				// Both callers arrive only with the parent's children cached: the folders list
				// loads them before its rows exist, and SelectDocument calls only for expanded
				// records.
				docs = m_treeData[parent] as DataNode [];
				for (i = 0; i < docs.Length; i++)
					if (typeCode == docs[i].Type)
						SelectDocument(docs[i]);
			}
		}

		/// Снимает выделение элементов, путь к которым начинается с path.
		private void DeselectItem(DataNode parent, string path)
		{
			int begin		= 0;

			begin = m_selected.BinarySearch(path);
			// The scan starts at the path itself or, when it is absent, at the place where it
			// would sort.
			begin = begin < 0 ? ~begin : begin;
			// Removes the path itself and every entry below it ("path\..."), so a document's
			// descendants are dropped with it. An entry that only begins with the same characters
			// (for example "A\10" for "A\1") is a sibling and stays.
			while (begin < m_selected.Count && (m_selected[begin] as string).StartsWith(path))
				if (((m_selected[begin] as string) + "\\").StartsWith(path + "\\"))
					m_selected.RemoveAt(begin);
				else
					begin++;
		}
		
		/// Убирает флажок с документа.
		private void DeselectDocument(DataNode document)
		{
			if (IsDocumentSelected(document) == false)
				return;
			// Removes the record's path, its \* form and every path below it; for "R1\T\C1" also
			// "R1\T\C1\*" and "R1\T\C1\U\G".
			DeselectItem(document.Parent, GetDocumentPath(document));
		}
		
		/// Убирает флажки с папки.
		private void DeselectFolder(DataNode parent, string typeCode)
		{
			if (IsFolderSelected(parent, typeCode) == false)
				return;
			// Drops every entry that begins with the parent path, "\" and the type code: all
			// selected records of that type and their descendants.
			DeselectItem(parent, GetDocumentPath(parent) + "\\" + typeCode);
		}

		/// Сохраняет выборку в файле.
		private void SaveSelection(string filename)
		{
			StreamWriter writer	= null;
			int i				= 0;

			// Overwrites the file with one path per line, in the list's sorted order.
			using (writer = new StreamWriter(filename, false))
				for (i = 0; i < m_selected.Count; i++)
					writer.WriteLine(m_selected[i] as string);
		}
		
		/// Загружает выборку из файла.
		private void LoadSelection(string filename, bool append)
		{
			StreamReader reader	= null;
			string [] items		= null;

			if (!append)
				m_selected.Clear();
			using (reader = new StreamReader(filename))
				items = reader.ReadToEnd().Replace(Environment.NewLine, "\0").Split(new Char[] {'\0'});
			for (int i = 0; i < items.Length; i++)
				if (items[i].Length > 0 && !m_selected.Contains(items[i]))
					m_selected.Add(items[i]);
			// Sorting restores the order every BinarySearch relies on, since appended lines arrive
			// unsorted.
			m_selected.Sort();
		}
		
		/// Если document отмечен папкой, заменяет ".\document\\*" на кучу ".\document\Document1[i]".
		private void ExpandSelection(DataNode document)
		{
			string path			= string.Empty;
			int index			= 0;
			DataNode [] docs	= null;
			ArrayList paths		= null;

			// Runs when a record's children are first cached: its \* entry becomes the plain path
			// and the sorted child paths follow it. For example, "R1\*" with children C1 and C2 of
			// type T becomes "R1", "R1\T\C1", "R1\T\C2".
			path	= GetDocumentPath(document);
			index	= m_selected.BinarySearch(path + "\\*");
			if (index < 0)
				return;
 
			m_selected[index] = path;
			docs = m_treeData[document] as DataNode[];
			paths = new ArrayList();
			for (int i = 0; i < docs.Length; i++)
				paths.Add(GetDocumentPath(docs[i]));
			paths.Sort();
			m_selected.InsertRange(index+1, paths);
		}

		/// Складывает в список selection только те документы, которые отмечены в выборке.
		private void CollectSelection(ArrayList selection, DataNode[] documents)
		{
			string path		= string.Empty;
			int index		= 0;
			bool isExpanded	= false;

			for (int i = 0; i < documents.Length; i++)
			{
				if (IsDocumentSelected(documents[i]))
					selection.Add(documents[i]);
				isExpanded = m_treeData.Contains(documents[i]);
				/// Ищем запись ".\Document1[i]\\*".
				path	= GetDocumentPath(documents[i]);
				index	= m_selected.BinarySearch(path + "\\*");
				// A "\*" entry on a node whose children were never loaded marks the whole
				// subtree; WriteChildren lets the writer emit the children without listing
				// them here. Any other node is reset to None, so a flag left by an earlier pass
				// or read from a package does not write its children a second time.
				if (index > -1 && ! isExpanded && m_provider.HasChildren(documents[i]))
					documents[i].Processing = WriterBehavior.WriteChildren;
				else
					documents[i].Processing = WriterBehavior.None;
				// Here a negative index means no \* entry. An entry sorting right after path\ then
				// shows that some descendant was ticked by explicit path, so the children are
				// fetched and cached to reach it.
				if (!isExpanded && ~index > -1 && ~index < m_selected.Count
					&& (m_selected[~index] as string).StartsWith(path + "\\"))
				{
					m_treeData.Add(documents[i], m_provider.GetChildren(documents[i]));
					isExpanded = true;
				}
				if (isExpanded)
				{
					// A \* entry on a now-expanded record is turned into explicit child paths
					// before descending, so the recursive call finds the children selected.
					if (index > -1)
						ExpandSelection(documents[i]);
					CollectSelection(selection, m_treeData[documents[i]] as DataNode[]);
				}
			}
		}
		
		#endregion

		#region Selection support in List View

		/// Проверяет или убирает флажок у документа или папки в элементе списка.
		private void lvData_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			ListViewItem item = lvData.Items[e.Index];

			// Если элемент не является строкой данных, ...
			if (item.Tag == null)
				return;
			// ... программа сама сейчас устанавливает флажки, запросы не делаем, ...
			if (m_addingItem)
				return;
			// ... документ или папка.
			if (item.Tag is DataNode)
			{
				// NewValue is the state the row is about to take. Checking a record selects it
				// with its loaded subtree; checking a folder row selects all records of that type
				// under m_parent.
				if ((int)CheckState.Checked == (int)e.NewValue)
					SelectDocument(item.Tag as DataNode);
				else
					DeselectDocument(item.Tag as DataNode);
			}
			else
				if ((int)CheckState.Checked == (int)e.NewValue)
					SelectFolder(m_parent, item.Tag as string);
				else
					DeselectFolder(m_parent, item.Tag as string);
			// Raised after each user change so subscribers can reread Next.
			OnUpdated();
		}
		#endregion	
	}
}
