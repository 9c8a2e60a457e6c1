namespace Aladdin.Wizard
{
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms; 
using Aladdin.Services;

////////////////////////////////////////////////////////////////////////////////
// Класс PProgress реализует страницу отображения прогресса выполнения задачи.
//
public class PProgress : UserControl, IPageLogic
{
// переменные компоновки
//
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Runs with SynchronizingObject set to this control, so Elapsed is raised on the UI thread and
    /// may touch lPassed directly.
    /// </summary>
    private System.Timers.Timer tPassed;
    private System.Windows.Forms.Label lPassed;
    private System.Windows.Forms.TextBox tbDescription;
    private TaskList tlTasks;
    private string m_name;                              // имя страницы
    private string m_description;                       // описание страницы
    private ProgressState m_state;                      // состояние отображения прогресса выполнения
    private AsyncWorker m_worker;                       // рабочий поток для выполнения задачи
    /// <summary>
    /// Delegates kept in fields so SetWorker can detach exactly what it attached when the worker is
    /// replaced.
    /// </summary>
    private EventHandler m_completed;                   // обработчик события выполнения действия
    private AsyncWorker.TerminatedEventHandler m_terminated;// обработчик события прекращения действия
    private bool m_isCompleted;                         // признак выполнения действия
    private bool m_isTerminated;                        // признак прерывания действия
    private DateTime m_startTime;                       // время начала работы
    private string[] m_updateArgs = new string[1];      // аргументы передачи для обновления интерфейса в потоке
    private System.Windows.Forms.ImageList ilTaskStatus;
    private TextBox tbInfo;
    public string InfoText
    {
        get { return tbInfo.Text; }
        set { tbInfo.Text = value; }
    }

// Конструктор - создает страницу отображения прогресса выполнения задачи
//
public PProgress( string name, string description, AsyncWorker worker )
    {
    // переменные компоновки
    //
    InitializeComponent();

    // имя и описание страницы
    //
    m_name          = name;
    m_description   = description;
    
    // обработчики событий
    //
    m_completed     = new EventHandler( m_worker_Completed );
    // Handlers are built before SetWorker, which subscribes them, so they must exist first.
    m_terminated    = new AsyncWorker.TerminatedEventHandler( m_worker_Terminated );
    
    // создание объекта отображения прогресса выполнения
    //
    m_state = new ProgressState( this );
    
    // присоединение обработчиков событий от состояния
    //
    m_state.Updated += new ProgressState.UpdatedHandler( m_state_Updated );
    
    // установка рабочего процесса
    //
    SetWorker( worker );
    }

/// <summary>
/// Установка процесса
/// </summary>
public void SetWorker( AsyncWorker worker )
    {
    // отсоединение обработчиков от старого рабочего процесса
    //
    if ( m_worker != null )
        {
        // Detaching from the old worker keeps its late Completed or Terminated events from marking
        // this page done or aborted.
        m_worker.Completed  -= m_completed;
        m_worker.Terminated -= m_terminated;
        }
    
    // присоединение обработчиков к новому рабочему процессу
    //
    if ( worker != null )
        {
        // A null worker leaves the page unsubscribed; OnShow and OnHide then fail on m_worker.
        worker.Completed  += m_completed;
        worker.Terminated += m_terminated;
        }
    
    // установка нового рабочего процесса
    //
    m_worker = worker;
    }

/// <summary>
/// Установка заголовка страницы
/// </summary>
/// <param name="header">Заголовок страницы</param>
public void SetHeader( string header )
    {
    m_name = header;
    }

/// <summary>
/// Установка описания страницы
/// </summary>
/// <param name="description">Описание страницы</param>
public void SetDescription( string description )
    {
    m_description = description;
    }

/// <summary>
/// Обработчик завершения выполнения задачи
/// </summary>
private void m_worker_Completed( object sender, EventArgs e )
    {
    // задача выполнена
    //
    m_isCompleted = true;
    
    // остановка счета
    //
    tPassed.Enabled = false;

    // обновление интерфейса
    //
    Update();

    // вызов события обновления страницы
    //
    OnUpdated();
    }

/// <summary>
/// Обработчик прекращения выполнения задачи
/// </summary>
private void m_worker_Terminated( object sender, AsyncWorker.TerminatedEventArgs e )
    {
    // задача прервана
    //
    m_isTerminated = true;
    
    // остановка счета
    //
    tPassed.Enabled = false;
    
    // обновление интерфейса
    //
    Update();
    
    // вызов события обновления страницы
    //
    OnUpdated();
    
    // ошибка показывается только при непрерванном пользователем выполнении
    //
    if ( e.Aborted || !( e.Reason is AladdinException ) ) return;
    
    // показ диалога ошибки
    //
    ((AladdinException)e.Reason).ShowDialog();
    }

/// <summary>
/// Освобождение ресурсов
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
base.Dispose( disposing );
}


    #region Component Designer generated code
    
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PProgress));
        this.tPassed = new System.Timers.Timer();
        this.lPassed = new System.Windows.Forms.Label();
        this.tbDescription = new System.Windows.Forms.TextBox();
        this.tlTasks = new Aladdin.Wizard.TaskList();
        this.ilTaskStatus = new System.Windows.Forms.ImageList(this.components);
        this.tbInfo = new System.Windows.Forms.TextBox();
        ((System.ComponentModel.ISupportInitialize)(this.tPassed)).BeginInit();
        this.SuspendLayout();
        // 
        // tPassed
        // 
        this.tPassed.Interval = 1000;
        this.tPassed.SynchronizingObject = this;
        this.tPassed.Elapsed += new System.Timers.ElapsedEventHandler(this.tPassed_Elapsed);
        // 
        // lPassed
        // 
        this.lPassed.Location = new System.Drawing.Point(8, 240);
        this.lPassed.Name = "lPassed";
        this.lPassed.Size = new System.Drawing.Size(96, 16);
        this.lPassed.TabIndex = 2;
        this.lPassed.Text = "Время: 00:00:00";
        this.lPassed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // tbDescription
        // 
        this.tbDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.tbDescription.Location = new System.Drawing.Point(8, 224);
        this.tbDescription.Multiline = true;
        this.tbDescription.Name = "tbDescription";
        this.tbDescription.ReadOnly = true;
        this.tbDescription.Size = new System.Drawing.Size(480, 16);
        this.tbDescription.TabIndex = 3;
        this.tbDescription.Text = "";
        this.tbDescription.WordWrap = false;
        // 
        // tlTasks
        // 
        this.tlTasks.ActiveFont = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
        this.tlTasks.Bullets = this.ilTaskStatus;
        this.tlTasks.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
        this.tlTasks.ItemHeight = 24;
        this.tlTasks.Items = new string[] {
        "инициализация",
        "загрузка документов ядра",
        "загрузка документов",
        "сохранение документов ядра",
        "сохранение документов",
        "подтверждение записи",
        "компиляция методов"};
        this.tlTasks.Location = new System.Drawing.Point(136, 48);
        this.tlTasks.Name = "tlTasks";
        this.tlTasks.Size = new System.Drawing.Size(280, 168);
        this.tlTasks.TabIndex = 4;
        // 
        // ilTaskStatus
        // 
        this.ilTaskStatus.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
        this.ilTaskStatus.ImageSize = new System.Drawing.Size(18, 18);
        this.ilTaskStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTaskStatus.ImageStream")));
        this.ilTaskStatus.TransparentColor = System.Drawing.Color.Fuchsia;
        // 
        // tbInfo
        // 
        this.tbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.tbInfo.Location = new System.Drawing.Point(8, 8);
        this.tbInfo.Multiline = true;
        this.tbInfo.Name = "tbInfo";
        this.tbInfo.ReadOnly = true;
        this.tbInfo.Size = new System.Drawing.Size(480, 32);
        this.tbInfo.TabIndex = 5;
        this.tbInfo.Text = "Источник: БД dbhost.example\r\nПриёмник: ФАЙЛ C:\\Documents and Settings" +
            "\\user\\desktop\\plans.xml";
        // 
        // PProgress
        // 
        this.Controls.Add(this.tbInfo);
        this.Controls.Add(this.tlTasks);
        this.Controls.Add(this.tbDescription);
        this.Controls.Add(this.lPassed);
        this.Name = "PProgress";
        this.Size = new System.Drawing.Size(496, 264);
        ((System.ComponentModel.ISupportInitialize)(this.tPassed)).EndInit();
        this.ResumeLayout(false);

    }
    #endregion

/// <summary>
/// Обновление интерфейса в UI-потоке
/// </summary>
private void OnUpdated()
    {
    // No subscriber means the page is not shown by the wizard, so there is nothing to refresh.
    if ( Updated == null )  return;
    
    // Completion and termination can arrive from the worker thread; BeginInvoke queues the refresh
    // on the UI thread without blocking the worker.
    try
        {
        // обновление интерфейса
        //
        if ( InvokeRequired ) BeginInvoke( Updated, new object[] { this, EventArgs.Empty } );
        
        else                  Updated.Invoke( this, EventArgs.Empty );
        }

    // обработка возможных ошибок
    //
    catch ( Exception e )
        {
        // исключение
        //
        throw new ApplicationException( "Событие обновления страницы не обработано.", e );
        }
    }
    
///////////////////////////////////////////////////////////////////////////////
// Интерфейс IPageLogic
public string Header        { get { return m_name; } }
public string Description   { get { return m_description; } }
public Control View         { get { return this; } }
public bool Resizeable      { get { return false; } }
public bool Back            { get { return false; } }
/// <summary>
/// The wizard advances automatically once this turns true, since RefreshUI calls Next for the
/// progress page.
/// </summary>
public bool Next            { get { return m_isCompleted; } }
public bool Done            { get { return false; } }
/// <summary>
/// Cancel stays available so the user can abort; the wizard's cancel logic decides whether to
/// close.
/// </summary>
public bool Cancel          { get { return true; } }
public event EventHandler Updated;

/// <summary>
/// Обработка активации страницы
/// </summary>
public void OnShow()
    {
    // Start time is taken before the timer starts, so the first tick shows about one second.
    try
        {
        // новый запуск: прежнее выполнение страницы не в счет
        //
        m_isCompleted = m_isTerminated = false;

        // запоминаем время начала
        //
        m_startTime = DateTime.Now;

        // запуск счета
        //
        tPassed.Enabled = true;

        // перевод списка задач в начальное состояние
        //
        tlTasks.Reset();
        // Emptying the items makes the first state update's task count differ, which reloads the
        // list from the worker's tasks.
        tlTasks.Items = new string[] {};

        // запуск рабочего процесса
        //
        m_worker.Run( m_state );
        }

    // обработка возможных ошибок
    //
    catch ( Exception e ) { throw new AladdinException( Const.ERR_PROGRESS_NOT_SHOWN, e ); }
    }

/// <summary>
/// Обработка деактивации страницы
/// </summary>
public void OnHide( bool commit )
    {
    // прерывание рабочего процесса
    //
    if ( !commit && m_worker.Running ) m_worker.Terminate();
    
    // остановка счета
    //
    tPassed.Enabled = false;
    }

/// <summary>
/// Обработчик события прошествия интервала
/// </summary>
private void tPassed_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
    // получение текущего значения прошедшего интервала
    //
    TimeSpan timeSpan = DateTime.Now - m_startTime;

    // обновление элемента отображения прошедшего времени
    //
    lPassed.Text = "Время: " + timeSpan.Hours.ToString( "00" )
                      + ":"  + timeSpan.Minutes.ToString( "00" )
                      + ":"  + timeSpan.Seconds.ToString( "00" );
    }

/// <summary>
/// Обработчик обновления отоборажения выполнения задачи
/// </summary>
private void m_state_Updated( bool next, string description )
    {
    // Runs on the UI thread via ProgressState, so list and text box are changed directly.
    try
        {
        // подготовка списка задач
        //
        if ( m_state.Tasks.Length != tlTasks.Items.Length )
            {
            // установка новой структуры списка задач
            //
            tlTasks.Items = m_state.Tasks;
            }
        
        // переход к следующей задаче
        //
        if ( next ) tlTasks.Next();
        
        // установка описания задачи
        //
        tbDescription.Text = description;
        }

    // обработка ошибок
    //
    catch ( Exception e ) { AladdinException exception = new AladdinException( Const.ERR_STATUS_UPDATE_FAILED, e );
                            // Step flag and description are attached so the error dialog shows
                            // which update failed.
                            exception.AddParameter( Const.PARM_NEXT, next );
                            exception.AddParameter( Const.PARM_DESCRIPTION, description );
                            throw exception; }
    }
}

////////////////////////////////////////////////////////////////////////////////
// Состояние отображения прогресса выполнения
//
public class ProgressState
{
// Типы и константы
//
                    // обработчик обновления состояния в UI-потоке
                    //
                    internal delegate void UpdatedHandler( bool next, string description );

// Переменные
//
private Control m_host;                                     // элемент отображения состояния
/// <summary>
/// Starts empty, never null, so length comparisons in the page work before the worker sets a list.
/// </summary>
private string[] m_tasks = new string[0];                   // текущий список задач


// Свойства
//
    // список задач
    //
    internal string[] Tasks { get { lock ( this ) return m_tasks; } }
        
// Конструктор
//  
internal ProgressState( Control host )
    {
    // The host decides the thread for updates: calls from other threads are posted to its UI
    // thread.
    m_host = host;
    }


// Вызывает событие обновления состояния в UI-потоке
//
private void OnUpdated( bool next, string description )
    {
    // With no subscriber the update is dropped rather than queued.
    if ( Updated == null )  return;
    
    // обновление интерфейса
    //
    if ( m_host.InvokeRequired ) m_host.BeginInvoke( Updated, new object[] { next, description } );
    
    else                         Updated( next, description );
    }

////////////////////////////////////////////////////////////////////////////////
// Публичные методы
//

    // событие обновления состояния
    //
    internal event UpdatedHandler Updated;

// Установить список задач
//
public void SetTasksList( string[] tasks )
    {
    // Locked so a UI-thread read through Tasks sees either the old or the new array, never a torn
    // assignment.
    lock ( this ) m_tasks = tasks;
    }

// Очистить
//
public void Clear() { m_tasks = new string[0]; }

// Перейти к следующей задаче
//
public void Next() { OnUpdated( true, string.Empty ); }

// Обновить описание задачи
//
public void Update( string description ) { OnUpdated( false, description ); }
}

///////////////////////////////////////////////////////////////////////////////
}
