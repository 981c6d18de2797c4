/*
 * Stand-in for the native Bluetooth helper "VelraRel" and the toys it reaches, which can't run here.
 * It exports the seven functions the plug-in imports, plus two for tests and tries: takeReceivedLines
 * (the calls it got so far) and sendToyReport (a toy moved by a person). Its toys come from toys.txt
 * beside this library, one toy a line: identifier,name,type,version,MAC,battery,reportsData (1 or 0);
 * a line starting with # is a comment. Every answer goes through the plug-in's callback at once.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The plug-in's CallbackType numbers. */
enum {
    CONNECT_SUCCESS = 1, CONNECT_FAIL, CONNECT_BREAK, BATTERY, DEVICE_TYPE, COMMAND_SUCCESS,
    SEND_ERROR, COMMAND_ERROR, SCAN_SUCCESS, CHECK_DATA_REPORTING, DATA_REPORT
};

typedef void (*UnityCallback)(int type, const char *msg);

typedef struct {
    char id[64], name[64], type[64], version[16], mac[32];
    int battery, reportsData, connected, reporting, shake;
} Toy;

static UnityCallback callback;
static Toy toys[64];
static int toyCount = -1;
static char *received;
static size_t receivedLength;
static char *handedOut;

/* Prints the call and keeps it for takeReceivedLines. */
static void receive(const char *format, ...)
{
    char line[512];
    va_list args;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    printf("VelraRel: %s\n", line);
    fflush(stdout);
    size_t length = strlen(line);
    received = realloc(received, receivedLength + length + 2);
    memcpy(received + receivedLength, line, length);
    receivedLength += length;
    received[receivedLength++] = '\n';
    received[receivedLength] = '\0';
}

static void answer(int type, const char *format, ...)
{
    char msg[16384];
    va_list args;
    va_start(args, format);
    vsnprintf(msg, sizeof msg, format, args);
    va_end(args);
    if (callback) {
        callback(type, msg);
    }
}

static void loadToys(void)
{
    if (toyCount >= 0) {
        return;
    }
    toyCount = 0;
    Dl_info info;
    char path[4096] = "toys.txt";
    if (dladdr((void *)loadToys, &info) && info.dli_fname) {
        char library[4096];
        snprintf(library, sizeof library, "%s", info.dli_fname);
        snprintf(path, sizeof path, "%s/toys.txt", dirname(library));
    }
    FILE *file = fopen(path, "r");
    if (!file) {
        fprintf(stderr, "VelraRel: no toy list at %s\n", path);
        return;
    }
    char line[512];
    while (fgets(line, sizeof line, file) && toyCount < 64) {
        Toy *toy = &toys[toyCount];
        memset(toy, 0, sizeof *toy);
        if (line[0] != '#' && sscanf(line, "%63[^,],%63[^,],%63[^,],%15[^,],%31[^,],%d,%d", toy->id, toy->name,
                                     toy->type, toy->version, toy->mac, &toy->battery, &toy->reportsData) == 7) {
            toyCount++;
        }
    }
    fclose(file);
}

static Toy *findToy(const char *id)
{
    loadToys();
    for (int i = 0; i < toyCount; i++) {
        if (strcmp(toys[i].id, id) == 0) {
            return &toys[i];
        }
    }
    return NULL;
}

/* The toy if it is connected; otherwise answers the send error and gives NULL. */
static Toy *connectedToy(const char *id)
{
    Toy *toy = findToy(id);
    if (!toy || !toy->connected) {
        answer(SEND_ERROR, "toy %s is not connected", id);
        return NULL;
    }
    return toy;
}

void setUnityCallback(UnityCallback onCallback)
{
    receive("setUnityCallback");
    callback = onCallback;
}

void searchToys(void)
{
    receive("searchToys");
    loadToys();
    char json[16384] = "[";
    for (int i = 0; i < toyCount; i++) {
        size_t used = strlen(json);
        snprintf(json + used, sizeof json - used, "%s{\"name\":\"%s\",\"identifier\":\"%s\",\"rssi\":%d,\"isConnected\":%s}",
                 i ? "," : "", toys[i].name, toys[i].id, -40 - 5 * i, toys[i].connected ? "true" : "false");
    }
    strncat(json, "]", sizeof json - strlen(json) - 1);
    answer(SCAN_SUCCESS, "%s", json);
}

void stopSearch(void)
{
    receive("stopSearch");
}

void connectToy(const char *toyId)
{
    receive("connectToy %s", toyId);
    Toy *toy = findToy(toyId);
    if (!toy) {
        answer(CONNECT_FAIL, "%s,no such toy in range", toyId);
        return;
    }
    toy->connected = 1;
    answer(CONNECT_SUCCESS, "%s", toyId);
}

void disConnectToy(const char *toyId)
{
    receive("disConnectToy %s", toyId);
    Toy *toy = findToy(toyId);
    if (toy && toy->connected) {
        toy->connected = toy->reporting = toy->shake = 0;
        answer(CONNECT_BREAK, "%s,disconnected by the app", toyId);
    }
}

void sendCommandWithToyId(const char *toyId, int type, int value)
{
    receive("sendCommand %s %d %d", toyId, type, value);
    Toy *toy = connectedToy(toyId);
    if (!toy) {
        return;
    }
    switch (type) {
    case 300:
        answer(BATTERY, "%s,%d", toyId, toy->battery);
        break;
    case 310:
        answer(DEVICE_TYPE, "%s,%s,%s,%s", toyId, toy->type, toy->version, toy->mac);
        break;
    case 500:
        if (toy->reportsData) {
            answer(CHECK_DATA_REPORTING, "%s", toyId);
        }
        break;
    case 501:
        toy->reporting = value == 1;
        break;
    case 502:
        toy->shake = value == 1;
        break;
    default:
        answer(value < 0 || value > 20 ? COMMAND_ERROR : COMMAND_SUCCESS, "%s,%d", toyId, type);
    }
}

void sendMultiplyCommandWithToyId(const char *toyId, const char *commandStr)
{
    receive("sendMultiplyCommand %s %s", toyId, commandStr);
    connectedToy(toyId);
}

/* For tests and tries: the lines received since the last call, kept until the next call. */
const char *takeReceivedLines(void)
{
    free(handedOut);
    handedOut = received ? received : strdup("");
    received = NULL;
    receivedLength = 0;
    return handedOut;
}

/* For tests and tries: a connected toy whose reporting is on (and, for mode 4, the shake count,
 * its shake too) reports as a person moving it would. Gives 1 if it reported, else 0. */
int sendToyReport(const char *toyId, int mode, int time, const char *value)
{
    Toy *toy = findToy(toyId);
    if (!toy || !toy->connected || !toy->reporting || (mode == 4 && !toy->shake)) {
        return 0;
    }
    answer(DATA_REPORT, "%s,%d,%d,%s", toyId, mode, time, value);
    return 1;
}
