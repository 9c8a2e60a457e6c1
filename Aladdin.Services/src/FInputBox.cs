/*
 * Modal dialog with a prompt label, one text box and OK and Cancel buttons that close it with the
 * matching DialogResult; Prompt and Value read and write the controls directly, and the text box
 * gets focus each time the form becomes visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно ввода строки
	internal class FInputBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// Enter and Esc work through AcceptButton and CancelButton, which InitializeComponent
		/// sets.
		/// </summary>
		private System.Windows.Forms.Label			lbPrompt;
		private System.Windows.Forms.TextBox		tbValue;
		private System.Windows.Forms.Button		btnOK;
		private System.Windows.Forms.Button		btnCancel;

		///////////////////////////////////////////////////////////////////////
		// данные состояния
		public string		Prompt { get { return lbPrompt.Text; } set { lbPrompt.Text = value; } }
		/// <summary>
		/// Reads the live text box, so the last typed text stays available after the dialog closes
		/// until a caller overwrites it.
		/// </summary>
		public string		Value { get { return tbValue.Text; } set { tbValue.Text = value; } }

		///////////////////////////////////////////////////////////////////////
		private System.ComponentModel.Container components = null;

		///////////////////////////////////////////////////////////////////////
		// конструктор/деструктор
		public FInputBox()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		///////////////////////////////////////////////////////////////////////
		// Designer generated code
		///////////////////////////////////////////////////////////////////////
		//
		private void InitializeComponent()
		{
			this.lbPrompt = new System.Windows.Forms.Label();
			this.tbValue = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbPrompt
			// 
			this.lbPrompt.Location = new System.Drawing.Point(8, 8);
			this.lbPrompt.Name = "lbPrompt";
			this.lbPrompt.Size = new System.Drawing.Size(304, 32);
			this.lbPrompt.TabIndex = 3;
			this.lbPrompt.Text = "<подсказка>";
			// 
			// tbValue
			// 
			this.tbValue.Location = new System.Drawing.Point(8, 44);
			this.tbValue.Name = "tbValue";
			this.tbValue.Size = new System.Drawing.Size(304, 20);
			this.tbValue.TabIndex = 0;
			this.tbValue.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(128, 76);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "&ОК";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(224, 76);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Отмена";
			// 
			// FInputBox
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 108);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.lbPrompt,
																		   this.tbValue,
																		   this.btnOK,
																		   this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FInputBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "";
			this.VisibleChanged += new System.EventHandler(this.FInputBox_VisibleChanged);
			this.ResumeLayout(false);

		}

		///////////////////////////////////////////////////////////////////////
		// обработчик формы
		private void FInputBox_VisibleChanged( object sender, System.EventArgs e )
		{
			// установка фокуса
			if( Visible == true )
				tbValue.Focus();
		}
	}
}
