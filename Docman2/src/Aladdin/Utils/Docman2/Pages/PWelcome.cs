using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Aladdin.Services;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Wizard page that lists the configured import tasks and stores the chosen task's config path
	/// in the shared wizard data.
	/// </summary>
	public class PWelcome : System.Windows.Forms.UserControl, Wizard.IPageLogic
	{
		private System.Windows.Forms.ListBox lbTasks;
		private System.Collections.Hashtable m_wizardData = null;
		private string[] m_taskId = null;
		private string[] m_taskName = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PWelcome(System.Collections.Hashtable wizardData)
		{
			ConfigNode tasksNode = AppConfig.GetNode(@"DOCMAN\TASKS");
			int i = 0;
			InitializeComponent();
			m_wizardData = wizardData;
			//create the task name array
			m_taskName = new string[tasksNode.Nodes.Count];
			m_taskId = new string[tasksNode.Nodes.Count];

			foreach(ConfigNode _node in tasksNode.Nodes)
			{
				// The node path, not the display name, is kept as the task identifier handed to
				// later pages.
				m_taskId[i] = _node.Path;
				m_taskName[i] = _node.GetString("DisplayName");
				i++;
			}
			//Load tasks
			lbTasks.DataSource = m_taskName;
		}

		/// <summary>
		/// Clean up any resources being used.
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

		private void lbTasks_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnUpdated();
		}

		private void OnUpdated()
		{
			if(Updated == null)
			{
				return;
			}
			try
			{
				Updated(this, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				// A failure in a subscriber is rethrown wrapped, so the selection change surfaces
				// it instead of passing silently.
				throw new ApplicationException("Событие обновления страницы не обработано.", ex);
			}
		}

		#region IPageLogic Members
		public bool Back
		{
			get { return false; }
		}

		public bool Cancel
		{
			get { return true; }
		}

		public bool Done
		{
			get { return false; }
		}

		public bool Resizeable
		{
			get { return false; }
		}

		public Control View
		{
			get { return this; }
		}

		public string Header
		{
			get { return "Выбор задачи по импорту настроек баз Аладдин SQL"; }
		}

		public string Description
		{
			get { return "Из представленного списка выберите нужную задачу и нажмите кнопку \"Далее\" для продолжения."; }
		}

		public void OnShow()
		{
			// Preselects the first task so Next is enabled on first show; with no configured tasks
			// there is no index 0 to select, and the list stays without a selection.
			if(this.lbTasks.SelectedIndex == -1 && this.lbTasks.Items.Count > 0)
			{
				this.lbTasks.SelectedIndex = 0;
			}
		}

		public bool Next
		{
			get { return lbTasks.SelectedIndex > -1; }
		}

		/// <summary>
		/// The Updatehandler is fired each time the user selects an option in the lbTasks listbox.
		/// </summary>
		public event EventHandler Updated;
		/// <summary>
		/// Executed when this page is hidden
		/// </summary>
		/// <param name="commit">TRUE - the next page is being shown, FALSE - the previous page is being shown</param>
		public void OnHide(bool commit)
		{
			if (commit)
			{
				//Start the selected task
				m_wizardData["CURRENT_TASK_ID"] = m_taskId[lbTasks.SelectedIndex];
			}
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbTasks = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// lbTasks
			// 
			this.lbTasks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbTasks.Items.AddRange(new object[] {
														 "Импорт / экспорт типов документов"});
			this.lbTasks.Location = new System.Drawing.Point(96, 56);
			this.lbTasks.Name = "lbTasks";
			this.lbTasks.Size = new System.Drawing.Size(304, 160);
			this.lbTasks.TabIndex = 0;
			this.lbTasks.SelectedIndexChanged += new System.EventHandler(this.lbTasks_SelectedIndexChanged);
			// 
			// PWelcome
			// 
			this.Controls.Add(this.lbTasks);
			this.Name = "PWelcome";
			this.Size = new System.Drawing.Size(496, 264);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
