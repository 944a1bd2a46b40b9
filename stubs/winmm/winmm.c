/* Stand-in for Windows' winmm.dll, built as libwinmm.so: the four wave-device calls of Win32.cs,
 * answered from ALSA's pcm and cards lists ($PROC_ASOUND, else /proc/asound).
 * Each device is named the way Windows names it: "<device> (<card name>)", cut to 31 characters. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXPNAMELEN 32
#define MMSYSERR_BADDEVICEID 2

typedef struct {
    unsigned short wMid, wPid;
    unsigned int vDriverVersion;
    char szPname[MAXPNAMELEN]; /* Mono marshals ByValTStr as 1-byte (UTF-8) characters here */
    unsigned int dwFormats;
    unsigned short wChannels, wReserved1;
    unsigned int dwSupport;
} WAVEOUTCAPS;

typedef struct {
    unsigned short wMid, wPid;
    unsigned int vDriverVersion;
    char szPname[MAXPNAMELEN];
    unsigned int dwFormats;
    unsigned short wChannels;
} WAVEINCAPS;

static FILE *open_asound(const char *name)
{
    char path[4096];
    const char *dir = getenv("PROC_ASOUND");
    snprintf(path, sizeof path, "%s/%s", dir ? dir : "/proc/asound", name);
    return fopen(path, "r");
}

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\n'))
        s[--n] = 0;
}

/* The long name of card `card` in " 1 [Headset        ]: USB-Audio - Logitech USB Headset". */
static void card_name(int card, char *name, size_t size)
{
    char line[512];
    int number;
    FILE *f = open_asound("cards");
    name[0] = 0;
    while (f && fgets(line, sizeof line, f)) {
        char *dash = strstr(line, " - ");
        if (sscanf(line, " %d [", &number) == 1 && number == card && dash) {
            snprintf(name, size, "%s", dash + 3);
            trim(name);
            break;
        }
    }
    if (f)
        fclose(f);
}

/* Finds the index-th device of "01-00: USB Audio : USB Audio : playback 1 : capture 1" lines that
 * has `stream` ("playback" or "capture"); counts them all when index < 0. Returns the count. */
static unsigned int find_device(const char *stream, int index, char *pname)
{
    char line[512], name[256], card[256];
    unsigned int count = 0;
    int number;
    FILE *f = open_asound("pcm");
    while (f && fgets(line, sizeof line, f)) {
        char *id = strstr(line, ": "), *rest;
        if (sscanf(line, "%d-", &number) != 1 || !id || !(id = strstr(id + 2, " : ")) || !strstr(id, stream))
            continue;
        if ((int)count++ != index)
            continue;
        rest = strstr(id + 3, " : ");
        snprintf(name, sizeof name, "%.*s", rest ? (int)(rest - id - 3) : 0, id + 3);
        trim(name);
        card_name(number, card, sizeof card);
        snprintf(pname, MAXPNAMELEN, "%s (%s)", name, card);
        break;
    }
    if (f)
        fclose(f);
    return count;
}

unsigned int waveOutGetNumDevs(void) { return find_device("playback", -1, NULL); }

unsigned int waveInGetNumDevs(void) { return find_device("capture", -1, NULL); }

unsigned int waveOutGetDevCaps(unsigned int id, WAVEOUTCAPS *caps, unsigned int size)
{
    WAVEOUTCAPS found = { 0 };
    if (find_device("playback", (int)id, found.szPname) <= id)
        return MMSYSERR_BADDEVICEID;
    memcpy(caps, &found, size < sizeof found ? size : sizeof found);
    return 0;
}

unsigned int waveInGetDevCaps(unsigned int id, WAVEINCAPS *caps, unsigned int size)
{
    WAVEINCAPS found = { 0 };
    if (find_device("capture", (int)id, found.szPname) <= id)
        return MMSYSERR_BADDEVICEID;
    memcpy(caps, &found, size < sizeof found ? size : sizeof found);
    return 0;
}
