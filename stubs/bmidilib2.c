/* Stand-in for the native virtual MIDI driver bmidilib2.dll. Its ports are kept in a file in the
   temp folder, so that they outlive the program as the real driver's do; a lock makes each call
   safe from several threads at once. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PORTS 256

/* Laid out as MidiVirtualPortCreator's PORT_INFO_INTERNAL. */
typedef struct {
    unsigned version, dir;
    char appID[27], inputPortName[81], outputPortName[81], portID[33];
    int logicalPortNumber, serialNumber;
} PORT_INFO;

typedef struct { int serial, dir; char app[27], name[81]; } Port;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Port ports[MAX_PORTS];

static FILE *open_ports(const char *mode)
{
    char path[1024];
    const char *tmp = getenv("TMPDIR");
    snprintf(path, sizeof path, "%s/bmidilib2-ports.txt", tmp && *tmp ? tmp : "/tmp");
    return fopen(path, mode);
}

/* One line a port: serial, direction, app id, a tab, then the port's name. */
static int load(void)
{
    int n = 0;
    FILE *f = open_ports("r");
    if (!f) return 0;
    while (n < MAX_PORTS && fscanf(f, "%d %d %26[^\t]\t%80[^\n]\n", &ports[n].serial, &ports[n].dir, ports[n].app, ports[n].name) == 4) n++;
    fclose(f);
    return n;
}

static void save(int n)
{
    FILE *f = open_ports("w");
    if (!f) return;
    for (int i = 0; i < n; i++) fprintf(f, "%d %d %s\t%s\n", ports[i].serial, ports[i].dir, ports[i].app, ports[i].name);
    fclose(f);
}

int BMIDI_GetPortCount(void)
{
    pthread_mutex_lock(&lock);
    int n = load();
    pthread_mutex_unlock(&lock);
    return n;
}

unsigned BMIDI_GetPortInfo(const char *appID, int index, PORT_INFO *info)
{
    pthread_mutex_lock(&lock);
    int n = load();
    unsigned result = 1; /* ERROR_INVALID_PARAM */
    if (index >= 0 && index < n) {
        Port *p = &ports[index];
        info->dir = p->dir;
        snprintf(info->appID, sizeof info->appID, "%s", p->app);
        snprintf(info->inputPortName, sizeof info->inputPortName, "%s", p->dir == 1 ? p->name : "");
        snprintf(info->outputPortName, sizeof info->outputPortName, "%s", p->dir == 2 ? p->name : "");
        snprintf(info->portID, sizeof info->portID, "%s:%d", p->app, p->serial);
        info->logicalPortNumber = index;
        info->serialNumber = p->serial;
        result = 0;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* An index of -1 removes every port of that app id. */
unsigned BMIDI_RemovePort(const char *appID, int index)
{
    pthread_mutex_lock(&lock);
    int n = load(), kept = 0, removed = 0;
    for (int i = 0; i < n; i++) {
        if ((index < 0 || i == index) && strcmp(ports[i].app, appID) == 0) removed++;
        else ports[kept++] = ports[i];
    }
    save(kept);
    pthread_mutex_unlock(&lock);
    return index < 0 || removed ? 0 : 3; /* SUCCESS, ERROR_PORT_DOES_NOT_EXIST */
}

/* Creates a port of that app id and direction (1 in, 2 out); returns its serial number, or -1. */
int BMIDI_CreatePort(const char *appID, int dir, const char *name)
{
    pthread_mutex_lock(&lock);
    int n = load(), serial = -1;
    if (n < MAX_PORTS) {
        serial = 1;
        for (int i = 0; i < n; i++) if (ports[i].serial >= serial) serial = ports[i].serial + 1;
        ports[n].serial = serial;
        ports[n].dir = dir;
        snprintf(ports[n].app, sizeof ports[n].app, "%s", appID);
        snprintf(ports[n].name, sizeof ports[n].name, "%s", name);
        save(n + 1);
    }
    pthread_mutex_unlock(&lock);
    return serial;
}
