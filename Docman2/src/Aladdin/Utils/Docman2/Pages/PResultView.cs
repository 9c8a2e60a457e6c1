/*
 * Final wizard page reporting that the data transfer has finished. It offers buttons that open the
 * types list and the non-critical message log in Notepad, and a restart checkbox whose state goes
 * back through the shared wizard data hash when the page is left. Back, Next and Cancel are off
 * and Done is on, so the wizard can only finish from here.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Aladdin.Wizard;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Summary description for pResultView.
	/// </summary>
	internal class PResultView : UserControl, IPageLogic
	{
		private System.Windows.Forms.Label lCompleted;
		private System.Windows.Forms.Label lCompilation;
		private System.Windows.Forms.CheckBox cbRestart;
		private System.Windows.Forms.Button bCompilerLog;
		private System.Windows.Forms.Button bTypesList;

		private Hashtable			m_wizardData;
		private EventHandler		m_updated;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PResultView( Hashtable wizardData)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Kept for OnShow, which checks for COMPILATION_ON, and for OnHide, which writes the
			// restart request.
			m_wizardData = wizardData;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.cbRestart = new System.Windows.Forms.CheckBox();
			this.lCompleted = new System.Windows.Forms.Label();
			this.lCompilation = new System.Windows.Forms.Label();
			this.bCompilerLog = new System.Windows.Forms.Button();
			this.bTypesList = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cbRestart
			// 
			this.cbRestart.Location = new System.Drawing.Point(16, 208);
			this.cbRestart.Name = "cbRestart";
			this.cbRestart.Size = new System.Drawing.Size(168, 24);
			this.cbRestart.TabIndex = 1;
			this.cbRestart.Text = "Запустить мастер ещё раз";
			// 
			// lCompleted
			// 
			this.lCompleted.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lCompleted.Location = new System.Drawing.Point(80, 72);
			this.lCompleted.Name = "lCompleted";
			this.lCompleted.Size = new System.Drawing.Size(256, 24);
			this.lCompleted.TabIndex = 3;
			this.lCompleted.Text = "Перенос данных завешён без ошибок.";
			this.lCompleted.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lCompilation
			// 
			this.lCompilation.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lCompilation.ForeColor = System.Drawing.Color.Red;
			this.lCompilation.Location = new System.Drawing.Point(80, 96);
			this.lCompilation.Name = "lCompilation";
			this.lCompilation.Size = new System.Drawing.Size(256, 24);
			this.lCompilation.TabIndex = 3;
			this.lCompilation.Text = "Журнал сообщений содержит записи.";
			this.lCompilation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// bCompilerLog
			// 
			this.bCompilerLog.Location = new System.Drawing.Point(272, 176);
			this.bCompilerLog.Name = "bCompilerLog";
			this.bCompilerLog.Size = new System.Drawing.Size(192, 24);
			this.bCompilerLog.TabIndex = 4;
			this.bCompilerLog.Text = "Посмотреть журнал сообщений...";
			this.bCompilerLog.Click += new System.EventHandler(this.bCompilerLog_Click);
			// 
			// bTypesList
			// 
			this.bTypesList.Location = new System.Drawing.Point(272, 208);
			this.bTypesList.Name = "bTypesList";
			this.bTypesList.Size = new System.Drawing.Size(192, 24);
			this.bTypesList.TabIndex = 5;
			this.bTypesList.Text = "Записанные типы документов...";
			this.bTypesList.Click += new System.EventHandler(this.bTypesList_Click);
			// 
			// PResultView
			// 
			this.Controls.Add(this.bTypesList);
			this.Controls.Add(this.bCompilerLog);
			this.Controls.Add(this.lCompleted);
			this.Controls.Add(this.cbRestart);
			this.Controls.Add(this.lCompilation);
			this.Name = "PResultView";
			this.Size = new System.Drawing.Size(472, 248);
			this.ResumeLayout(false);

		}
		#endregion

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
				throw new ApplicationException( "Событие обновления страницы не обработано.", e);
			}
		}

		#region  Члены IPageContent

		public bool  Cancel
		{
			get{ return false;}
		}

		public string  Description
		{
			get { return "(не задано)";}
		}

		public bool  Done
		{
			get{ return true;}
		}

		public void  OnShow()
		{
			// The log button and the red notice appear only when the wizard data has
			// COMPILATION_ON and the non-critical log file exists; otherwise both stay hidden.
			if ( m_wizardData.Contains( "COMPILATION_ON"))
			{
				bCompilerLog.Visible = lCompilation.Visible = File.Exists( Const.FILE_NONCRITICAL_LOG);
			}
			else
			{
				bCompilerLog.Visible = lCompilation.Visible = false;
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

		public void  OnHide( bool commit)
		{
			// The key is stored with a null value, and it is added whenever the box is checked,
			// whatever commit is.
			if ( cbRestart.Checked) m_wizardData.Add( "RESTART_AFTER_FINISHED", null);
		}

		private void bTypesList_Click(object sender, System.EventArgs e)
		{
			// Notepad gets the file path as its command-line argument.
			Process.Start( new ProcessStartInfo( "notepad.exe", Const.FILE_TYPES_LIST));
		}

		private void bCompilerLog_Click(object sender, System.EventArgs e)
		{
			Process.Start( new ProcessStartInfo( "notepad.exe", Const.FILE_NONCRITICAL_LOG));
		}


		#endregion

		#region  Члены IPageHeader

		public string  Header
		{
			get{ return "Перенос данных завершён.";}
		}

		#endregion

		#region  Члены IPageNavigation

		public bool  Back
		{
			get{ return false;}
		}

		public bool  Next
		{
			get{ return false;}
		}

		#endregion

		#region  Члены IPageLogic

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

		#endregion
	}
}
