/*
 * Hosts a wizard as a Windows Forms dialog that shows one page at a time, with IWizardLogic
 * supplying the title and each next page. Next hides the current page with commit, pushes it onto
 * a history stack and shows the page returned by m_logic.Next(); Back hides without commit, calls
 * m_logic.Back() and pops the previous page. PageShow docks the page view, subscribes to its
 * Updated event, applies its resize rule, calls OnShow and then RefreshUI, which syncs the header
 * and buttons from the page flags. A PProgress page moves the wizard on by itself when it reports
 * Next. Each step wraps failures in AladdinException with a message from Const, and the button
 * handlers show that exception as a dialog.
 */
namespace Aladdin.Wizard
{
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using System.Threading;

using Aladdin.Services;

////////////////////////////////////////////////////////////////////////////////
// Константы
//
internal sealed class Const
{
// Сообщения об ошибках
//
public const string ERR_WIZARD_NOT_INITIALIZED  = "Мастер не проинициализирован.";
/// <summary>
/// Each ERR_ message is the outer text of an AladdinException that wraps the real failure; FWizard
/// uses the page and navigation ones, and PProgress uses ERR_PROGRESS_NOT_SHOWN and
/// ERR_STATUS_UPDATE_FAILED.
/// </summary>
public const string ERR_UI_NOT_UPDATED          = "Интерфейс мастера не обновлён.";
public const string ERR_PAGE_NOT_SHOWN          = "Страница мастера не отображена.";
public const string ERR_PAGE_NOT_HIDDEN         = "Страница мастера не скрыта.";
public const string ERR_NEXT_FAILED             = "Переход к следующей странице мастера не удался.";
public const string ERR_PREVIOUS_FAILED         = "Переход к предыдущей странице мастера не удался.";
public const string ERR_BULLETS_NOT_SET         = "Список карнтинок для отображения задач не установлен.";
public const string ERR_ITEMHEIGHT_NOT_SET      = "Высота элемента списка задач не установлена.";
public const string ERR_ITEMS_NOT_SET           = "Список эелементов не установлен.";
public const string ERR_ACTIVEFONT_NOT_SET      = "Шрифт для выполняемой задачи не установлен.";
public const string ERR_ITEM_STATE_NOT_SET      = "Строка состояния задачи не обновлена.";
public const string ERR_TRAIL_NOT_REMOVED       = "Избыточные элементы списка задач не удалены.";
public const string ERR_TRAIL_NOT_ADDED         = "Недостающие элементы списка задач не добавлены";
public const string ERR_VALIDATION_FAILED       = "Отображение списка задач не приведено в соответствие его состоянию.";
public const string ERR_LAYOT_FAILED            = "Элементы списка задач не выстроены в соответствии с новыми размерами списка.";
public const string ERR_TASK_LIST_NOT_GET       = "Список задач из объекта синхронизации не получен.";
public const string ERR_NEXT_TASK_NOT_ACTIVATED = "Следующий элемент списка задач не активирован.";
public const string ERR_TASKLIST_RESET_FAILED   = "Состояние списка задач в начальное не восстановлено.";
public const string ERR_STATUS_UPDATE_FAILED    = "Обновление прогресса задачи не прошло.";
public const string ERR_PROGRESS_NOT_SHOWN      = "Сраница прогресса выполнения не отображена.";

// Параметры исключений
//
public const string PARM_ITEMHEIGH      = "Высота элемента";
/// <summary>
/// PARM_ values are parameter names passed to AladdinException.AddParameter; PProgress attaches
/// PARM_NEXT and PARM_DESCRIPTION when a status update fails.
/// </summary>
public const string PARM_INDEX          = "Индекс";
public const string PARM_NEXT           = "Переход к след. шагу";
public const string PARM_DESCRIPTION    = "Описание шага";
}

////////////////////////////////////////////////////////////////////////////////
// Класс FWizard реализует форму мастера с переключением между страницами
//
internal class FWizard : Form
{
/// <summary>
/// Supplies the pages in order and the form title; it is only read, never replaced, after the
/// constructor.
/// </summary>
private IWizardLogic        m_logic;                    // логика мастера
/// <summary>
/// Stays null until the first Next() in the constructor, which is how Next knows there is nothing
/// to hide or push yet.
/// </summary>
private IPageLogic          m_currentPage;              // текущая страница мастера
/// <summary>
/// Holds every page left through Next, most recent on top, so Back returns pages in reverse order.
/// </summary>
private Stack               m_pagesHistory;             // история переключений между страницами
private System.Windows.Forms.Panel pPageContainer;
private System.Windows.Forms.Button btnBack;
private System.Windows.Forms.Button btnNextDone;
private System.Windows.Forms.Button btnCancel;
private System.Windows.Forms.Panel pPageHeader;
private System.Windows.Forms.Label lbPageHeader;
private System.Windows.Forms.Label lbPageDescription;
private System.Windows.Forms.PictureBox pbPagePicture;

/// <summary>
/// One delegate instance is kept so the -= in PageHide removes exactly the handler added by += in
/// PageShow.
/// </summary>
private EventHandler        m_pageUpdatedHandler;       // обработчик обновления страницы мастера

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

// Конструктор - создает форму и переходит к первой странице мастера
//
public FWizard(IWizardLogic logic)
    {
    try
        {
        // Must run before Next(), because PageShow and RefreshUI use pPageContainer, the labels
        // and the buttons created here.
        InitializeComponent();
        
        // установка культуры потока, управляющего внешностью формы
        //
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        
        // сохранение ссылки на логику мастера
        //
        m_logic = logic;
        
        // создание объекта - обработчика обновления интерфейса текущей странице мастера
        //
        m_pageUpdatedHandler = new EventHandler( m_currentPage_Updated );
        
        // создание истории переключений между страницами мастера
        //
        m_pagesHistory = new Stack();
        
        // переход к первой странице мастера
        //
        Next();
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_WIZARD_NOT_INITIALIZED, e ); }
    }

/// <summary>
/// Обновление интерфейса мастера
/// </summary>
private void RefreshUI()
    {
    // Reads every flag from the current page again on each call, so it is safe to call repeatedly
    // after any page change.
    try
        {
        // заголовок формы
        //
        Text = m_logic.Title;
        
        // заголовок текущий страницы
        //
        lbPageHeader.Text = m_currentPage.Header;
        
        // описание текущий страницы
        //
        lbPageDescription.Text = m_currentPage.Description;
        
        // состояние кнопки выполнения текущей страницы
        //
        if ( m_currentPage.Done )   {   btnNextDone.Text = "Готово"; }
        else                        {   btnNextDone.Text = "Далее >>"; }
        
        // состояние кнопок "Назад", "Далее >>" и "Готово"
        //
        btnBack.Enabled     = m_currentPage.Back;
        // One button serves both roles: its text says Done or Next, but the click always goes
        // through Next() and m_logic.Next().
        btnNextDone.Enabled = m_currentPage.Next || m_currentPage.Done;
        
        // состояние кнопки "Отмена"
        //
        btnCancel.Enabled   = m_currentPage.Cancel;
        
        // если текущая страница - страница прогресса выполнения...
        //
        if ( m_currentPage.GetType() == typeof( PProgress ) )
            {
            // ...и следующая страница уже может быть показана...
            //
            if ( m_currentPage.Next )    Next();

            // ...или следующая страница не может быть показана, но предыдущая показана
            //
            else
            if ( m_currentPage.Back )    Back();
            }
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_UI_NOT_UPDATED, e ); }
    }

/// <summary>
/// Отображение страницы
/// </summary>
private void PageShow()
    {
    // The view is attached and the Updated handler subscribed before OnShow, so an update raised
    // during OnShow already reaches RefreshUI; RefreshUI runs last so the buttons match the state
    // after OnShow.
    try
        {
        // размещение интерфейса на форме
        //
        m_currentPage.View.Dock = DockStyle.Fill;
        // Dock Fill makes the page take the whole container, which is anchored on all sides and so
        // grows with a sizable form.
        pPageContainer.Controls.Add( m_currentPage.View );
        
        // регистрация обработчиков
        //
        m_currentPage.Updated += m_pageUpdatedHandler;
        
        // присвоение ограничений на изменение размера формы
        //
        if ( m_currentPage.Resizeable )
            {
            // размер меняется
            //
            FormBorderStyle = FormBorderStyle.Sizable;
            // Auto shows the grip only when the form's border allows resizing.
            SizeGripStyle   = SizeGripStyle.Auto;
            }
        else
            {
            // размер не меняется
            //
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // Fixed pages force the form back to 504 by 392, the same as the MinimumSize set in
            // InitializeComponent.
            SizeGripStyle   = SizeGripStyle.Hide;
            // Without this reset, a size left over from a previous sizable page would remain after
            // the border was fixed.
            Width           = 504;
            Height          = 392;
            }
        
        // метод отображения страницы
        //
        m_currentPage.OnShow();
        
        // обновление интерфейса формы
        //
        RefreshUI();
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_PAGE_NOT_SHOWN, e ); }
    }

/// <summary>
/// Скрытие страницы
/// </summary>
/// <param name="commit">Признак подтверждения переход</param>
private void PageHide( bool commit )
    {
    // commit is true when called from Next and false from Back; PProgress uses false to stop a
    // running worker.
    try
        {
        // очистка содержимого контейнера текущей страницы
        //
        pPageContainer.Controls.Clear();
        
        // отмена регистрации обработчиков
        //
        m_currentPage.Updated -= m_pageUpdatedHandler;
        
        // метод скрытия страницы
        //
        m_currentPage.OnHide( commit );
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_PAGE_NOT_HIDDEN, e ); }
    }

/// <summary>
/// Переход к следующей странице
/// </summary>
private void Next()
    {
    // Example: on the constructor's call m_currentPage is null, so nothing is hidden or pushed and
    // the first page from m_logic.Next() is simply shown.
    try
        {
        // очистка от интерфейса и событий текущей страницы
        //
        if ( m_currentPage != null )
            {
            // скрытие текущей страницы
            //
            PageHide( true );
            
            // сохранение страницы в историю переключений
            //
            m_pagesHistory.Push( m_currentPage );
            }
        
        // переход к следующей странице
        //
        m_currentPage = m_logic.Next();
        
        // отображение страницы мастера
        //
        PageShow();
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_NEXT_FAILED, e ); }
    }

/// <summary>
/// Переход к предыдущей странице
/// </summary>
private void Back()
    {
    // The current page is not pushed here, so after a Back it is no longer held in the history.
    try
        {
        // очистка от интерфейса и событий текущей страницы
        //
        PageHide( false );
        
        // переход к предыдущей странице
        //
        m_logic.Back();
        
        // восстановление текущей страницы из истории переключений
        //
        m_currentPage = (IPageLogic)m_pagesHistory.Pop();

        // отображение страницы мастера
        //
        PageShow();
        }
    catch ( Exception e ) { throw new AladdinException( Const.ERR_PREVIOUS_FAILED, e ); }
    }

/// <summary>
/// Clean up any resources being used.
/// </summary>
protected override void Dispose( bool disposing )
{
if( disposing )
{
if (components != null) 
{
components.Dispose();
}
}
// base.Dispose also disposes child controls still on the form, including the current page view
// inside pPageContainer.
base.Dispose( disposing );
}

#region Windows Form Designer generated code
/// <summary>
/// Required method for Designer support - do not modify
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
    {
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNextDone = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pPageContainer = new System.Windows.Forms.Panel();
            this.pPageHeader = new System.Windows.Forms.Panel();
            this.pbPagePicture = new System.Windows.Forms.PictureBox();
            this.lbPageHeader = new System.Windows.Forms.Label();
            this.lbPageDescription = new System.Windows.Forms.Label();
            this.pPageHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBack
            // 
            this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBack.Location = new System.Drawing.Point(232, 336);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(80, 24);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "<< Назад";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNextDone
            // 
            this.btnNextDone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNextDone.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnNextDone.Location = new System.Drawing.Point(320, 336);
            this.btnNextDone.Name = "btnNextDone";
            this.btnNextDone.Size = new System.Drawing.Size(80, 24);
            this.btnNextDone.TabIndex = 3;
            this.btnNextDone.Text = "Далее >>";
            this.btnNextDone.Click += new System.EventHandler(this.btnNextDone_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(408, 336);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pPageContainer
            // 
            this.pPageContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pPageContainer.Location = new System.Drawing.Point(0, 64);
            this.pPageContainer.Name = "pPageContainer";
            this.pPageContainer.Size = new System.Drawing.Size(496, 264);
            this.pPageContainer.TabIndex = 6;
            // 
            // pPageHeader
            // 
            this.pPageHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pPageHeader.BackColor = System.Drawing.SystemColors.HighlightText;
            this.pPageHeader.Controls.Add(this.pbPagePicture);
            this.pPageHeader.Controls.Add(this.lbPageHeader);
            this.pPageHeader.Controls.Add(this.lbPageDescription);
            this.pPageHeader.DockPadding.All = 4;
            this.pPageHeader.Location = new System.Drawing.Point(0, 0);
            this.pPageHeader.Name = "pPageHeader";
            this.pPageHeader.Size = new System.Drawing.Size(496, 64);
            this.pPageHeader.TabIndex = 7;
            // 
            // pbPagePicture
            // 
            this.pbPagePicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbPagePicture.Location = new System.Drawing.Point(440, 8);
            this.pbPagePicture.Name = "pbPagePicture";
            this.pbPagePicture.Size = new System.Drawing.Size(48, 48);
            this.pbPagePicture.TabIndex = 1;
            this.pbPagePicture.TabStop = false;
            // 
            // lbPageHeader
            // 
            this.lbPageHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lbPageHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.lbPageHeader.Location = new System.Drawing.Point(16, 8);
            this.lbPageHeader.Name = "lbPageHeader";
            this.lbPageHeader.Size = new System.Drawing.Size(408, 16);
            this.lbPageHeader.TabIndex = 0;
            this.lbPageHeader.Text = "[ page header ]";
            // 
            // lbPageDescription
            // 
            this.lbPageDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lbPageDescription.Location = new System.Drawing.Point(48, 24);
            this.lbPageDescription.Name = "lbPageDescription";
            this.lbPageDescription.Size = new System.Drawing.Size(376, 32);
            this.lbPageDescription.TabIndex = 0;
            this.lbPageDescription.Text = "[ page description ]";
            // 
            // FWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(498, 367);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNextDone);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.pPageContainer);
            this.Controls.Add(this.pPageHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(504, 392);
            this.Name = "FWizard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "[ wizard name ]";
            this.pPageHeader.ResumeLayout(false);
            this.ResumeLayout(false);

    }
#endregion

/// <summary>
/// Обработчик нажатия кнопки 'btnBack'
/// </summary>
private void btnBack_Click(object sender, EventArgs e)
    {
    // Back wraps any failure in AladdinException, so every error from it ends in this dialog
    // instead of escaping the click.
    try { Back(); }
    catch ( AladdinException exception ) { exception.ShowDialog(); }
    }

/// <summary>
/// Обработчик нажатия кнопки 'btnCancel'
/// </summary>
private void btnCancel_Click(object sender, EventArgs e)
    {
    // The form closes only when m_logic.Cancel() returns true; otherwise the wizard stays on the
    // same page.
    try { if ( m_logic.Cancel() ) Close(); }
    catch ( AladdinException exception ) { exception.ShowDialog(); }
    }

/// <summary>
/// Обработчик нажатия кнопки 'btnNextDone'
/// </summary>
private void btnNextDone_Click(object sender, EventArgs e)
    {
    // On a Done page this still asks m_logic for the next page, so finishing is left to that call.
    try { Next(); }
    catch ( AladdinException exception ) { exception.ShowDialog(); }
    }

/// <summary>
/// Обработчик обновления страницы мастера
/// </summary>
private void m_currentPage_Updated(object sender, EventArgs e)
    {
    // PProgress raises Updated through BeginInvoke when called off the UI thread, so this
    // RefreshUI, and any automatic Next it triggers, runs on the form's thread.
    try { RefreshUI(); }
    catch ( AladdinException exception ) { exception.ShowDialog(); }
    }
}
}
