/*
 * Presents a data source's records as a lazily loaded checkbox tree in which the user marks
 * records for export, and hands the marked DataNode objects to the next wizard step. The shared
 * wizard data hash supplies the DataProvider and the task id and receives the selection. OnShow
 * builds the top level, BeforeExpand loads a node's children on first expansion, and AfterCheck
 * keeps a running count of checked nodes that drives Next and spreads marks down the tree.
 * Selections can be saved as sorted path lists and reapplied, which is also how Refresh keeps
 * marks across reopening the provider.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Aladdin.Services;
using Aladdin.Wizard;
using Docman2.Data;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Summary description for pDataView.
	/// </summary>
	internal class PDataView : UserControl, IPageLogic
	{
		/// <summary>
		/// Win32 tree-view message that assigns an image list; the constructor sends it with wParam
		/// 2, the state image list, so the checkbox glyphs come from ilCheckBoxes.
		/// </summary>
		private const int		TVM_SETIMAGELIST = 0x1109;
		/// <summary>
		/// Text of the placeholder child put under records that have children; when it is a node's
		/// only child, the real children have not been loaded yet.
		/// </summary>
		private const string	FAKE		= "loading...";
		private const string	FOLDER		= "__FOLDER";
		/// <summary>
		/// Appended to a saved path for a node whose children were never loaded, meaning the mark
		/// covered its whole subtree.
		/// </summary>
		private const string	WILD		= "*";
		private const string	APP_NAME	= "Менеджер документов";

		private System.Windows.Forms.TreeView tvDataTree;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList ilCheckBoxes;
		private System.Windows.Forms.ImageList ilNodeIcons;
		private System.Windows.Forms.ContextMenu cmContext;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem miLoadSelection;
		private System.Windows.Forms.MenuItem miSaveSelection;
		private System.Windows.Forms.MenuItem miDeselect;
		private System.Windows.Forms.MenuItem miInvertSelection;
		private System.Windows.Forms.MenuItem miRefresh;
		private System.Windows.Forms.OpenFileDialog ofLoadChecked;
		private System.Windows.Forms.SaveFileDialog sfSaveChecked;
		
		/// <summary>
		/// Shared with the other wizard pages; this page reads DATA_SOURCE and CURRENT_TASK_ID and
		/// writes DATA_SOURCE and SELECTED_RECORDS.
		/// </summary>
		private Hashtable		m_wizardData;
		private DataProvider	m_provider;
		/// <summary>
		/// Number of checked tree nodes of every kind, including group folders and placeholders.
		/// Only AfterCheck changes it, so code that removes nodes without that event must correct
		/// it by hand. Next is enabled while it is above zero.
		/// </summary>
		private int				m_selectedCount	= 0;
		private ConfigNode		m_config		= null;
		private ConfigNode		m_viewConfig	= null;
		private Hashtable		m_icons;
		/// <summary>
		/// While true, AfterCheck still counts but neither passes marks to children nor raises
		/// Updated, so replaying a saved list marks only the listed nodes.
		/// </summary>
		private bool			m_restoringSelection = false;
		private EventHandler	m_updated;

		[DllImport( "User32.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage( IntPtr hWnd, int uMsg, int wParam, IntPtr lParam);

		public PDataView( Hashtable wizardData)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// требуемые параметры свойств
			SendMessage( tvDataTree.Handle, TVM_SETIMAGELIST, 2, ilCheckBoxes.Handle);

			// сохранение ссылки на хэш данных
			m_wizardData = wizardData;

			// создание хэша иконок
			m_icons = new Hashtable();

			// создание конфигурационных разделов
			m_config = AppConfig.GetNode( "DOCMAN");
			m_viewConfig = AppConfig.GetNode( "DOCMAN\\PRESENTATION");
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

		private int GetNodeImageIndex( string docType)
		{
			// Returns 0 for any type, so every record and group folder shows the first icon of
			// ilNodeIcons.
			return 0;
		}

		private TreeNode CreateNode( DataNode record)
		{
			// создаем узел
			TreeNode node = new TreeNode();
			int		 index = 0;

			node.Text = record.DisplayName;
			// The record kept in Tag is what CollectSelection hands on and what GetNodePath reads
			// the Code from.
			node.Tag = record;

			// если у записи есть дочерние, то добавляем фиктивный дочерний узел
			if ( m_provider.HasChildren( record))
			{
				// The placeholder makes the node expandable; BeforeExpand swaps it for the real
				// children on first expansion.
				node.Nodes.Add( FAKE);
			}

			// определяем и назначаем иконки
			index = GetNodeImageIndex( record.Type);
			node.SelectedImageIndex = node.ImageIndex = index;

			return node;
		}

		/// <summary>
		/// Replaces the children of node, or the top level when node is null, with the provider's
		/// child records. Records of the task's root type are added directly; the rest go under
		/// folder nodes whose Tag holds the type code. A new folder starts whenever TypeName
		/// differs from the current folder's, so grouping depends on records of one type arriving
		/// together: types A, A, B give folder A with two nodes and folder B with one.
		/// </summary>
		private void LoadChildren( TreeNode node)
		{
			DataNode[]		records	= null;
			TreeNode		group		= null;
			TreeNode		child	= null;

			DataNode		parent	= ( node == null ) ? null : (DataNode)node.Tag;
			TreeNodeCollection nodes = ( node == null ) ? tvDataTree.Nodes : node.Nodes;

			AladdinException error = null;

			try
			{
				FindForm().Cursor = Cursors.WaitCursor;
				tvDataTree.BeginUpdate();

				// отмеченный фиктивный узел уходит из дерева без AfterCheck - снимаем его со счётчика
				if ( node != null)
				{
					// Done only for a non-null node; for the top level, callers reset
					// m_selectedCount to zero themselves before calling.
					foreach( TreeNode old in nodes)
					{
						if ( old.Checked) m_selectedCount--;
					}
				}
				nodes.Clear();

				// получаем дочерние записи
				records = m_provider.GetChildren( parent);
				// With no records the node is left empty; finally still ends the update and
				// restores the cursor.
				if ( records.Length == 0) return;
				
				//	создаем узлы и устанавливаем им значки в соответствии с их типом
				group = new TreeNode( records[ 0].TypeName);
				group.SelectedImageIndex = group.ImageIndex = GetNodeImageIndex( FOLDER);
				group.Tag = records[ 0].Type;
				for( int i = 0; i < records.Length; i++)
				{
					child = CreateNode( records[ i]);
					// RootTypeCode is read from the configuration node named by the wizard's
					// CURRENT_TASK_ID, once per record.
					if ( records[ i].Type != AppConfig.GetNode( (string)m_wizardData[ "CURRENT_TASK_ID"]).GetString( "RootTypeCode"))
					{
						//	создаем группировочный узел с именем типа записей
						if ( group.Text != records[ i].TypeName)
						{
							if ( group.Nodes.Count > 0) nodes.Add( group);
							group = new TreeNode( records[ i].TypeName);
							group.SelectedImageIndex = group.ImageIndex = GetNodeImageIndex( FOLDER);
							group.Tag = records[ i].Type;
						}

						group.Nodes.Add( child);
					}
					else
						nodes.Add( child);
				}
				// After the last folder is added, the new children take the parent's check state,
				// so expanding a checked node marks everything loaded under it.
				if ( group.Nodes.Count > 0) nodes.Add( group);

				// устанавливаем флаги
				if ( node != null) CheckChildren( node, node.Checked);
			}
			catch( Exception e)
			{
				// Any failure is rethrown as an AladdinException carrying the parent node, which
				// BeforeExpand shows to the user.
				error = new AladdinException( "Дочерние документы в дерево не отображены.", e);
				error.AddParameter( "Родительский узел", node);
				throw error;
			}
			finally
			{
				tvDataTree.EndUpdate();
				FindForm().Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets each direct child to state, touching only those whose state differs; each change
		/// raises AfterCheck, which counts it and, outside a restore, passes it further down.
		/// </summary>
		private void CheckChildren( TreeNode node, bool state)
		{
			for( int i = 0; i < node.Nodes.Count; i++)
			{
				if ( node.Nodes[ i].Checked != state) node.Nodes[ i].Checked = state;
			}
		}

		private void tvDataTree_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			bool			 fault = true;

			try
			{
				// если первый дочерний узел загружается, то ищем дочерних
                if ( e.Node.Nodes.Count == 1 && e.Node.Nodes[ 0].Text == FAKE)
				{
					LoadChildren( e.Node);
				}
				fault = false;
			}
			catch( AladdinException error)
			{
				error.ShowDialog();
			}
			catch( Exception error)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + error.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// If loading failed after the old children were cleared, expansion is cancelled
				// and a placeholder is put back, so the node stays expandable and a later
				// expansion tries again.
				if ( fault && e.Node.Nodes.Count == 0)
				{
					e.Cancel = true;
					e.Node.Nodes.Add( FAKE);
				}
			}
		}

		private void tvDataTree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Counting comes before the restore check so m_selectedCount stays right during
			// LoadSelection too.
			if ( e.Node.Checked) m_selectedCount++;
			else m_selectedCount--;

			if ( m_restoringSelection) return;

			// A node with children passes its new state down, each change re-entering this
			// handler, while checking a leaf returns focus to the tree.
			if ( e.Node.Nodes.Count > 0)
			{
				CheckChildren( e.Node, e.Node.Checked);
			}
			else
			{		
				// возвращаем фокус внутрь дерева
				tvDataTree.Focus();
			}

			// обновляем представление страницы
			OnUpdated();
		}

		/// <summary>
		/// Walks the whole tree depth-first and adds the DataNode of each checked record node;
		/// folders, tagged with a string, and placeholders, with no Tag, are not added but their
		/// children are still searched.
		/// </summary>
		private void CollectSelection( TreeNodeCollection nodes, ArrayList selected)
		{
			for( int i = 0; i < nodes.Count; i++)
			{
				if ( nodes[ i].Checked && nodes[ i].Tag != null && nodes[ i].Tag is DataNode)
				{
					// An unexpanded record's children were never shown, so the writer is told to
					// include them itself; a loaded record gets None because its checked children
					// are listed on their own.
					if ( nodes[ i].Nodes.Count == 1 && nodes[ i].Nodes[ 0].Text == FAKE)
					{
						((DataNode)nodes[ i].Tag).Processing = WriterBehavior.WriteChildren;
					}
					else
					{
						((DataNode)nodes[ i].Tag).Processing = WriterBehavior.None;
					}
					selected.Add( nodes[ i].Tag);
				}

				// если есть дочерние, то ищем и среди них
				if ( nodes[ i].Nodes.Count > 0) CollectSelection( nodes[ i].Nodes, selected);
			}
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PDataView));
            this.tvDataTree = new System.Windows.Forms.TreeView();
            this.cmContext = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miDeselect = new System.Windows.Forms.MenuItem();
            this.miInvertSelection = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miLoadSelection = new System.Windows.Forms.MenuItem();
            this.miSaveSelection = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miRefresh = new System.Windows.Forms.MenuItem();
            this.ilNodeIcons = new System.Windows.Forms.ImageList(this.components);
            this.ilCheckBoxes = new System.Windows.Forms.ImageList(this.components);
            this.ofLoadChecked = new System.Windows.Forms.OpenFileDialog();
            this.sfSaveChecked = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // tvDataTree
            // 
            this.tvDataTree.CheckBoxes = true;
            this.tvDataTree.ContextMenu = this.cmContext;
            this.tvDataTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDataTree.ImageList = this.ilNodeIcons;
            this.tvDataTree.Location = new System.Drawing.Point(8, 8);
            this.tvDataTree.Name = "tvDataTree";
            this.tvDataTree.Size = new System.Drawing.Size(456, 232);
            this.tvDataTree.TabIndex = 0;
            this.tvDataTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvDataTree_AfterCheck);
            this.tvDataTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDataTree_BeforeExpand);
            // 
            // cmContext
            // 
            this.cmContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.miDeselect,
            this.miInvertSelection,
            this.menuItem2,
            this.miLoadSelection,
            this.miSaveSelection,
            this.menuItem5,
            this.miRefresh});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Выделить уровень";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // miDeselect
            // 
            this.miDeselect.Index = 1;
            this.miDeselect.Text = "Снять выделение";
            this.miDeselect.Click += new System.EventHandler(this.miDeselect_Click);
            // 
            // miInvertSelection
            // 
            this.miInvertSelection.Index = 2;
            this.miInvertSelection.Text = "Инвертировать выделение";
            this.miInvertSelection.Click += new System.EventHandler(this.miInvertSelection_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // miLoadSelection
            // 
            this.miLoadSelection.Index = 4;
            this.miLoadSelection.Text = "Загрузить выборку...";
            this.miLoadSelection.Click += new System.EventHandler(this.miLoadSelection_Click);
            // 
            // miSaveSelection
            // 
            this.miSaveSelection.Index = 5;
            this.miSaveSelection.Text = "Сохранить выборку...";
            this.miSaveSelection.Click += new System.EventHandler(this.miSaveSelection_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 6;
            this.menuItem5.Text = "-";
            // 
            // miRefresh
            // 
            this.miRefresh.Index = 7;
            this.miRefresh.Text = "Обновить...";
            this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
            // 
            // ilNodeIcons
            // 
            this.ilNodeIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.ilNodeIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.ilNodeIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilNodeIcons.ImageStream")));
            this.ilNodeIcons.TransparentColor = System.Drawing.Color.Fuchsia;
            // 
            // ilCheckBoxes
            // 
            this.ilCheckBoxes.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.ilCheckBoxes.ImageSize = new System.Drawing.Size(16, 16);
            this.ilCheckBoxes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilCheckBoxes.ImageStream")));
            this.ilCheckBoxes.TransparentColor = System.Drawing.Color.White;
            // 
            // ofLoadChecked
            // 
            this.ofLoadChecked.DefaultExt = "*.lst";
            this.ofLoadChecked.Filter = "Файлы списка|*.lst|Все файлы|*.*";
            this.ofLoadChecked.Title = "Загрузить список";
            // 
            // sfSaveChecked
            // 
            this.sfSaveChecked.DefaultExt = "*.lst";
            this.sfSaveChecked.Filter = "Файлы списка|*.lst|Все файлы|*.*";
            this.sfSaveChecked.Title = "Сохранить список";
            // 
            // PDataView
            // 
            this.Controls.Add(this.tvDataTree);
            this.DockPadding.All = 8;
            this.Name = "PDataView";
            this.Size = new System.Drawing.Size(472, 248);
            this.ResumeLayout(false);

		}

		private void OnUpdated()
		{
			if (m_updated == null) return;

			// уведомляем об обновлении страницы
			try
			{
				m_updated( this, EventArgs.Empty);
			}
			catch( Exception e)
			{
				// A failing handler is wrapped in an ApplicationException and rethrown to the code
				// that changed the page.
				throw new ApplicationException( "Событие обновления страницы не обработано.", e);
			}
		}

		#region  Члены IPageContent

		public bool  Cancel
		{
			get{ return true;}
		}

		public string  Description
		{
			get{ return "Отметьте в дереве галочками объекты для выгрузки из источника.";}
		}

		public bool  Done
		{
			get{ return false;}
		}

		/// <summary>
		/// Opens and loads only when the wizard supplies a provider whose Id differs from the one
		/// shown; a repeat visit with the same Id keeps the tree and its marks.
		/// </summary>
		public void  OnShow()
		{
			// инициализируем соответствующие компоненты
			DataProvider provider = null;

			try
			{
				// получаем источник данных из хэша данных мастера
				provider = (DataProvider)m_wizardData[ "DATA_SOURCE"];

				// если новый источник
				if ( m_provider == null || m_provider.Id != provider.Id)
				{
					// закрываем предыдущий источник, если открыт
					if ( m_provider != null && m_provider.Opened) m_provider.Close();

					// открываем новый, если требуется
					if ( !provider.Opened) provider.Open();

					// сохраняем ссылку
					m_provider = provider;

					// дерево строится заново, отметки прежнего уходят без AfterCheck
					m_selectedCount = 0;

					// загружаем дочерние записи верхнего уровня
					LoadChildren( null);
				}
				else
				{
					// Puts the provider already in use back into the wizard data, so later steps
					// work with the instance the tree's DataNode objects came from.
					m_wizardData[ "DATA_SOURCE"] = m_provider;
				}
			}
			catch( AladdinException e)
			{
				e.ShowDialog();
			}
			catch( Exception e)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + e.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region  Члены IPage

		public Control  View
		{
			get{ return this;}
		}

		#endregion

		#region  Члены IPageLogic

		public bool  Resizeable
		{
			get{ return false;}
		}

		public event EventHandler  Updated
		{
			add
			{
				lock( this)
				{
					m_updated += value;
				}
			}
			remove
			{
				lock( this)
				{
					m_updated -= value;
				}
			}
		}

		/// <summary>
		/// Only a committed leave stores the selection; a cancelled leave keeps whatever list was
		/// stored earlier. The capacity comes from m_selectedCount, which also counts folders, so
		/// it is only a size hint.
		/// </summary>
		public void  OnHide( bool commit)
		{
			ArrayList selected = null;

			if ( commit)
			{
				// создаем список выделенных записей
				selected = new ArrayList( m_selectedCount);

				// заполняем его выделенными записями
				CollectSelection( tvDataTree.Nodes, selected);

				// сохраняем его
				m_wizardData[ "SELECTED_RECORDS"] = selected;
			}
		}

		#endregion

		#region  Члены IPageHeader

		public string  Header
		{
			get{ return "Выбор данных для импорта";}
		}

		#endregion

		#region  Члены IPageNavigation

		public bool  Back
		{
			get{ return true;}
		}

		public bool  Next
		{
			get{ return (m_selectedCount > 0);}
		}

		#endregion

		/// <summary>
		/// Applies a rule to every sibling of node, from the first one onward: checked nodes take
		/// iftrue, unchecked ones take iffalse. The menu uses (true, true) to check all, (false,
		/// false) to clear and (false, true) to invert. Each change spreads to children through
		/// AfterCheck. With no selected node, reading node.Parent throws and the generic error box
		/// is shown.
		/// </summary>
		private void SetLevelChecked( TreeNode node, bool iftrue, bool iffalse)
		{
			// начинаем с крайнего левого в данном уровне
			node = ( node.Parent == null ) ? tvDataTree.Nodes[ 0] : node.Parent.Nodes[ 0];

			// перебираем все узлы вправо до последнего
			for( ; node != null; node = node.NextNode)
			{
				if ( node.Checked)
				{
					if ( !iftrue) node.Checked = iftrue;
				}
				else
				{
					if ( iffalse) node.Checked = iffalse;
				}
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetLevelChecked( tvDataTree.SelectedNode, true, true);
			}
			catch( AladdinException error)
			{
				error.ShowDialog();
			}
			catch( Exception error)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + error.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void miDeselect_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetLevelChecked( tvDataTree.SelectedNode, false, false);
			}
			catch( AladdinException error)
			{
				error.ShowDialog();
			}
			catch( Exception error)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + error.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void miInvertSelection_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetLevelChecked( tvDataTree.SelectedNode, false, true);
			}
			catch( AladdinException error)
			{
				error.ShowDialog();
			}
			catch( Exception error)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + error.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private bool IsNodeLoaded( TreeNode node)
		{
			// A node counts as loaded when it is expanded, has zero or several children, or its
			// single child has a Tag; only the placeholder has a null Tag.
			return ( node.IsExpanded || ( node.Nodes.Count != 1 || node.Nodes[ 0].Tag != null) );
		}

		/// <summary>
		/// Builds a backslash path of codes from the top level down: a record adds its Code, a
		/// folder its type code, and an unloaded node adds WILD after its own code. Example: top
		/// record code 10, folder tag T and unloaded record 42 collect items 42 and T and 10 after
		/// the WILD, and the reversed join gives "\10\T\42\*".
		/// </summary>
		private string GetNodePath( TreeNode node)
		{
			StringBuilder path = new StringBuilder();
			ArrayList	  items = new ArrayList();

			// ищем до вершины дерева
			while( node != null)
			{
				// если дочерние узлы не загружены, фиксируем это
				if ( !IsNodeLoaded( node)) items.Add( WILD);

				// определяем код записи
				if ( node.Tag.GetType() == typeof( string))
				{
					items.Add( (string)node.Tag);
				}
				else
				{
					items.Add( ((DataNode)node.Tag).Code);
				}

				// переходим к родительскому узлу
				node = node.Parent;
			}

			// cобираем все в строку
			for( int i = items.Count - 1; i > -1; i--)
			{
				path.Append( '\\');
				path.Append( items[ i]);
			}

			return path.ToString();
		}

		/// <summary>
		/// Writes one line per checked node and descends only into loaded nodes, since marks under
		/// an unloaded node are implied by its trailing WILD.
		/// </summary>
		private void SaveSelection( StreamWriter fout, TreeNodeCollection nodes)
		{
			// просматриваем родительские узлы
			foreach( TreeNode node in nodes)
			{
				// если узел выделен, записываем его путь
				if ( node.Checked) fout.WriteLine( GetNodePath( node));
				
				// если дочерние узлы загружены, то так же сохраняем их
				if ( IsNodeLoaded( node)) SaveSelection( fout, node.Nodes);
			}
		}

		private void miSaveSelection_Click(object sender, System.EventArgs e)
		{
			StreamWriter fout = null;

			try
			{
				if ( DialogResult.OK == sfSaveChecked.ShowDialog())
				{
					// The file is overwritten and written as UTF-8.
					using( fout = new StreamWriter( sfSaveChecked.FileName, false, Encoding.UTF8))
					{
						SaveSelection( fout, tvDataTree.Nodes);
					}
				}
			}
			catch( AladdinException error)
			{
				error.ShowDialog();
			}
			catch( Exception error)
			{
				MessageBox.Show( "Произошла необработанная ошибка:" + Environment.NewLine + error.ToString(),
					APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Looks up each node's path in the sorted list with BinarySearch, then expands and
		/// recurses where the list holds deeper paths. Marks are only added, never removed, so a
		/// loaded list adds to what is already checked.
		/// </summary>
		private void RestoreSelection( TreeNodeCollection nodes, string[] selected)
		{
			string	   path = string.Empty;
			int		   i = 0;

			// цикл по дереву записей данного уровня
			for( int j = 0; j < nodes.Count; j++)
			{
				// определяем код записи
				path = GetNodePath( nodes[ j]);
				
				// определяем наличие записи в списке выделенных
				i = Array.BinarySearch( selected, path);

				// определяем пометку записи в дереве
				if ( i > -1) // запись в списке выделенных
				{
					// For a wildcard hit the restore flag is lifted around the change, so the mark
					// spreads to the node's children, placeholder included; if the node is already
					// checked, the children are marked directly.
					if ( path.EndsWith( "\\" + WILD)) // запись - группирующий узел
					{
						// выделяем всех потомков
						m_restoringSelection = false;
						if ( nodes[ j].Checked) CheckChildren( nodes[ j], true);
						else nodes[ j].Checked = true;
						m_restoringSelection = true;
					}
					else // обычная запись
					{
						// просто выделяем запись
						if ( !nodes[ j].Checked) nodes[ j].Checked = true;
					}
				}
				else // запись не в списке выделенных
				{
					// A miss returns the complement of the insertion point, so selected[~i - 1] is
					// the next smaller entry. If it equals the path without its "\*", the node was
					// saved loaded but is unloaded now, and it is checked. Afterwards, if the
					// entry at the hit or insertion index starts with the node's path and is not
					// its own wildcard entry, the node is expanded, loading its children via
					// BeforeExpand, and its children are restored.
					if ( ( ~i > 0 ) && ( selected[ ~i - 1] + "\\" + WILD == path) &&
						 ( !nodes[ j].Checked) )
					{
						// помечаем запись, как выделенную
						nodes[ j].Checked = true;
					}
				}

				// определяем позицию записи в списке выделенных
				i = ( i < 0 ) ? ~i : i;

				// нормируем путь записи
				path = ( path.EndsWith( "\\" + WILD) ) ? path.Substring( 0, path.Length - 2) : path;

				// если среди выбранных есть потомки записи, пробуем найти их среди дочерних
				if ( ( i < selected.Length ) && 
					 ( selected[ i] != path + "\\" + WILD ) && // чтобы не дергать, если не нужно ( уже целиком выбран)
					 ( selected[ i].StartsWith( path) ) )
				{
					// разворачиваем группирующий узел, если необходимо
					if ( !nodes[ j].IsExpanded) nodes[ j].Expand();

					// рекурсивно восстанавливаем выбор дочерних записей
					RestoreSelection( nodes[ j].Nodes, selected);
				}
			}
		}

		/// <summary>
		/// Reads one path per line, turning line ends into "\n"; the array is sorted because
		/// RestoreSelection relies on BinarySearch.
		/// </summary>
		private void LoadSelection( StreamReader fin)
		{
			string[] selected = null;

			m_restoringSelection = true;

			// читаем список выбранных записей
			string list = fin.ReadToEnd().Replace( Environment.NewLine, "\n");
			selected = list.Split( new char[]{'\n'});
			Array.Sort( selected);

			// восстанавливаем выделение в дереве
			m_restoringSelection = true;
			tvDataTree.BeginUpdate();
			RestoreSelection( tvDataTree.Nodes, selected);
			tvDataTree.EndUpdate();
			m_restoringSelection = false;
		}

		/// <summary>
		/// Updated is raised once after the restore, since AfterCheck does not raise it while the
		/// restore flag is set.
		/// </summary>
		private void miLoadSelection_Click(object sender, System.EventArgs e)
		{
			if ( DialogResult.OK == ofLoadChecked.ShowDialog())
			{
				using( StreamReader fin = new StreamReader( ofLoadChecked.FileName))
				{
					LoadSelection( fin);
					OnUpdated();
				}
			}
		}

		/// <summary>
		/// Saves the marks to a temporary file, reopens the provider, rebuilds the top level and
		/// replays the saved paths, expanding nodes as needed. The counter is zeroed because
		/// LoadChildren(null) clears the top level without correcting it.
		/// </summary>
		private void miRefresh_Click(object sender, System.EventArgs e)
		{
			// запоминаем выделеное
			using( StreamWriter fout = File.CreateText( Const.FILE_TEMP_LIST))
			{
				SaveSelection( fout, tvDataTree.Nodes);
			}
			
			// переоткрывем источник данных
			m_provider.Close();
			m_provider.Open();
			m_selectedCount = 0;

			// обновляем дерево
			LoadChildren( null);

			// догружаем выделенные записи
			using( StreamReader fin = File.OpenText( Const.FILE_TEMP_LIST))
			{
				LoadSelection( fin);
			}
			OnUpdated();
		}
	}
}
