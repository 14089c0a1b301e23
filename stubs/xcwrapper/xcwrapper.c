/* Stand-in for the SDK's native recognition engine xcwrapper.dll (an engine that checks a licence).
 * It keeps the state of the calls that 002 makes through XCWrapper and answers its getters from it.
 * The licence check stays in force: every licence is refused, so it never produces a transcript.
 * Strings are UTF-16, as XCWrapper imports them with CharSet.Unicode. */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t u16;

/* XCWrapper.RESULT / RESULT_STATE */
typedef struct { int state; const u16 *result; } RESULT;
typedef void (*result_event)(const RESULT *result, void *user_data);
enum { RESUMED = 2, PAUSED = 3, LICENSE_ERROR = 23 };

typedef struct {
    result_event callback;
    void *user_data;
    bool loaded;
    bool active;
    int mode;
    int keep_filler_token;
    u16 *segmenter_type;
    u16 *segmenter_properties;
} recognizer;

static const u16 EMPTY[] = u"";
static const u16 ZERO[] = u"0";
static const u16 LICENSE_REFUSED[] = u"ライセンスが認証されませんでした（代替エンジンはどのライセンスも受け付けません）";

static size_t u16len(const u16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static u16 *u16dup(const u16 *s)
{
    size_t n = u16len(s);
    u16 *copy = malloc((n + 1) * sizeof(u16));
    if (copy) { memcpy(copy, s ? s : EMPTY, n * sizeof(u16)); copy[n] = 0; }
    return copy;
}

/* UTF-16 path -> UTF-8 for the file system */
static char *utf8(const u16 *s)
{
    size_t n = u16len(s), o = 0;
    char *out = malloc(n * 3 + 1);
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

static void notify(recognizer *r, int state, const u16 *text)
{
    RESULT result = { state, text };
    if (r->callback) r->callback(&result, r->user_data);
}

void *jalbevioInitialize(int threading, const u16 *table_path_name, const u16 *log_file_name)
{
    (void)threading; (void)table_path_name; (void)log_file_name;
    return calloc(1, sizeof(recognizer));
}

bool jalbevioTerminate(recognizer *r)
{
    if (!r) return false;
    free(r->segmenter_type);
    free(r->segmenter_properties);
    free(r);
    return true;
}

bool jalbevioSetResultEvent(recognizer *r, result_event callback, void *user_data, void *old_callback, void *old_user_data)
{
    (void)old_callback; (void)old_user_data;
    r->callback = callback;
    r->user_data = user_data;
    return true;
}

const u16 *jalbevioSetLicenseData(recognizer *r, const u16 *service_id, const u16 *service_password, const u16 *license_data, const u16 *server_url)
{
    (void)r; (void)service_id; (void)service_password; (void)license_data; (void)server_url;
    return LICENSE_REFUSED;
}

bool jalbevioLoadRecognizer(recognizer *r, const u16 *recognizer_file_name)
{
    char *path = utf8(recognizer_file_name);
    r->loaded = path && access(path, R_OK) == 0;
    free(path);
    return r->loaded;
}

bool jalbevioUnloadRecognizer(recognizer *r)
{
    bool was = r->loaded;
    r->loaded = false;
    return was;
}

int jalbevioGetOperationMode(recognizer *r) { return r->loaded ? 0 : -1; }

bool jalbevioSetGrammars(recognizer *r, const u16 *grammar_file_names) { (void)grammar_file_names; return r->loaded; }

bool jalbevioSetSegmenterType(recognizer *r, const u16 *segmenter_type)
{
    free(r->segmenter_type);
    r->segmenter_type = u16dup(segmenter_type);
    return true;
}

const u16 *jalbevioGetSegmenterType(recognizer *r) { return r->segmenter_type ? r->segmenter_type : EMPTY; }

bool jalbevioSetSegmenterProperties(recognizer *r, const u16 *segmenter_properties)
{
    free(r->segmenter_properties);
    r->segmenter_properties = u16dup(segmenter_properties);
    return true;
}

const u16 *jalbevioGetSegmenterProperties(recognizer *r) { return r->segmenter_properties ? r->segmenter_properties : EMPTY; }

bool jalbevioSetKeepFillerToken(recognizer *r, int keep_filler_token) { r->keep_filler_token = keep_filler_token; return true; }

bool jalbevioSetMode(recognizer *r, int mode) { r->mode = mode; return true; }

bool jalbevioFeedDataResume(recognizer *r, int via_segmenter, int audio_format, int channels)
{
    (void)via_segmenter; (void)audio_format; (void)channels;
    if (!r->loaded || r->active) return false;
    r->active = true;
    notify(r, RESUMED, EMPTY);
    notify(r, LICENSE_ERROR, LICENSE_REFUSED);
    return true;
}

bool jalbevioFeedData(recognizer *r, const uint8_t *data, int byte_count)
{
    (void)data; (void)byte_count;
    return r->active;
}

bool jalbevioFeedDataPause(recognizer *r, int cancel, int blocking)
{
    (void)cancel; (void)blocking;
    if (!r->active) return false;
    r->active = false;
    notify(r, PAUSED, ZERO);
    return true;
}

int jalbevioGetBufferedDataByteCount(recognizer *r) { (void)r; return 0; }

bool jalbevioIsActive(recognizer *r) { return r->active; }
