/*
 * Заглушка таймера Kernel32.dll (QueryPerformanceCounter/QueryPerformanceFrequency),
 * которого нет вне Windows; используется классом Aladdin.Services.PerformanceTimer.
 * Счётчик — CLOCK_MONOTONIC в наносекундах, частота 1e9.
 */
#include <time.h>

int QueryPerformanceCounter(long long *value)
{
	struct timespec now;

	if (clock_gettime(CLOCK_MONOTONIC, &now)) return 0;
	*value = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(long long *value)
{
	*value = 1000000000LL;
	return 1;
}
