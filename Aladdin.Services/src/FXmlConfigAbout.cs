/*
 * About box of the settings editor: a fixed title, a version line filled at construction and one
 * OK button serving as both accept and cancel button, so Enter and Esc both close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно "О программе" редактора настроек
	internal class FXmlConfigAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label			lbName;
		private System.Windows.Forms.Label			lbVersion;
		private System.Windows.Forms.Button		btnOK;

		///////////////////////////////////////////////////////////////////////
		private System.ComponentModel.Container components = null;

		///////////////////////////////////////////////////////////////////////
		// конструктор/деструктор
		public FXmlConfigAbout()
		{
			// Must come before the version is set, since it creates lbVersion and its placeholder
			// text; Version.ToString gives all four parts, e.g. 1.2.0.0.
			InitializeComponent();

			// версия библиотеки, в которой находится редактор
			lbVersion.Text = "Версия " + typeof(FXmlConfigAbout).Assembly.GetName().Version.ToString();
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
			this.lbName = new System.Windows.Forms.Label();
			this.lbVersion = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbName
			// 
			this.lbName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.lbName.Location = new System.Drawing.Point(8, 12);
			this.lbName.Name = "lbName";
			this.lbName.Size = new System.Drawing.Size(264, 20);
			this.lbName.TabIndex = 1;
			this.lbName.Text = "Редактор настроек";
			this.lbName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbVersion
			// 
			this.lbVersion.Location = new System.Drawing.Point(8, 40);
			this.lbVersion.Name = "lbVersion";
			this.lbVersion.Size = new System.Drawing.Size(264, 16);
			this.lbVersion.TabIndex = 2;
			this.lbVersion.Text = "<версия>";
			this.lbVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(96, 68);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "&ОК";
			// 
			// FXmlConfigAbout
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(280, 100);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.lbName,
																		   this.lbVersion,
																		   this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FXmlConfigAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "О программе";
			this.ResumeLayout(false);

		}
	}
}
