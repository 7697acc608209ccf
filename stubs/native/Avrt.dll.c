/* Stand-in for the Windows Avrt (multimedia class scheduler) calls: registering a task succeeds
   with a handle, whose priority is kept; reverting releases it. */
#include <stdint.h>

static int registered, priority;

void *AvSetMmThreadCharacteristicsW(const uint16_t *taskName, unsigned int *taskIndex)
{
    if (taskName == 0 || taskName[0] == 0)
        return 0;
    registered = 1;
    if (taskIndex)
        *taskIndex = 1;
    return (void *)1;
}

int AvSetMmThreadPriority(void *handle, int newPriority)
{
    if (handle != (void *)1 || !registered || newPriority < -2 || newPriority > 2)
        return 0;
    priority = newPriority;
    return 1;
}

int AvRevertMmThreadCharacteristics(void *handle)
{
    if (handle != (void *)1 || !registered)
        return 0;
    registered = 0;
    priority = 0;
    return 1;
}
