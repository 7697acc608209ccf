/* Stand-in for the UnityCapture virtual-camera plug-in: each capture device takes frames of its
   fixed 1280x720 ARGB format and counts the frames and bytes it receives; it prints a line on the
   first frame and every 300th. There is no GPU here, so textures are refused. */
#include <stdio.h>
#include <stdlib.h>

#define FRAME_BYTES (1280LL * 720 * 4)
#define DEVICES 10

static long long frames[DEVICES], bytes[DEVICES];
static unsigned int sums[DEVICES];

void *CaptureCreateInstance(int device)
{
    int *instance = malloc(sizeof(int));
    *instance = device < 0 || device >= DEVICES ? 0 : device;
    return instance;
}

void CaptureDeleteInstance(void *instance) { free(instance); }

int CaptureSendArray(void *instance, const unsigned char *buffer, int timeout, int doubleBuffering, int resize, int mirror)
{
    if (!instance || !buffer) return 101; /* ERROR_PARAMETER */
    int d = *(int *)instance;
    unsigned int sum = 0;
    for (long long i = 0; i < FRAME_BYTES; i++) sum += buffer[i];
    sums[d] = sum;
    bytes[d] += FRAME_BYTES;
    if (++frames[d] == 1 || frames[d] % 300 == 0) {
        printf("UnityCapture device %d: %lld frames, %lld bytes received\n", d + 1, frames[d], bytes[d]);
        fflush(stdout);
    }
    return 0;
}

int CaptureSendTexture(void *instance, void *texture, int timeout, int doubleBuffering, int resize, int mirror, int linear)
{
    return 100; /* ERROR_UNSUPPORTEDGRAPHICSDEVICE */
}

/* For tests: what a device has received (index 0 is CaptureDevice1). */
long long CaptureFrames(int device) { return frames[device]; }
long long CaptureBytes(int device) { return bytes[device]; }
unsigned int CaptureLastSum(int device) { return sums[device]; }
