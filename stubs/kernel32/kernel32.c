/*
 * Stand-in for the two kernel32.dll calls that PanelCommon's Misc imports, for Mono on Linux:
 * GetLocalTime from the system clock, FormatMessage from the C library's error texts.
 * Mono reaches it through the dllmap in PanelCommon.dll.config. Not the Windows library.
 */
#include <stdint.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

void GetLocalTime(SYSTEMTIME *time)
{
    struct timeval now;
    struct tm local;
    gettimeofday(&now, NULL);
    localtime_r(&now.tv_sec, &local);
    time->wYear = local.tm_year + 1900;
    time->wMonth = local.tm_mon + 1;
    time->wDayOfWeek = local.tm_wday;
    time->wDay = local.tm_mday;
    time->wHour = local.tm_hour;
    time->wMinute = local.tm_min;
    time->wSecond = local.tm_sec;
    time->wMilliseconds = now.tv_usec / 1000;
}

/* FORMAT_MESSAGE_FROM_SYSTEM, with or without FORMAT_MESSAGE_IGNORE_INSERTS (the C library's texts
 * have no inserts): the text of the error code, ending with a line break. An unknown code leaves
 * the buffer empty and returns 0. */
uint32_t FormatMessage(uint32_t flags, void *source, uint32_t id, uint32_t language, char *buffer, int32_t size, void *arguments)
{
    char text[256];
    buffer[0] = '\0';
    if (strerror_r((int)id, text, sizeof text) != 0 || strncmp(text, "Unknown error", 13) == 0 || size < 3)
        return 0;
    text[size - 3] = '\0';
    strcpy(buffer, text);
    strcat(buffer, "\r\n");
    return (uint32_t)strlen(buffer);
}
