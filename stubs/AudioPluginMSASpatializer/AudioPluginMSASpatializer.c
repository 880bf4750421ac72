/*
 * Stand-in for the native spatializer library "AudioPluginMSASpatializer" that src/Importer.cs
 * calls through DllImport: the package maker's native audio engine, which can't be had here.
 * It exports only the entry points that the managed code calls, in the C types of the
 * declarations in Importer.cs, and does their plain work: it keeps what it is handed, asks for
 * raycasts from the head for each source, passes the audio through and measures each block for
 * the analyses. It spatializes nothing. Every int that it returns is a result code: 0 for
 * success, else a value of MLAudioResult (MLCommonPlugin.cs).
 */
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define RESULT_OK 0
#define RESULT_INVALID_PARAM 5
#define RESULT_ALLOC_FAILED 6
#define AUDIO_RESULT(n) ((int32_t)(0x9A490000u + (n)))
#define RESULT_HANDLE_NOT_FOUND AUDIO_RESULT(0x1)
#define RESULT_INVALID_CHANNEL_COUNT AUDIO_RESULT(0x6)
#define RESULT_INVALID_BUFFER_SIZE AUDIO_RESULT(0x7)
#define RESULT_RESOURCE_NOT_FOUND AUDIO_RESULT(0xB)
#define RESULT_OPERATION_UNAVAILABLE AUDIO_RESULT(0xD)
#define RESULT_OPERATION_NOT_READY AUDIO_RESULT(0xE)

enum { LOG_ERROR = 1, LOG_WARNING, LOG_INFO, LOG_DEBUG, LOG_VERBOSE };

typedef struct { float x, y, z; } Vec3;
typedef struct { float x, y, z, w; } Quat;
typedef struct { Quat rotation; Vec3 position; } Transform;
typedef struct { Vec3 eye_point, end_point; } Raycast;
typedef struct { uint64_t source_id, image_id; uint32_t leg_index; Raycast ray; } RaycastRequest;
typedef struct { float factor; Vec3 hit_point; } Obstruction;
typedef struct { uint64_t source_id, image_id; uint32_t leg_index; Raycast ray; Obstruction obstruction; } RaycastResult;
typedef struct { float default_value, min, max; char tooltip[1024]; char label[32]; } PropertyDefinition;

typedef void (*LogCallback)(int32_t level, const char *log);
typedef void (*SourceCallback)(void);

static LogCallback log_callback;
static int log_level = LOG_ERROR;
static SourceCallback source_callback;

static void plugin_log(int level, const char *format, ...)
{
    char line[256];
    va_list args;

    if (!log_callback || level > log_level)
        return;
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    log_callback(level, line);
}

static int32_t refuse(const char *call, int32_t result)
{
    plugin_log(LOG_WARNING, "%s refused with result 0x%X", call, (unsigned)result);
    return result;
}

EXPORT int32_t export_RegisterLogCallback(LogCallback callback)
{
    log_callback = callback;
    return RESULT_OK;
}

EXPORT int32_t export_SetPluginLogLevel(int32_t level)
{
    if (level < LOG_ERROR || level > LOG_VERBOSE)
        return refuse("SetPluginLogLevel", RESULT_INVALID_PARAM);
    log_level = level;
    return RESULT_OK;
}

EXPORT int32_t export_RegisterSourceCallback(SourceCallback callback)
{
    source_callback = callback;
    return RESULT_OK;
}

/* ---- lifetime ---- */

static int initialized, block_size, channel_count, offload;

EXPORT int32_t export_Init(int32_t blockSize, int32_t numChannels, int32_t enableOffLoadMode)
{
    if (blockSize <= 0)
        return refuse("Init", RESULT_INVALID_BUFFER_SIZE);
    if (numChannels <= 0)
        return refuse("Init", RESULT_INVALID_CHANNEL_COUNT);
    block_size = blockSize;
    channel_count = numChannels;
    offload = enableOffLoadMode != 0;
    initialized = 1;
    plugin_log(LOG_INFO, "Spatializer started: block size %d, %d channels, offload %d", block_size, channel_count, offload);
    return RESULT_OK;
}

EXPORT int32_t export_Destroy(void)
{
    if (!initialized)
        return refuse("Destroy", RESULT_OPERATION_NOT_READY);
    initialized = 0;
    plugin_log(LOG_INFO, "Spatializer shut down");
    return RESULT_OK;
}

EXPORT unsigned char export_IsInitialized(void)
{
    return (unsigned char)initialized;
}

/* ---- property definitions, looked up by the components' paths ---- */

static const struct { const char *name; float default_value, min, max; const char *label, *tooltip; } properties[] = {
#define BANDS(group, top, what) \
    { group "/main", 1.0f, 0.0f, top, "Main", what ", main band" }, \
    { group "/lf", 1.0f, 0.0f, 1.0f, "LF", what ", low band" }, \
    { group "/mf", 1.0f, 0.0f, 1.0f, "MF", what ", mid band" }, \
    { group "/hf", 1.0f, 0.0f, 1.0f, "HF", what ", high band" }
    { "PointSource/sendToMixerGroup", 0.0f, 0.0f, 1.0f, "Send To Mixer Group", "Send to the audio source's mixer group" },
    { "PointSource/isBillboarding", 0.0f, 0.0f, 1.0f, "Billboarding", "Turn the source to the listener" },
    { "PointSource/distanceProperties/override3DProperties", 0.0f, 0.0f, 1.0f, "Override 3D Properties", "Use these distances, not the audio source's" },
    { "PointSource/distanceProperties/minDistance", 1.0f, 0.0f, 10000.0f, "Min Distance", "Distance of the closest falloff point" },
    { "PointSource/distanceProperties/maxDistance", 500.0f, 0.0f, 10000.0f, "Max Distance", "Distance of the farthest falloff point" },
    { "PointSource/distanceProperties/rolloffFactor", 1.0f, 0.0f, 10.0f, "Rolloff Factor", "Scales the attenuation" },
    { "PointSource/radiationProperties/omnidirectional", 0.0f, 0.0f, 1.0f, "Omnidirectional", "Radiate alike in every direction" },
    { "PointSource/radiationProperties/innerAngle", 360.0f, -360.0f, 360.0f, "Inner Angle", "Angle of the inner cone, degrees" },
    { "PointSource/radiationProperties/outerAngle", 360.0f, -360.0f, 360.0f, "Outer Angle", "Angle of the outer cone, degrees" },
    BANDS("PointSource/radiationProperties/outerGain", 1.0f, "Outer cone gain"),
    { "PointSource/gain", 1.0f, 0.0f, 4.0f, "Gain", "Overall gain" },
    BANDS("PointSource/obstructionOverride", 1.0f, "Obstruction factor, 1 for none"),
    BANDS("PointSource/directLevel", 4.0f, "Direct level"),
    BANDS("PointSource/indirectLevel", 4.0f, "Indirect level"),
    BANDS("PointSource/dispersionSendLevel", 4.0f, "Dispersion send level"),
    BANDS("PointSource/reverbSendLevel", 4.0f, "Reverb send level"),
    { "PointSource/enableObstructions", 0.0f, 0.0f, 1.0f, "Enable Obstructions", "Let geometry obstruct the sound" },
    { "AmbisonicSource/gain", 1.0f, 0.0f, 4.0f, "Gain", "Overall gain" },
    { "AcousticAnalysis/readUserVoicePresence", 0.0f, 0.0f, 1.0f, "User Voice Presence", "Run the voice presence analysis" },
    { "AcousticAnalysis/readUserVoiceLevel", 0.0f, 0.0f, 1.0f, "User Voice Level", "Run the voice level analysis" },
    { "AcousticAnalysis/readUserVoicePitch", 0.0f, 0.0f, 1.0f, "User Voice Pitch", "Run the voice pitch analysis" },
    { "AcousticAnalysis/readAmbientSound", 0.0f, 0.0f, 1.0f, "Ambient Sound", "Run the ambient level analysis" },
    { "AcousticAnalysis/readMFCC", 0.0f, 0.0f, 1.0f, "MFCC", "Run the spectral analysis" },
#undef BANDS
};

EXPORT int32_t export_GetPropertyDefinition(const char *propertyName, PropertyDefinition *out_property_definition)
{
    for (size_t i = 0; i < sizeof properties / sizeof properties[0]; ++i)
    {
        if (strcmp(properties[i].name, propertyName) == 0)
        {
            out_property_definition->default_value = properties[i].default_value;
            out_property_definition->min = properties[i].min;
            out_property_definition->max = properties[i].max;
            snprintf(out_property_definition->tooltip, sizeof out_property_definition->tooltip, "%s", properties[i].tooltip);
            snprintf(out_property_definition->label, sizeof out_property_definition->label, "%s", properties[i].label);
            return RESULT_OK;
        }
    }
    memset(out_property_definition, 0, sizeof *out_property_definition);
    return refuse("GetPropertyDefinition", RESULT_RESOURCE_NOT_FOUND);
}

/* ---- head and sources ---- */

#define EAR_OFFSET 0.0875f
#define MAX_SOURCES 256

static Transform head = { { 0.0f, 0.0f, 0.0f, 1.0f }, { 0.0f, 0.0f, 0.0f } };
static struct { float unique_id; uint64_t id; Obstruction left, right; } sources[MAX_SOURCES];
static int source_count;

EXPORT int32_t export_SetHeadpose(Transform transform)
{
    head = transform;
    return RESULT_OK;
}

EXPORT int32_t export_GetHeadposeRelativeEarPositions(Vec3 *out_left_ear, Vec3 *out_right_ear)
{
    *out_left_ear = (Vec3){ -EAR_OFFSET, 0.0f, 0.0f };
    *out_right_ear = (Vec3){ EAR_OFFSET, 0.0f, 0.0f };
    return RESULT_OK;
}

EXPORT int32_t export_RegisterPointSourceUniqueID(float uniqueID, uint64_t id)
{
    for (int i = 0; i < source_count; ++i)
    {
        if (sources[i].unique_id == uniqueID)
        {
            sources[i].id = id;
            return RESULT_OK;
        }
    }
    if (source_count == MAX_SOURCES)
        return refuse("RegisterPointSourceUniqueID", RESULT_ALLOC_FAILED);
    memset(&sources[source_count], 0, sizeof sources[0]);
    sources[source_count].unique_id = uniqueID;
    sources[source_count++].id = id;
    plugin_log(LOG_INFO, "New source %llu", (unsigned long long)id);
    if (source_callback)
        source_callback();
    return RESULT_OK;
}

EXPORT int32_t export_UnregisterPointSourceUniqueID(float uniqueID)
{
    for (int i = 0; i < source_count; ++i)
    {
        if (sources[i].unique_id == uniqueID)
        {
            sources[i] = sources[--source_count];
            return RESULT_OK;
        }
    }
    return refuse("UnregisterPointSourceUniqueID", RESULT_HANDLE_NOT_FOUND);
}

EXPORT int32_t export_SetPointSourceObstruction(uint64_t id, Obstruction left_ear, Obstruction right_ear)
{
    for (int i = 0; i < source_count; ++i)
    {
        if (sources[i].id == id)
        {
            sources[i].left = left_ear;
            sources[i].right = right_ear;
            return RESULT_OK;
        }
    }
    return refuse("SetPointSourceObstruction", RESULT_HANDLE_NOT_FOUND);
}

/* ---- raycasts: a few fixed directions of a fixed length from the head, for each source ---- */

#define RAY_DIRECTIONS 4
#define RAY_LENGTH 10.0f
#define MAX_RAYS (MAX_SOURCES * RAY_DIRECTIONS)

static const Vec3 ray_directions[RAY_DIRECTIONS] = { { 1, 0, 0 }, { -1, 0, 0 }, { 0, 0, 1 }, { 0, 0, -1 } };
static RaycastRequest requests[MAX_RAYS];
static RaycastResult results[MAX_RAYS];
static int request_count, result_count;

EXPORT int32_t export_ClearRaycasts(void)
{
    request_count = result_count = 0;
    return RESULT_OK;
}

EXPORT int32_t export_InitializeRaycastRequests(int32_t *size)
{
    request_count = 0;
    for (int i = 0; i < source_count; ++i)
    {
        for (int d = 0; d < RAY_DIRECTIONS; ++d)
        {
            RaycastRequest *request = &requests[request_count++];
            Vec3 eye = head.position;
            request->source_id = sources[i].id;
            request->image_id = 0;
            request->leg_index = (uint32_t)d;
            request->ray.eye_point = eye;
            request->ray.end_point = (Vec3){ eye.x + ray_directions[d].x * RAY_LENGTH, eye.y + ray_directions[d].y * RAY_LENGTH,
                                             eye.z + ray_directions[d].z * RAY_LENGTH };
        }
    }
    *size = request_count;
    return RESULT_OK;
}

EXPORT int32_t export_FillRaycastRequests(RaycastRequest *out_unity_raycast_requests, int32_t size)
{
    if (size < 0 || size > request_count)
        return refuse("FillRaycastRequests", RESULT_INVALID_PARAM);
    memcpy(out_unity_raycast_requests, requests, (size_t)size * sizeof requests[0]);
    return RESULT_OK;
}

EXPORT int32_t export_SetRaycastResults(const RaycastResult *in_unity_raycast_results, int32_t size)
{
    int obstructed = 0;

    if (size < 0 || size > MAX_RAYS)
        return refuse("SetRaycastResults", RESULT_INVALID_PARAM);
    memcpy(results, in_unity_raycast_results, (size_t)size * sizeof results[0]);
    result_count = size;
    for (int i = 0; i < result_count; ++i)
        obstructed += results[i].obstruction.factor > 0.0f;
    plugin_log(LOG_DEBUG, "%d raycast results, %d obstructed", result_count, obstructed);
    return RESULT_OK;
}

/* ---- audio and the analyses of the last processed block ---- */

#define SAMPLE_RATE 48000.0f
#define PRESENCE_THRESHOLD_DBFS -40.0f
#define MFCC_ROWS 1
#define MFCC_COLUMNS 13

enum { VOICE_PRESENCE, VOICE_LEVEL, VOICE_PITCH, AMBIENT_LEVEL, MFCC, ANALYSES };
static const char *analysis_names[ANALYSES] = { "UserVoicePresence", "UserVoiceLevelDbfs", "UserVoicePitch", "AmbientSoundLevelDbfs", "MFCC" };
static int started[ANALYSES], ready[ANALYSES];
static float last_dbfs = -96.0f, last_pitch, last_bands[MFCC_ROWS * MFCC_COLUMNS];

/* Energy of the first channel in MFCC_COLUMNS equal bands of the spectrum, from a plain DFT. */
static void measure_bands(const float *buffer, int frames, int channels)
{
    int bins = frames / 2;

    memset(last_bands, 0, sizeof last_bands);
    for (int k = 1; k <= bins; ++k)
    {
        double re = 0.0, im = 0.0, step = -2.0 * M_PI * k / frames, wr = 1.0, wi = 0.0;
        double cr = cos(step), ci = sin(step);
        for (int n = 0; n < frames; ++n)
        {
            double x = buffer[n * channels], t = wr * cr - wi * ci;
            re += x * wr;
            im += x * wi;
            wi = wr * ci + wi * cr;
            wr = t;
        }
        last_bands[(k - 1) * MFCC_COLUMNS / bins] += (float)((re * re + im * im) / frames);
    }
}

EXPORT int32_t export_Process(float *buffer, int32_t length, int32_t channels)
{
    int frames, crossings = 0, first = -1, last = -1;
    double sum = 0.0;

    if (!initialized)
        return refuse("Process", RESULT_OPERATION_NOT_READY);
    if (!buffer || channels <= 0 || length < channels)
        return refuse("Process", RESULT_INVALID_PARAM);

    /* The audio passes through; the block is only measured. */
    frames = length / channels;
    for (int i = 0; i < frames * channels; ++i)
        sum += (double)buffer[i] * buffer[i];
    last_dbfs = sum > 0.0 ? fmaxf(20.0f * log10f((float)sqrt(sum / (frames * channels))), -96.0f) : -96.0f;

    /* Pitch from the zero crossings of the first channel, at 48 kHz since Init gives no rate. */
    for (int n = 1; n < frames; ++n)
    {
        if ((buffer[(n - 1) * channels] < 0.0f) != (buffer[n * channels] < 0.0f))
        {
            if (first < 0)
                first = n;
            last = n;
            ++crossings;
        }
    }
    last_pitch = crossings > 1 ? (crossings - 1) * SAMPLE_RATE / (2.0f * (last - first)) : 0.0f;

    if (started[MFCC])
        measure_bands(buffer, frames, channels);
    for (int a = 0; a < ANALYSES; ++a)
        ready[a] = started[a];
    return RESULT_OK;
}

static int32_t start_analysis(int analysis)
{
    started[analysis] = 1;
    ready[analysis] = 0;
    plugin_log(LOG_INFO, "Analysis %s started", analysis_names[analysis]);
    return RESULT_OK;
}

static int32_t stop_analysis(int analysis)
{
    started[analysis] = ready[analysis] = 0;
    return RESULT_OK;
}

static int32_t is_ready(int analysis, int32_t *out_IsReady)
{
    *out_IsReady = started[analysis] && ready[analysis];
    return RESULT_OK;
}

/* A read is refused before its analysis is started, or before a block was processed since. */
static int32_t check_read(int analysis, const char *call)
{
    if (!started[analysis])
        return refuse(call, RESULT_OPERATION_UNAVAILABLE);
    if (!ready[analysis])
        return refuse(call, RESULT_OPERATION_NOT_READY);
    return RESULT_OK;
}

#define TRAIT(Name, analysis, value)                                                                 \
    EXPORT int32_t export_StartTraitAnalysis_##Name(void) { return start_analysis(analysis); }       \
    EXPORT int32_t export_StopTraitAnalysis_##Name(void) { return stop_analysis(analysis); }         \
    EXPORT int32_t export_IsTraitAvailable_##Name(int32_t *out_IsReady) { return is_ready(analysis, out_IsReady); } \
    EXPORT int32_t export_GetTraitAnalysis_##Name(float *out_value)                                  \
    {                                                                                                \
        int32_t result = check_read(analysis, "GetTraitAnalysis_" #Name);                            \
        *out_value = result == RESULT_OK ? (value) : 0.0f;                                           \
        return result;                                                                               \
    }

TRAIT(UserVoicePresence, VOICE_PRESENCE, last_dbfs > PRESENCE_THRESHOLD_DBFS ? 1.0f : 0.0f)
TRAIT(UserVoiceLevelDbfs, VOICE_LEVEL, last_dbfs)
TRAIT(UserVoicePitch, VOICE_PITCH, last_pitch)
TRAIT(AmbientSoundLevelDbfs, AMBIENT_LEVEL, last_dbfs)

EXPORT int32_t export_StartSpectralAnalysisMFCC(void) { return start_analysis(MFCC); }

EXPORT int32_t export_StopSpectralAnalysisMFCC(void) { return stop_analysis(MFCC); }

EXPORT int32_t export_IsSpectralAnalysisMFCC(int32_t *out_IsReady) { return is_ready(MFCC, out_IsReady); }

EXPORT int32_t export_GetSpectralAnalysisMFCCSize(int32_t *out_rows, int32_t *out_columns)
{
    int32_t result = check_read(MFCC, "GetSpectralAnalysisMFCCSize");
    *out_rows = result == RESULT_OK ? MFCC_ROWS : 0;
    *out_columns = result == RESULT_OK ? MFCC_COLUMNS : 0;
    return result;
}

EXPORT int32_t export_GetSpectralAnalysisMFCC(float *out_value)
{
    int32_t result = check_read(MFCC, "GetSpectralAnalysisMFCC");
    if (result == RESULT_OK)
        memcpy(out_value, last_bands, sizeof last_bands);
    return result;
}
