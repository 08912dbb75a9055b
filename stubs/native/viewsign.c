/*
 * viewsign.c - a stand-in for the GemView pen driver VIEW_SIGN.dll, built as libviewsign.so and
 * reached through Mono's dllmap (src/SigToolESIDeviceGV.dll.config). It serves exactly the entry
 * points that SollaRix.GemViewAPIs declares, and gives the pen samples from a text file instead of
 * a digitizer. Written from its callers (GemViewAPIs, GemView); no driver code is used.
 *
 * Environment, read at the time of each call (tests set it in-process):
 *   SIGTOOL_PEN_SAMPLES=PATH   the samples file, (re)opened by openDevice / WTopenDevice. One
 *                              sample a line: "button x y pressure" (decimal integers, separated by
 *                              blanks). Blank lines and lines starting with '#' are skipped. A line
 *                              "fail" (or any other line that is not four integers) is a read
 *                              failure: getPackets returns -1 for it. No variable or no file: no
 *                              samples.
 *   SIGTOOL_PEN_UNPLUGGED=1    the pen is not connected: HW_GET_STATUS gives DEVICE_NOT_CONNECTED
 *                              and the open calls fail.
 *   SIGTOOL_PEN_REFUSE_OPEN=1  the open calls fail (the driver refuses the open).
 *
 * Return conventions, as the callers take them:
 *   getDeviceInfo  bytes written to the buffer (for text: its length without the terminating NUL),
 *                  -1 for an index not served or a NULL buffer.
 *   open/close     0 on success (GemView.Open sets Error on any other value), -1 on failure.
 *   getPackets     1 for a sample, 0 when no sample is waiting, -1 for a read failure.
 * On a failure errno is set, which Mono reports through Marshal.GetLastWin32Error (SetLastError).
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* GemViewAPIs.DeviceInfoIndex, the indexes GemView queries */
enum {
    HW_GET_STATUS = 1,
    HW_GET_AXIS_X,
    HW_GET_AXIS_Y,
    HW_GET_PRESSURE,
    HW_GET_VENDOR,
    HW_GET_PRODUCT
};

/* GemViewAPIs.DeviceStatus */
enum { DEVICE_CONNECTED = 0, DEVICE_NOT_CONNECTED = 1 };

/* GemViewAPIs.CryptographyType (sent as one byte) */
enum { NO_ENCRYPTION = 0, SM4 = 1, AES = 2 };

#define DEFAULT_AXIS_MIN_X 0
#define DEFAULT_AXIS_MAX_X 10262
#define DEFAULT_AXIS_MIN_Y 0
#define DEFAULT_AXIS_MAX_Y 7422
#define PRESSURE_MAX 1023
#define TU_CENTIMETERS 2             /* axis units, as in the Wintab pkt.h the callers cite */
#define WRITABLE_WIDTH_MM 217        /* a GemView 10's writable area, 217 x 136 mm */
#define WRITABLE_HEIGHT_MM 136

#define DRIVER_VENDOR "Evrinex"
#define DRIVER_PRODUCT "GemView Pen"

#define IDLE_POLL_US 1000            /* pause when no sample is waiting, so a polling caller idles */

/* GemViewAPIs.AXIS */
typedef struct {
    int32_t axMin;
    int32_t axMax;
    int32_t axUnits;
    uint32_t axResolution;           /* lines per unit as 16.16 fixed point (Wintab FIX32) */
} AXIS;

/* GemViewAPIs.PACKET */
typedef struct {
    int32_t btn;
    int32_t X;
    int32_t Y;
    int32_t Press;
} PACKET;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int opened;                   /* the device is open */
static FILE *samples;                /* the samples file of the current open, or NULL */
static unsigned char encrypt_type = NO_ENCRYPTION;

static int env_is_one(const char *name)
{
    const char *v = getenv(name);
    return v != NULL && strcmp(v, "1") == 0;
}

static int pen_connected(void)
{
    return !env_is_one("SIGTOOL_PEN_UNPLUGGED");
}

/* Copies text with its NUL into buffer and returns the text length in bytes. */
static int put_text(void *buffer, const char *text)
{
    size_t n = strlen(text);
    memcpy(buffer, text, n + 1);
    return (int)n;
}

EXPORT int getDeviceInfo(int index, void *buffer)
{
    if (buffer == NULL) {
        errno = EINVAL;
        return -1;
    }
    switch (index) {
    case HW_GET_STATUS: {
        int32_t status = pen_connected() ? DEVICE_CONNECTED : DEVICE_NOT_CONNECTED;
        memcpy(buffer, &status, sizeof status);
        return (int)sizeof status;
    }
    case HW_GET_AXIS_X:
    case HW_GET_AXIS_Y: {
        int x = index == HW_GET_AXIS_X;
        AXIS axis;
        axis.axMin = x ? DEFAULT_AXIS_MIN_X : DEFAULT_AXIS_MIN_Y;
        axis.axMax = x ? DEFAULT_AXIS_MAX_X : DEFAULT_AXIS_MAX_Y;
        axis.axUnits = TU_CENTIMETERS;
        axis.axResolution = (uint32_t)((axis.axMax - axis.axMin + 1) * 10
                                       / (x ? WRITABLE_WIDTH_MM : WRITABLE_HEIGHT_MM)) << 16;
        memcpy(buffer, &axis, sizeof axis);
        return (int)sizeof axis;
    }
    case HW_GET_PRESSURE: {
        int32_t max = PRESSURE_MAX;
        memcpy(buffer, &max, sizeof max);
        return (int)sizeof max;
    }
    case HW_GET_VENDOR:
        return put_text(buffer, DRIVER_VENDOR);
    case HW_GET_PRODUCT:
        return put_text(buffer, DRIVER_PRODUCT);
    default:
        errno = EINVAL;
        return -1;
    }
}

static int open_device(void)
{
    int ret = 0;
    pthread_mutex_lock(&lock);
    if (samples != NULL) {
        fclose(samples);
        samples = NULL;
    }
    opened = 0;
    if (!pen_connected()) {
        errno = ENODEV;
        ret = -1;
    } else if (env_is_one("SIGTOOL_PEN_REFUSE_OPEN")) {
        errno = EACCES;
        ret = -1;
    } else {
        const char *path = getenv("SIGTOOL_PEN_SAMPLES");
        if (path != NULL && *path != '\0')
            samples = fopen(path, "r");  /* a missing file gives no samples */
        opened = 1;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

static int close_device(void)
{
    pthread_mutex_lock(&lock);
    if (samples != NULL) {
        fclose(samples);
        samples = NULL;
    }
    opened = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Reads the next sample: 1 with *packet filled, 0 for none waiting, -1 for a read failure. */
static int get_packet(PACKET *packet)
{
    char line[256];
    int ret = 0;

    if (packet == NULL) {
        errno = EINVAL;
        return -1;
    }
    pthread_mutex_lock(&lock);
    if (!opened) {
        errno = EBADF;
        ret = -1;
    } else {
        while (samples != NULL && fgets(line, sizeof line, samples) != NULL) {
            char *p = line + strspn(line, " \t\r\n");
            int btn, x, y, press, end = 0;
            if (*p == '\0' || *p == '#')
                continue;
            if (sscanf(p, "%d %d %d %d %n", &btn, &x, &y, &press, &end) == 4 && p[end] == '\0') {
                packet->btn = btn;
                packet->X = x;
                packet->Y = y;
                packet->Press = press;
                ret = 1;
            } else {
                errno = EIO;             /* "fail" or a malformed line */
                ret = -1;
            }
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    if (ret == 0)
        usleep(IDLE_POLL_US);
    return ret;
}

EXPORT int openDevice(void)
{
    return open_device();
}

EXPORT int closeDevice(void)
{
    return close_device();
}

EXPORT int getPackets(PACKET *penPacket)
{
    return get_packet(penPacket);
}

/* The Wintab-style forms; withMouse (a 4-byte BOOL) has no effect on the stand-in. */
EXPORT int WTopenDevice(int withMouse)
{
    (void)withMouse;
    return open_device();
}

EXPORT int WTcloseDevice(void)
{
    return close_device();
}

EXPORT int WTgetPackets(PACKET *penPacket)
{
    return get_packet(penPacket);
}

/* Returns a 4-byte BOOL. */
EXPORT int getEncryptType(unsigned char *cryptoType)
{
    if (cryptoType == NULL) {
        errno = EINVAL;
        return 0;
    }
    pthread_mutex_lock(&lock);
    *cryptoType = encrypt_type;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Returns a 4-byte BOOL; a type outside CryptographyType is rejected. */
EXPORT int setEncryptType(unsigned char cryptoType)
{
    if (cryptoType > AES) {
        errno = EINVAL;
        return 0;
    }
    pthread_mutex_lock(&lock);
    encrypt_type = cryptoType;
    pthread_mutex_unlock(&lock);
    return 1;
}
