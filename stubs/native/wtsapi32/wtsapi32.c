/* Stand-in for wtsapi32.dll, the Terminal Services API: WTSEnumerateSessionsA,
 * WTSQuerySessionInformationA (WTSUserName only) and WTSFreeMemory. The sessions are the lines of
 * sessions.txt in the folder named by the environment variable WtsSessionsDataPath (the collector host
 * sets it from the setting WtsSessionsDataPath): "ID STATION STATE [USER]", STATE being a
 * WTS_CONNECTSTATE_CLASS name less its "WTS" (Active, Disconnected, Listen ...). */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    int SessionId;
    char *pWinStationName;
    int State;
} WTS_SESSION_INFOA;

static const char *states[] = { "Active", "Connected", "ConnectQuery", "Shadow", "Disconnected", "Idle", "Listen", "Reset", "Down", "Init" };

static FILE *open_sessions(void)
{
    const char *folder = getenv("WtsSessionsDataPath");
    char path[4096];
    if (folder == NULL)
    {
        errno = ENOENT;
        return NULL;
    }
    snprintf(path, sizeof path, "%s/sessions.txt", folder);
    return fopen(path, "r");
}

/* Reads the next session line into the fields; 0 at the end of the file. */
static int next_session(FILE *f, int *id, char *station, int *state, char *user)
{
    char line[1024], state_name[64];
    while (fgets(line, sizeof line, f))
    {
        user[0] = '\0';
        if (sscanf(line, "%d %255s %63s %255s", id, station, state_name, user) >= 3)
        {
            for (*state = 0; *state < 10 && strcmp(states[*state], state_name) != 0; (*state)++)
            {
            }
            return 1;
        }
    }
    return 0;
}

/* The array and its station names are one block, so WTSFreeMemory releases both. */
int WTSEnumerateSessionsA(void *server, int reserved, int version, WTS_SESSION_INFOA **sessions, int *count)
{
    FILE *f = open_sessions();
    int id, state, n = 0;
    size_t chars = 0;
    char station[256], user[256], *text;
    if (f == NULL)
    {
        return 0;
    }
    while (next_session(f, &id, station, &state, user))
    {
        n++;
        chars += strlen(station) + 1;
    }
    *sessions = malloc(n * sizeof(WTS_SESSION_INFOA) + chars + 1);
    text = (char *)(*sessions + n);
    rewind(f);
    for (*count = 0; *count < n && next_session(f, &id, station, &state, user); (*count)++)
    {
        (*sessions)[*count].SessionId = id;
        (*sessions)[*count].State = state;
        (*sessions)[*count].pWinStationName = strcpy(text, station);
        text += strlen(station) + 1;
    }
    fclose(f);
    return 1;
}

int WTSQuerySessionInformationA(void *server, int session_id, int info_class, char **buffer, int *bytes)
{
    FILE *f;
    int id, state;
    char station[256], user[256];
    if (info_class != 5 /* WTSUserName */ || (f = open_sessions()) == NULL)
    {
        return 0;
    }
    while (next_session(f, &id, station, &state, user))
    {
        if (id == session_id)
        {
            fclose(f);
            *buffer = strdup(user);
            *bytes = (int)strlen(user) + 1;
            return 1;
        }
    }
    fclose(f);
    return 0;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
