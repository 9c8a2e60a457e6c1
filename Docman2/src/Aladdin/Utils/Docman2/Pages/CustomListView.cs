using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Aladdin.Utils.Docman2.Pages
{
	/// <summary>
	/// Пользовательский просмотр списка.
	/// </summary>
	public class CustomListView : System.Windows.Forms.ListView
	{
		#region fields
		/// <summary>
		/// Win32 double-click messages for the left, right and middle mouse buttons.
		/// </summary>
		const int WM_LBUTTONDBLCLK = 0x0203;
		const int WM_RBUTTONDBLCLK = 0x0206;
		const int WM_MBUTTONDBLCLK = 0x0209;

		private bool m_doubleClick;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region .ctor
		public CustomListView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

		#region methods
		/// <summary>
		/// Освобождает все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">
		/// True - если управляемые ресурсы должны быть освобождены; иначе - false.
		/// </param>
		protected override void Dispose(bool disposing)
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

		/// <summary>
		/// Вызывается при изменении состояния флажка пункта элемента управления.
		/// </summary>
		/// <param name="ice">
		/// Аргументы события изменения состояния флажка.
		/// Свойство NewValue задает новое состояние флажка.
		/// </param>
		protected override void OnItemCheck(ItemCheckEventArgs ice){
			// A double click also toggles the check box. Every check change made while the double
			// click is handled is undone by keeping the current state.
			if(m_doubleClick){
				ice.NewValue = ice.CurrentValue;
			}
			else{
				base.OnItemCheck (ice);
			}
		}

		/// <summary>
		/// Под Mono двойной щелчок приходит из области пунктов списка, минуя WndProc: второе
		/// нажатие (Clicks > 1) включает тот же признак, и до отпускания кнопки флажки не меняются -
		/// ни самим Mono, ни обработчиком DoubleClick.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e){
			m_doubleClick = e.Clicks > 1;
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e){
			m_doubleClick = false;
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Overriden.
		/// </summary>
		protected override void WndProc(ref Message m){
			// Double-click messages skip the base handler, so the control only raises DoubleClick
			// itself. Any default handling of these messages is lost.
			switch(m.Msg){
				case WM_LBUTTONDBLCLK :
				case WM_RBUTTONDBLCLK :
				case WM_MBUTTONDBLCLK :
					m_doubleClick = true;
					OnDoubleClick(EventArgs.Empty);
					m_doubleClick = false;
					break;
				default :
					base.WndProc (ref m);
					break;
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
