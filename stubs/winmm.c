/* Stand-in for the Windows winmm.dll on Mono/Linux (built as libwinmm.so beside the exe).
 * timeBeginPeriod/timeEndPeriod set the system timer resolution on Windows; Linux timers
 * need no such request, so both do nothing and return 0 (TIMERR_NOERROR). */
#include <stdint.h>

uint32_t timeBeginPeriod(uint32_t uPeriod)
{
	(void)uPeriod;
	return 0;
}

uint32_t timeEndPeriod(uint32_t uPeriod)
{
	(void)uPeriod;
	return 0;
}
