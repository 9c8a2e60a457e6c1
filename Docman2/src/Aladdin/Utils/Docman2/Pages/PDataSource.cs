/*
 * A wizard page where the user picks either an XML package file or a configured database
 * connection. The role is fixed at construction: a data source for export or a data target for
 * import. OnShow sets which option checkboxes are shown and fills the connection list once from
 * the APPLICATION\CONNECTIONS config node. The radio, browse and combo-box handlers update the
 * selection and raise Updated so the wizard re-reads Next. OnHide turns that selection into an
 * XmlDataProvider or DbDataProvider and stores it in the shared wizard Hashtable under the option
 * string, or stores null there when not committed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using Aladdin.Wizard;
using Aladdin.Services;
using Docman2.Data;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Страница визарда - выбор источника данных (пакет или сервер)
	/// </summary>
	internal class PDataSource : UserControl, IPageLogic
    {        
		private RadioButton rbSourceIsPackage;
		private RadioButton rbSourceIsDbConnection;
		private TextBox txbSource;
		private Button btnChange;
		private OpenFileDialog ofSource;
		private CheckBox cbCompile;
		private CheckBox cbSaveTypes;
        private CheckBox cbSaveDW;
		private ComboBox cbConnections;
		private SaveFileDialog sfTarget;
		private Hashtable m_wizardData;
		private string m_header;
		private string m_description;
		/// <summary>
		/// Set only by cbConnections_SelectedIndexChanged; the database branch of OnHide reads its
		/// Name, so a connection must have been selected first.
		/// </summary>
		private ConfigNode m_connection;
		/// <summary>
		/// Passed to XmlDataProvider; it is reassigned only when the chosen target file already
		/// exists.
		/// </summary>
		private bool m_override = false;
		/// <summary>
		/// Either "DATA_SOURCE" or "DATA_TARGET"; it is also the wizard data key under which OnHide
		/// stores the provider.
		/// </summary>
		private string m_option;
		/// <summary>
		/// Runs parallel to cbConnections.Items, so combo index i maps to the config node name at
		/// index i here.
		/// </summary>
		private StringCollection m_connNames;
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// InitializeComponent must run before the radio texts are overwritten below; any other
		/// option value throws ArgumentException.
		/// </summary>
		public PDataSource(Hashtable wizardData, string option)
        {
			this.InitializeComponent();
			m_option = option;
			m_wizardData = wizardData;
			m_connNames = new StringCollection();

			if (m_option == "DATA_SOURCE")
			{
				m_header = "Выбор источника даных";
				m_description = "Выберите источник данных - установите тип и выберите конкретный источник нажатием кнопки 'Изменить'";
				this.rbSourceIsDbConnection.Text = "Экспорт данных из БД";
				this.rbSourceIsPackage.Text = "Экспорт данных из файла";
			}
			else if (m_option == "DATA_TARGET")
			{
				m_header = "Выбор приёмника даных";
				m_description = "Выберите приёмник данных - установите тип и выберите конкретный приёмник нажатием кнопки 'Изменить'";
				this.rbSourceIsDbConnection.Text = "Импорт данных в БД";
				this.rbSourceIsPackage.Text = "Импорт данных в файл";
			}
			else throw new ArgumentException("Неизвестная опция выбора", "option");
        }
        protected override void Dispose(bool disposing)
		{
			if (disposing) { if (this.components != null) { this.components.Dispose(); } }
			base.Dispose(disposing);
		}

		private void SelectSourceXml()
        {
			if (DialogResult.OK == ofSource.ShowDialog()) this.txbSource.Text = ofSource.FileName;
        }
		/// <summary>
		/// sfTarget has OverwritePrompt turned off, so this Yes/No box decides instead: Yes
		/// overwrites the file and No appends to it.
		/// </summary>
		private void SelectTargetXml()
        {
			if (DialogResult.OK == sfTarget.ShowDialog())
			{
				if (System.IO.File.Exists(sfTarget.FileName))
				{
					m_override = (DialogResult.Yes == MessageBox.Show("Файл уже существует, перезаписать его (нет = дополнить)?", "Менеджер документов", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
				}
				this.txbSource.Text = sfTarget.FileName;
			}
        }

		private void btnChange_Click(object sender, EventArgs e)
		{
			switch (m_option)
			{
				case "DATA_SOURCE": SelectSourceXml(); break;
				case "DATA_TARGET": SelectTargetXml(); break;
			}
			// txbSource may have changed, so the wizard is told to re-evaluate Next.
			this.OnUpdated();
		}


		#region Designer
		private void InitializeComponent()
        {
            this.ofSource = new System.Windows.Forms.OpenFileDialog();
            this.rbSourceIsPackage = new System.Windows.Forms.RadioButton();
            this.rbSourceIsDbConnection = new System.Windows.Forms.RadioButton();
            this.txbSource = new System.Windows.Forms.TextBox();
            this.btnChange = new System.Windows.Forms.Button();
            this.sfTarget = new System.Windows.Forms.SaveFileDialog();
            this.cbCompile = new System.Windows.Forms.CheckBox();
            this.cbSaveTypes = new System.Windows.Forms.CheckBox();
            this.cbSaveDW = new System.Windows.Forms.CheckBox();
            this.cbConnections = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // ofSource
            // 
            this.ofSource.Filter = "Пакет обновлений|*.xml";
            this.ofSource.Title = "Укажите файл";
            // 
            // rbSourceIsPackage
            // 
            this.rbSourceIsPackage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rbSourceIsPackage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbSourceIsPackage.Location = new System.Drawing.Point(224, 96);
            this.rbSourceIsPackage.Name = "rbSourceIsPackage";
            this.rbSourceIsPackage.Size = new System.Drawing.Size(152, 24);
            this.rbSourceIsPackage.TabIndex = 0;
            this.rbSourceIsPackage.Text = "Файл";
            // 
            // rbSourceIsDbConnection
            // 
            this.rbSourceIsDbConnection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rbSourceIsDbConnection.Checked = true;
            this.rbSourceIsDbConnection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbSourceIsDbConnection.Location = new System.Drawing.Point(72, 96);
            this.rbSourceIsDbConnection.Name = "rbSourceIsDbConnection";
            this.rbSourceIsDbConnection.Size = new System.Drawing.Size(144, 24);
            this.rbSourceIsDbConnection.TabIndex = 1;
            this.rbSourceIsDbConnection.TabStop = true;
            this.rbSourceIsDbConnection.Text = "База данных";
            this.rbSourceIsDbConnection.CheckedChanged += new System.EventHandler(this.rbSourceIsDbConnection_CheckedChanged);
            // 
            // txbSource
            // 
            this.txbSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txbSource.Location = new System.Drawing.Point(72, 128);
            this.txbSource.Name = "txbSource";
            this.txbSource.ReadOnly = true;
            this.txbSource.Size = new System.Drawing.Size(296, 20);
            this.txbSource.TabIndex = 2;
            this.txbSource.Text = "";
            // 
            // btnChange
            // 
            this.btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnChange.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnChange.Location = new System.Drawing.Point(368, 128);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(24, 20);
            this.btnChange.TabIndex = 3;
            this.btnChange.Text = "...";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // sfTarget
            // 
            this.sfTarget.CheckPathExists = false;
            this.sfTarget.DefaultExt = "xml";
            this.sfTarget.Filter = "Пакет обновлений|*.xml";
            this.sfTarget.OverwritePrompt = false;
            this.sfTarget.Title = "Укажите файл";
            // 
            // cbCompile
            // 
            this.cbCompile.Location = new System.Drawing.Point(72, 160);
            this.cbCompile.Name = "cbCompile";
            this.cbCompile.Size = new System.Drawing.Size(152, 24);
            this.cbCompile.TabIndex = 4;
            this.cbCompile.Text = "Компилировать методы";
            // 
            // cbSaveTypes
            // 
            this.cbSaveTypes.Location = new System.Drawing.Point(72, 184);
            this.cbSaveTypes.Name = "cbSaveTypes";
            this.cbSaveTypes.Size = new System.Drawing.Size(168, 24);
            this.cbSaveTypes.TabIndex = 4;
            this.cbSaveTypes.Text = "Заливать типы документов";
            this.cbSaveTypes.Visible = false;
            // 
            // cbSaveDW
            // 
            this.cbSaveDW.Location = new System.Drawing.Point(72, 208);
            this.cbSaveDW.Name = "cbSaveDW";
            this.cbSaveDW.Size = new System.Drawing.Size(168, 24);
            this.cbSaveDW.TabIndex = 4;
            this.cbSaveDW.Text = "Сохранять datawindow";
            this.cbSaveDW.Visible = false;
            // 
            // cbConnections
            // 
            this.cbConnections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnections.Location = new System.Drawing.Point(72, 128);
            this.cbConnections.Name = "cbConnections";
            this.cbConnections.Size = new System.Drawing.Size(320, 21);
            this.cbConnections.TabIndex = 5;
            this.cbConnections.SelectedIndexChanged += new System.EventHandler(this.cbConnections_SelectedIndexChanged);
            // 
            // PDataSource
            // 
            this.Controls.Add(this.cbConnections);
            this.Controls.Add(this.cbCompile);
            this.Controls.Add(this.rbSourceIsPackage);
            this.Controls.Add(this.txbSource);
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.rbSourceIsDbConnection);
            this.Controls.Add(this.cbSaveTypes);
            this.Controls.Add(this.cbSaveDW);
            this.Name = "PDataSource";
            this.Size = new System.Drawing.Size(472, 248);
            this.ResumeLayout(false);

        }
		#endregion

		#region IPage Members
        public bool Cancel { get { return true; } }
		public string Description { get { return m_description; } }
		public bool Done { get { return false; } }

		public void OnShow()
		{
			ConfigNode connections = null;
			int pos = 0;
			
			// The three option checkboxes are shown only in target mode and enabled only while the
			// database radio is checked.
			bool enabled = (m_option == "DATA_TARGET");
			bool dbEnabled = rbSourceIsDbConnection.Checked;
			
			//отображать соответствующие параметры
			this.cbSaveTypes.Visible = enabled;
			this.cbCompile.Visible = enabled;
            this.cbSaveDW.Visible = enabled;

			//отображать список соединений
			this.cbConnections.Visible = dbEnabled;
			//в режиме экспорта в базу - активировать панели выбора параметров
			this.cbSaveTypes.Enabled = dbEnabled;
			this.cbCompile.Enabled = dbEnabled;
            this.cbSaveDW.Enabled = dbEnabled;

			//заполнить список соединений
            if (this.cbConnections.Items.Count < 1)
            {
                connections = AppConfig.GetNode("APPLICATION\\CONNECTIONS");
                //заполнить список соединений
                this.cbConnections.Items.Clear();
                this.m_connNames.Clear();
                foreach (ConfigNode node in connections.Nodes)
                {
                    // Only string-type child nodes count as connections; each adds its display
                    // name and node name at the same index.
                    if (node.NodeType == ConfigNodeType.String)
                    {
                        this.cbConnections.Items.Add(node.GetString("DisplayName"));
                        this.m_connNames.Add(node.Name);
                    }
                }
                //выбрать соединение по умолчанию
                if (connections.Nodes.ContainsValue("default"))
                {
                    // If "default" names an unknown node, IndexOf gives -1 and the first item is
                    // selected. Setting SelectedIndex raises SelectedIndexChanged, which fills
                    // m_connection.
                    pos = this.m_connNames.IndexOf(connections.GetString("default"));
                    this.cbConnections.SelectedIndex = (pos < 0 ? 0 : pos);
                }
            }
		}
        public Control View { get { return this; } }
		public bool Resizeable { get { return false; } }
		public event EventHandler Updated;
		
        public void OnHide(bool commit)
        {
            DataProvider provider = null;
            ConfigNode parameters = null;
            string rootTypeCode = string.Empty;
			
            if (commit)
            {
                if (this.rbSourceIsPackage.Checked)
                {
                    provider = new XmlDataProvider(this.txbSource.Text, m_override);
                }
                else
                {
                    // DONT_SAVE_TYPES is a presence-only flag with a null value. It is added only
                    // when the checkbox is shown, enabled and unchecked, and removed otherwise so
                    // that no stale flag remains.
                    if (this.cbSaveTypes.Visible && this.cbSaveTypes.Enabled && (this.cbSaveTypes.Checked == false))
                    {
                        if (!this.m_wizardData.Contains("DONT_SAVE_TYPES"))
                            this.m_wizardData.Add("DONT_SAVE_TYPES", null);
                    }
                    else
                    {
                        if (this.m_wizardData.Contains("DONT_SAVE_TYPES"))
                            this.m_wizardData.Remove("DONT_SAVE_TYPES");
                    }
                    // CURRENT_TASK_ID must already be in the wizard data, because its value is
                    // used as a config path to read RootTypeCode.
                    parameters = AppConfig.GetNode(this.m_wizardData["CURRENT_TASK_ID"].ToString());
                    rootTypeCode = parameters.GetString("RootTypeCode");

                    provider = new DbDataProvider(this.m_connection.Name, rootTypeCode);
                    ((DbDataProvider)provider).Compile = this.cbCompile.Visible && this.cbCompile.Enabled && this.cbCompile.Checked;
                    ((DbDataProvider)provider).ImportDatawindow = this.cbSaveDW.Visible && this.cbSaveDW.Enabled && this.cbSaveDW.Checked;
                    // по признаку компиляции страница результатов показывает журнал сообщений
                    if (((DbDataProvider)provider).Compile)
                        this.m_wizardData["COMPILATION_ON"] = null;
                    else
                        this.m_wizardData.Remove("COMPILATION_ON");
                }
            }

			// When commit is false, provider is still null, so the key is set to null rather than
			// removed.
			m_wizardData[m_option] = provider;

        }
        #endregion
		
		#region Event handlers
		private void rbSourceIsDbConnection_CheckedChanged(object sender, EventArgs e)
		{
			if (this.rbSourceIsDbConnection.Checked)
			{
				// Database mode turns off the file browser, because the combo box covers the same
				// spot as the text box.
				this.cbSaveTypes.Enabled = this.cbCompile.Enabled = this.cbSaveDW.Enabled = true;
				this.btnChange.Enabled = false;
				this.cbConnections.Visible = true;
			}
			else
			{
				this.cbSaveTypes.Enabled = this.cbCompile.Enabled = this.cbSaveDW.Enabled = false;
				this.btnChange.Enabled = true;
				this.cbConnections.Visible = false;
			}
			// Next зависит от вида источника: мастер перепроверяет его
			this.OnUpdated();
		}
		private void cbConnections_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Maps the combo index through m_connNames to the config node of that name.
			this.m_connection = AppConfig.GetNode("APPLICATION\\CONNECTIONS").Nodes[this.m_connNames[this.cbConnections.SelectedIndex]];
			this.OnUpdated();
		}
		#endregion

		#region Events
		private void OnUpdated()
		{
			// Exceptions thrown by subscribers are wrapped in ApplicationException and passed on
			// to the caller.
			if (Updated == null) return;
			try
			{
				Updated(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Событие обновления страницы не обработано.", ex);
			}
		}
		#endregion
		#region Props
		public string Header { get { return this.m_header; }	}
        public bool Back { get { return true; } }
        /// <summary>
        /// Database mode needs a selected connection and file mode needs a non-empty path; for
        /// example, a freshly shown file-mode page returns false until a file is chosen.
        /// </summary>
        public bool Next
        {
            get
            {
                if (this.rbSourceIsDbConnection.Checked)
                    return this.cbConnections.SelectedIndex > -1;
                else
                    return this.txbSource.Text.Length > 0;
            }
        }	
        #endregion
    }
}
