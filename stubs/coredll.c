/*
 * Stand-in for coredll, the phone's system library (Windows Mobile), built into the
 * program's folder as libcoredll.so (src/App.config maps Coredll to it). It holds only
 * the five calls that SimplePiano makes: window messages and window procedures as a
 * window system keeps them, and the notification LEDs, whose changes it reports on
 * standard error.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GWL_WNDPROC (-4)
#define MAX_ENTRIES 256
#define NLED_SETTINGS_INFO_ID 2

typedef intptr_t (*WNDPROC)(void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam);

typedef struct
{
    int LedNum;
    int OffOnBlink;
    int TotalCycleTime;
    int OnTime;
    int OffTime;
    int MetaCycleOn;
    int MetaCycleOff;
} NLED_SETTINGS_INFO;

static char *messageNames[MAX_ENTRIES];
static int messageCount = 0;

static void *procWindows[MAX_ENTRIES];
static intptr_t procs[MAX_ENTRIES];
static int procCount = 0;

/* Every LED starts off. */
static int ledStates[MAX_ENTRIES];

/* The same name gives the same number, from 0xC000 up. */
unsigned int RegisterWindowMessage(const char *name)
{
    int i;
    for (i = 0; i < messageCount; i++)
    {
        if (strcmp(messageNames[i], name) == 0)
        {
            return 0xC000 + i;
        }
    }
    if (messageCount == MAX_ENTRIES)
    {
        return 0;
    }
    messageNames[messageCount] = strdup(name);
    return 0xC000 + messageCount++;
}

static int findWindow(void *hWnd)
{
    int i;
    for (i = 0; i < procCount; i++)
    {
        if (procWindows[i] == hWnd)
        {
            return i;
        }
    }
    return -1;
}

intptr_t GetWindowLong(void *hWnd, int nIndex)
{
    int i = findWindow(hWnd);
    if (nIndex != GWL_WNDPROC || i < 0)
    {
        return 0;
    }
    return procs[i];
}

int SetWindowLong(void *hWnd, int nIndex, intptr_t newProc)
{
    int i = findWindow(hWnd);
    intptr_t oldProc = 0;
    if (nIndex != GWL_WNDPROC)
    {
        return 0;
    }
    if (i < 0)
    {
        if (procCount == MAX_ENTRIES)
        {
            return 0;
        }
        i = procCount++;
        procWindows[i] = hWnd;
    }
    else
    {
        oldProc = procs[i];
    }
    procs[i] = newProc;
    return (int)oldProc;
}

intptr_t CallWindowProc(intptr_t proc, void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    if (proc == 0)
    {
        return 0;
    }
    return ((WNDPROC)proc)(hWnd, msg, wParam, lParam);
}

/*
 * Keeps each LED's state and reports every change: LED number, then off, on or blink.
 * Like the driver, it takes only settings (info id 2, NLED_SETTINGS_INFO_ID) and refuses
 * any other id.
 */
int NLedSetDevice(int deviceId, NLED_SETTINGS_INFO *info)
{
    static const char *stateNames[] = { "off", "on", "blink" };
    int led = info->LedNum;
    int state = info->OffOnBlink;
    if (deviceId != NLED_SETTINGS_INFO_ID)
    {
        return 0;
    }
    if (led >= 0 && led < MAX_ENTRIES && ledStates[led] != state)
    {
        ledStates[led] = state;
        fprintf(stderr, "LED %d: %s\n", led, (state >= 0 && state <= 2) ? stateNames[state] : "?");
    }
    return 1;
}
