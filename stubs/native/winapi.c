/*
 * winapi.c - a stand-in for the Windows API that answers from the X server and from environment
 * variables. Built as libwinapi.so, it is what Mono's dllmap (src/SigToolESIDeviceGV.dll.config)
 * loads for user32, gdi32, shcore, setupapi, hid and wtsapi32. It serves exactly the entry points
 * that SollaRix.WinAPIs declares, with the same struct layouts and character sets (CharSet.Ansi
 * and CharSet.Auto strings are UTF-8 under Mono, CharSet.Unicode ones UTF-16). Written from its
 * callers; no Windows code is used.
 *
 * Displays: one adapter per monitor of the X server, read through Xinerama as Mono's WinForms
 * reads them, named as Mono's Screen.DeviceName names them ("Display 0", "Display 1", ...);
 * monitor 0 is the primary. The RandR monitors give each one its name (e.g. GEMVIEW) and its size
 * in millimetres. Detaching a display (ChangeDisplaySettingsEx) only changes the state kept
 * in this process: the X server keeps showing it.
 *
 * Environment, read at the time of each call (tests set it in-process):
 *   SIGTOOL_HID_DEVICES      the HID device paths plugged in, ';' between paths (at most 255
 *                            characters each; longer ones are left out). Unset: none.
 *   SIGTOOL_CLIENT_ADDRESS   the remote session's client address, dotted IPv4, for
 *                            WTSQuerySessionInformation(WTSClientAddress). Unset: that query fails.
 *
 * Handles: GDI objects, device information sets and WTS buffers are memory of this library, kept
 * in a list; a handle not in the list (one Mono or libgdiplus made) is ignored and never
 * dereferenced. A bitmap's handle is the libgdiplus GpBitmap that holds its pixels, which is what
 * Mono's Image.FromHbitmap takes for an HBITMAP; the Gdip* functions are looked up at run time in
 * the libgdiplus that Mono's System.Drawing has loaded (linking it made Mono crash at exit).
 *
 * Error codes of calls declared with SetLastError go to errno, where Mono's
 * Marshal.GetLastWin32Error reads them.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/Xinerama.h>
#include <X11/extensions/Xrandr.h>
#include <arpa/inet.h>
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <pwd.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define TRUE 1
#define FALSE 0

/* Windows error codes */
#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_USER_BUFFER 1784
#define S_OK 0
#define E_INVALIDARG ((int32_t)0x80070057)

/* ------------------------------------------------------------------------------------------ */
/* Structures, as WinAPIs lays them out                                                         */
/* ------------------------------------------------------------------------------------------ */

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;

/* DISPLAY_DEVICE, CharSet.Ansi (DISPLAY_DEVICEA) */
typedef struct {
    uint32_t cb;
    char DeviceName[32];
    char DeviceString[128];
    uint32_t StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICEA;
_Static_assert(sizeof(DISPLAY_DEVICEA) == 424, "DISPLAY_DEVICE");

/* DEVMODE, CharSet.Ansi (DEVMODEA, the display fields of its unions) */
typedef struct {
    char dmDeviceName[32];
    int16_t dmSpecVersion, dmDriverVersion;
    uint16_t dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t dmPositionX, dmPositionY;
    int32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2;
    int32_t dmPanningWidth, dmPanningHeight;
} DEVMODEA;
_Static_assert(sizeof(DEVMODEA) == 156, "DEVMODE");
_Static_assert(offsetof(DEVMODEA, dmFields) == 40, "DEVMODE.dmFields");
_Static_assert(offsetof(DEVMODEA, dmBitsPerPel) == 104, "DEVMODE.dmBitsPerPel");
#define DEVMODE_MIN_SIZE offsetof(DEVMODEA, dmICMMethod)

#define DM_POSITION 0x00000020u
#define DM_DISPLAYORIENTATION 0x00000080u
#define DM_BITSPERPEL 0x00040000u
#define DM_PELSWIDTH 0x00080000u
#define DM_PELSHEIGHT 0x00100000u
#define DM_SPECVERSION 0x0401

#define ENUM_CURRENT_SETTINGS (-1)
#define EDD_GET_DEVICE_INTERFACE_NAME 0x00000001u

#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x00000001u
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x00000004u
#define DISPLAY_DEVICE_ACTIVE 0x00000001u     /* monitors */
#define DISPLAY_DEVICE_ATTACHED 0x00000002u   /* monitors */

#define CDS_NORESET 0x10000000u
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_FAILED (-1)
#define DISP_CHANGE_BADMODE (-2)
#define DISP_CHANGE_BADPARAM (-5)

/* DISPLAYCONFIG_* */
typedef struct { uint32_t Numerator, Denominator; } DISPLAYCONFIG_RATIONAL;
typedef struct {
    LUID adapterId;
    uint32_t id, modeInfoIdx, statusFlags;
} DISPLAYCONFIG_PATH_SOURCE_INFO;
typedef struct {
    LUID adapterId;
    uint32_t id, modeInfoIdx, outputTechnology, rotation, scaling;
    DISPLAYCONFIG_RATIONAL refreshRate;
    uint32_t scanLineOrdering;
    int32_t targetAvailable;
    uint32_t statusFlags;
} DISPLAYCONFIG_PATH_TARGET_INFO;
typedef struct {
    DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
    DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
    uint32_t flags;
} DISPLAYCONFIG_PATH_INFO;
_Static_assert(sizeof(DISPLAYCONFIG_PATH_INFO) == 72, "DISPLAYCONFIG_PATH_INFO");
/* the mode (a DISPLAYCONFIG_VIDEO_SIGNAL_INFO for a target) is left zero: the callers read only
 * infoType, id and adapterId */
typedef struct {
    uint32_t infoType, id;
    LUID adapterId;
    uint64_t mode[6];
} DISPLAYCONFIG_MODE_INFO;
_Static_assert(sizeof(DISPLAYCONFIG_MODE_INFO) == 64, "DISPLAYCONFIG_MODE_INFO");
_Static_assert(offsetof(DISPLAYCONFIG_MODE_INFO, mode) == 16, "DISPLAYCONFIG_MODE_INFO.mode");
typedef struct {
    uint32_t type, size;
    LUID adapterId;
    uint32_t id;
} DISPLAYCONFIG_DEVICE_INFO_HEADER;
/* CharSet.Unicode: UTF-16 arrays */
typedef struct {
    DISPLAYCONFIG_DEVICE_INFO_HEADER header;
    uint32_t flags, outputTechnology;
    uint16_t edidManufactureId, edidProductCodeId;
    uint32_t connectorInstance;
    uint16_t monitorFriendlyDeviceName[64];
    uint16_t monitorDevicePath[128];
} DISPLAYCONFIG_TARGET_DEVICE_NAME;
_Static_assert(sizeof(DISPLAYCONFIG_TARGET_DEVICE_NAME) == 420, "DISPLAYCONFIG_TARGET_DEVICE_NAME");

#define DISPLAYCONFIG_MODE_INFO_TYPE_TARGET 2u
#define DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME 2u
#define ADAPTER_LUID_LOW 0x00005831u /* the one adapter that drives every X monitor */
#define TARGET_ID_BASE 0x1100u       /* target id = TARGET_ID_BASE + monitor index */

/* SetupAPI */
typedef struct {
    uint32_t cbSize;
    GUID InterfaceClassGuid;
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;
_Static_assert(sizeof(SP_DEVICE_INTERFACE_DATA) == (sizeof(void *) == 8 ? 32 : 28), "SP_DEVICE_INTERFACE_DATA");
/* SP_DEVICE_INTERFACE_DETAIL_DATA_A: cbSize, then the path from offset 4; cbSize must be the
 * size of the fixed part, 8 on 64-bit and 5 on 32-bit (packed) */
#define DETAIL_PATH_OFFSET 4u
#define DETAIL_CBSIZE (sizeof(void *) == 8 ? 8u : 5u)
#define DETAIL_PATH_MAX 256u /* ByValTStr SizeConst of DeviceInterfaceDetailData */
#define SPINT_ACTIVE 0x00000001u
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

static const GUID HID_GUID = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* wtsapi32 */
#define WTSUserName 5
#define WTSClientAddress 14
#define AF_INET_WTS 2u
typedef struct {
    uint32_t AddressFamily;
    uint8_t Address[20];
} WTS_CLIENT_ADDRESS;

/* mouse_event */
#define MOUSEEVENTF_MOVE 0x0001u
#define MOUSEEVENTF_LEFTDOWN 0x0002u
#define MOUSEEVENTF_LEFTUP 0x0004u
#define MOUSEEVENTF_RIGHTDOWN 0x0008u
#define MOUSEEVENTF_RIGHTUP 0x0010u
#define MOUSEEVENTF_ABSOLUTE 0x8000u

/* GetSystemMetrics */
#define SM_CXSCREEN 0
#define SM_CYSCREEN 1

/* MonitorFromPoint, GetDpiForMonitor */
#define MONITOR_DEFAULTTONEAREST 2u
#define HMONITOR_BASE 0x10001u /* HMONITOR = HMONITOR_BASE + monitor index */
#define MDT_RAW_DPI 2

/* BitBlt raster operations */
#define SRCCOPY 0x00CC0020u
#define WHITENESS 0x00FF0062u
#define CAPTUREBLT 0x40000000u
#define NOMIRRORBITMAP 0x80000000u

/* ------------------------------------------------------------------------------------------ */
/* The X server                                                                                 */
/* ------------------------------------------------------------------------------------------ */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy; /* this library's own connection, used only under lock */

static Display *x_display(void)
{
    if (dpy == NULL)
        dpy = XOpenDisplay(NULL);
    return dpy;
}

/* X errors on this library's connection (a window handle that is no window) are caught around
 * the calls that can raise them; errors on other connections (Mono's) go to the handler that was
 * in place before. */
static XErrorHandler previous_handler;
static int x_error_seen;

static int trap_handler(Display *d, XErrorEvent *e)
{
    if (d == dpy) {
        x_error_seen = 1;
        return 0;
    }
    return previous_handler != NULL ? previous_handler(d, e) : 0;
}

static void trap_errors(void)
{
    XSync(dpy, False);
    x_error_seen = 0;
    previous_handler = XSetErrorHandler(trap_handler);
}

static int untrap_errors(void)
{
    XSync(dpy, False);
    XSetErrorHandler(previous_handler);
    return x_error_seen;
}

#define MAX_MONITORS 16

typedef struct {
    int x, y, w, h;  /* pixels, root-window coordinates */
    int mm_w, mm_h;  /* physical size as the X server reports it; 0 when unknown */
    char name[64];   /* the X monitor's name */
} Monitor;

/* Display state kept in this process: a detached monitor, and changes stored with CDS_NORESET
 * that the next call with a null mode applies. */
enum { PENDING_NONE, PENDING_DETACH, PENDING_ATTACH };
static int detached[MAX_MONITORS];
static int pending[MAX_MONITORS];

/* The monitors in Xinerama order, as Mono's Screen.AllScreens lists them. */
static int query_monitors(Monitor *mon)
{
    Display *d = x_display();
    int n = 0, event_base, error_base;

    if (d == NULL)
        return 0;
    if (XineramaQueryExtension(d, &event_base, &error_base) && XineramaIsActive(d)) {
        int count = 0;
        XineramaScreenInfo *screens = XineramaQueryScreens(d, &count);
        for (int i = 0; screens != NULL && i < count && n < MAX_MONITORS; i++, n++) {
            mon[n].x = screens[i].x_org;
            mon[n].y = screens[i].y_org;
            mon[n].w = screens[i].width;
            mon[n].h = screens[i].height;
        }
        if (screens != NULL)
            XFree(screens);
    }
    if (n == 0) {
        int s = DefaultScreen(d);
        mon[0].x = mon[0].y = 0;
        mon[0].w = DisplayWidth(d, s);
        mon[0].h = DisplayHeight(d, s);
        n = 1;
    }

    /* names and millimetres from the RandR monitor of the same geometry */
    int rr_count = 0, major = 0, minor = 0;
    XRRMonitorInfo *rr = NULL;
    if (XRRQueryExtension(d, &event_base, &error_base) && XRRQueryVersion(d, &major, &minor)
        && (major > 1 || (major == 1 && minor >= 5)))
        rr = XRRGetMonitors(d, DefaultRootWindow(d), True, &rr_count);
    for (int i = 0; i < n; i++) {
        int s = DefaultScreen(d);
        snprintf(mon[i].name, sizeof mon[i].name, "MONITOR%d", i);
        mon[i].mm_w = DisplayWidth(d, s) > 0 ? mon[i].w * DisplayWidthMM(d, s) / DisplayWidth(d, s) : 0;
        mon[i].mm_h = DisplayHeight(d, s) > 0 ? mon[i].h * DisplayHeightMM(d, s) / DisplayHeight(d, s) : 0;
        for (int j = 0; j < rr_count; j++) {
            if (rr[j].x == mon[i].x && rr[j].y == mon[i].y && rr[j].width == mon[i].w
                && rr[j].height == mon[i].h) {
                char *name = XGetAtomName(d, rr[j].name);
                if (name != NULL) {
                    snprintf(mon[i].name, sizeof mon[i].name, "%s", name);
                    XFree(name);
                }
                mon[i].mm_w = rr[j].mwidth;
                mon[i].mm_h = rr[j].mheight;
                break;
            }
        }
    }
    if (rr != NULL)
        XRRFreeMonitors(rr);
    return n;
}

/* The adapter name of monitor i, as Mono's Screen.DeviceName has it. */
static void adapter_name(int i, char *out, size_t size)
{
    snprintf(out, size, "Display %d", i);
}

/* The index of the adapter called name (case-insensitive), or -1. */
static int monitor_by_name(const char *name, int count)
{
    char buf[32];
    if (name == NULL)
        return -1;
    for (int i = 0; i < count; i++) {
        adapter_name(i, buf, sizeof buf);
        if (strcasecmp(buf, name) == 0)
            return i;
    }
    return -1;
}

/* The monitor's name as it may stand in a device path: letters, digits and '_'. */
static void path_name(const Monitor *m, char *out, size_t size)
{
    size_t k = 0;
    for (const char *p = m->name; *p != '\0' && k + 1 < size && k < 24; p++)
        out[k++] = ((*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z') || (*p >= '0' && *p <= '9')) ? *p : '_';
    out[k] = '\0';
}

/* The device path of monitor i: EnumDisplayDevices with EDD_GET_DEVICE_INTERFACE_NAME gives it as
 * the monitor's DeviceID, and DisplayConfigGetDeviceInfo as monitorDevicePath. */
static void monitor_device_path(const Monitor *m, int i, char *out, size_t size)
{
    char name[32];
    path_name(m, name, sizeof name);
    snprintf(out, size, "\\\\?\\DISPLAY#X11%s#5&0&0&UID%d#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}", name, i);
}

static int dpi_of(int pixels, int mm)
{
    return mm > 0 ? (int)((pixels * 254L + mm * 5L) / (mm * 10L)) : 96;
}

static void copy_text(char *dst, size_t size, const char *src)
{
    snprintf(dst, size, "%s", src);
}

static void to_utf16(uint16_t *dst, size_t count, const char *src)
{
    size_t k = 0;
    for (; src[k] != '\0' && k + 1 < count; k++)
        dst[k] = (uint8_t)src[k]; /* the names are ASCII; X atom names are Latin-1 */
    for (; k < count; k++)
        dst[k] = 0;
}

/* ------------------------------------------------------------------------------------------ */
/* Displays (user32)                                                                            */
/* ------------------------------------------------------------------------------------------ */

EXPORT int EnumDisplayDevices(const char *device, uint32_t index, DISPLAY_DEVICEA *dd, uint32_t flags)
{
    Monitor mon[MAX_MONITORS];
    int ok = FALSE;

    if (dd == NULL || dd->cb < offsetof(DISPLAY_DEVICEA, DeviceID))
        return FALSE;
    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    int full = dd->cb >= sizeof(DISPLAY_DEVICEA);
    char id[128], key[128], name[32];
    if (device == NULL) {
        /* the adapters, one per monitor */
        if (index < (uint32_t)n) {
            int i = (int)index;
            path_name(&mon[i], name, sizeof name);
            adapter_name(i, dd->DeviceName, sizeof dd->DeviceName);
            snprintf(dd->DeviceString, sizeof dd->DeviceString, "X Window System Display (%s)", mon[i].name);
            dd->StateFlags = (detached[i] ? 0 : DISPLAY_DEVICE_ATTACHED_TO_DESKTOP)
                             | (i == 0 ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
            snprintf(id, sizeof id, "X11\\MONITOR_%s", name);
            snprintf(key, sizeof key, "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video\\X11\\%04d", i);
            ok = TRUE;
        }
    } else {
        /* the monitor of an adapter */
        int i = monitor_by_name(device, n);
        if (i >= 0 && index == 0) {
            path_name(&mon[i], name, sizeof name);
            snprintf(dd->DeviceName, sizeof dd->DeviceName, "Display %d\\Monitor0", i);
            snprintf(dd->DeviceString, sizeof dd->DeviceString, "Generic PnP Monitor (%s)", mon[i].name);
            dd->StateFlags = DISPLAY_DEVICE_ATTACHED | (detached[i] ? 0 : DISPLAY_DEVICE_ACTIVE);
            if (flags & EDD_GET_DEVICE_INTERFACE_NAME)
                monitor_device_path(&mon[i], i, id, sizeof id);
            else
                snprintf(id, sizeof id, "MONITOR\\X11%s\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\%04d", name, i);
            snprintf(key, sizeof key, "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Class\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\%04d", i);
            ok = TRUE;
        }
    }
    if (ok && full) {
        copy_text(dd->DeviceID, sizeof dd->DeviceID, id);
        copy_text(dd->DeviceKey, sizeof dd->DeviceKey, key);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

static int bits_per_pixel(void)
{
    Display *d = x_display();
    int depth = d != NULL ? DefaultDepth(d, DefaultScreen(d)) : 24;
    return depth == 24 ? 32 : depth;
}

EXPORT int EnumDisplaySettingsEx(const char *device, int32_t mode, DEVMODEA *dm, uint32_t flags)
{
    Monitor mon[MAX_MONITORS];
    int ok = FALSE;
    (void)flags;

    if (dm == NULL || dm->dmSize < DEVMODE_MIN_SIZE)
        return FALSE;
    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    int i = device == NULL ? (n > 0 ? 0 : -1) : monitor_by_name(device, n);
    /* one mode, index 0, listed also for a detached display; the current settings only of an
     * attached one */
    if (i >= 0 && (mode == 0 || (mode == ENUM_CURRENT_SETTINGS && !detached[i]))) {
        uint16_t size = dm->dmSize, extra = dm->dmDriverExtra;
        memset(dm, 0, size < sizeof *dm ? size : sizeof *dm);
        dm->dmSize = size;
        dm->dmDriverExtra = extra;
        adapter_name(i, dm->dmDeviceName, sizeof dm->dmDeviceName);
        dm->dmSpecVersion = DM_SPECVERSION;
        dm->dmFields = DM_POSITION | DM_DISPLAYORIENTATION | DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT;
        dm->dmPositionX = mon[i].x;
        dm->dmPositionY = mon[i].y;
        dm->dmDisplayOrientation = 0;
        dm->dmBitsPerPel = bits_per_pixel();
        dm->dmPelsWidth = mon[i].w;
        dm->dmPelsHeight = mon[i].h;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int32_t ChangeDisplaySettingsEx(const char *device, DEVMODEA *dm, void *hwnd, uint32_t flags, void *param)
{
    Monitor mon[MAX_MONITORS];
    int32_t ret = DISP_CHANGE_SUCCESSFUL;
    (void)hwnd;
    (void)param;

    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    int i = device == NULL ? (n > 0 ? 0 : -1) : monitor_by_name(device, n);
    if (i < 0) {
        ret = DISP_CHANGE_BADPARAM;
    } else if (dm == NULL) {
        /* applies every stored change */
        for (int k = 0; k < MAX_MONITORS; k++) {
            if (pending[k] != PENDING_NONE)
                detached[k] = pending[k] == PENDING_DETACH;
            pending[k] = PENDING_NONE;
        }
    } else {
        int has_size = (dm->dmFields & DM_PELSWIDTH) && (dm->dmFields & DM_PELSHEIGHT);
        int detach = has_size && dm->dmPelsWidth == 0 && dm->dmPelsHeight == 0;
        if (detach && i == 0)
            ret = DISP_CHANGE_FAILED; /* the primary display stays */
        else if (!detach && (((dm->dmFields & DM_PELSWIDTH) && dm->dmPelsWidth != mon[i].w)
                             || ((dm->dmFields & DM_PELSHEIGHT) && dm->dmPelsHeight != mon[i].h)
                             || ((dm->dmFields & DM_DISPLAYORIENTATION) && dm->dmDisplayOrientation != 0)))
            ret = DISP_CHANGE_BADMODE; /* the X monitor's own mode is the only one */
        else if (flags & CDS_NORESET)
            pending[i] = detach ? PENDING_DETACH : PENDING_ATTACH;
        else {
            detached[i] = detach;
            pending[i] = PENDING_NONE;
        }
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

EXPORT int GetSystemMetrics(int index)
{
    Monitor mon[MAX_MONITORS];
    int value = 0;
    pthread_mutex_lock(&lock);
    if ((index == SM_CXSCREEN || index == SM_CYSCREEN) && query_monitors(mon) > 0)
        value = index == SM_CXSCREEN ? mon[0].w : mon[0].h;
    pthread_mutex_unlock(&lock);
    return value;
}

/* ------------------------------------------------------------------------------------------ */
/* Display configuration (user32)                                                               */
/* ------------------------------------------------------------------------------------------ */

/* The active paths (QDC_ONLY_ACTIVE_PATHS, the callers' only query): one for each attached monitor,
 * with one target mode each. */
static int active_monitors(int n)
{
    int count = 0;
    for (int i = 0; i < n; i++)
        count += !detached[i];
    return count;
}

EXPORT int32_t GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *num_paths, uint32_t *num_modes)
{
    Monitor mon[MAX_MONITORS];
    (void)flags;

    if (num_paths == NULL || num_modes == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    int count = active_monitors(query_monitors(mon));
    *num_paths = (uint32_t)count;
    *num_modes = (uint32_t)count;
    pthread_mutex_unlock(&lock);
    return ERROR_SUCCESS;
}

/* The paths are left zero (the callers read none of them); each attached monitor gets a target
 * mode naming it by adapter and target id. */
EXPORT int32_t QueryDisplayConfig(uint32_t flags, uint32_t *num_paths, DISPLAYCONFIG_PATH_INFO *paths,
                                  uint32_t *num_modes, DISPLAYCONFIG_MODE_INFO *modes, uint32_t *topology)
{
    Monitor mon[MAX_MONITORS];
    int32_t ret = ERROR_SUCCESS;
    (void)flags;
    (void)topology;

    if (num_paths == NULL || paths == NULL || num_modes == NULL || modes == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    int count = active_monitors(n);
    if (*num_paths < (uint32_t)count || *num_modes < (uint32_t)count) {
        ret = ERROR_INSUFFICIENT_BUFFER;
    } else {
        LUID adapter = { ADAPTER_LUID_LOW, 0 };
        uint32_t m = 0;
        memset(paths, 0, (size_t)count * sizeof *paths);
        for (int i = 0; i < n; i++) {
            if (detached[i])
                continue;
            DISPLAYCONFIG_MODE_INFO *tgt = &modes[m++];
            memset(tgt, 0, sizeof *tgt);
            tgt->infoType = DISPLAYCONFIG_MODE_INFO_TYPE_TARGET;
            tgt->id = TARGET_ID_BASE + (uint32_t)i;
            tgt->adapterId = adapter;
        }
        *num_paths = (uint32_t)count;
        *num_modes = m;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

EXPORT int32_t DisplayConfigGetDeviceInfo(DISPLAYCONFIG_TARGET_DEVICE_NAME *info)
{
    Monitor mon[MAX_MONITORS];
    int32_t ret = ERROR_INVALID_PARAMETER;

    if (info == NULL)
        return ERROR_INVALID_PARAMETER;
    if (info->header.type != DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME)
        return ERROR_NOT_SUPPORTED;
    if (info->header.size < sizeof *info)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    uint32_t i = info->header.id - TARGET_ID_BASE;
    if (info->header.adapterId.LowPart == ADAPTER_LUID_LOW && info->header.adapterId.HighPart == 0
        && info->header.id >= TARGET_ID_BASE && i < (uint32_t)n) {
        char path[128];
        monitor_device_path(&mon[i], (int)i, path, sizeof path);
        /* the names only: the callers read no other field */
        to_utf16(info->monitorFriendlyDeviceName, 64, mon[i].name);
        to_utf16(info->monitorDevicePath, 128, path);
        ret = ERROR_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* ------------------------------------------------------------------------------------------ */
/* Monitors and DPI (user32, shcore)                                                            */
/* ------------------------------------------------------------------------------------------ */

EXPORT void *MonitorFromPoint(POINT pt, uint32_t flags)
{
    Monitor mon[MAX_MONITORS];
    int found = -1;
    long best = -1;

    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    for (int i = 0; i < n && found < 0; i++)
        if (!detached[i] && pt.x >= mon[i].x && pt.x < mon[i].x + mon[i].w && pt.y >= mon[i].y && pt.y < mon[i].y + mon[i].h)
            found = i;
    if (found < 0 && flags == MONITOR_DEFAULTTONEAREST) {
        for (int i = 0; i < n; i++) {
            if (detached[i])
                continue;
            long dx = pt.x < mon[i].x ? mon[i].x - pt.x : pt.x >= mon[i].x + mon[i].w ? pt.x - (mon[i].x + mon[i].w - 1) : 0;
            long dy = pt.y < mon[i].y ? mon[i].y - pt.y : pt.y >= mon[i].y + mon[i].h ? pt.y - (mon[i].y + mon[i].h - 1) : 0;
            if (best < 0 || dx * dx + dy * dy < best) {
                best = dx * dx + dy * dy;
                found = i;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return found < 0 ? NULL : (void *)(uintptr_t)(HMONITOR_BASE + (unsigned)found);
}

EXPORT int32_t GetDpiForMonitor(void *hmonitor, int32_t type, uint32_t *dpi_x, uint32_t *dpi_y)
{
    Monitor mon[MAX_MONITORS];
    int32_t ret = E_INVALIDARG;

    if (dpi_x == NULL || dpi_y == NULL || type < 0 || type > MDT_RAW_DPI)
        return E_INVALIDARG;
    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    uintptr_t i = (uintptr_t)hmonitor - HMONITOR_BASE;
    if ((uintptr_t)hmonitor >= HMONITOR_BASE && i < (uintptr_t)n && !detached[i]) {
        /* every DPI type from the monitor's size in pixels and millimetres */
        *dpi_x = (uint32_t)dpi_of(mon[i].w, mon[i].mm_w);
        *dpi_y = (uint32_t)dpi_of(mon[i].h, mon[i].mm_h);
        ret = S_OK;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* ------------------------------------------------------------------------------------------ */
/* Handles of this library                                                                      */
/* ------------------------------------------------------------------------------------------ */

enum { OBJ_DC_SCREEN = 1, OBJ_DC_WINDOW, OBJ_DC_MEMORY, OBJ_BITMAP, OBJ_DEVINFO, OBJ_WTS_MEMORY };

typedef struct Obj {
    struct Obj *next;
    int kind;
    const void *handle;    /* the object itself; for a bitmap its GpBitmap */
    /* screen DC: the area it shows (a monitor, or the whole screen), in root coordinates */
    int x, y, w, h;
    /* window DC */
    unsigned long window;
    /* memory DC: the selected bitmap (NULL: none) */
    struct Obj *selected;
    /* bitmap */
    void *gp;              /* GpBitmap* */
    struct Obj *dc;        /* the DC it is selected into */
    /* device information set */
    char **paths;
    int npaths;
    int hid;               /* it lists the HID interfaces */
} Obj;

static Obj *objects;

static Obj *new_obj(int kind)
{
    Obj *o = calloc(1, sizeof *o);
    if (o != NULL) {
        o->kind = kind;
        o->handle = o;
        o->next = objects;
        objects = o;
    }
    return o;
}

/* The object of this library that handle h is, or NULL; h itself is never dereferenced. */
static Obj *find_obj(const void *h)
{
    for (Obj *o = objects; o != NULL; o = o->next)
        if (o->handle == h)
            return o;
    return NULL;
}

static Obj *find_kind(const void *h, int kind)
{
    Obj *o = find_obj(h);
    return o != NULL && o->kind == kind ? o : NULL;
}

static Obj *find_dc(const void *h)
{
    Obj *o = find_obj(h);
    return o != NULL && (o->kind == OBJ_DC_SCREEN || o->kind == OBJ_DC_WINDOW || o->kind == OBJ_DC_MEMORY) ? o : NULL;
}

static void free_obj(Obj *o)
{
    for (Obj **p = &objects; *p != NULL; p = &(*p)->next) {
        if (*p == o) {
            *p = o->next;
            break;
        }
    }
    free(o);
}

/* ------------------------------------------------------------------------------------------ */
/* HID devices (hid, setupapi)                                                                  */
/* ------------------------------------------------------------------------------------------ */

EXPORT void HidD_GetHidGuid(GUID *guid)
{
    if (guid != NULL)
        *guid = HID_GUID;
}

EXPORT void *SetupDiGetClassDevs(const GUID *class_guid, const char *enumerator, void *parent, uint32_t flags)
{
    (void)enumerator;
    (void)parent;
    (void)flags;
    pthread_mutex_lock(&lock);
    Obj *set = new_obj(OBJ_DEVINFO);
    if (set != NULL) {
        set->hid = memcmp(class_guid, &HID_GUID, sizeof HID_GUID) == 0;
        const char *list = getenv("SIGTOOL_HID_DEVICES");
        char *copy = set->hid && list != NULL ? strdup(list) : NULL;
        char *save = NULL;
        for (char *tok = copy != NULL ? strtok_r(copy, ";", &save) : NULL; tok != NULL; tok = strtok_r(NULL, ";", &save)) {
            if (strlen(tok) >= DETAIL_PATH_MAX)
                continue;
            char **grown = realloc(set->paths, (size_t)(set->npaths + 1) * sizeof *grown);
            if (grown == NULL)
                break;
            set->paths = grown;
            set->paths[set->npaths++] = strdup(tok);
        }
        free(copy);
    }
    pthread_mutex_unlock(&lock);
    if (set == NULL) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return INVALID_HANDLE_VALUE;
    }
    return set;
}

EXPORT int SetupDiEnumDeviceInterfaces(void *set_handle, void *device_info, const GUID *guid, uint32_t index,
                                       SP_DEVICE_INTERFACE_DATA *data)
{
    int ok = FALSE, error = ERROR_NO_MORE_ITEMS;
    (void)device_info;
    pthread_mutex_lock(&lock);
    Obj *set = find_kind(set_handle, OBJ_DEVINFO);
    if (set == NULL)
        error = ERROR_INVALID_HANDLE;
    else if (guid == NULL || data == NULL || data->cbSize != sizeof *data)
        error = data != NULL && data->cbSize != sizeof *data ? ERROR_INVALID_USER_BUFFER : ERROR_INVALID_PARAMETER;
    else if (memcmp(guid, &HID_GUID, sizeof HID_GUID) == 0 && index < (uint32_t)set->npaths) {
        data->InterfaceClassGuid = HID_GUID;
        data->Flags = SPINT_ACTIVE;
        data->Reserved = (uintptr_t)index + 1;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = error;
    return ok;
}

EXPORT int SetupDiGetDeviceInterfaceDetail(void *set_handle, const SP_DEVICE_INTERFACE_DATA *data, void *detail,
                                           uint32_t detail_size, uint32_t *required_size, void *device_info)
{
    int ok = FALSE, error = ERROR_INVALID_PARAMETER;
    (void)device_info;
    pthread_mutex_lock(&lock);
    Obj *set = find_kind(set_handle, OBJ_DEVINFO);
    if (set == NULL) {
        error = ERROR_INVALID_HANDLE;
    } else if (data != NULL && data->cbSize == sizeof *data && data->Reserved >= 1
               && data->Reserved <= (uintptr_t)set->npaths) {
        const char *path = set->paths[data->Reserved - 1];
        uint32_t needed = DETAIL_PATH_OFFSET + (uint32_t)strlen(path) + 1;
        if (required_size != NULL)
            *required_size = needed;
        if (detail == NULL || detail_size < needed) {
            error = detail == NULL && detail_size != 0 ? ERROR_INVALID_USER_BUFFER : ERROR_INSUFFICIENT_BUFFER;
        } else {
            uint32_t cb;
            memcpy(&cb, detail, sizeof cb);
            if (cb != DETAIL_CBSIZE) {
                error = ERROR_INVALID_USER_BUFFER;
            } else {
                memcpy((char *)detail + DETAIL_PATH_OFFSET, path, strlen(path) + 1);
                ok = TRUE;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = error;
    return ok;
}

EXPORT int SetupDiDestroyDeviceInfoList(void *set_handle)
{
    int ok = FALSE;
    pthread_mutex_lock(&lock);
    Obj *set = find_kind(set_handle, OBJ_DEVINFO);
    if (set != NULL) {
        for (int i = 0; i < set->npaths; i++)
            free(set->paths[i]);
        free(set->paths);
        free_obj(set);
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = ERROR_INVALID_HANDLE;
    return ok;
}

/* ------------------------------------------------------------------------------------------ */
/* Sessions (wtsapi32)                                                                          */
/* ------------------------------------------------------------------------------------------ */

/* A buffer handed out by WTSQuerySessionInformation: an object followed by the data. */
static void *wts_alloc(size_t size)
{
    pthread_mutex_lock(&lock);
    Obj *o = new_obj(OBJ_WTS_MEMORY);
    void *data = NULL;
    if (o != NULL) {
        o->gp = calloc(1, size);
        if (o->gp == NULL)
            free_obj(o);
        else
            data = o->gp;
    }
    pthread_mutex_unlock(&lock);
    return data;
}

EXPORT int WTSQuerySessionInformation(void *server, int32_t session, int32_t info_class, void **buffer, uint32_t *bytes)
{
    (void)server;  /* the callers ask only about the current session of this server */
    (void)session;
    if (buffer == NULL || bytes == NULL) {
        errno = ERROR_INVALID_PARAMETER;
        return FALSE;
    }
    *buffer = NULL;
    *bytes = 0;
    if (info_class == WTSUserName) {
        struct passwd pw, *result = NULL;
        char buf[1024];
        const char *name = getpwuid_r(getuid(), &pw, buf, sizeof buf, &result) == 0 && result != NULL
                               ? result->pw_name : getenv("USER");
        if (name == NULL)
            name = "";
        size_t size = strlen(name) + 1;
        char *out = wts_alloc(size);
        if (out == NULL) {
            errno = ERROR_INSUFFICIENT_BUFFER;
            return FALSE;
        }
        memcpy(out, name, size);
        *buffer = out;
        *bytes = (uint32_t)size;
        return TRUE;
    }
    if (info_class == WTSClientAddress) {
        const char *text = getenv("SIGTOOL_CLIENT_ADDRESS");
        struct in_addr addr;
        if (text == NULL) {
            errno = ERROR_NOT_FOUND;
            return FALSE;
        }
        if (inet_pton(AF_INET, text, &addr) != 1) {
            errno = ERROR_INVALID_DATA;
            return FALSE;
        }
        WTS_CLIENT_ADDRESS *out = wts_alloc(sizeof *out);
        if (out == NULL) {
            errno = ERROR_INSUFFICIENT_BUFFER;
            return FALSE;
        }
        out->AddressFamily = AF_INET_WTS;
        memcpy(&out->Address[2], &addr.s_addr, 4); /* network order: the dotted bytes in turn */
        *buffer = out;
        *bytes = (uint32_t)sizeof *out;
        return TRUE;
    }
    errno = ERROR_NOT_SUPPORTED;
    return FALSE;
}

EXPORT void WTSFreeMemory(void *memory)
{
    pthread_mutex_lock(&lock);
    for (Obj *o = objects; memory != NULL && o != NULL; o = o->next) {
        if (o->kind == OBJ_WTS_MEMORY && o->gp == memory) {
            free(o->gp);
            free_obj(o);
            break;
        }
    }
    pthread_mutex_unlock(&lock);
}

/* ------------------------------------------------------------------------------------------ */
/* The mouse (user32)                                                                           */
/* ------------------------------------------------------------------------------------------ */

EXPORT void mouse_event(uint32_t flags, int32_t dx, int32_t dy, uint32_t data, uintptr_t extra)
{
    Monitor mon[MAX_MONITORS];
    int event_base, error_base, major, minor;
    (void)data;
    (void)extra;

    pthread_mutex_lock(&lock);
    Display *d = x_display();
    if (d == NULL || !XTestQueryExtension(d, &event_base, &error_base, &major, &minor)) {
        pthread_mutex_unlock(&lock);
        return;
    }
    if ((flags & MOUSEEVENTF_MOVE) && (flags & MOUSEEVENTF_ABSOLUTE) && query_monitors(mon) > 0) {
        /* 0..65535 spans the primary display; larger values go on past it */
        long x = mon[0].x + ((long)dx * mon[0].w + 32768) / 65536;
        long y = mon[0].y + ((long)dy * mon[0].h + 32768) / 65536;
        XTestFakeMotionEvent(d, -1, (int)x, (int)y, CurrentTime);
    }
    if (flags & MOUSEEVENTF_LEFTDOWN)
        XTestFakeButtonEvent(d, 1, True, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTDOWN)
        XTestFakeButtonEvent(d, 3, True, CurrentTime);
    if (flags & MOUSEEVENTF_LEFTUP)
        XTestFakeButtonEvent(d, 1, False, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTUP)
        XTestFakeButtonEvent(d, 3, False, CurrentTime);
    XSync(d, False);
    pthread_mutex_unlock(&lock);
}

/* ------------------------------------------------------------------------------------------ */
/* GDI capture (gdi32, user32)                                                                  */
/* ------------------------------------------------------------------------------------------ */

/* libgdiplus, as loaded by Mono's System.Drawing */
typedef struct { int32_t X, Y, Width, Height; } GpRect;
typedef struct {
    uint32_t Width, Height;
    int32_t Stride;
    int32_t PixelFormat;
    void *Scan0;
    uintptr_t Reserved;
    unsigned char room[192]; /* libgdiplus keeps more than the public fields here */
} GpBitmapData;
#define PixelFormat32bppRGB 0x00022009
#define ImageLockModeRead 1u
#define ImageLockModeWrite 2u

static int (*gdip_create_from_scan0)(int, int, int, int, unsigned char *, void **);
static int (*gdip_lock_bits)(void *, const GpRect *, unsigned, int, GpBitmapData *);
static int (*gdip_unlock_bits)(void *, GpBitmapData *);
static int (*gdip_dispose_image)(void *);

static int gdiplus(void)
{
    if (gdip_create_from_scan0 != NULL)
        return TRUE;
    void *lib = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_NOLOAD);
    if (lib == NULL)
        lib = dlopen("libgdiplus.so", RTLD_NOW | RTLD_NOLOAD);
    if (lib == NULL)
        return FALSE;
    *(void **)&gdip_lock_bits = dlsym(lib, "GdipBitmapLockBits");
    *(void **)&gdip_unlock_bits = dlsym(lib, "GdipBitmapUnlockBits");
    *(void **)&gdip_dispose_image = dlsym(lib, "GdipDisposeImage");
    void *create = dlsym(lib, "GdipCreateBitmapFromScan0");
    if (gdip_lock_bits == NULL || gdip_unlock_bits == NULL || gdip_dispose_image == NULL || create == NULL)
        return FALSE;
    *(void **)&gdip_create_from_scan0 = create;
    return TRUE;
}

/* Copies w x h pixels (0xAARRGGBB) between buf and the bitmap at x, y (inside the bitmap). */
static int bitmap_pixels(Obj *bmp, int x, int y, int w, int h, uint32_t *buf, int write)
{
    GpBitmapData data;
    GpRect rect = { x, y, w, h };
    memset(&data, 0, sizeof data);
    if (bmp->gp == NULL || gdip_lock_bits(bmp->gp, &rect, write ? ImageLockModeWrite : ImageLockModeRead,
                                          PixelFormat32bppRGB, &data) != 0)
        return FALSE;
    for (int row = 0; row < h; row++) {
        unsigned char *line = (unsigned char *)data.Scan0 + (ptrdiff_t)row * data.Stride;
        if (write)
            memcpy(line, buf + (size_t)row * w, (size_t)w * 4);
        else
            memcpy(buf + (size_t)row * w, line, (size_t)w * 4);
    }
    gdip_unlock_bits(bmp->gp, &data);
    return TRUE;
}

/* Reads the screen's pixels of the root-window rectangle x, y, w, h into buf (row length w),
 * where it lies within the clip rectangle; the rest stays as it is. Only the 24-bit visual of the
 * X server here (32 bits a pixel, 0xRRGGBB) is read; any other leaves buf as it is. */
static void read_screen(int x, int y, int w, int h, int cx, int cy, int cw, int ch, uint32_t *buf)
{
    Display *d = x_display();
    if (d == NULL)
        return;
    int s = DefaultScreen(d);
    int x0 = x > cx ? x : cx, y0 = y > cy ? y : cy;
    int x1 = x + w < cx + cw ? x + w : cx + cw, y1 = y + h < cy + ch ? y + h : cy + ch;
    if (x0 < 0) x0 = 0;
    if (y0 < 0) y0 = 0;
    if (x1 > DisplayWidth(d, s)) x1 = DisplayWidth(d, s);
    if (y1 > DisplayHeight(d, s)) y1 = DisplayHeight(d, s);
    if (x1 <= x0 || y1 <= y0)
        return;
    XImage *img = XGetImage(d, RootWindow(d, s), x0, y0, (unsigned)(x1 - x0), (unsigned)(y1 - y0), AllPlanes, ZPixmap);
    if (img == NULL)
        return;
    int direct = img->bits_per_pixel == 32 && img->red_mask == 0xFF0000 && img->green_mask == 0xFF00
                 && img->blue_mask == 0xFF && img->byte_order == LSBFirst;
    for (int row = 0; direct && row < y1 - y0; row++) {
        uint32_t *out = buf + (size_t)(y0 - y + row) * w + (x0 - x);
        const uint32_t *in = (const uint32_t *)(img->data + (ptrdiff_t)row * img->bytes_per_line);
        for (int col = 0; col < x1 - x0; col++)
            out[col] = 0xFF000000u | (in[col] & 0xFFFFFFu);
    }
    XDestroyImage(img);
}

/* The window's origin in root coordinates, its size as far as its ancestors show it, and whether
 * it is shown; FALSE when it is no window. A Mono form's client window (its Handle) is a child of
 * the form's outer window, which without a window manager is only as large as the client area
 * that Mono reports: the part outside is not shown, and is not the client area. */
static int window_rect(unsigned long window, int *x, int *y, int *w, int *h, int *viewable)
{
    Display *d = x_display();
    XWindowAttributes attr, pattr;
    Window child, root, parent, *children, current = (Window)window;
    unsigned int count;
    int ok, px, py;
    if (d == NULL || window == 0)
        return FALSE;
    memset(&attr, 0, sizeof attr);
    *x = *y = 0;
    trap_errors();
    ok = XGetWindowAttributes(d, current, &attr)
         && XTranslateCoordinates(d, current, attr.root, 0, 0, x, y, &child);
    int right = *x + attr.width, bottom = *y + attr.height;
    while (ok && XQueryTree(d, current, &root, &parent, &children, &count)) {
        if (children != NULL)
            XFree(children);
        if (parent == 0 || parent == root)
            break;
        current = parent;
        if (!XGetWindowAttributes(d, current, &pattr) || !XTranslateCoordinates(d, current, root, 0, 0, &px, &py, &child))
            break;
        if (px + pattr.width < right)
            right = px + pattr.width;
        if (py + pattr.height < bottom)
            bottom = py + pattr.height;
    }
    if (untrap_errors())
        ok = FALSE;
    if (ok) {
        *w = right > *x ? right - *x : 0;
        *h = bottom > *y ? bottom - *y : 0;
        if (viewable != NULL)
            *viewable = attr.map_state == IsViewable;
    }
    return ok;
}

/* Reads w x h pixels at x, y of a DC into buf (black where the DC has none). */
static int read_dc(Obj *dc, int x, int y, int w, int h, uint32_t *buf)
{
    for (size_t k = 0; k < (size_t)w * h; k++)
        buf[k] = 0xFF000000u;
    if (dc->kind == OBJ_DC_SCREEN) {
        read_screen(dc->x + x, dc->y + y, w, h, dc->x, dc->y, dc->w, dc->h, buf);
        return TRUE;
    }
    if (dc->kind == OBJ_DC_WINDOW) {
        int wx, wy, ww, wh;
        if (!window_rect(dc->window, &wx, &wy, &ww, &wh, NULL))
            return FALSE;
        read_screen(wx + x, wy + y, w, h, wx, wy, ww, wh, buf);
        return TRUE;
    }
    Obj *bmp = dc->selected;
    if (bmp == NULL || bmp->gp == NULL)
        return TRUE;
    int x0 = x > 0 ? x : 0, y0 = y > 0 ? y : 0;
    int x1 = x + w < bmp->w ? x + w : bmp->w, y1 = y + h < bmp->h ? y + h : bmp->h;
    if (x1 <= x0 || y1 <= y0)
        return TRUE;
    uint32_t *part = malloc((size_t)(x1 - x0) * (y1 - y0) * 4);
    if (part == NULL || !bitmap_pixels(bmp, x0, y0, x1 - x0, y1 - y0, part, FALSE)) {
        free(part);
        return FALSE;
    }
    for (int row = 0; row < y1 - y0; row++)
        memcpy(buf + (size_t)(y0 - y + row) * w + (x0 - x), part + (size_t)row * (x1 - x0), (size_t)(x1 - x0) * 4);
    free(part);
    return TRUE;
}

EXPORT void *CreateDC(const char *driver, const char *device, const char *output, const void *init)
{
    Monitor mon[MAX_MONITORS];
    Obj *dc = NULL;
    (void)output;
    (void)init;

    pthread_mutex_lock(&lock);
    int n = query_monitors(mon);
    const char *name = device != NULL ? device : driver;
    int i = monitor_by_name(name, n);
    if (i >= 0 && !detached[i]) {
        if ((dc = new_obj(OBJ_DC_SCREEN)) != NULL) {
            dc->x = mon[i].x;
            dc->y = mon[i].y;
            dc->w = mon[i].w;
            dc->h = mon[i].h;
        }
    }
    pthread_mutex_unlock(&lock);
    return dc;
}

EXPORT void *CreateCompatibleDC(void *hdc)
{
    Obj *dc = NULL;
    pthread_mutex_lock(&lock);
    if (hdc == NULL || find_dc(hdc) != NULL)
        dc = new_obj(OBJ_DC_MEMORY);
    pthread_mutex_unlock(&lock);
    return dc;
}

EXPORT void *CreateCompatibleBitmap(void *hdc, int32_t width, int32_t height)
{
    Obj *bmp = NULL;
    void *gp = NULL;
    if (width <= 0 || height <= 0 || width > 32767 || height > 32767)
        return NULL;
    pthread_mutex_lock(&lock);
    if ((hdc == NULL || find_dc(hdc) != NULL) && gdiplus()
        && gdip_create_from_scan0(width, height, 0, PixelFormat32bppRGB, NULL, &gp) == 0 && gp != NULL) {
        if ((bmp = new_obj(OBJ_BITMAP)) != NULL) {
            bmp->gp = gp;
            bmp->handle = gp; /* what Image.FromHbitmap takes under Mono */
            bmp->w = width;
            bmp->h = height;
        } else {
            gdip_dispose_image(gp);
        }
    }
    pthread_mutex_unlock(&lock);
    return bmp != NULL ? bmp->gp : NULL;
}

EXPORT void *SelectObject(void *hdc, void *object)
{
    void *previous = NULL;
    pthread_mutex_lock(&lock);
    Obj *dc = find_kind(hdc, OBJ_DC_MEMORY);
    Obj *bmp = find_kind(object, OBJ_BITMAP);
    if (dc != NULL && bmp != NULL && (bmp->dc == NULL || bmp->dc == dc)) {
        Obj *old = dc->selected;
        if (old != NULL) {
            old->dc = NULL;
            previous = (void *)old->handle;
        }
        dc->selected = bmp;
        bmp->dc = dc;
    }
    pthread_mutex_unlock(&lock);
    return previous;
}

EXPORT int BitBlt(void *hdc_dest, int32_t x, int32_t y, int32_t w, int32_t h, void *hdc_src, int32_t xs, int32_t ys,
                  uint32_t rop)
{
    int ok = FALSE;
    rop &= ~(CAPTUREBLT | NOMIRRORBITMAP);
    if (w < 0 || h < 0 || (rop != SRCCOPY && rop != WHITENESS))
        return FALSE;
    pthread_mutex_lock(&lock);
    Obj *dst = find_kind(hdc_dest, OBJ_DC_MEMORY);
    Obj *src = rop == SRCCOPY ? find_dc(hdc_src) : NULL;
    if (dst != NULL && dst->selected != NULL && (rop != SRCCOPY || src != NULL)) {
        Obj *bmp = dst->selected;
        /* only the part inside the destination bitmap */
        int x0 = x > 0 ? x : 0, y0 = y > 0 ? y : 0;
        int x1 = x + w < bmp->w ? x + w : bmp->w, y1 = y + h < bmp->h ? y + h : bmp->h;
        if (x1 <= x0 || y1 <= y0) {
            ok = TRUE;
        } else {
            int cw = x1 - x0, ch = y1 - y0;
            uint32_t *buf = malloc((size_t)cw * ch * 4);
            if (buf != NULL) {
                if (rop == SRCCOPY) {
                    ok = read_dc(src, xs + (x0 - x), ys + (y0 - y), cw, ch, buf);
                } else {
                    for (size_t k = 0; k < (size_t)cw * ch; k++)
                        buf[k] = 0xFFFFFFFFu; /* WHITENESS */
                    ok = TRUE;
                }
                ok = ok && bitmap_pixels(bmp, x0, y0, cw, ch, buf, TRUE);
                free(buf);
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int DeleteDC(void *hdc)
{
    int ok = FALSE;
    pthread_mutex_lock(&lock);
    Obj *dc = find_dc(hdc);
    if (dc != NULL && dc->kind != OBJ_DC_WINDOW) {
        if (dc->selected != NULL)
            dc->selected->dc = NULL;
        free_obj(dc);
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int DeleteObject(void *object)
{
    int ok = FALSE;
    pthread_mutex_lock(&lock);
    Obj *bmp = find_kind(object, OBJ_BITMAP);
    if (bmp != NULL && bmp->dc == NULL) {
        if (bmp->gp != NULL)
            gdip_dispose_image(bmp->gp);
        free_obj(bmp);
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT void *GetWindowDC(void *hwnd)
{
    Obj *dc = NULL;
    int x, y, w, h;
    pthread_mutex_lock(&lock);
    Display *d = x_display();
    if (d != NULL && hwnd == NULL) {
        if ((dc = new_obj(OBJ_DC_SCREEN)) != NULL) {
            dc->w = DisplayWidth(d, DefaultScreen(d));
            dc->h = DisplayHeight(d, DefaultScreen(d));
        }
    } else if (window_rect((unsigned long)(uintptr_t)hwnd, &x, &y, &w, &h, NULL)) {
        if ((dc = new_obj(OBJ_DC_WINDOW)) != NULL)
            dc->window = (unsigned long)(uintptr_t)hwnd;
    }
    pthread_mutex_unlock(&lock);
    return dc;
}

EXPORT int ReleaseDC(void *hwnd, void *hdc)
{
    int ok = FALSE;
    pthread_mutex_lock(&lock);
    Obj *dc = find_dc(hdc);
    if (dc != NULL && ((dc->kind == OBJ_DC_WINDOW && dc->window == (unsigned long)(uintptr_t)hwnd)
                       || (dc->kind == OBJ_DC_SCREEN && hwnd == NULL))) {
        free_obj(dc);
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int GetWindowRect(void *hwnd, RECT *rect)
{
    int x, y, w, h, ok = FALSE;
    if (rect == NULL)
        return FALSE;
    pthread_mutex_lock(&lock);
    if (window_rect((unsigned long)(uintptr_t)hwnd, &x, &y, &w, &h, NULL)) {
        rect->left = x;
        rect->top = y;
        rect->right = x + w;
        rect->bottom = y + h;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int GetClientRect(void *hwnd, RECT *rect)
{
    int x, y, w, h, ok = FALSE;
    if (rect == NULL)
        return FALSE;
    pthread_mutex_lock(&lock);
    if (window_rect((unsigned long)(uintptr_t)hwnd, &x, &y, &w, &h, NULL)) {
        rect->left = rect->top = 0;
        rect->right = w;
        rect->bottom = h;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

EXPORT int ClientToScreen(void *hwnd, POINT *point)
{
    int x, y, w, h, ok = FALSE;
    if (point == NULL)
        return FALSE;
    pthread_mutex_lock(&lock);
    if (window_rect((unsigned long)(uintptr_t)hwnd, &x, &y, &w, &h, NULL)) {
        point->x += x;
        point->y += y;
        ok = TRUE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Copies the window's pixels, as the screen shows them, into the bitmap of a memory DC. */
EXPORT int PrintWindow(void *hwnd, void *hdc, uint32_t flags)
{
    int x, y, w, h, viewable = 0, ok = FALSE;
    (void)flags; /* the window is its client area: PW_CLIENTONLY changes nothing */
    pthread_mutex_lock(&lock);
    Obj *dc = find_kind(hdc, OBJ_DC_MEMORY);
    if (dc != NULL && dc->selected != NULL
        && window_rect((unsigned long)(uintptr_t)hwnd, &x, &y, &w, &h, &viewable) && viewable) {
        int cw = w < dc->selected->w ? w : dc->selected->w;
        int ch = h < dc->selected->h ? h : dc->selected->h;
        uint32_t *buf = malloc((size_t)cw * ch * 4);
        if (buf != NULL) {
            for (size_t k = 0; k < (size_t)cw * ch; k++)
                buf[k] = 0xFF000000u;
            read_screen(x, y, cw, ch, x, y, w, h, buf);
            ok = bitmap_pixels(dc->selected, 0, 0, cw, ch, buf, TRUE);
            free(buf);
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
