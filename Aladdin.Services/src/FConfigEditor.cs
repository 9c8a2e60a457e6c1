/*
 * A Windows Forms editor for a tree-shaped configuration held in an XmlRegistry. The tree on the
 * left shows entries of node type, and the list on the right shows the value entries of the
 * selected tree node. Each TreeNode and ListViewItem carries its ConfigNode or ConfigValue in Tag,
 * so edits change the model objects directly and then patch the affected view; the whole tree is
 * rebuilt only on load or New. The main menu, toolbar drop-down, context menu and toolbar buttons
 * all route to the same File, Edit and Help methods. The shared m_modified flag drives the caption
 * asterisk and the save prompt that runs before New, Open, Exit and window closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Specialized;

namespace Aladdin.Services
{
	#region FConfigEditor class

	internal class FConfigEditor : System.Windows.Forms.Form
	{
		#region Declarations

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.TreeView tvNodesView;
		private System.Windows.Forms.ListView lvValuesView;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miFileNew;
		private System.Windows.Forms.MenuItem miFileSeparator1;
		private System.Windows.Forms.MenuItem miFileSave;
		private System.Windows.Forms.MenuItem miFileSaveAs;
		private System.Windows.Forms.MenuItem miFileSeparator2;
		private System.Windows.Forms.MenuItem miFileExit;
		private System.Windows.Forms.MenuItem miEdit;
		private System.Windows.Forms.MenuItem miEditAdd;
		private System.Windows.Forms.MenuItem miEditAddChild;
		private System.Windows.Forms.MenuItem miEditAddValue;
		private System.Windows.Forms.MenuItem miEditModify;
		private System.Windows.Forms.MenuItem miEditSeparator1;
		private System.Windows.Forms.MenuItem miEditRemove;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.MenuItem miHelpManual;
		private System.Windows.Forms.MenuItem miHelpSeparator1;
		private System.Windows.Forms.MenuItem miHelpAbout;
		private System.Windows.Forms.MenuItem miHelpReport;
		private System.Windows.Forms.MenuItem miEditAddNext;
		private System.Windows.Forms.MenuItem miEditAddSeparator1;
		private System.Windows.Forms.ToolBarButton tbNew;
		private System.Windows.Forms.ToolBarButton tbOpen;
		private System.Windows.Forms.ToolBarButton tbSave;
		private System.Windows.Forms.ToolBarButton tbSeparator1;
		private System.Windows.Forms.ToolBarButton tbAdd;
		private System.Windows.Forms.ToolBarButton tbModify;
		private System.Windows.Forms.ToolBarButton rbRemove;
		private System.Windows.Forms.ToolBarButton tbSeparator2;
		private System.Windows.Forms.ToolBarButton tbAbout;
		private System.Windows.Forms.MenuItem miFileOpen;
		private System.Windows.Forms.OpenFileDialog ofLoadConfig;
		private System.Windows.Forms.SaveFileDialog sfSaveConfig;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chValue;
		private System.Windows.Forms.ImageList ilToolIcons;
		private System.Windows.Forms.ImageList ilNodeIcons;
		private System.Windows.Forms.MenuItem miAddChild;
		private System.Windows.Forms.MenuItem miAddNext;
		private System.Windows.Forms.MenuItem miSeparator1;
		private System.Windows.Forms.MenuItem miAddValue;
		private System.Windows.Forms.ContextMenu dropDownMenu;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem micAdd;
		private System.Windows.Forms.MenuItem micAddChild;
		private System.Windows.Forms.MenuItem micAddNext;
		private System.Windows.Forms.MenuItem micAddValue;
		private System.Windows.Forms.MenuItem micModify;
		private System.Windows.Forms.MenuItem micDelete;
		private System.Windows.Forms.MenuItem micAddSeparator2;
		private System.Windows.Forms.MenuItem micSeparator1;
		private System.Windows.Forms.Panel pEditor;
		private System.Windows.Forms.Splitter splitter1;

		/// <summary>
		/// Model root being edited; it is also the ConfigNode parent for top-level nodes added when
		/// nothing is selected in the tree.
		/// </summary>
		private XmlRegistry						m_registry;
		/// <summary>
		/// Whichever of the two views last gained or lost focus; EditModify and EditDelete act on
		/// the tree when this is tvNodesView and on the value list otherwise.
		/// </summary>
		private Control								m_lastActive;
		/// <summary>
		/// Set by every successful edit and cleared after a save, New or Open; SetFormCaption shows
		/// it as a trailing asterisk and SaveChanges prompts only while it is true.
		/// </summary>
		private bool									m_modified;
		/// <summary>
		/// The add action that the main part of the toolbar Add button repeats; it changes only
		/// when an action is chosen from that button's own drop-down.
		/// </summary>
		private EditActions						m_lastEditAction;
		/// <summary>
		/// Maps a MenuItem to the 16x16 image OnDrawItem paints beside it; items with no entry,
		/// such as separators and submenu headers, are drawn with no icon.
		/// </summary>
		private Hashtable							m_menuIcons;
		/// <summary>
		/// Value names offered as suggestions in ValueBox, rebuilt by PreparePossiblyNames before
		/// each add or modify.
		/// </summary>
		private StringCollection			m_possiblyValueNames;

		/// <summary>
		/// Содержит тип последней операции добавления нового значения.
		/// </summary>
		private enum EditActions
		{
			EditAddChild	= 0,	//Последняя операция - добавление дочернего узла.
			EditAddNext		= 1,	//Последняя операция - добавление соседнего узла.
			EditAddValue	= 2		//Последняя операция - добавление значения.
		}

		private System.ComponentModel.IContainer components;

		#endregion

		#region Initialization & Finalization

		/// <summary>
		/// Инициализация окна редактора настроек.
		/// </summary>
		/// <param name="registry">Экземпляр класса, содержащий настройки приложения в XmlRegistry.</param>
		private void Initialize(XmlRegistry registry)
		{
			//Предварительно задаем начальные значения.
			InitializeComponent();
			// InitializeComponent must run first, because the icon map below references menu items
			// and image lists that only exist after it.
			m_modified = false;
			m_lastEditAction = EditActions.EditAddChild;
			// Until the value list first gets focus, Modify and Delete act on the tree.
			m_lastActive = tvNodesView;
			m_possiblyValueNames = new StringCollection();
			m_menuIcons = new Hashtable();
			// The image indices match the toolbar buttons: 0 new, 1 open, 2 save, 3 add child, 4
			// add next, 5 add value, 6 modify, 7 remove, 8 about; the three copies of each add
			// item share one icon.
			m_menuIcons.Add(miFileNew, ilToolIcons.Images[0]);
			m_menuIcons.Add(miFileOpen, ilToolIcons.Images[1]);
			m_menuIcons.Add(miFileSave, ilToolIcons.Images[2]);
			m_menuIcons.Add(miEditAddChild, ilToolIcons.Images[3]);
			m_menuIcons.Add(miAddChild, ilToolIcons.Images[3]);
			m_menuIcons.Add(micAddChild, ilToolIcons.Images[3]);
			m_menuIcons.Add(miEditAddNext, ilToolIcons.Images[4]);
			m_menuIcons.Add(miAddNext, ilToolIcons.Images[4]);
			m_menuIcons.Add(micAddNext, ilToolIcons.Images[4]);
			m_menuIcons.Add(miEditAddValue, ilToolIcons.Images[5]);
			m_menuIcons.Add(miAddValue, ilToolIcons.Images[5]);
			m_menuIcons.Add(micAddValue, ilToolIcons.Images[5]);
			m_menuIcons.Add(miEditModify, ilToolIcons.Images[6]);
			m_menuIcons.Add(micModify, ilToolIcons.Images[6]);
			m_menuIcons.Add(miEditRemove, ilToolIcons.Images[7]);
			m_menuIcons.Add(micDelete, ilToolIcons.Images[7]);
			m_menuIcons.Add(miHelpAbout, ilToolIcons.Images[8]);

			//Затем проверяем наличие XmlRegistry и конфигурации.
			if(null == registry)
			{
				// An empty registry needs no DisplayConfig, because the freshly built tree and
				// list are already empty.
				m_registry = new XmlRegistry();
			}
			else
			{
				m_registry = registry;
				DisplayConfig();
			}

			//Устанавливаем подпись формы.
			SetFormCaption();
		}

		/// <summary>
		/// Конструктор формы.
		/// </summary>
		public FConfigEditor()
		{
			Initialize(null);
		}

		/// <summary>
		/// Инициализация экземпляра <see cref="FConfigEditor"/> экземпляром XmlRegistry.
		/// </summary>
		public FConfigEditor(XmlRegistry registry)
		{
			Initialize(registry);
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The generated layout wires every menu item as owner-drawn through OnDrawItem and
		/// OnMeasureItem, and gives the toolbar buttons string Tags that toolBar_ButtonClick
		/// parses. The tree and list share one context menu. In pEditor the tree docks left, the
		/// splitter sits beside it and the list fills the rest.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FConfigEditor));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miFileNew = new System.Windows.Forms.MenuItem();
			this.miFileOpen = new System.Windows.Forms.MenuItem();
			this.miFileSeparator1 = new System.Windows.Forms.MenuItem();
			this.miFileSave = new System.Windows.Forms.MenuItem();
			this.miFileSaveAs = new System.Windows.Forms.MenuItem();
			this.miFileSeparator2 = new System.Windows.Forms.MenuItem();
			this.miFileExit = new System.Windows.Forms.MenuItem();
			this.miEdit = new System.Windows.Forms.MenuItem();
			this.miEditAdd = new System.Windows.Forms.MenuItem();
			this.miEditAddChild = new System.Windows.Forms.MenuItem();
			this.miEditAddNext = new System.Windows.Forms.MenuItem();
			this.miEditAddSeparator1 = new System.Windows.Forms.MenuItem();
			this.miEditAddValue = new System.Windows.Forms.MenuItem();
			this.miEditSeparator1 = new System.Windows.Forms.MenuItem();
			this.miEditModify = new System.Windows.Forms.MenuItem();
			this.miEditRemove = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miHelpManual = new System.Windows.Forms.MenuItem();
			this.miHelpReport = new System.Windows.Forms.MenuItem();
			this.miHelpSeparator1 = new System.Windows.Forms.MenuItem();
			this.miHelpAbout = new System.Windows.Forms.MenuItem();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.tbNew = new System.Windows.Forms.ToolBarButton();
			this.tbOpen = new System.Windows.Forms.ToolBarButton();
			this.tbSave = new System.Windows.Forms.ToolBarButton();
			this.tbSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.tbAdd = new System.Windows.Forms.ToolBarButton();
			this.dropDownMenu = new System.Windows.Forms.ContextMenu();
			this.miAddChild = new System.Windows.Forms.MenuItem();
			this.miAddNext = new System.Windows.Forms.MenuItem();
			this.miSeparator1 = new System.Windows.Forms.MenuItem();
			this.miAddValue = new System.Windows.Forms.MenuItem();
			this.tbModify = new System.Windows.Forms.ToolBarButton();
			this.rbRemove = new System.Windows.Forms.ToolBarButton();
			this.tbSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.tbAbout = new System.Windows.Forms.ToolBarButton();
			this.ilToolIcons = new System.Windows.Forms.ImageList(this.components);
			this.tvNodesView = new System.Windows.Forms.TreeView();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.micAdd = new System.Windows.Forms.MenuItem();
			this.micAddChild = new System.Windows.Forms.MenuItem();
			this.micAddNext = new System.Windows.Forms.MenuItem();
			this.micAddSeparator2 = new System.Windows.Forms.MenuItem();
			this.micAddValue = new System.Windows.Forms.MenuItem();
			this.micSeparator1 = new System.Windows.Forms.MenuItem();
			this.micModify = new System.Windows.Forms.MenuItem();
			this.micDelete = new System.Windows.Forms.MenuItem();
			this.ilNodeIcons = new System.Windows.Forms.ImageList(this.components);
			this.lvValuesView = new System.Windows.Forms.ListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chValue = new System.Windows.Forms.ColumnHeader();
			this.sfSaveConfig = new System.Windows.Forms.SaveFileDialog();
			this.ofLoadConfig = new System.Windows.Forms.OpenFileDialog();
			this.pEditor = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pEditor.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miFile,
			this.miEdit,
			this.miHelp});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miFileNew,
			this.miFileOpen,
			this.miFileSeparator1,
			this.miFileSave,
			this.miFileSaveAs,
			this.miFileSeparator2,
			this.miFileExit});
			this.miFile.Text = "&Файл";
			// 
			// miFileNew
			// 
			this.miFileNew.Index = 0;
			this.miFileNew.OwnerDraw = true;
			this.miFileNew.Text = "Новый";
			this.miFileNew.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileNew.Click += new System.EventHandler(this.miFileNew_Click);
			this.miFileNew.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileOpen
			// 
			this.miFileOpen.Index = 1;
			this.miFileOpen.OwnerDraw = true;
			this.miFileOpen.Text = "Открыть...";
			this.miFileOpen.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileOpen.Click += new System.EventHandler(this.miFileOpen_Click);
			this.miFileOpen.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileSeparator1
			// 
			this.miFileSeparator1.Index = 2;
			this.miFileSeparator1.OwnerDraw = true;
			this.miFileSeparator1.Text = "-";
			this.miFileSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileSave
			// 
			this.miFileSave.Index = 3;
			this.miFileSave.OwnerDraw = true;
			this.miFileSave.Text = "Сохранить";
			this.miFileSave.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileSave.Click += new System.EventHandler(this.miFileSave_Click);
			this.miFileSave.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileSaveAs
			// 
			this.miFileSaveAs.Index = 4;
			this.miFileSaveAs.OwnerDraw = true;
			this.miFileSaveAs.Text = "Сохранить как...";
			this.miFileSaveAs.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileSaveAs.Click += new System.EventHandler(this.miFileSaveAs_Click);
			this.miFileSaveAs.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileSeparator2
			// 
			this.miFileSeparator2.Index = 5;
			this.miFileSeparator2.OwnerDraw = true;
			this.miFileSeparator2.Text = "-";
			this.miFileSeparator2.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileSeparator2.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miFileExit
			// 
			this.miFileExit.Index = 6;
			this.miFileExit.OwnerDraw = true;
			this.miFileExit.Text = "Выход";
			this.miFileExit.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
			this.miFileExit.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEdit
			// 
			this.miEdit.Index = 1;
			this.miEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miEditAdd,
			this.miEditSeparator1,
			this.miEditModify,
			this.miEditRemove});
			this.miEdit.Text = "&Редактор";
			// 
			// miEditAdd
			// 
			this.miEditAdd.Index = 0;
			this.miEditAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miEditAddChild,
			this.miEditAddNext,
			this.miEditAddSeparator1,
			this.miEditAddValue});
			this.miEditAdd.OwnerDraw = true;
			this.miEditAdd.Text = "Добавить";
			this.miEditAdd.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditAdd.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditAddChild
			// 
			this.miEditAddChild.Index = 0;
			this.miEditAddChild.OwnerDraw = true;
			this.miEditAddChild.Text = "Дочерний узел...";
			this.miEditAddChild.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditAddChild.Click += new System.EventHandler(this.miEditAddChild_Click);
			this.miEditAddChild.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditAddNext
			// 
			this.miEditAddNext.Index = 1;
			this.miEditAddNext.OwnerDraw = true;
			this.miEditAddNext.Text = "Соседний узел...";
			this.miEditAddNext.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditAddNext.Click += new System.EventHandler(this.miEditAddNext_Click);
			this.miEditAddNext.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditAddSeparator1
			// 
			this.miEditAddSeparator1.Index = 2;
			this.miEditAddSeparator1.OwnerDraw = true;
			this.miEditAddSeparator1.Text = "-";
			this.miEditAddSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditAddSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditAddValue
			// 
			this.miEditAddValue.Index = 3;
			this.miEditAddValue.OwnerDraw = true;
			this.miEditAddValue.Text = "Значение...";
			this.miEditAddValue.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditAddValue.Click += new System.EventHandler(this.miEditAddValue_Click);
			this.miEditAddValue.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditSeparator1
			// 
			this.miEditSeparator1.Index = 1;
			this.miEditSeparator1.OwnerDraw = true;
			this.miEditSeparator1.Text = "-";
			this.miEditSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditModify
			// 
			this.miEditModify.Index = 2;
			this.miEditModify.OwnerDraw = true;
			this.miEditModify.Text = "Изменить...";
			this.miEditModify.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditModify.Click += new System.EventHandler(this.miEditModify_Click);
			this.miEditModify.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miEditRemove
			// 
			this.miEditRemove.Index = 3;
			this.miEditRemove.OwnerDraw = true;
			this.miEditRemove.Text = "Удалить";
			this.miEditRemove.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miEditRemove.Click += new System.EventHandler(this.miEditRemove_Click);
			this.miEditRemove.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miHelp
			// 
			this.miHelp.Index = 2;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miHelpManual,
			this.miHelpReport,
			this.miHelpSeparator1,
			this.miHelpAbout});
			this.miHelp.Text = "&Помощь";
			// 
			// miHelpManual
			// 
			this.miHelpManual.Index = 0;
			this.miHelpManual.OwnerDraw = true;
			this.miHelpManual.Text = "Руководство...";
			this.miHelpManual.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miHelpManual.Click += new System.EventHandler(this.miHelpManual_Click);
			this.miHelpManual.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miHelpReport
			// 
			this.miHelpReport.Index = 1;
			this.miHelpReport.OwnerDraw = true;
			this.miHelpReport.Text = "Сообщить об ошибке...";
			this.miHelpReport.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miHelpReport.Click += new System.EventHandler(this.miHelpReport_Click);
			this.miHelpReport.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miHelpSeparator1
			// 
			this.miHelpSeparator1.Index = 2;
			this.miHelpSeparator1.OwnerDraw = true;
			this.miHelpSeparator1.Text = "-";
			this.miHelpSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miHelpSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miHelpAbout
			// 
			this.miHelpAbout.Index = 3;
			this.miHelpAbout.OwnerDraw = true;
			this.miHelpAbout.Text = "О Программе...";
			this.miHelpAbout.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miHelpAbout.Click += new System.EventHandler(this.miHelpAbout_Click);
			this.miHelpAbout.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
			this.tbNew,
			this.tbOpen,
			this.tbSave,
			this.tbSeparator1,
			this.tbAdd,
			this.tbModify,
			this.rbRemove,
			this.tbSeparator2,
			this.tbAbout});
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.ilToolIcons;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(576, 28);
			this.toolBar.TabIndex = 0;
			this.toolBar.Wrappable = false;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// tbNew
			// 
			this.tbNew.ImageIndex = 0;
			this.tbNew.Tag = "10";
			// 
			// tbOpen
			// 
			this.tbOpen.ImageIndex = 1;
			this.tbOpen.Tag = "20";
			// 
			// tbSave
			// 
			this.tbSave.ImageIndex = 2;
			this.tbSave.Tag = "30";
			// 
			// tbSeparator1
			// 
			this.tbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAdd
			// 
			this.tbAdd.DropDownMenu = this.dropDownMenu;
			this.tbAdd.ImageIndex = 3;
			this.tbAdd.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbAdd.Tag = "40";
			// 
			// dropDownMenu
			// 
			this.dropDownMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miAddChild,
			this.miAddNext,
			this.miSeparator1,
			this.miAddValue});
			// 
			// miAddChild
			// 
			this.miAddChild.Index = 0;
			this.miAddChild.OwnerDraw = true;
			this.miAddChild.Text = "Дочерний узел...";
			this.miAddChild.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miAddChild.Click += new System.EventHandler(this.miEditAddChild_Click);
			this.miAddChild.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miAddNext
			// 
			this.miAddNext.Index = 1;
			this.miAddNext.OwnerDraw = true;
			this.miAddNext.Text = "Соседний узел...";
			this.miAddNext.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miAddNext.Click += new System.EventHandler(this.miEditAddNext_Click);
			this.miAddNext.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miSeparator1
			// 
			this.miSeparator1.Index = 2;
			this.miSeparator1.OwnerDraw = true;
			this.miSeparator1.Text = "-";
			this.miSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// miAddValue
			// 
			this.miAddValue.Index = 3;
			this.miAddValue.OwnerDraw = true;
			this.miAddValue.Text = "Значение...";
			this.miAddValue.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.miAddValue.Click += new System.EventHandler(this.miEditAddValue_Click);
			this.miAddValue.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// tbModify
			// 
			this.tbModify.ImageIndex = 6;
			this.tbModify.Tag = "50";
			// 
			// rbRemove
			// 
			this.rbRemove.ImageIndex = 7;
			this.rbRemove.Tag = "60";
			// 
			// tbSeparator2
			// 
			this.tbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbAbout
			// 
			this.tbAbout.ImageIndex = 8;
			this.tbAbout.Tag = "70";
			// 
			// ilToolIcons
			// 
			this.ilToolIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilToolIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilToolIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilToolIcons.ImageStream")));
			this.ilToolIcons.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// tvNodesView
			// 
			this.tvNodesView.ContextMenu = this.contextMenu;
			this.tvNodesView.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvNodesView.HideSelection = false;
			this.tvNodesView.ImageList = this.ilNodeIcons;
			this.tvNodesView.LabelEdit = true;
			this.tvNodesView.Location = new System.Drawing.Point(0, 0);
			this.tvNodesView.Name = "tvNodesView";
			this.tvNodesView.Size = new System.Drawing.Size(208, 341);
			this.tvNodesView.TabIndex = 1;
			this.tvNodesView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvNodesView_MouseDown);
			this.tvNodesView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvNodesView_AfterExpand);
			this.tvNodesView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvNodesView_AfterCollapse);
			this.tvNodesView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvNodesView_AfterSelect);
			this.tvNodesView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvNodesView_AfterLabelEdit);
			this.tvNodesView.Leave += new System.EventHandler(this.Control_EnterLeave);
			this.tvNodesView.Enter += new System.EventHandler(this.Control_EnterLeave);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.micAdd,
			this.micSeparator1,
			this.micModify,
			this.micDelete});
			// 
			// micAdd
			// 
			this.micAdd.Index = 0;
			this.micAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.micAddChild,
			this.micAddNext,
			this.micAddSeparator2,
			this.micAddValue});
			this.micAdd.OwnerDraw = true;
			this.micAdd.Text = "Добавить";
			this.micAdd.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micAdd.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micAddChild
			// 
			this.micAddChild.Index = 0;
			this.micAddChild.OwnerDraw = true;
			this.micAddChild.Text = "Дочерний узел...";
			this.micAddChild.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micAddChild.Click += new System.EventHandler(this.miEditAddChild_Click);
			this.micAddChild.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micAddNext
			// 
			this.micAddNext.Index = 1;
			this.micAddNext.OwnerDraw = true;
			this.micAddNext.Text = "Соседний узел...";
			this.micAddNext.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micAddNext.Click += new System.EventHandler(this.miEditAddNext_Click);
			this.micAddNext.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micAddSeparator2
			// 
			this.micAddSeparator2.Index = 2;
			this.micAddSeparator2.OwnerDraw = true;
			this.micAddSeparator2.Text = "-";
			this.micAddSeparator2.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micAddSeparator2.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micAddValue
			// 
			this.micAddValue.Index = 3;
			this.micAddValue.OwnerDraw = true;
			this.micAddValue.Text = "Значение...";
			this.micAddValue.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micAddValue.Click += new System.EventHandler(this.miEditAddValue_Click);
			this.micAddValue.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micSeparator1
			// 
			this.micSeparator1.Index = 1;
			this.micSeparator1.OwnerDraw = true;
			this.micSeparator1.Text = "-";
			this.micSeparator1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micSeparator1.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micModify
			// 
			this.micModify.Index = 2;
			this.micModify.OwnerDraw = true;
			this.micModify.Text = "Изменить...";
			this.micModify.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micModify.Click += new System.EventHandler(this.miEditModify_Click);
			this.micModify.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// micDelete
			// 
			this.micDelete.Index = 3;
			this.micDelete.OwnerDraw = true;
			this.micDelete.Text = "Удалить";
			this.micDelete.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.micDelete.Click += new System.EventHandler(this.miEditRemove_Click);
			this.micDelete.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnMeasureItem);
			// 
			// ilNodeIcons
			// 
			this.ilNodeIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilNodeIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilNodeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilNodeIcons.ImageStream")));
			this.ilNodeIcons.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// lvValuesView
			// 
			this.lvValuesView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.chName,
			this.chValue});
			this.lvValuesView.ContextMenu = this.contextMenu;
			this.lvValuesView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvValuesView.FullRowSelect = true;
			this.lvValuesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvValuesView.Location = new System.Drawing.Point(211, 0);
			this.lvValuesView.MultiSelect = false;
			this.lvValuesView.Name = "lvValuesView";
			this.lvValuesView.Size = new System.Drawing.Size(365, 341);
			this.lvValuesView.SmallImageList = this.ilNodeIcons;
			this.lvValuesView.TabIndex = 3;
			this.lvValuesView.View = System.Windows.Forms.View.Details;
			this.lvValuesView.Leave += new System.EventHandler(this.Control_EnterLeave);
			this.lvValuesView.Enter += new System.EventHandler(this.Control_EnterLeave);
			// 
			// chName
			// 
			this.chName.Text = "Параметр";
			this.chName.Width = 106;
			// 
			// chValue
			// 
			this.chValue.Text = "Значение";
			this.chValue.Width = 228;
			// 
			// sfSaveConfig
			// 
			this.sfSaveConfig.DefaultExt = "xml";
			this.sfSaveConfig.Filter = "XmlConfig files|*.xml|Все файлы|*.*";
			this.sfSaveConfig.Title = "Сохранить файл настроек";
			// 
			// ofLoadConfig
			// 
			this.ofLoadConfig.DefaultExt = "xml";
			this.ofLoadConfig.Filter = "XmlConfig files|*.xml|Все файлы|*.*";
			this.ofLoadConfig.Title = "Открыть файл настроек";
			// 
			// pEditor
			// 
			this.pEditor.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lvValuesView,
			this.splitter1,
			this.tvNodesView});
			this.pEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pEditor.Location = new System.Drawing.Point(0, 28);
			this.pEditor.Name = "pEditor";
			this.pEditor.Size = new System.Drawing.Size(576, 341);
			this.pEditor.TabIndex = 4;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(208, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 341);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			// 
			// FConfigEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 369);
			this.Controls.Add(this.pEditor);
			this.Controls.Add(this.toolBar);
			this.Menu = this.mainMenu;
			this.Name = "FConfigEditor";
			this.Text = "FConfigEditor";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FConfigEditor_Closing);
			this.pEditor.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region Internal methods.

		/// <summary>
		/// Устанавливает подпись формы.
		/// </summary>
		private void SetFormCaption()
		{
			// Example: FileName "a.xml" with unsaved edits gives "Редактор настроек - [a.xml*]".
			// When FileName is String.Empty the brackets stay empty and no asterisk appears, even
			// if the flag is set.
			this.Text = "Редактор настроек - [";
			if(String.Empty != m_registry.FileName)
			{
				this.Text += m_registry.FileName;
				if(m_modified)
				{
					this.Text += "*";
				}
			}
			this.Text += "]";
		}

		#endregion

		#region Update Actions.

		/// <summary>
		/// Создает и возвращает новый элемент <see cref="TreeNode"/> на основе переданного ему
		/// <see cref="ConfigNode"/>.
		/// </summary>
		/// <param name="node">Экземпляр <see cref="ConfigNode"/> для конвертирования в <see cref="TreeNode"/>.</param>
		/// <returns>Новый <see cref="TreeNode"/> с всей информацией, содержащейся в <see cref="ConfigNode"/>.</returns>
		private TreeNode CreateNodeView(
			ConfigNode node
		)
		{
			TreeNode view = null;

			// The Tag link is what every later cast of SelectedNode.Tag to ConfigNode relies on.
			view = new TreeNode(node.Name);
			view.Tag							= node;
			// Every new view starts with the leaf icon; callers switch it to a folder icon once
			// children exist, through UpdateNodeView or the parent-icon update in AddNode.
			view.SelectedImageIndex		=
			view.ImageIndex				= 2;
			
			return view;
		}

		/// <summary>
		/// Обновляет иконки указанного <see cref="TreeNode"/>.
		/// <note>Обновляется только графическое представление узла (иконки).</note>
		/// </summary>
		/// <param name="view">Представление <see cref="TreeNode"/> узла, который должен быть обновлен.</param>
		private void UpdateNodeView(
			TreeNode view
		)
		{
			//Узел без вложенных узлов, иконка - документ.
			if(0 == view.Nodes.Count)
			{
				// Icon indices in ilNodeIcons: 0 closed folder, 1 open folder, 2 leaf, and 3 is
				// used for values in the list.
				view.SelectedImageIndex	=
				view.ImageIndex			= 2;
				return;
			}

			//Узел с вложенными полями, иконка - открытая папка.
			if(view.IsExpanded)
			{
				view.SelectedImageIndex	=
				view.ImageIndex			= 1;
				return;
			}

			//Узел с вложенными полями, иконка - закрытая папка.
			view.SelectedImageIndex		=
			view.ImageIndex				= 0;
			
			return;
		}

		/// <summary>
		/// Создает и возвращает новый экземпляр <see cref="ListViewItem"/> с 
		/// данными из указанного <see cref="ConfigValue"/>.
		/// </summary>
		/// <param name="value">Элемент <see cref="ConfigValue"/>, значения которого должен быть конвертирован в <see cref="ListViewItem"/>.</param>
		/// <returns>Новый <see cref="ListViewItem"/> со всей информацией из элемента <see cref="ConfigValue"/>.</returns>
		private ListViewItem CreateValueView(
			ConfigValue value
		)
		{
			ListViewItem view = null;

			//Создаем новый элемент.
			string[] _items = {
				value.Name,
				value.GetString()
			};
			// The first column shows the value name and the second shows the value's GetString
			// text.
			view = new ListViewItem(_items);
			view.ImageIndex		= 3;
			view.Tag					= value;
			// Without this, the sub-item font here and the sub-item BackColor set in
			// SetItemsColors would be ignored and the whole row would use the item's style.
			view.UseItemStyleForSubItems = false;
			view.Font					= new Font(this.Font, FontStyle.Bold);

			//Устанавливаем моноширинный шрифт отображения значений.
			view.SubItems[1].Font = new Font(FontFamily.GenericMonospace, this.Font.Size);
			//Возвращаем новый элемент.
			return view;
		}

		/// <summary>
		/// Рекурсивно отображает узлы указанной коллекции.
		/// </summary>
		private void DisplayConfigRecursive(
			TreeNodeCollection		where,
			ConfigNodeCollection	what
		)
		{
			TreeNode treeNode = null;

			// Entries of value type are skipped here; DisplayValues shows them in the list
			// instead.
			foreach(ConfigNode node in what)
			{
				//Отображаем только узлы.
				if(ConfigNodeType.Node != node.NodeType)
				{
					continue;
				}
				//Создаем новый <see cref="TreeNode"/> на основе данного <see cref="ConfigNode"/>.
				treeNode = CreateNodeView(node);
				//Отображаем вложенные узлы.
				if(node.Nodes.Count > 0)
				{
					// Children are filled in before the node joins the tree, so each subtree is
					// complete when it is attached.
					DisplayConfigRecursive(treeNode.Nodes, node.Nodes);
				}
				//Добавляем группу в TreeView.
				where.Add(treeNode);
				// Called after Add, so the node already has its children; nothing is expanded yet,
				// so a node with children gets the closed-folder icon and a node without children
				// keeps the leaf icon.
				UpdateNodeView(treeNode);
			}

			return;
		}

		/// <summary>
		/// Полностью перерисовывает панель узлов и значений.
		/// </summary>
		private void DisplayConfig()
		{
			//Приостанавливаем перерисовку окна.
			tvNodesView.BeginUpdate();
			//Очищаем панель и отображаем узлы; значения прежнего выбора убираем.
			tvNodesView.Nodes.Clear();
			// The old values are cleared because the previous selection no longer exists after the
			// tree is rebuilt.
			lvValuesView.Items.Clear();
			DisplayConfigRecursive(tvNodesView.Nodes, m_registry.Nodes);
			//Возобновляем перерисовку окна.
			tvNodesView.EndUpdate();

			// This runs before callers reset m_modified, which is why FileNew and FileOpen call
			// SetFormCaption again afterwards.
			SetFormCaption();
		}

		/// <summary>
		/// Отображает список значений текущего выбранного узла.
		/// </summary>
		private void DisplayValues()
		{
			ICollection values = null;

			//Приостанавливаем перерисовку окна.
			lvValuesView.BeginUpdate();
			//Очищаем панель.
			lvValuesView.Items.Clear();
			//Получаем значения текущего выбранного узла.
			values = ((ConfigNode)tvNodesView.SelectedNode.Tag).Nodes.Values;
			foreach(ConfigNode node in values)
			{
				if(ConfigNodeType.Value == node.NodeType)
				{
					lvValuesView.Items.Add(CreateValueView(node as ConfigValue));
				}
			}
			// Row colours depend on position, so they are reapplied after the list is refilled.
			SetItemsColors();
			//Возобновляем перерисовку окна.
			lvValuesView.EndUpdate();
		}

		/// <summary>
		/// Устанавливает фоновый цвет элементам отображения содержимого узла попеременно.
		/// </summary>
		private void SetItemsColors()
		{
			//Переменная content содержит цвет содержимого ячеек.
			Color color = Color.FromArgb(220, 220, 220);
			Color white = Color.White;
			//Сохраняем серый цвет в переменную content.
			Color content = color;

			//Устанавливаем попеременно цвет ячеек.
			for(int i = 0; i < lvValuesView.Items.Count; i++)
			{
				// Rows alternate starting with white: the colour starts grey, so row 0 flips to
				// white, row 1 to grey, row 2 to white, and so on.
				color = color == white ? content : white;
				lvValuesView.Items[i].BackColor = color;
				// The value column is a separate sub-item whose colour is not inherited (see
				// UseItemStyleForSubItems), so it is set separately.
				lvValuesView.Items[i].SubItems[1].BackColor = color;
			}
		}

		#endregion

		#region Edit methods.

		/// <summary>
		/// Добавляет новый <see cref="ConfigNode"/> в указанный <see cref="TreeNodeCollection"/>. 
		/// Информация о добавлении или отмене получается у пользователя, в случае успешного добавления
		/// обновляется подпись формы, так как отмечается, что были внесены изменения.
		/// </summary>
		/// <param name="where"><see cref="TreeNodeCollection"/> в который необходимо добавить новый элемент.</param>
		/// <returns>True, если <see cref="ConfigNode"/> был создан, False в противном случае.</returns>
		private bool AddNode(
			ConfigNode								parent,
			TreeNodeCollection	where
		)
		{
			//Подготавливаем переменные для работы метода.
			ConfigNode	newNode		= null;
			TreeNode		treeNode	= null;
			bool				returnCode	= false;

			//Узнаем у пользователя хочет ли он добавить новый узел.
			if(DialogResult.OK == InputBox.Show(this.Text, "Введите название узла."))
			{
				//Создаем новый ConfigNode и TreeNode на его основе.
				newNode = new ConfigNode(InputBox.Value, parent);
				// The model node is created with its parent before any view exists; the new
				// TreeNode only mirrors it.
				treeNode = CreateNodeView(newNode);
				where.Add(treeNode);
				//Изменяем значок родительского узла.
				if(null != treeNode.Parent)
				{
					// The parent now has at least one child, so it gets a folder icon chosen by
					// its current expansion state.
					treeNode.Parent.SelectedImageIndex	= treeNode.Parent.IsExpanded ? 1 : 0;
					treeNode.Parent.ImageIndex = treeNode.Parent.SelectedImageIndex;
				}
				// EnsureVisible expands collapsed ancestors, which raises AfterExpand and switches
				// a closed-folder parent to the open icon.
				treeNode.EnsureVisible();
				m_modified = true;
				SetFormCaption();
				
				//Операция успешна.
				returnCode = true;
			}
			
			return returnCode;
		}

		/// <summary>
		/// Предлагает пользователю сохранить внесенные им изменения.
		/// </summary>
		/// <returns>True, если пользователь не отказался от сохранения изменений 
		/// и процедура вызвала  метод сохранения. False, если пользователь отказался 
		/// от сохранения изменений и метод сохранения не вызывался.</returns>
		private bool SaveChanges()
		{
			DialogResult request = DialogResult.No;
			bool returnCode = true;

			if(m_modified)
			{
				// Yes saves through FileSave, No keeps the true result so the caller goes on and
				// discards the edits, and Cancel returns false so the caller stops.
				request = MessageBox.Show(
					this,
					"Вы желаете сохранить изменения?",
					this.Text,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				switch(request)
				{
					case DialogResult.Cancel:
						returnCode = false;
						break;

					case DialogResult.Yes:
						// FileSave can still return false when it falls back to Save As and the
						// user cancels that dialog, which also stops the caller.
						returnCode = FileSave();
						break;
				}
			}

			return returnCode;
		}

		/// <summary>
		/// Подготавливает коллекцию используемых имен значений для установок.
		/// Используются имена всех значений первых десяти узлов
		/// того же уровня, что и выбранный узел.
		/// </summary>
		private void PreparePossiblyNames()
		{
			TreeNodeCollection parentNodes = null;
			ICollection values = null;
			
			//Получаем список узлов того же уровня.
			if(null == tvNodesView.SelectedNode.Parent)
			{
				parentNodes = tvNodesView.Nodes;
			}
			else
			{
				parentNodes = tvNodesView.SelectedNode.Parent.Nodes;
			}

			//Очищаем коллекцию имен значений и заполняем ее данными.
			m_possiblyValueNames.Clear();
			// Only the first ten tree nodes at the selected node's level are scanned, and the
			// selected node itself is among them. Example: siblings A with values host and port
			// and B with host and user give host, port, user, with duplicates dropped.
			for(int i = 0; i < parentNodes.Count && i < 10; i++)
			{
				values = ((ConfigNode)parentNodes[i].Tag).Nodes.Values;
				foreach(ConfigNode node in values)
				{
					if(ConfigNodeType.Value == node.NodeType &&
						!m_possiblyValueNames.Contains(node.Name))
					{
						m_possiblyValueNames.Add(node.Name);
					}
				}
			}
		}

		#endregion

		#region Top menu Actions.

		/// <summary>
		/// Создает новые настройки.
		/// </summary>
		private void FileNew()
		{
			if(SaveChanges())
			{
				m_registry = new XmlRegistry();
				DisplayConfig();
				m_modified = false;
				// DisplayConfig already set the caption while the old flag was still set, so the
				// caption is refreshed once the flag is cleared.
				SetFormCaption();
			}
		}

		/// <summary>
		/// Отображает диалог открытия файла настроек.
		/// </summary>
		private void FileOpen()
		{
			// The && evaluates left to right, so the save prompt appears only after a file has
			// been picked, and Cancel at that prompt leaves the current configuration loaded.
			if(DialogResult.OK == ofLoadConfig.ShowDialog(this) && SaveChanges())
			{
				m_registry = new XmlRegistry(ofLoadConfig.FileName);
				DisplayConfig();
				m_modified = false;
				SetFormCaption();
			}

			return;
		}

		/// <summary>
		/// Сохраняет файл настроек.
		/// </summary>
		private bool FileSave()
		{
			bool returnCode = false;

			if(m_modified)
			{
				// With no file name yet, the save goes through the Save As dialog, and its result
				// becomes this method's result.
				if(null == m_registry.FileName)
				{
					returnCode = FileSaveAs();
				}
				else
				{
					m_registry.Save();
					returnCode = true;
					m_modified = false;
					SetFormCaption();
				}
			}
			else
			{
				// Nothing to write counts as success, so SaveChanges and FileExit can go on.
				returnCode = true;
			}

			return returnCode;
		}

		/// <summary>
		/// Отображает диалог сохранения файла настроек.
		/// </summary>
		private bool FileSaveAs()
		{
			bool returnCode = false;

			//Отображаем диалог.
			if(DialogResult.OK == sfSaveConfig.ShowDialog(this))
			{
				//Сохраняем настройки.
				m_registry.Save(sfSaveConfig.FileName);
				returnCode = true;
				//Убираем звездочку и отмечаем сохраненным.
				m_modified = false;
				SetFormCaption();
			}

			//Возвращаем флаг результата операции.
			return returnCode;
		}

		/// <summary>
		/// Завершает работу приложения и закрывает диалоговое окно.
		/// </summary>
		private bool FileExit()
		{
			bool returnCode = false;

			// A false result (Cancel, or a save that did not finish) keeps the application
			// running.
			returnCode = SaveChanges();
			if(returnCode)
			{
				// Ответ "Нет" отбрасывает изменения: Application.Exit закрывает окно, и оно не
				// спрашивает второй раз.
				m_modified = false;
				Application.Exit();
			}

			return returnCode;
		}

		/// <summary>
		/// Добавляет дочерний узел к активному в данный момент узлу.
		/// </summary>
		private bool EditAddChild()
		{
			ConfigNode parent = null;
			TreeNodeCollection where = null;

			//Преверяем активен ли узел в данный момент.
			if(null == tvNodesView.SelectedNode)
			{
				//Узел не активен, добавляем новый в корневую папку.
				parent = m_registry;
				where = tvNodesView.Nodes;
			}
			else
			{
				//Узел активен, добавляем дочерний узел.
				parent = tvNodesView.SelectedNode.Tag as ConfigNode;
				where = tvNodesView.SelectedNode.Nodes;
			}
			//Добавляем узел и возвращаем результат.
			return AddNode(parent, where);
		}

		/// <summary>
		/// Добавляет соседний узел для данного в данный момент узла.
		/// </summary>
		private bool EditAddNext()
		{
			ConfigNode parent = null;
			TreeNodeCollection where = null;

			//Проверяем активен ли узел в данный момент.
			if(null == tvNodesView.SelectedNode)
			{
				//Узел не активен, добавляем новый в корневую папку.
				parent = m_registry;
				where = tvNodesView.Nodes;
			}
			else
			{
				//Узел активен, добавляем соседний узел.
				parent = ((ConfigNode)tvNodesView.SelectedNode.Tag).Parent;
				where = (null == tvNodesView.SelectedNode.Parent) ? tvNodesView.Nodes : tvNodesView.SelectedNode.Parent.Nodes;
			}
			//Добавляем узел и возвращаем результат.
			return AddNode(parent, where);
		}

		/// <summary>
		/// Добавляет значение к текущему выбранному узлу.
		/// </summary>
		private bool EditAddValue()
		{
			ConfigNode parent = null;
			ConfigValue configValue = null;
			bool returnCode = false;

			// Values need an owning node, so with nothing selected the method does nothing and
			// returns false.
			if(null != tvNodesView.SelectedNode)
			{
				//Подготавливаем список возможных имен настроек.
				PreparePossiblyNames();
				//Получаем значение от пользователя.
				if(DialogResult.OK == ValueBox.Show(this.Text, String.Empty, m_possiblyValueNames, String.Empty))
				{
					//Получаем родительский узел.
					parent = (ConfigNode)tvNodesView.SelectedNode.Tag;
					// Only the new item is appended to the list; the list is not rebuilt.
					configValue = new ConfigValue(ValueBox.ValueName, parent, ValueBox.Value);
					//Отображаем новое значение в списке активного узла.
					lvValuesView.Items.Add(CreateValueView(configValue));
					SetItemsColors();
					m_modified = true;
					SetFormCaption();
					returnCode = true;
				}
			}
			return returnCode;
		}

		/// <summary>
		/// Изменяет активный в данный момент узел или значение.
		/// </summary>
		private void EditModify()
		{
			ConfigValue configValue = null;
			//Проверяем, активен ли сейчас узел или значения.
			if(m_lastActive == tvNodesView)
			{
				//Активен узел. Переключаем его в режим редактирования.
				if(null == tvNodesView.SelectedNode)
				{
					return;
				}
				// Starts in-place label editing; the rename itself is applied in
				// tvNodesView_AfterLabelEdit once the edit ends.
				tvNodesView.SelectedNode.BeginEdit();																		
			}
			else
			{
				//Активны значения.
				if(1 != lvValuesView.SelectedItems.Count)
				{
					return;
				}
				PreparePossiblyNames();
				configValue = (ConfigValue)(lvValuesView.SelectedItems[0].Tag);
				if(DialogResult.OK == ValueBox.Show(this.Text, configValue.Name, m_possiblyValueNames, configValue.GetString()))
				{
					// The model is updated first, and the list row is then refreshed from the
					// model so it shows GetString's formatting of the new value.
					configValue.Value	= ValueBox.Value;
					configValue.Name	= ValueBox.ValueName;
					lvValuesView.SelectedItems[0].SubItems[1].Text	= configValue.GetString();
					lvValuesView.SelectedItems[0].Text							= configValue.Name;
					m_modified = true;
					SetFormCaption();
				}
			}
		}

		/// <summary>
		/// Удаляет значение или узел из списка.
		/// </summary>
		private void EditDelete()
		{
			ConfigNode configNode = null;
			TreeNodeCollection where = null;

			//Проверяем, активен ли сейчас узел или значения.
			if(m_lastActive == tvNodesView)
			{
				//Активен узел.
				if(null == tvNodesView.SelectedNode)
				{
					return;
				}
				configNode = tvNodesView.SelectedNode.Tag as ConfigNode;
				if(null == tvNodesView.SelectedNode.Parent)
				{
					where = tvNodesView.Nodes;
				}
				else
				{
					where = tvNodesView.SelectedNode.Parent.Nodes;
					// A count of 1 means the node being removed is the parent's last child, so the
					// parent reverts to the leaf icon.
					if(where.Count == 1)
					{
						tvNodesView.SelectedNode.Parent.ImageIndex = 2;
						tvNodesView.SelectedNode.Parent.SelectedImageIndex = 2;
					}
				}
				tvNodesView.SelectedNode.Remove();
			}
			else
			{
				//Активны значения.
				if(1 != lvValuesView.SelectedItems.Count)
				{
					return;
				}
				// Both branches leave the entry to remove in configNode, and the model removal
				// below is done once for either case.
				configNode = lvValuesView.SelectedItems[0].Tag as ConfigNode;
				lvValuesView.Items.Remove(lvValuesView.SelectedItems[0]);
				SetItemsColors();
			}
			//Удаляем элемент из коллекции и отображаем изменения.
			configNode.Parent.Nodes.Remove(configNode.Name);
			m_modified = true;
			SetFormCaption();
		}

		/// <summary>
		/// Зарезервировано для руководства пользователя.
		/// </summary>
		private void HelpManual()
		{
		}

		/// <summary>
		/// Открывает страницу системы учета ошибок для
		/// отправки ошибок и предложений о улучшении работы данного комплекса.
		/// </summary>
		private void HelpReport()
		{
			// Process.Start hands the fixed address to the system to open.
			Process.Start("http://bugtracker.example/mantis/");
		}

		/// <summary>
		/// Предоставляет информацию о данном модуле.
		/// </summary>
		private void HelpAbout()
		{
			// The using block disposes the modal About form after it closes.
			using(FXmlConfigAbout about = new FXmlConfigAbout())
			{
				about.ShowDialog(this);
			}
		}

		#endregion

		#region Events handling

		private void miFileNew_Click(object sender, System.EventArgs e)
		{
			FileNew();
		}

		private void miFileOpen_Click(object sender, System.EventArgs e)
		{
			FileOpen();
		}

		private void miFileSave_Click(object sender, System.EventArgs e)
		{
			FileSave();
		}

		private void miFileSaveAs_Click(object sender, System.EventArgs e)
		{
			FileSaveAs();
		}

		private void miFileExit_Click(object sender, System.EventArgs e)
		{
			FileExit();
		}

		private void miEditAddChild_Click(object sender, System.EventArgs e)
		{
			// Three menu items share this handler, but only the toolbar drop-down item records the
			// action and changes the Add button icon, so a plain Add click repeats what was last
			// chosen there.
			if(EditAddChild() && sender == miAddChild)
			{
				m_lastEditAction = EditActions.EditAddChild;
				tbAdd.ImageIndex = 3;
			}
		}

		private void miEditAddNext_Click(object sender, System.EventArgs e)
		{
			// Same rule as for add child: only miAddNext from the drop-down updates the repeated
			// action and the icon index 4.
			if(EditAddNext() && sender == miAddNext)
			{
				m_lastEditAction = EditActions.EditAddNext;
				tbAdd.ImageIndex = 4;
			}
		}

		private void miEditAddValue_Click(object sender, System.EventArgs e)
		{
			// Same rule: only miAddValue from the drop-down sets the repeated action to add value
			// with icon index 5.
			if(EditAddValue() && sender == miAddValue)
			{
				m_lastEditAction = EditActions.EditAddValue;
				tbAdd.ImageIndex = 5;
			}
		}

		private void miEditModify_Click(object sender, System.EventArgs e)
		{
			EditModify();
		}

		private void miEditRemove_Click(object sender, System.EventArgs e)
		{
			EditDelete();
		}

		private void miHelpManual_Click(object sender, System.EventArgs e)
		{
			HelpManual();
		}

		private void miHelpReport_Click(object sender, System.EventArgs e)
		{
			HelpReport();
		}

		private void miHelpAbout_Click(object sender, System.EventArgs e)
		{
			HelpAbout();
		}

		/// <summary>
		/// Buttons are identified by their Tag strings "10" to "70", not by reference. Separators
		/// have no Tag and return early, so int.Parse only ever sees the tags set in the designer.
		/// </summary>
		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			int buttonTag = 0;

			if(e.Button.Tag != null)
			{
				buttonTag = int.Parse(e.Button.Tag as String);
			}
			else
			{
				return;
			}

			//Обрабатываем нажатие кнопок согласно тегам, определенным для каждой кнопки в конструкторе.
			switch(buttonTag)
			{
				//Новый.
				case 10:
					FileNew();
					break;

				//Открыть.
				case 20:
					FileOpen();
					break;

				//Сохранить.
				case 30:
					FileSave();
					break;

				//Добавить.
				case 40:
					// A click on the main part of the Add button repeats m_lastEditAction, which
					// starts as add child.
					switch(m_lastEditAction)
					{
						//Дочерний узел.
						case EditActions.EditAddChild:
							EditAddChild();
							break;

						//Соседний узел.
						case EditActions.EditAddNext:
							EditAddNext();
							break;

						//Значение.
						case EditActions.EditAddValue:
							EditAddValue();
							break;
					}
					break;

				//Изменить.
				case 50:
					EditModify();
					break;

				//Удалить.
				case 60:
					EditDelete();
					break;

				//О Программе.
				case 70:
					HelpAbout();
					break;
			}
		}

		private void OnMeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuItem menuItem = null;

			menuItem = (MenuItem)sender;
			// Items whose text is "-" are treated as separators in both measuring and drawing.
			if(menuItem.Text != "-")
			{
				//Устанавливаем высоту ячейки и вычисляем ее ширину.
				e.ItemHeight = 22;
				// The 22 pixels reserve the icon stripe. Example: text measuring 60 pixels wide
				// gives an item 82 wide and 22 high.
				e.ItemWidth = 22 + (int)e.Graphics.MeasureString(menuItem.Text, this.Font).Width;
			}
			else
			{
				e.ItemHeight = 5;
				e.ItemWidth = 10;
			}
		}

		private void OnDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			Brush brush = null;
			MenuItem menuItem = null;
			int textIndent = 23;

			menuItem = (MenuItem)sender;
			// A new brush is created on every draw in the item's current foreground colour and is
			// disposed when the item is drawn.
			brush = new SolidBrush(e.ForeColor);
			//Рисуем фон элемента и полосу для иконки.
			e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.Bounds);
			// A 22x22 light-grey stripe on the left holds the icon; the selection fill drawn next
			// covers it as well.
			e.Graphics.FillRectangle(Brushes.LightGray, e.Bounds.X, e.Bounds.Y, 22, 22);
			//Флаг состояния элемента - Выделен.
			if((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(Brushes.DarkCyan, e.Bounds);
			}
			//Рисуем иконку для данного элемента.
			if(m_menuIcons.Contains(menuItem))
			{
				// The 16x16 icon is placed 3 pixels in from the left and from the item top,
				// centred in the 22-pixel stripe.
				e.Graphics.DrawImage(m_menuIcons[menuItem] as Image, 3, e.Bounds.Y + 3);
			}

			//Если элемент меню - разделитель, то рисуем только линию.
			if("-" == menuItem.Text)
			{
				e.Graphics.DrawLine(Pens.LightGray, 22, e.Bounds.Y + 2, e.Bounds.Width, e.Bounds.Y + 2);
				brush.Dispose();
				return;
			}
			// Задаем текст.
			e.Graphics.DrawString(menuItem.Text, e.Font, brush, textIndent, (float)e.Bounds.Y + 4);
			brush.Dispose();
		}

		private void Control_EnterLeave(object sender, System.EventArgs e)
		{
			// Both Enter and Leave of both views point here, so the field holds whichever view
			// last gained or lost focus; clicking a menu or the toolbar leaves it unchanged.
			m_lastActive = sender as Control;
		}

		private void tvNodesView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Every change of selection, including the right-click selection in MouseDown,
			// refreshes the value list.
			DisplayValues();
		}

		private void tvNodesView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			ConfigNode node = null;

			//Если имя узла не задано, отменяем внесенные сделанные в режиме редктирования изменения.
			if(null == e.Label)
			{
				// The label is null when the text was not changed, and CancelEdit restores the old
				// text without touching the model.
				e.CancelEdit = true;
				return;
			}

			node = e.Node.Tag as ConfigNode;
			node.Name = e.Label;
			m_modified = true;
			SetFormCaption();
		}

		private void tvNodesView_AfterExpand(object sender, TreeViewEventArgs e)
		{
			//Иконка закрытой папки имеет индекс равный нулю.
			if(0 == e.Node.ImageIndex)
			{
				e.Node.SelectedImageIndex	=
				e.Node.ImageIndex			= 1;
			}
		}

		private void tvNodesView_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			//Иконка открытой папки имеет индекс равный 1.
			if(1 == e.Node.ImageIndex)
			{
				e.Node.SelectedImageIndex	=
				e.Node.ImageIndex			= 0;
			}
		}

		/// <summary>
		/// Cancel at the save prompt, or a save that does not finish, sets e.Cancel and keeps the
		/// window open.
		/// </summary>
		private void FConfigEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Окно закрывается (и из Application.Exit): только предлагаем сохранить изменения.
			// Вызов FileExit отсюда снова звал Application.Exit - под Mono бесконечная рекурсия.
			e.Cancel = !SaveChanges();
		}

		#endregion

		/// <summary>
		/// Right-click selects the node under the cursor before the context menu opens, so Add,
		/// Modify and Delete act on that node; right-clicking empty space keeps the current
		/// selection.
		/// </summary>
		private void tvNodesView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TreeNode node = null;

			//Если пользователь нажал правую кнопку мыши, то выделяем узел под ней.
			if(e.Button == MouseButtons.Right)
			{
				node = tvNodesView.GetNodeAt(e.X, e.Y);
				if(null != node)
				{
					tvNodesView.SelectedNode = node;
				}
			}
			return;
		}
	}
	#endregion
}
