using System;
using System.Collections;

namespace Aladdin.Utils.Docman2
{
	using Aladdin.Services;
	using Aladdin.Wizard;

	/// <summary>
	/// Мастер, управляющий порядком вывода страниц.
	/// </summary>
	internal class Docman2 : IWizardLogic
	{
		/// <summary>
		/// Параметры работы мастера.
		/// </summary>
		private Hashtable m_wizardData;
		/// <summary>
		/// Страницы выбора источника и приёмника данных.
		/// </summary>
		private Pages.PDataSource m_pageDataSource, m_pageDataTarget;
		/// <summary>
		/// Страницы, на которых выводятся данные.
		/// </summary>
		private IPageLogic m_pageWelcome, m_pageResultsView, m_pageDataView;
		/// <summary>
		/// Страница индикации передачи данных от источника к приёмнику.
		/// </summary>
		private PProgress m_pageDoImport;
		/// <summary>
		/// Индекс текущего шага мастера.
		/// </summary>
		private int m_step;

		/// <summary>
		/// Инициализация параметров работы приложения.
		/// </summary>
		private void Initialize()
		{
			// Every page gets this same table, so values written by one page are read by the later
			// ones. Calling this again on restart replaces the table and all pages, so nothing
			// from the previous run carries over.
			m_wizardData = new Hashtable();
			m_pageDataSource = new Pages.PDataSource(m_wizardData, Const.WIZARD_SOURCE);
			m_pageDataTarget = new Pages.PDataSource(m_wizardData, Const.WIZARD_TARGET);
			m_pageDataView = new Pages.PDataList(m_wizardData);
			m_pageResultsView = new Pages.PResultView(m_wizardData);
			m_pageWelcome = new Pages.PWelcome(m_wizardData);
			// The progress page starts with no worker. A writer is attached to it only when step 4
			// is reached.
			m_pageDoImport = new PProgress("", "", (AsyncWorker)null);
			// The value -1 marks that no page has been shown yet. The first Next then moves to
			// step 0 without checking whether a current page is Done.
			m_step = -1;
			// Hashtable.Add throws on a duplicate key. That is fine here only because the table
			// was just created.
			m_wizardData.Add(Const.WIZARD_TASK_ID, Const.DEFAULT_WIZARD_TASK);
			// The source and target entries start as null. The PDataSource pages are given these
			// keys so they can fill them in.
			m_wizardData.Add(Const.WIZARD_SOURCE, null);
			m_wizardData.Add(Const.WIZARD_TARGET, null);
		}

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public Docman2()
		{
			try
			{
				Initialize();
			}
			catch(Exception exc)
			{
				throw new AladdinException(Const.ERR_DOCMAN_NOT_INITIALIZED, exc);
			}
		}

		/// <summary>
		/// Обработка события отмены пользователем работы мастера.
		/// </summary>
		/// <returns>true - работа мастера будет прервана, false - нет.</returns>
		public bool Cancel()
		{
			return true;
		}

		/// <summary>
		/// Определяет текст, который будет выведен в заголовке окна мастера.
		/// </summary>
		public string Title { get{ return Const.TXT_WIZARD_CAPTION; }}

		/// <summary>
		/// Выполняет необходимые действия при нажатии кнопки "Back".
		/// </summary>
		public void Back()
		{
			m_step--;
		}
		
		/// <summary>
		/// Переход к следующей странице мастера в ответ на нажатие кнопки "Next".
		/// В случае, если пользователем была нажата кнопка "Finish", обработка завершается переводом выполнения в Main.
		/// </summary>
		/// <returns>Страница мастера, которая должна быть выведена на экран.</returns>
		public IPageLogic Next()
		{
			try
			{
				// Once the current page reports Done, the wizard either restarts or closes the
				// application. Otherwise it just advances one step.
				if(m_step>-1 && GetPage().Done)
				{
					// Only the presence of the key is checked. Its value is never read.
					if(m_wizardData.Contains(Const.WIZARD_RESTART))
					{
						Initialize();
						// The step is set directly to 0 so the restart lands on the welcome page
						// of the fresh state, not on step 1.
						m_step = 0;
						return GetPage();
					}
					else
					{
						System.Windows.Forms.Application.Exit();
						return GetPage();
					}
				}
				m_step++;
				return GetPage();
			}
			catch(Exception exc)
			{
				throw new AladdinException(Const.ERR_NEXT_FAILED, exc);
			}
		}
		
		/// <summary>
		/// Определяет страницу, которая должна быть выведена в окне мастера.
		/// </summary>
		/// <returns>Страница мастера.</returns>
		private IPageLogic GetPage()
		{
			global::Docman2.Data.DataProvider source = null, target = null;
			try
			{
				// The step order is fixed: 0 welcome, 1 source, 2 record list, 3 target, 4
				// transfer, 5 results. Next and Back only move the index by one.
				switch(m_step)
				{
					case 0: return m_pageWelcome;
					case 1: return m_pageDataSource;
					case 2: return m_pageDataView;
					case 3: return m_pageDataTarget;
					case 4: 
						// These casts read what the source and target pages stored. If either
						// entry is still null, the DisplayName access below throws, and the error
						// is reported as ERR_PAGE_NOT_GET together with the step.
						source = (global::Docman2.Data.DataProvider)m_wizardData[Const.WIZARD_SOURCE];
						target = (global::Docman2.Data.DataProvider)m_wizardData[Const.WIZARD_TARGET];
						m_pageDoImport.SetHeader(Const.TXT_PLEASE_WAIT);
						m_pageDoImport.SetDescription(Const.TXT_DATA_TRANSFER);
						// A new DataWriter is created every time step 4 is reached. Coming back to
						// this step after Back therefore runs the transfer with a fresh writer
						// over the current wizard data.
						m_pageDoImport.SetWorker(new global::Docman2.Workers.DataWriter(m_wizardData));
						m_pageDoImport.InfoText = "Источник: " + source.DisplayName + System.Environment.NewLine +
							"Приёмник: " + target.DisplayName;
						return m_pageDoImport;
					case 5: return m_pageResultsView;
					// Any step outside 0..5 ends up here. The catch below then wraps it with the
					// step value attached.
					default: throw new AladdinException(Const.ERR_PAGE_MISSING);
				}
			}
			catch(Exception exc)
			{
				AladdinException exception = new AladdinException(Const.ERR_PAGE_NOT_GET, exc);
				// The step index is attached so the error shows which page of the wizard failed.
				exception.AddParameter(Const.PARM_WIZARD_STATE, m_step);
				throw exception;
			}
		}
	}
}
