/*
 * Modal dialog asking for a parameter name and a multi-line value, with an editable combo box
 * whose list can be filled with suggested names; ValueName and Value map straight onto the
 * controls, the name box gets focus whenever the form is shown, and OK or Cancel close it with the
 * matching result.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно ввода имени и значения параметра
	internal class FValueBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label			lbName;
		private System.Windows.Forms.ComboBox		cbName;
		private System.Windows.Forms.Label			lbValue;
		private System.Windows.Forms.TextBox		tbValue;
		private System.Windows.Forms.Button		btnOK;
		private System.Windows.Forms.Button		btnCancel;

		///////////////////////////////////////////////////////////////////////
		// данные состояния
		public string		ValueName { get { return cbName.Text; } set { cbName.Text = value; } }
		/// <summary>
		/// The value box is multi-line with a vertical scroll bar, so the text may contain line
		/// breaks.
		/// </summary>
		public string		Value { get { return tbValue.Text; } set { tbValue.Text = value; } }

		///////////////////////////////////////////////////////////////////////
		private System.ComponentModel.Container components = null;

		///////////////////////////////////////////////////////////////////////
		// конструктор/деструктор
		public FValueBox()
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
		// заполнение списка имен
		public void SetPossibleNames( StringCollection names)
		{
			// The list is cleared first so names from an earlier call do not remain; names must
			// not be null. The combo box stays editable, so ValueName may be any typed text, not
			// only a listed name.
			cbName.Items.Clear();
			foreach( string name in names)
				cbName.Items.Add( name);
		}

		///////////////////////////////////////////////////////////////////////
		// Designer generated code
		///////////////////////////////////////////////////////////////////////
		//
		private void InitializeComponent()
		{
			this.lbName = new System.Windows.Forms.Label();
			this.cbName = new System.Windows.Forms.ComboBox();
			this.lbValue = new System.Windows.Forms.Label();
			this.tbValue = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbName
			// 
			this.lbName.Location = new System.Drawing.Point(8, 8);
			this.lbName.Name = "lbName";
			this.lbName.Size = new System.Drawing.Size(344, 16);
			this.lbName.TabIndex = 4;
			this.lbName.Text = "Имя параметра:";
			// 
			// cbName
			// 
			this.cbName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cbName.Location = new System.Drawing.Point(8, 26);
			this.cbName.Name = "cbName";
			this.cbName.Size = new System.Drawing.Size(344, 21);
			this.cbName.TabIndex = 0;
			// 
			// lbValue
			// 
			this.lbValue.Location = new System.Drawing.Point(8, 56);
			this.lbValue.Name = "lbValue";
			this.lbValue.Size = new System.Drawing.Size(344, 16);
			this.lbValue.TabIndex = 5;
			this.lbValue.Text = "Значение:";
			// 
			// tbValue
			// 
			this.tbValue.Location = new System.Drawing.Point(8, 74);
			this.tbValue.Multiline = true;
			this.tbValue.Name = "tbValue";
			this.tbValue.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbValue.Size = new System.Drawing.Size(344, 96);
			this.tbValue.TabIndex = 1;
			this.tbValue.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(168, 180);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "&ОК";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(264, 180);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Отмена";
			// 
			// FValueBox
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 212);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.lbName,
																		   this.cbName,
																		   this.lbValue,
																		   this.tbValue,
																		   this.btnOK,
																		   this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FValueBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "";
			this.VisibleChanged += new System.EventHandler(this.FValueBox_VisibleChanged);
			this.ResumeLayout(false);

		}

		///////////////////////////////////////////////////////////////////////
		// обработчик формы
		private void FValueBox_VisibleChanged( object sender, System.EventArgs e )
		{
			// установка фокуса
			if( Visible == true )
				cbName.Focus();
		}
	}
}
