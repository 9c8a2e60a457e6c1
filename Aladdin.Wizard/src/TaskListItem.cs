/*
 * Draws one row of a TaskList: a picture box showing the state bullet and a label showing the task
 * text. Text and Image pass straight through to them. On each size change the picture becomes a
 * square as tall as the row at the left, and the label fills the rest.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Aladdin.Wizard
{
	/// <summary>
	/// Summary description for TaskListItem.
	/// </summary>
	internal class TaskListItem : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox pbStateIcon;
		private System.Windows.Forms.Label lTaskName;
		private System.ComponentModel.Container components = null;

		public TaskListItem()
		{
			InitializeComponent();
		}

		public override string Text
		{
			get
			{
				return lTaskName.Text;
			}
			set
			{
				lTaskName.Text = value;
			}
		}

		public Image Image
		{
			get
			{
				return pbStateIcon.Image;
			}
			set
			{
				pbStateIcon.Image = value;
			}
		}
		
		protected override void OnSizeChanged(EventArgs e)
		{
			int height = Height;
			// A 300×24 row gives a 24×24 icon at left 0 and a label 276 wide starting at 24.
			int width  = Width - height;
			
			pbStateIcon.Top    = 0;
			pbStateIcon.Left   = 0;
			pbStateIcon.Height = height;
			pbStateIcon.Width  = height;
			
			lTaskName.Top    = 0;
			lTaskName.Left   = height;
			lTaskName.Height = height;
			lTaskName.Width  = width;

			base.OnSizeChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			
			// The label always takes the row's font, which is how the active-task font reaches the
			// text.
			lTaskName.Font = this.Font;
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pbStateIcon = new System.Windows.Forms.PictureBox();
			this.lTaskName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pbStateIcon
			// 
			this.pbStateIcon.BackColor = System.Drawing.SystemColors.Control;
			this.pbStateIcon.Location = new System.Drawing.Point(8, 8);
			this.pbStateIcon.Name = "pbStateIcon";
			this.pbStateIcon.Size = new System.Drawing.Size(32, 24);
			this.pbStateIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbStateIcon.TabIndex = 0;
			this.pbStateIcon.TabStop = false;
			// 
			// lTaskName
			// 
			this.lTaskName.BackColor = System.Drawing.SystemColors.Control;
			this.lTaskName.Location = new System.Drawing.Point(48, 8);
			this.lTaskName.Name = "lTaskName";
			this.lTaskName.Size = new System.Drawing.Size(160, 24);
			this.lTaskName.TabIndex = 1;
			this.lTaskName.Text = "ERROR";
			this.lTaskName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TaskListItem
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.lTaskName);
			this.Controls.Add(this.pbStateIcon);
			this.Name = "TaskListItem";
			this.Size = new System.Drawing.Size(216, 40);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
