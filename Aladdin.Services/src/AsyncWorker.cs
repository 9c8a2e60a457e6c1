/*
 * Base for running one job on a background thread: Run stores the caller's state in m_state and
 * starts the subclass's Execute on a new thread. Callers can poll Running, block in Wait or stop
 * the thread with Terminate; all three use the thread Run created, so Run must come first.
 * OnCompleted and OnTerminated raise the Completed and Terminated events and wrap any handler
 * exception in AladdinException.
 */
using System;
using System.Threading;
using System.Globalization;

namespace Aladdin.Services
{
	/// <summary>
	/// Общий класс для асинхронного выполнения задач в дочернем потоке.
	/// </summary>
	public abstract class AsyncWorker
	{
		// Типы событий

		// Параметры события аварийного завершения рабочего потока. 
		public class TerminatedEventArgs : EventArgs
		{
			private Exception m_reason;
			private bool      m_aborted;

			/// <summary>
			/// Aborted is decided by the innermost exception, so a ThreadAbortException wrapped
			/// inside an AladdinException still counts as an abort.
			/// </summary>
			public TerminatedEventArgs(Exception reason)
			{
				Exception failure = reason;
				while (failure.InnerException != null) 
					failure = failure.InnerException;

				// проверяем причину вызова
				m_aborted = (failure is ThreadAbortException);
				m_reason  = reason;
			}

			public Exception Reason
			{
				get { return m_reason; }
			}

			public bool Aborted
			{
				get { return m_aborted; }
			}
		}

		// Метод обработки события Terminated.
		public delegate void TerminatedEventHandler(
			object sender, AsyncWorker.TerminatedEventArgs e);

		// Поля объекта
		protected readonly object m_syncRoot = new object();

		protected Thread m_worker;
		protected object m_state;

		// Закрытые события объекта
		private EventHandler              m_completed;
		private TerminatedEventHandler    m_terminated;

		// Общедоступные события объекта
		public event EventHandler Completed
		{
			// Synchronized makes add and remove lock on this instance, so concurrent subscriptions
			// are serialized.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]add
			{
				m_completed	      += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]remove
			{
				m_completed	      -= value;
			}
		}

		public event TerminatedEventHandler Terminated
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]add
			{
				m_terminated  += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]remove
			{
				m_terminated  -= value;
			}
		}

		// Свойства объекта
		public bool Running
		{
			get { return m_worker.IsAlive; }
		}

		// Методы объекта
		public void Terminate()
		{
			// The 10000 ms Join limit turns a thread that outlives the abort into a timeout; that
			// exception is caught below and wrapped too, so callers get one AladdinException
			// whatever failed.
			try 
			{
				// прерываем рабочий поток не вызывая обработчик Terminated
				m_worker.Abort();
				
				// ожидаем завершения рабочего потока
				if (m_worker.Join(10000) == false)
					throw new AladdinException("Время ожидания операции вышло.");
			}
			catch (Exception exc)
			{
				throw new AladdinException("Рабочий поток не прерван.", exc);
			}
		}

		[MTAThread]
		protected abstract void Execute();

		public void Run(object state)
		{
			try
			{
				m_state = state;

				m_worker = new Thread(new ThreadStart(this.Execute));
				// A background thread does not keep the process alive after the foreground threads
				// end.
				m_worker.IsBackground = true;
				// Execute runs with the invariant culture, so its number and date formatting does
				// not follow the user's locale.
				m_worker.CurrentCulture = CultureInfo.InvariantCulture;
				m_worker.Start();
			}
			catch (Exception exc)
			{
				// A failure to create or start the thread is not thrown to the caller but reported
				// through Terminated; with no handler attached nothing is reported.
				this.OnTerminated(exc);
			}
		}

		public void Wait()
		{
			// ожидаем завершения рабочего потока
			m_worker.Join();
		}

		protected virtual void OnCompleted(EventArgs e)
		{
			// With no subscriber the event is skipped and nothing is raised.
			if (m_completed == null) return;

			try 
			{
				m_completed(this, e);
			}
			catch(Exception exc)
			{
				throw new AladdinException("Событие завершения рабочего потока не обработано.", exc);
			}
		}

		protected virtual void OnTerminated(Exception reason)
		{
			// Builds TerminatedEventArgs only when someone listens; a handler's exception is
			// wrapped and thrown back to the caller of OnTerminated.
			if (m_terminated == null) return;

			try 
			{
				m_terminated(this, new TerminatedEventArgs(reason));
			}
			catch (Exception exc)
			{
				throw new AladdinException("Событие прерывания рабочего потока не обработано.", exc);
			}
		}
	}
}
