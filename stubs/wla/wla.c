/* A plain stand-in for the native welove.audio engine library that WeloveAudioPlayer binds: the AAAC_
 * functions it calls, with the same signatures (bool is a 4-byte int). It renders silence and keeps the
 * engine's state: running or not, the data path, the attached project, active pages, register values
 * and transport. It holds no project signature check, so an attached project is always reported with
 * PS_SIGNATURE_FAILED: the engine's validity check keeps refusing. */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

enum { AVALON_SUCCESS = 0, AVALON_IS_SHUT_DOWN = 3 };
enum { PS_SIGNATURE_FAILED = 32, PS_NO_PROJECT = 0x8000 };
enum { MAX_ITEMS = 64, NAME_SIZE = 128 };

static int running, debug_log, playing, last_result = AVALON_IS_SHUT_DOWN;
static unsigned project_flags = PS_NO_PROJECT;
static char data_path[1024];
static char pages[MAX_ITEMS][NAME_SIZE];
static int page_count;
static struct { char page[NAME_SIZE], socket[NAME_SIZE]; double value; } registers[MAX_ITEMS];
static int register_count;

static void trace(const char *format, ...)
{
    if (!debug_log) return;
    va_list args;
    va_start(args, format);
    fprintf(stderr, "[wla stand-in] ");
    vfprintf(stderr, format, args);
    fprintf(stderr, "\n");
    va_end(args);
}

static int find_page(const char *page)
{
    for (int i = 0; i < page_count; i++)
        if (strcmp(pages[i], page) == 0) return i;
    return -1;
}

int AAAC_Initialize(int native, int ingame_mode, int sample_rate, int channels)
{
    trace("AAAC_Initialize(%d, %d, %d, %d)", native, ingame_mode, sample_rate, channels);
    if (running) return 0;
    running = 1;
    last_result = AVALON_SUCCESS;
    project_flags = PS_NO_PROJECT;
    page_count = register_count = playing = 0;
    return 1;
}

int AAAC_Shutdown(void)
{
    trace("AAAC_Shutdown()");
    running = 0;
    last_result = AVALON_IS_SHUT_DOWN;
    project_flags = PS_NO_PROJECT;
    return AVALON_SUCCESS;
}

void AAAC_SetAaacDataPath(const char *path)
{
    trace("AAAC_SetAaacDataPath(%s)", path);
    snprintf(data_path, sizeof data_path, "%s", path);
}

void AAAC_AttachToProject(const char *code)
{
    char file[2048];
    snprintf(file, sizeof file, "%s/project/%s.avalon_project", data_path, code);
    FILE *f = running ? fopen(file, "rb") : NULL;
    trace("AAAC_AttachToProject(%s): %s", code, f ? file : "no project file");
    project_flags = f ? PS_SIGNATURE_FAILED : PS_NO_PROJECT;
    if (f) fclose(f);
}

unsigned AAAC_GetProjectErrorFlags(void)
{
    trace("AAAC_GetProjectErrorFlags() = %u", project_flags);
    return project_flags;
}

int AAAC_ActivatePage(const char *page)
{
    trace("AAAC_ActivatePage(%s)", page);
    if (!running || (project_flags & PS_NO_PROJECT) || strlen(page) >= NAME_SIZE) return 0;
    if (find_page(page) < 0) {
        if (page_count == MAX_ITEMS) return 0;
        strcpy(pages[page_count++], page);
    }
    return 1;
}

int AAAC_DeactivatePage(const char *page)
{
    trace("AAAC_DeactivatePage(%s)", page);
    int i = running ? find_page(page) : -1;
    if (i < 0) return 0;
    memmove(pages[i], pages[i + 1], (size_t)(--page_count - i) * NAME_SIZE);
    return 1;
}

int AAAC_SetRegisterValue(const char *page, const char *socket, double value)
{
    trace("AAAC_SetRegisterValue(%s, %s, %g)", page, socket, value);
    if (!running || strlen(page) >= NAME_SIZE || strlen(socket) >= NAME_SIZE) return 0;
    int i = 0;
    while (i < register_count && (strcmp(registers[i].page, page) || strcmp(registers[i].socket, socket))) i++;
    if (i == MAX_ITEMS) return 0;
    if (i == register_count++) {
        strcpy(registers[i].page, page);
        strcpy(registers[i].socket, socket);
    }
    registers[i].value = value;
    return 1;
}

unsigned AAAC_GetAudioOutputStereo16bit(short *destination, int num_sample_pairs)
{
    trace("AAAC_GetAudioOutputStereo16bit(%d)", num_sample_pairs);
    memset(destination, 0, sizeof(short) * 2 * (size_t)num_sample_pairs);
    last_result = running ? AVALON_SUCCESS : AVALON_IS_SHUT_DOWN;
    return running ? (unsigned)num_sample_pairs : 0;
}

float AAAC_GetNextSample(void)
{
    trace("AAAC_GetNextSample()");
    last_result = running ? AVALON_SUCCESS : AVALON_IS_SHUT_DOWN;
    return 0.0f;
}

int AAAC_GetLastNextSampleResult(void)
{
    trace("AAAC_GetLastNextSampleResult()");
    return running ? last_result : AVALON_IS_SHUT_DOWN;
}

void AAAC_TransportPlay(void) { trace("AAAC_TransportPlay()"); playing = running; }

void AAAC_TransportPause(void) { trace("AAAC_TransportPause()"); playing = 0; }

void AAAC_EnableDebugLog(void) { debug_log = 1; trace("AAAC_EnableDebugLog()"); }

void AAAC_GetStatusAsJson(char *out, int max_count)
{
    trace("AAAC_GetStatusAsJson()");
    /* The stand-in loads no modules, so no pattern ever plays. */
    snprintf(out, (size_t)max_count, "{\"patterns\":[]}");
}

void AAAC_GetActivePagesAsJson(char *out, int max_count)
{
    char json[MAX_ITEMS * (NAME_SIZE + 3) + 32];
    int n = sprintf(json, "{\"active_pages\":[");
    for (int i = 0; i < page_count && running; i++)
        n += sprintf(json + n, "%s\"%s\"", i ? "," : "", pages[i]);
    sprintf(json + n, "]}");
    trace("AAAC_GetActivePagesAsJson() = %s", json);
    snprintf(out, (size_t)max_count, "%s", json);
}
