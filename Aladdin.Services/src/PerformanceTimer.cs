using System;
using System.Runtime.InteropServices;

namespace Aladdin.Services
{
	///////////////////////////////////////////////////////////////////////////
	// Таймер с высокой точностью
	public class PerformanceTimer
	{
		// быстродействие аппаратных часов
		private static long 	_freq;
		// времены последнего запуска
		private static long 	_now;
		// состояние таймера
		private static bool 	_running;

		///////////////////////////////////////////////////////////////////////
		// интерфейс DLL
		[DllImport("Kernel32.dll")] 
		private static extern bool QueryPerformanceCounter(out long value); 
		/// <summary>
		/// Both calls read the hardware counter, whose values are in ticks; the frequency is in
		/// ticks per second.
		/// </summary>
		[DllImport("Kernel32.dll")] 
		private static extern bool QueryPerformanceFrequency( out long value );

		///////////////////////////////////////////////////////////////////////
		// определение быстродействия аппаратных часов
		static PerformanceTimer()
		{
			// A zero frequency would make every later division fail, so the type refuses to load
			// instead; any later use then throws TypeInitializationException.
			if( 
				QueryPerformanceFrequency( out _freq ) == false || _freq == 0 )
			{
				// The high-performance timer is not supported.
				throw new ApplicationException( 
					 "Аппаратное обеспечение не поддерживает высокоточный таймер." );
			}
			// The state is shared by the whole process, so only one interval can be measured at a
			// time.
			_running = false;
		}

		///////////////////////////////////////////////////////////////////////
		// Stop a running operation, and return the interval in seconds 
		// of that operation.
		// This method will throw an exception if there is no
		// operation already underway.
		public static double Stop()
		{
			long		result;
			// ensure that the operation is underway
			if( !_running )
			{
				// The flag is cleared before the wraparound check, so a failed Stop still allows a
				// new Start.
				throw new ApplicationException( "Таймер не запущен." );
			}
			// get the "Now" time
			QueryPerformanceCounter( out result );
			// flag the operation as finished
			 _running = false;
			// ensure that we haven't wrapped around
			if( result < _now ) 
			{
				// The period in the message divides only the 32-bit maximum, not the real 64-bit
				// range of the counter.
				throw new ApplicationException("Вам очень повезло и Вы поймали момент сброса " +
					"системного таймера. Такое случается раз в " + ( 0x7fffffff / _freq ).ToString() + 
					" секунд. Подождите немного и попробуйте запустить тест ещё раз :))");
			}
			// return the difference, in seconds
			return ( (double)result - (double)_now ) / (double)_freq;
		}

		///////////////////////////////////////////////////////////////////////
		// Starts a new operation.
		// This method will throw an exception if there is
		// already a running operation
		public static void Start()
		{
			// Ensure that there is not an operation already running.
			if( _running )
			{
				throw( new ApplicationException( "Таймер уже запущен." ) );
			}
			// flag the operation as started
			_running = true;
			// Mark the current time, in units of clock ticks
			QueryPerformanceCounter( out _now );
		}
	}
}
