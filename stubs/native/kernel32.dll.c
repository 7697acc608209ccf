/* Stand-in for the Windows kernel32 calls that the code imports: the performance counter reads the
   monotonic clock in nanoseconds. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *value)
{
    *value = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *value)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *value = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}
