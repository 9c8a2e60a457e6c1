/*
 * Shows a vertical list of task rows, one TaskListItem child per string in Items, and marks each
 * row as done, running or waiting relative to ActiveItem. Setting Items or Bullets, and calling
 * Reset, goes through ValidateItemsList. That method refreshes the existing rows, adds or disposes
 * rows to match the string count, then calls LayoutItems to stack them. Next advances the active
 * index and redraws only the two rows it affects. The child controls must stay in the same order
 * as Items, because SetItemState finds a row by its index in Controls. Most failures are rethrown
 * wrapped in AladdinException.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Aladdin.Services;

namespace Aladdin.Wizard
{
	/// <summary>
	/// Summary description for TaskList.
	/// </summary>
	internal class TaskList : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Image indices into Bullets: middle rows use 0–2, the first row 3–5 and the last row 6–8,
		/// so a list that needs every case holds nine images.
		/// </summary>
		private const int BULLET_AWAITING  = 0;	// ожидает выполнения
		private const int BULLET_EXECUTING = 1;	// выполняется
		private const int BULLET_COMPLETE  = 2;	// выполнена
		
		private const int BULLET_AWAITING_FIRST  = 3;	// ожидает выполнения (первая задача списка)
		private const int BULLET_EXECUTING_FIRST = 4;	// выполняется        (первая задача списка)
		private const int BULLET_COMPLETE_FIRST  = 5;	// выполнена          (первая задача списка)
		
		private const int BULLET_AWAITING_LAST  = 6;	// ожидает выполнения (последняя задача списка)
		private const int BULLET_EXECUTING_LAST = 7;	// выполняется        (последняя задача списка)
		private const int BULLET_COMPLETE_LAST  = 8;	// выполнена          (последняя задача списка)
		
		private ImageList m_bullets = null;
		private int       m_itemHeight = 24;
		
		private string[]  m_items      = new string[0];
		/// <summary>
		/// -1 means no task has started; Next can raise it up to Items.Length, where every row
		/// shows as complete.
		/// </summary>
		private int       m_activeItem = -1;
		
		public ImageList Bullets
		{
			get
			{
				return m_bullets;
			}
			set
			{
				try
				{
					m_bullets = value;
					// Every row is redrawn so the new images take effect at once.
					ValidateItemsList();
				}
				catch(Exception x)
				{
					throw new AladdinException(
						"Список карнтинок для отображения задач не установлен.", x
					);
				}
			}
		}
		
		public int ItemHeight
		{
			get
			{
				return m_itemHeight;
			}
			set
			{
				try
				{
					m_itemHeight = value;
					// Relayout applies the new height to every row and to the list itself.
					LayoutItems();
				}
				catch(Exception x)
				{
					throw new AladdinException(
						"Высота элемента списка задач не установлена.", x
					);
				}
			}
		}

		public string[] Items
		{
			get
			{
				return m_items;
			}
			set
			{
				try
				{
					m_items = value;
					ValidateItemsList();
				}
				catch(Exception x)
				{
					throw new AladdinException(
						"Список эелементов не установлен.", x
					);
				}
			}
		}
		
		public int ActiveItem
		{
			get
			{
				return m_activeItem;
			}
		}
		
		private Font m_activeFont;
		public Font ActiveFont
		{
			get
			{
				return m_activeFont;
			}
			set
			{
				try
				{
					m_activeFont = value;
					// Only the active row uses this font, so only it is redrawn; with no active
					// task nothing is redrawn.
					if(m_activeItem > -1)
					{
						SetItemState(m_activeItem);
					}
				}
				catch(Exception x)
				{
					throw new AladdinException(
						"Шрифт для выполняемой задачи не установлен.", x
					);
				}
			}
		}
		
		private Font m_errorFont;
		public Font ErrorFont
		{
			get
			{
				return m_errorFont;
			}
			set
			{
				m_errorFont = value;
				ValidateItemsList();
			}
		}

		private Color m_errorColor;
		
		private System.ComponentModel.Container components = null;

		public TaskList()
		{
			InitializeComponent();
			
			// Both fonts are derived from the control's font as it stands right after
			// InitializeComponent; later font changes do not rebuild them.
			m_activeFont = new Font(Font, FontStyle.Bold);
			m_errorFont  = (Font)Font.Clone();
		}
		
		/// <summary>
		/// Redraws one row's text, font and bullet; out-of-range indices, including -1, are
		/// ignored, so callers can pass the neighbours of the active row without checking.
		/// </summary>
		private void SetItemState(int index)
		{
			try
			{
				if(index < 0 || index >= m_items.Length)
				{
					return;
				}

				int BULLET_COMPLETE;
				int BULLET_EXECUTING;
				int BULLET_AWAITING;
				
				TaskListItem item = (TaskListItem)Controls[index];
				item.Text = m_items[index];
				
				if(index == m_activeItem)
				{
					item.Font = m_activeFont;
				}
				else
				{
					item.Font = Font;
				}
				
				// Text and font are already applied, so rows still read correctly when no bullet
				// images are set.
				if(m_bullets == null || m_bullets.Images.Count == 0)
				{
					return;
				}
				
				// Position is tested first, so a single-row list uses the first-row images. For
				// three items with ActiveItem 1, row 0 gets 5 (complete, first), row 1 gets 1
				// (executing) and row 2 gets 6 (awaiting, last).
				if(index == 0)
				{
					BULLET_COMPLETE  = TaskList.BULLET_COMPLETE_FIRST;
					BULLET_EXECUTING = TaskList.BULLET_EXECUTING_FIRST;
					BULLET_AWAITING  = TaskList.BULLET_AWAITING_FIRST;
				}
				else if(index == m_items.Length-1)
				{
					BULLET_COMPLETE  = TaskList.BULLET_COMPLETE_LAST;
					BULLET_EXECUTING = TaskList.BULLET_EXECUTING_LAST;
					BULLET_AWAITING  = TaskList.BULLET_AWAITING_LAST;
				}
				else
				{
					BULLET_COMPLETE  = TaskList.BULLET_COMPLETE;
					BULLET_EXECUTING = TaskList.BULLET_EXECUTING;
					BULLET_AWAITING  = TaskList.BULLET_AWAITING;
				}
				
				if(index > m_activeItem)
				{
					item.Image = m_bullets.Images[BULLET_AWAITING];
				}
				else if(index == m_activeItem)
				{
					item.Image = m_bullets.Images[BULLET_EXECUTING];
				}
				else
				{
					item.Image = m_bullets.Images[BULLET_COMPLETE];
				}
			}
			catch(Exception x)
			{
				AladdinException exception = new AladdinException(
					"Строка состояния задачи не обновлена.", x
				);
				exception.AddParameter("Индекс", index);
				throw exception;
			}
		}

		private void RemoveItems()
		{
			try
			{
				// Disposing a child removes it from Controls, so Count drops on each pass and the
				// surplus rows at the tail go away.
				while(Controls.Count > m_items.Length)
				{
					Controls[m_items.Length].Dispose();
				}
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Избыточные элементы списка задач не удалены.", x
				);
			}
		}

		private void AppendItems()
		{
			int oldItems = Controls.Count;
			
			try
			{
				// Rows are added from the current count upward and each is filled in at once, so
				// existing rows keep their state.
				for(int i = oldItems; i < m_items.Length; i++)
				{
					Controls.Add(new TaskListItem());
					SetItemState(i);
				}
				
				LayoutItems();
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Недостающие элементы списка задач не добавлены", x
				);
			}
		}

		private void ValidateItemsList()
		{
			int i = 0;
			
			try
			{
				// Refreshes the rows that already exist; afterwards i equals the smaller of the
				// two counts. Five items and three rows leave i at 3, so rows 3 and 4 are
				// appended; two items and three rows leave i at 2, so the third row is disposed.
				for(i = 0; i < m_items.Length && i < Controls.Count; i++)
				{
					SetItemState(i);
				}
				
				if(m_items.Length != Controls.Count)
				{
					if(i < m_items.Length)
					{
						AppendItems();
					}
					else
					{
						RemoveItems();
					}
				}
				
				LayoutItems();
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Отображение списка задач не приведено в соответствие его состоянию.", x
				);
			}
		}
		
		private void LayoutItems()
		{
			int current = 0;
			int width   = Width;
			
			try
			{
				// Stacks the rows from the top at full width and equal height. Four items at
				// height 24 get tops 0, 24, 48 and 72, and the list becomes 96 tall.
				foreach(TaskListItem item in Controls)
				{
					item.Width  = width;
					item.Top    = current;
					item.Left   = 0;
					item.Height = m_itemHeight;
					current += m_itemHeight;
				}
				
				if(m_items != null)
				{
					Height = m_items.Length*m_itemHeight;
				}
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Элементы списка задач не выстроены в соответствии с новыми размерами списка.", x
				);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			
			// Height is pinned to the item count, so resizing can only change the width, and the
			// rows follow it.
			if(m_items != null)
			{
				Height = m_items.Length*m_itemHeight;
			}
			
			LayoutItems();
		}
		
		protected override void OnBackColorChanged(EventArgs e)
		{
			try
			{
				base.OnBackColorChanged(e);
				
				for(int i = 0; i < Controls.Count; i++)
				{
					// Rows take the list's background colour.
					Controls[i].BackColor = this.BackColor;
				}
			}
			catch(AladdinException x)
			{
				x.ShowDialog();
			}
		}
		
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			
			// Every row first gets the plain font; the active row then gets ActiveFont back. With
			// ActiveItem at -1, that call does nothing.
			for(int i = 0; i < Controls.Count; i++)
			{
				Controls[i].Font = this.Font;
			}
			// выполняемая задача остается выделенной своим шрифтом
			SetItemState(m_activeItem);
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// These fonts are disposed with the list, including any font assigned through
				// ActiveFont or ErrorFont.
				m_activeFont.Dispose();
				m_errorFont.Dispose();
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
			// 
			// UserControl1
			// 
			this.Name = "UserControl1";
			this.Size = new System.Drawing.Size(336, 168);
		}
		#endregion

		/// <summary>
		/// Moves the active task one step and returns its new index. With three items, a call from
		/// -1 returns 0 and row 0 shows as executing. A call from 2 returns 3 and row 2 shows as
		/// complete. A call from 3 stays at 3.
		/// </summary>
		public int Next()
		{
			try
			{
				if(m_activeItem < m_items.Length)
				{
					m_activeItem++;
				}
				else
				{
					return m_activeItem;
				}
				
				SetItemState(m_activeItem);
				SetItemState(m_activeItem-1);
				
				return m_activeItem;
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Следующий элемент списка задач не активирован.", x
				);
			}
		}
		
		public void Reset()
		{
			try
			{
				// Puts every row back to waiting and re-syncs the rows with Items.
				m_activeItem = -1;
				ValidateItemsList();
			}
			catch(Exception x)
			{
				throw new AladdinException(
					"Состояние списка задач в начальное не восстановлено.", x
				);
			}
		}
		
		public void Error()
		{
			// Only re-syncs and redraws the rows; the active index is left unchanged.
			ValidateItemsList();
		}
	}
}
