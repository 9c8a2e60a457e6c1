/*
 * Shows a chain of AladdinException objects in one shared modal window and writes the same chain
 * as text to an error log file. ShowDialog fills the list innermost cause first, builds the log
 * text with BuildErrorLog, writes it, then resets the view state and opens the window.
 * DisplayError renders the entry at m_errorIndex, and the Reason and Consequence buttons move that
 * index one step at a time. ShowParameters switches the window between a short and a tall height,
 * following m_infoVisible.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Aladdin.Services
{
	public class FErrorDialog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label lbInfo;
        private System.Windows.Forms.ContextMenu cmParameter;
        private System.Windows.Forms.MenuItem miCopy;
        private System.Windows.Forms.ListView lvParameters;
        private System.Windows.Forms.Button btnShowInfo;
        private System.Windows.Forms.Button btnClose;

		/// <summary>
		/// Static so ShowDialog can set the window title before and after filling the shared
		/// instance.
		/// </summary>
		private static string g_appName;

		/// <summary>
		/// One shared dialog for the whole process, created once in the static initializer and
		/// reused by every ShowDialog call.
		/// </summary>
		private static readonly FErrorDialog g_errDialog = new FErrorDialog();
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnReason;
        private System.Windows.Forms.Button btnConsequence;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.GroupBox gbHLine;
        private System.Windows.Forms.Label lbMessage;

		/// <summary>
		/// Holds AladdinException items only, innermost cause at index 0; cleared and refilled on
		/// every ShowDialog call.
		/// </summary>
		private ArrayList m_errors;

		/// <summary>
		/// Position in m_errors of the entry on screen; valid from 0 to m_errors.Count - 1.
		/// </summary>
		private int	 m_errorIndex;
		/// <summary>
		/// True when the tall layout with the parameter list is shown; ShowDialog resets it to
		/// false on each call.
		/// </summary>
		private bool m_infoVisible;

		/// <summary>
		/// Keeps the exact text last written to the log file.
		/// </summary>
		private string m_lastError;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Private, so g_errDialog is the only instance and callers go through the static
		/// ShowDialog.
		/// </summary>
		private FErrorDialog()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			m_errors = new ArrayList();

			m_errorIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		public static string ApplicationName
		{
			get { return g_appName; } 
			set { g_appName = value; }
		}

		/// <summary>
		/// The catch returns whatever was built plus the new failure, so writing the log file never
		/// fails for lack of text.
		/// </summary>
		private static string BuildErrorLog()
		{
			StringBuilder log  = null;

			string		  key   = string.Empty;
			string		  value = string.Empty;
			int			  width = 0;

			// build log with exceptions
			try
			{
				log = new StringBuilder();

				// The foreach cast works because ShowDialog inserts nothing but AladdinException
				// into the list.
				foreach (AladdinException err in g_errDialog.m_errors)
				{
					log.Append("===================================================");
					log.Append(Environment.NewLine);

					log.Append(err.Message);
					log.Append(Environment.NewLine);

					width = 0;

					// Longest name sets the column; with +4 a longest name of 6 pads every name to
					// 10.
					foreach (string param in err.Parameters.Keys)
					{
						if (param.Length > width)
							width = param.Length;
					}

					width = width + 4; // добавляем отступ для текущего длинного параметра

					foreach (DictionaryEntry param in err.Parameters)
					{
						key   = param.Key   as string;
						// A value that is not a string becomes null here, and the Replace below
						// then throws into the catch.
						value = param.Value as string;
						// Continuation lines are indented so they stay under the value, not the
						// name column.
						value = value.Replace(Environment.NewLine, Environment.NewLine + '\t');

						log.Append('\t');
						log.Append(((string)param.Key).PadRight(width, ' '));
						log.Append(value);
						log.Append(Environment.NewLine);
					}

					log.Append(Environment.NewLine);
					log.Append('\t');
					// StackTrace is null for an exception that was never thrown, which lands in
					// the catch below.
					log.Append(err.StackTrace.Replace(Environment.NewLine, Environment.NewLine + '\t'));
					log.Append(Environment.NewLine);
					log.Append(Environment.NewLine);
				}

				return log.ToString();
			}
			catch (Exception ex)
			{
				return "Лог ошибки не может быть собран." + Environment.NewLine + Environment.NewLine +
					"Часть, которую собрать удалось: " + Environment.NewLine + 
						((log == null) ? "(ничего не удалось собрать)" : log.ToString()) + Environment.NewLine + Environment.NewLine +
					"Данные произошедшей ошибки:" + Environment.NewLine + ex.ToString();
			}
		}

		/// <summary>
		/// Displays the chain with the deepest AladdinException first; chain walking stops at the
		/// first foreign inner exception.
		/// </summary>
		internal static void ShowDialog(AladdinException failure)
		{
			g_errDialog.Text = g_appName;

			// retrieve exception chain
			g_errDialog.m_errors.Clear();

			// Example: outer A wrapping AladdinException B wrapping an IOException gives the list
			// [B, A]; the IOException is not listed.
			while(failure != null)
			{
				// Inserting at the front keeps the innermost cause at index 0, so Reason steps
				// toward causes and Consequence toward outer errors.
				g_errDialog.m_errors.Insert(0, failure);
				failure = (failure.InnerException is AladdinException)
					? (AladdinException)failure.InnerException : null;
			}

			// update log file
			g_errDialog.m_lastError = FErrorDialog.BuildErrorLog();
			// Overwrites the log file each time, so it holds only the latest chain; an I/O failure
			// here escapes before the dialog opens.
			using (StreamWriter file = new StreamWriter(Const.FILE_ERROR_LOG))
				file.Write(g_errDialog.m_lastError);

			// Index must be reset before DisplayError, which reads m_errors at this position.
			g_errDialog.m_errorIndex   = 0;
			g_errDialog.m_infoVisible  = false;

			g_errDialog.DisplayError();
			g_errDialog.ShowParameters();

			g_errDialog.Text = g_appName;
			// Blocks until the window is closed; the fields stay filled until the next call clears
			// them.
			g_errDialog.ShowDialog();
		}

		private void DisplayError()
		{
			// Needs at least one entry, which ShowDialog supplies when it is given a non-null
			// failure.
			AladdinException ex = (AladdinException)m_errors[m_errorIndex];

			// display message
			lbMessage.Text = ex.Message;

			// display parameters
			lvParameters.BeginUpdate();
			lvParameters.Items.Clear();

			// Both casts require string keys and values; anything else throws here rather than in
			// the log builder.
			foreach (DictionaryEntry par in ex.Parameters)
				lvParameters.Items.Add(new ListViewItem(
					new string[] { (string)par.Key, (string)par.Value }));

			lvParameters.EndUpdate();

			// update nav buttons
			btnReason.Enabled = (m_errorIndex > 0);
			// These enabled states are what keep the click handlers' index within the list.
			btnConsequence.Enabled = (m_errorIndex < m_errors.Count - 1);
		}

		private void ShowParameters()
		{
			if (m_infoVisible)
			{
				// Heights toggle between showing and hiding the parameter list below the
				// separator.
				base.Height						= 272;
				btnShowInfo.Text				= "Параметры" + " <<";
			}
			else
			{
				// The short height keeps the message and buttons in view and leaves the separator
				// and list outside the window.
				base.Height						= 136;
				btnShowInfo.Text				= "Параметры" + " >>";
			}
		}

		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FErrorDialog));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnReason = new System.Windows.Forms.Button();
            this.btnConsequence = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnShowInfo = new System.Windows.Forms.Button();
            this.lbInfo = new System.Windows.Forms.Label();
            this.lvParameters = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.lbMessage = new System.Windows.Forms.Label();
            this.gbHLine = new System.Windows.Forms.GroupBox();
            this.cmParameter = new System.Windows.Forms.ContextMenu();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(31, 31);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // btnReason
            // 
            this.btnReason.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnReason.Location = new System.Drawing.Point(48, 8);
            this.btnReason.Name = "btnReason";
            this.btnReason.Size = new System.Drawing.Size(16, 64);
            this.btnReason.TabIndex = 1;
            this.btnReason.Text = "<<<";
            this.btnReason.Click += new System.EventHandler(this.btnReason_Click);
            // 
            // btnConsequence
            // 
            this.btnConsequence.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnConsequence.Location = new System.Drawing.Point(344, 8);
            this.btnConsequence.Name = "btnConsequence";
            this.btnConsequence.Size = new System.Drawing.Size(16, 64);
            this.btnConsequence.TabIndex = 2;
            this.btnConsequence.Text = ">>>";
            this.btnConsequence.Click += new System.EventHandler(this.btnConsequence_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(160, 80);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(96, 24);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "Закрыть";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnShowInfo
            // 
            this.btnShowInfo.Location = new System.Drawing.Point(264, 80);
            this.btnShowInfo.Name = "btnShowInfo";
            this.btnShowInfo.Size = new System.Drawing.Size(96, 24);
            this.btnShowInfo.TabIndex = 5;
            this.btnShowInfo.Text = "Параметры" + " <<";
            this.btnShowInfo.Click += new System.EventHandler(this.btnShowInfo_Click);
            // 
            // lbInfo
            // 
            this.lbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.lbInfo.Location = new System.Drawing.Point(8, 224);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(352, 16);
            this.lbInfo.TabIndex = 7;
            this.lbInfo.Text = "Вся информация по ошибке находится в файле lasterror.log";
            this.lbInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lvParameters
            // 
            this.lvParameters.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvParameters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                            this.columnHeader1,
                                                                                            this.columnHeader2});
            this.lvParameters.FullRowSelect = true;
            this.lvParameters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvParameters.Location = new System.Drawing.Point(8, 120);
            this.lvParameters.MultiSelect = false;
            this.lvParameters.Name = "lvParameters";
            this.lvParameters.Size = new System.Drawing.Size(352, 104);
            this.lvParameters.TabIndex = 0;
            this.lvParameters.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Параметр";
            this.columnHeader1.Width = 97;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Значение";
            this.columnHeader2.Width = 233;
            // 
            // lbMessage
            // 
            this.lbMessage.Location = new System.Drawing.Point(64, 8);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(280, 64);
            this.lbMessage.TabIndex = 8;
            this.lbMessage.Text = "< ex.Message >";
            // 
            // gbHLine
            // 
            this.gbHLine.Location = new System.Drawing.Point(0, 112);
            this.gbHLine.Name = "gbHLine";
            this.gbHLine.Size = new System.Drawing.Size(384, 4);
            this.gbHLine.TabIndex = 9;
            this.gbHLine.TabStop = false;
            // 
            // cmParameter
            // 
            this.cmParameter.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.miCopy});
            // 
            // miCopy
            // 
            this.miCopy.Index = 0;
            this.miCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.miCopy.Text = "Копировать";
            // 
            // FErrorDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(370, 247);
            this.Controls.Add(this.gbHLine);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.btnShowInfo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnConsequence);
            this.Controls.Add(this.btnReason);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lvParameters);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FErrorDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

		#endregion

		private void btnShowInfo_Click(object sender, System.EventArgs e)
		{
			// Flip first, because ShowParameters reads the new value to pick the height and the
			// button text.
			m_infoVisible = !m_infoVisible;
			this.ShowParameters();
		}

		private void btnReason_Click(object sender, System.EventArgs e)
		{
			// Only reachable while the index is above 0, since DisplayError disables this button
			// at index 0.
			--m_errorIndex;
			this.DisplayError();
		}

		private void btnConsequence_Click(object sender, System.EventArgs e)
		{
			// Only reachable below the last index, so DisplayError always reads an existing entry.
			++m_errorIndex;
			this.DisplayError();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// Окно модальное: DialogResult закрывает его, не уничтожая общий экземпляр. Hide под
			// Mono завершал ShowDialog, но оставлял остальные окна приложения недоступными.
			this.DialogResult = DialogResult.Cancel;
		}
	}
}
