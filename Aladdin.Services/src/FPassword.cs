/*
 * A fixed, modal login dialog with a login box, a masked password box and a single OK button. When
 * it becomes visible, the header shows the current connection's display name and focus goes to the
 * password box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Окно запроса пароля
	internal class FPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button		button1;
		private System.Windows.Forms.Label			label1;
		private System.Windows.Forms.TextBox		tbLogin;
		private System.Windows.Forms.TextBox		tbPassword;
		private System.Windows.Forms.Label			label2;
		private System.Windows.Forms.Label			label3;

		///////////////////////////////////////////////////////////////////////
		// данные состояния
		public string		UserID { get { return tbLogin.Text; } set { tbLogin.Text = value; } }
		public string		Password { get { return tbPassword.Text; } set { tbPassword.Text = value; } }

		///////////////////////////////////////////////////////////////////////
		private System.ComponentModel.Container components = null;
		
		///////////////////////////////////////////////////////////////////////
		// конструктор/деструктор
		public FPassword()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			// InitializeComponent never creates components, so it stays null unless something else
			// assigns it; the null check covers that case.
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
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tbLogin = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(88, 88);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(88, 24);
			this.button1.TabIndex = 2;
			this.button1.Text = "&ОК";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(248, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "<наименование текущего соединения>";
			// 
			// tbLogin
			// 
			this.tbLogin.Location = new System.Drawing.Point(64, 32);
			this.tbLogin.Name = "tbLogin";
			this.tbLogin.Size = new System.Drawing.Size(192, 20);
			this.tbLogin.TabIndex = 3;
			this.tbLogin.Text = "";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(64, 56);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(192, 20);
			this.tbPassword.TabIndex = 1;
			this.tbPassword.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 20);
			this.label2.TabIndex = 5;
			this.label2.Text = "Имя:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 20);
			this.label3.TabIndex = 5;
			this.label3.Text = "Пароль:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// FPassword
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(266, 119);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.label2,
																		   this.tbPassword,
																		   this.tbLogin,
																		   this.label1,
																		   this.button1,
																		   this.label3});
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FPassword";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Введите пароль";
			this.VisibleChanged += new System.EventHandler(this.FPassword_VisibleChanged);
			this.ResumeLayout(false);

		}

		///////////////////////////////////////////////////////////////////////
		// обработчик формы
		private void FPassword_VisibleChanged( object sender, System.EventArgs e )
		{
			// обновление заголовка
			if( Visible == true )
			{
				// Runs only when the form is shown. Focus is set on hiding as well, which has no
				// visible effect.
				label1.Text = "Соединение c " + Connection.DisplayName;
			}

			// установка фокуса
			tbPassword.Focus();
		}
	}
}
