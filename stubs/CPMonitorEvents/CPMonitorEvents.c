/*
 * Stand-in for CPMonitorEvents.dll, the native event source that the ehMonitor service feeds on
 * the real host (neither can be had here). It plays the service from a file of events named by
 * the environment variable CPMONITOR_EVENTS:
 *   type dw1 dw2 dw3 dw4 dw5 dw6   one encdec event (numbers decimal or 0x-hex)
 *   C type status                  one COPP connector, for GetCOPPConnectorStatus
 * Blank lines and lines starting with # are skipped. Built by CPMonitor's project as
 * libCPMonitorEvents.so, which Mono loads for [DllImport("CPMonitorEvents.dll")].
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

typedef void (*EncDecEventHandler)(uint8_t type, uint32_t dw1, uint32_t dw2, uint32_t dw3,
                                   uint32_t dw4, uint32_t dw5, uint32_t dw6);
typedef void (*COPPConnectorDelegate)(uint32_t type, uint32_t status);

/* The handler being delivered to; StopEncDecEvents clears it, which ends its thread. */
static EncDecEventHandler volatile active;

static FILE *open_events(void)
{
    const char *path = getenv("CPMONITOR_EVENTS");
    return path ? fopen(path, "r") : NULL;
}

static int skipped(const char *line)
{
    while (*line == ' ' || *line == '\t')
        line++;
    return *line == '\0' || *line == '\n' || *line == '\r' || *line == '#';
}

static void *deliver(void *arg)
{
    EncDecEventHandler handler = (EncDecEventHandler)arg;
    FILE *events = open_events();
    char line[512];
    long v[7];

    while (events && active == handler && fgets(line, sizeof line, events)) {
        if (skipped(line) || line[0] == 'C')
            continue;
        if (sscanf(line, "%li %li %li %li %li %li %li",
                   &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6]) != 7)
            continue;
        usleep(100 * 1000);
        if (active == handler)
            handler((uint8_t)v[0], (uint32_t)v[1], (uint32_t)v[2], (uint32_t)v[3], (uint32_t)v[4],
                    (uint32_t)v[5], (uint32_t)v[6]);
    }
    if (events)
        fclose(events);
    return NULL;
}

int32_t StartEncDecEvents(EncDecEventHandler handler)
{
    FILE *events = open_events();
    pthread_t thread;

    if (!events)
        return REGDB_E_CLASSNOTREG;
    fclose(events);
    active = handler;
    if (pthread_create(&thread, NULL, deliver, (void *)handler) != 0)
        return REGDB_E_CLASSNOTREG;
    pthread_detach(thread);
    return 0;
}

uint32_t StopEncDecEvents(EncDecEventHandler handler)
{
    if (active == handler)
        active = NULL;
    return 0;
}

uint32_t GetCOPPConnectorStatus(COPPConnectorDelegate connector)
{
    FILE *events = open_events();
    char line[512];
    long type, status;

    while (events && fgets(line, sizeof line, events)) {
        if (!skipped(line) && sscanf(line, "C %li %li", &type, &status) == 2)
            connector((uint32_t)type, (uint32_t)status);
    }
    if (events)
        fclose(events);
    return 0;
}
