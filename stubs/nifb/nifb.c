/*
 * Stand-in for nifb.dll, the native NI-FBUS Communications Manager API that
 * NationalInstruments.FieldBus (Wrapper/nifb.cs) calls through DllImport.
 *
 * It simulates one H1 link ("interface0-0") holding one device with one function-block VFD
 * and three blocks (resource, transducer, analog input) in an in-memory object dictionary,
 * plus the device's (empty) management VFD "MIB".
 * The transducer block's RESERVED_A (OD index 1296) embeds a Modbus RTU slave: a request
 * written there is answered on the next read of the parameter (reply + CRC, zero padded).
 *
 * The Communications Manager runs until nifShutdownCM (then sessions are refused until
 * nifStartupCM); a domain download needs the file to exist. Alerts, trends and object
 * attributes are not simulated (their entry points are not exported).
 *
 * Only the entry points the managed object model uses are exported. Names follow the
 * wrapper's interMac syntax: "#n" (ordinal: OD index in a VFD, relative index in a block,
 * block ordinal in nifOpenBlock), "@n" (OD index), "name.n" (element n) and "TAG.@n".
 *
 * Settings (environment): NIFB_STUB_DEVICE_ID, NIFB_STUB_PD_TAG, NIFB_STUB_NODE_ADDRESS,
 * NIFB_STUB_MODBUS_INIT (file of "holding|input|coil|discrete <address> <value>" lines),
 * NIFB_STUB_TRACE (a file path: each RESERVED_A request and reply is appended to it in hex).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <pthread.h>

#define E_OK 0
#define E_INVALID_DESCRIPTOR (-1)
#define E_NOT_FOUND (-2)
#define E_BAD_ARGUMENT (-5)
#define E_BUF_TOO_SMALL (-7)
#define E_SERVER_NOT_RESPONDING (-13)
#define E_ORDINAL_NUM_OUT_OF_RANGE (-27)
#define E_PARAMETER_CHECK (-37)
#define E_DATA_NEVER_WRITABLE (-41)
#define E_SHUTDOWN_FORCE (-62)
#define E_FILE_NOT_FOUND (-63)

/* FF data types and object codes */
#define FF_INTEGER16 3
#define FF_UNSIGNED8 5
#define FF_UNSIGNED16 6
#define FF_FLOAT 8
#define FF_VISIBLE_STRING 9
#define FF_OCTET_STRING 10
#define FF_DATE 11
#define ODT_SIMPLEVAR 7
#define ODT_ARRAY 8
#define ODT_RECORD 9

#define RESERVED_A_SIZE 100

/* ---- native structures, laid out as the wrapper's *_t32 structs ---- */
typedef struct { char interfaceName[66]; char deviceID[33]; int32_t type; uint32_t reserved; } nifInterfaceInfoEx_t;
typedef struct { char interfaceName[66]; char deviceID[33]; } nifInterfaceInfo_t;
typedef struct { char deviceID[33]; char pdTag[33]; uint8_t nodeAddress; uint32_t flags; void *HseDeviceInfo; } nifDeviceInfo_t;
typedef struct {
    char vfdTag[33]; char vendor[33]; char model[33]; char revision[33];
    int16_t ODVersion; uint16_t numTransducerBlocks, numFunctionBlocks, numActionObjects, numLinkObjects,
        numAlertObjects, numTrendObjects, numDomainObjects, totalObjects; uint32_t flags;
} nifVFDInfo_t;
typedef struct {
    char fbTag[33]; uint16_t startIndex; uint32_t ddName, ddItem; uint16_t ddRev, profile, profileRev;
    uint32_t executionTime, periodExecution; uint16_t numParams, nextFb, startViewIndex;
    uint8_t numView3, numView4; uint16_t ordNum; uint8_t blockType;
} nifBlockInfo_t;
typedef struct { uint16_t objTypeIndex; uint16_t objSize; } nifObjElem_t;
typedef struct { uint8_t objectCode; uint16_t numElems; char blockTag[33]; nifObjElem_t *allElems; } nifObjTypeList_t;

/* ---- the simulated object dictionary ---- */
typedef struct {
    const char *tag; uint16_t startIndex; uint16_t numParams; uint8_t blockType; uint16_t profile; uint32_t ddItem;
} block_t;

typedef struct {
    int block;              /* index into blocks[] */
    uint16_t rel;           /* relative index in the block */
    const char *name;
    uint8_t objectCode;
    uint8_t elemType;       /* type of every element (arrays, simple variables) */
    const uint8_t *recordTypes; /* element types of a record */
    const uint8_t *recordSizes;
    uint16_t numElems;
    uint16_t elemSize;      /* element size for arrays / simple variables */
    int writable;
    uint8_t value[RESERVED_A_SIZE];
} param_t;

static block_t blocks[] = {
    { "RB_VA", 400, 20, 4, 0x0133, 0x00010000 },
    { "TB_VA", 1200, 100, 2, 0x8000, 0x00020000 },
    { "AI_VA", 1500, 40, 1, 0x0101, 0x00030000 },
};
#define NUM_BLOCKS (int)(sizeof(blocks) / sizeof(blocks[0]))

static const uint8_t pvTypes[] = { FF_UNSIGNED8, FF_FLOAT };
static const uint8_t pvSizes[] = { 1, 4 };
static const uint8_t modeTypes[] = { FF_UNSIGNED8, FF_UNSIGNED8, FF_UNSIGNED8, FF_UNSIGNED8 };
static const uint8_t modeSizes[] = { 1, 1, 1, 1 };

static param_t params[] = {
    { 0, 1, "ST_REV", ODT_SIMPLEVAR, FF_UNSIGNED16, NULL, NULL, 1, 2, 0, { 0, 3 } },
    { 0, 2, "TAG_DESC", ODT_SIMPLEVAR, FF_OCTET_STRING, NULL, NULL, 1, 32, 1, "VA resource block              " },
    { 0, 4, "ALERT_KEY", ODT_SIMPLEVAR, FF_UNSIGNED8, NULL, NULL, 1, 1, 1, { 1 } },
    { 0, 5, "MODE_BLK", ODT_RECORD, 0, modeTypes, modeSizes, 4, 0, 1, { 0x08, 0x08, 0x19, 0x08 } },
    { 0, 6, "FAULT_TIME", ODT_SIMPLEVAR, FF_DATE, NULL, NULL, 1, 7, 1, { 0x3B, 0x92, 0x1E, 0x0E, 0xED, 0x0C, 0x7E } },
    { 0, 7, "DEV_STRING", ODT_SIMPLEVAR, FF_VISIBLE_STRING, NULL, NULL, 1, 8, 1, "VA-FF   " },
    { 0, 8, "TEMP_OFFSET", ODT_SIMPLEVAR, FF_INTEGER16, NULL, NULL, 1, 2, 1, { 0xFE, 0xD4 } },
    { 1, 1, "ST_REV", ODT_SIMPLEVAR, FF_UNSIGNED16, NULL, NULL, 1, 2, 0, { 0, 7 } },
    { 1, 2, "TAG_DESC", ODT_SIMPLEVAR, FF_OCTET_STRING, NULL, NULL, 1, 32, 1, "VA transducer block            " },
    { 1, 3, "STRATEGY", ODT_SIMPLEVAR, FF_UNSIGNED16, NULL, NULL, 1, 2, 1, { 0, 0 } },
    { 1, 4, "ALERT_KEY", ODT_SIMPLEVAR, FF_UNSIGNED8, NULL, NULL, 1, 1, 1, { 1 } },
    { 1, 5, "MODE_BLK", ODT_RECORD, 0, modeTypes, modeSizes, 4, 0, 1, { 0x08, 0x08, 0x19, 0x08 } },
    { 1, 10, "PRIMARY_VALUE", ODT_RECORD, 0, pvTypes, pvSizes, 2, 0, 0, { 0x80, 0x42, 0x48, 0x00, 0x00 } },
    { 1, 11, "FINAL_VALUE_SP", ODT_SIMPLEVAR, FF_FLOAT, NULL, NULL, 1, 4, 1, { 0x41, 0x20, 0x00, 0x00 } },
    { 1, 12, "ACT_STATUS", ODT_ARRAY, FF_UNSIGNED8, NULL, NULL, 2, 1, 0, { 0x02, 0x00 } },
    { 1, 96, "RESERVED_A", ODT_ARRAY, FF_UNSIGNED8, NULL, NULL, RESERVED_A_SIZE, 1, 1, { 0 } },
    { 2, 1, "ST_REV", ODT_SIMPLEVAR, FF_UNSIGNED16, NULL, NULL, 1, 2, 0, { 0, 1 } },
    { 2, 4, "ALERT_KEY", ODT_SIMPLEVAR, FF_UNSIGNED8, NULL, NULL, 1, 1, 1, { 1 } },
    { 2, 8, "OUT", ODT_RECORD, 0, pvTypes, pvSizes, 2, 0, 0, { 0x80, 0x42, 0x48, 0x00, 0x00 } },
};
#define NUM_PARAMS (int)(sizeof(params) / sizeof(params[0]))

/* descriptors: kind in the high byte, object number in the low */
enum { K_SESSION = 1, K_LINK = 2, K_DEVICE = 3, K_VFD = 4, K_BLOCK = 5, K_MIB = 6 };
#define DESC(kind, n) (((kind) << 12) | (n))
#define KIND(d) ((d) >> 12)
#define NUM(d) ((d) & 0xFFF)

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int sessions;          /* sessions opened so far (numbers the session descriptors) */
static int openSessions;      /* sessions not closed yet */
static int cmRunning = 1;     /* the Communications Manager runs unless shut down */

/* ---- Modbus slave ---- */
static uint16_t holding[65536], inputRegs[65536];
static uint8_t coils[65536], discretes[65536];
static int modbusLoaded;

static const char *setting(const char *name, const char *dflt)
{
    const char *v = getenv(name);
    return (v && *v) ? v : dflt;
}

static void load_modbus(void)
{
    if (modbusLoaded) return;
    const char *path = getenv("NIFB_STUB_MODBUS_INIT");
    if (!path) return;
    modbusLoaded = 1;
    FILE *f = fopen(path, "r");
    if (!f) return;
    char table[32]; long address, value;
    while (fscanf(f, "%31s %li %li", table, &address, &value) == 3) {
        if (address < 0 || address > 65535) continue;
        if (!strcmp(table, "holding")) holding[address] = (uint16_t)value;
        else if (!strcmp(table, "input")) inputRegs[address] = (uint16_t)value;
        else if (!strcmp(table, "coil")) coils[address] = value ? 1 : 0;
        else if (!strcmp(table, "discrete")) discretes[address] = value ? 1 : 0;
    }
    fclose(f);
}

static uint16_t crc16(const uint8_t *p, int n)
{
    uint16_t crc = 0xFFFF;
    for (int i = 0; i < n; i++) {
        crc ^= p[i];
        for (int b = 0; b < 8; b++) crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

/* Length of the RTU request at p (without CRC), or 0 if it can't be told. */
static int request_length(const uint8_t *p, int n)
{
    if (n < 2) return 0;
    switch (p[1]) {
    case 1: case 2: case 3: case 4: case 5: case 6: return 6;
    case 15: case 16: return n >= 7 ? 7 + p[6] : 0;
    default: {
        /* unknown function: the frame ends where the CRC matches */
        for (int len = 2; len + 2 <= n; len++) {
            uint16_t crc = crc16(p, len);
            if (p[len] == (crc & 0xFF) && p[len + 1] == (crc >> 8)) return len;
        }
        return 0; }
    }
}

/* Answers the request in req; writes the reply (with CRC) to out, returns its length (0 = no reply). */
static int modbus_answer(const uint8_t *req, int n, uint8_t *out, int cap)
{
    int len = request_length(req, n);
    if (len == 0 || len + 2 > n) return 0;
    uint16_t crc = crc16(req, len);
    if (req[len] != (crc & 0xFF) || req[len + 1] != (crc >> 8)) return 0;  /* bad CRC: a slave stays silent */

    uint8_t fc = req[1];
    unsigned addr = (req[2] << 8) | req[3];
    unsigned qty = (req[4] << 8) | req[5];
    int o = 0, exc = 0;
    out[o++] = req[0];
    out[o++] = fc;
    switch (fc) {
    case 1: case 2: {
        if (qty < 1 || qty > 2000 || addr + qty > 65536) { exc = 2; break; }
        int bytes = (qty + 7) / 8;
        if (3 + bytes + 2 > cap) { exc = 3; break; }
        out[o++] = (uint8_t)bytes;
        memset(out + o, 0, bytes);
        for (unsigned i = 0; i < qty; i++)
            if ((fc == 1 ? coils : discretes)[addr + i]) out[o + i / 8] |= (uint8_t)(1 << (i % 8));
        o += bytes;
        break; }
    case 3: case 4: {
        if (qty < 1 || qty > 125 || addr + qty > 65536) { exc = 2; break; }
        if (3 + 2 * (int)qty + 2 > cap) { exc = 3; break; }
        out[o++] = (uint8_t)(2 * qty);
        for (unsigned i = 0; i < qty; i++) {
            uint16_t v = (fc == 3 ? holding : inputRegs)[addr + i];
            out[o++] = v >> 8; out[o++] = v & 0xFF;
        }
        break; }
    case 5:
        if (qty != 0xFF00 && qty != 0x0000) { exc = 3; break; }
        coils[addr] = qty == 0xFF00;
        memcpy(out + 2, req + 2, 4); o = 6;
        break;
    case 6:
        holding[addr] = (uint16_t)qty;
        memcpy(out + 2, req + 2, 4); o = 6;
        break;
    case 15: {
        if (qty < 1 || qty > 1968 || addr + qty > 65536 || req[6] != (qty + 7) / 8) { exc = 3; break; }
        for (unsigned i = 0; i < qty; i++) coils[addr + i] = (req[7 + i / 8] >> (i % 8)) & 1;
        memcpy(out + 2, req + 2, 4); o = 6;
        break; }
    case 16: {
        if (qty < 1 || qty > 123 || addr + qty > 65536 || req[6] != 2 * qty) { exc = 3; break; }
        for (unsigned i = 0; i < qty; i++) holding[addr + i] = (uint16_t)((req[7 + 2 * i] << 8) | req[8 + 2 * i]);
        memcpy(out + 2, req + 2, 4); o = 6;
        break; }
    default:
        exc = 1;
    }
    if (exc) { out[1] = fc | 0x80; out[2] = (uint8_t)exc; o = 3; }
    crc = crc16(out, o);
    out[o++] = crc & 0xFF;
    out[o++] = crc >> 8;
    return o;
}

/* ---- object dictionary helpers ---- */
static int param_size(const param_t *p)
{
    if (p->objectCode == ODT_RECORD) {
        int s = 0;
        for (int i = 0; i < p->numElems; i++) s += p->recordSizes[i];
        return s;
    }
    return p->numElems * p->elemSize;
}

static param_t *param_at_index(unsigned odIndex)
{
    for (int i = 0; i < NUM_PARAMS; i++)
        if (blocks[params[i].block].startIndex + params[i].rel == odIndex) return &params[i];
    return NULL;
}

static param_t *param_by_name(int block, const char *name)
{
    for (int i = 0; i < NUM_PARAMS; i++)
        if ((block < 0 || params[i].block == block) && !strcmp(params[i].name, name)) return &params[i];
    return NULL;
}

static int block_by_tag(const char *tag, size_t n)
{
    for (int b = 0; b < NUM_BLOCKS; b++)
        if (strlen(blocks[b].tag) == n && !strncmp(blocks[b].tag, tag, n)) return b;
    return -1;
}

static int parse_number(const char *s, long *v)
{
    char *end;
    if (!*s || !isdigit((unsigned char)*s)) return 0;
    *v = strtol(s, &end, 10);
    return *end == 0;
}

/*
 * Resolves a name in the context of descriptor desc. Sets *sub to the element number
 * (0 = the whole object). Returns NULL if nothing matches; *err then holds the status.
 */
static param_t *resolve(int desc, const char *name, int *sub, int *err)
{
    char buf[128];
    long n;
    int kind = KIND(desc);
    int block = kind == K_BLOCK ? NUM(desc) : -1;
    *sub = 0;
    *err = E_NOT_FOUND;
    if (kind == K_MIB) return NULL;   /* the management VFD holds no simulated objects */
    if (!name || strlen(name) >= sizeof(buf)) { *err = E_BAD_ARGUMENT; return NULL; }
    strcpy(buf, name);

    param_t *p = NULL;
    if (buf[0] == '#' || buf[0] == '@') {
        char *dot = strchr(buf, '.');
        if (dot) *dot = 0;
        if (!parse_number(buf + 1, &n)) { *err = E_BAD_ARGUMENT; return NULL; }
        if (buf[0] == '#' && block >= 0) {
            if (n < 0 || n >= blocks[block].numParams) { *err = E_ORDINAL_NUM_OUT_OF_RANGE; return NULL; }
            n += blocks[block].startIndex;
        }
        p = param_at_index((unsigned)n);
        if (dot && p) {
            if (!parse_number(dot + 1, &n)) { *err = E_BAD_ARGUMENT; return NULL; }
            *sub = (int)n;
        }
    } else {
        /* [TAG.]PARAM[.n] or TAG.@n */
        char *first = strchr(buf, '.');
        char *rest = buf;
        int b = block;
        if (first) {
            int tb = block_by_tag(buf, (size_t)(first - buf));
            if (tb >= 0) { b = tb; rest = first + 1; }
        }
        if (rest[0] == '@')
            return resolve(DESC(K_VFD, 1), rest, sub, err);
        char *dot = strrchr(rest, '.');
        if (dot && parse_number(dot + 1, &n)) { *dot = 0; *sub = (int)n; }
        p = param_by_name(b, rest);
    }
    if (p && (*sub < 0 || *sub > p->numElems)) { *err = E_NOT_FOUND; return NULL; }
    return p;
}

static int valid_desc(int desc)
{
    switch (KIND(desc)) {
    case K_SESSION: return cmRunning && openSessions > 0;
    case K_LINK: case K_DEVICE: case K_VFD: case K_MIB: return NUM(desc) == 1;
    case K_BLOCK: return NUM(desc) < NUM_BLOCKS;
    default: return 0;
    }
}

static void copy_str(char *dst, size_t cap, const char *src)
{
    memset(dst, 0, cap);
    strncpy(dst, src, cap - 1);
}

/* ---- exported API ---- */
int nifStartupCM(uint32_t *windowStyle, uint32_t *interval)
{
    pthread_mutex_lock(&lock);
    cmRunning = 1;
    pthread_mutex_unlock(&lock);
    return E_OK;
}

/* Stops the Communications Manager; sessions still open are dropped (forced shutdown). */
int nifShutdownCM(uint32_t *interval)
{
    pthread_mutex_lock(&lock);
    int forced = openSessions > 0;
    openSessions = 0;
    cmRunning = 0;
    pthread_mutex_unlock(&lock);
    return forced ? E_SHUTDOWN_FORCE : E_OK;
}

int nifOpenSession(void *reserved, int *ud)
{
    pthread_mutex_lock(&lock);
    if (!cmRunning) { pthread_mutex_unlock(&lock); *ud = 0; return E_SERVER_NOT_RESPONDING; }
    load_modbus();
    sessions++;
    openSessions++;
    *ud = DESC(K_SESSION, sessions & 0xFFF);
    pthread_mutex_unlock(&lock);
    return E_OK;
}

int nifClose(int ud)
{
    if (!valid_desc(ud)) return E_INVALID_DESCRIPTOR;
    pthread_mutex_lock(&lock);
    if (KIND(ud) == K_SESSION && openSessions > 0) openSessions--;
    pthread_mutex_unlock(&lock);
    return E_OK;
}

/* Loads a domain (program or data set) from a file into the device: the file must exist. */
int nifDownloadDomain(int ud, uint32_t index, const char *fileName)
{
    if (KIND(ud) != K_VFD) return E_INVALID_DESCRIPTOR;
    FILE *f = fileName ? fopen(fileName, "rb") : NULL;
    if (!f) return E_FILE_NOT_FOUND;
    fclose(f);
    return E_OK;
}

int nifGetInterfaceListEx(int ud, int16_t *numInterfaces, nifInterfaceInfoEx_t *info)
{
    if (KIND(ud) != K_SESSION) return E_INVALID_DESCRIPTOR;
    int have = *numInterfaces;
    *numInterfaces = 1;
    if (have < 1) return E_BUF_TOO_SMALL;
    copy_str(info[0].interfaceName, sizeof(info[0].interfaceName), "interface0-0");
    copy_str(info[0].deviceID, sizeof(info[0].deviceID), "interface0-0");
    info[0].type = 6; /* PCI */
    info[0].reserved = 0;
    return E_OK;
}

int nifGetInterfaceList(int ud, int16_t *numInterfaces, nifInterfaceInfo_t *info)
{
    if (KIND(ud) != K_SESSION) return E_INVALID_DESCRIPTOR;
    int have = *numInterfaces;
    *numInterfaces = 1;
    if (have < 1) return E_BUF_TOO_SMALL;
    copy_str(info[0].interfaceName, sizeof(info[0].interfaceName), "interface0-0");
    copy_str(info[0].deviceID, sizeof(info[0].deviceID), "interface0-0");
    return E_OK;
}

int nifOpenLink(int desc, uint8_t intfOrDevID, const char *name, uint16_t linkID, int *outDesc)
{
    *outDesc = 0;
    if (KIND(desc) != K_SESSION) return E_INVALID_DESCRIPTOR;
    if (!name || strcmp(name, "interface0-0")) return E_NOT_FOUND;
    *outDesc = DESC(K_LINK, 1);
    return E_OK;
}

int nifGetDeviceList(int desc, nifDeviceInfo_t *devInfo, uint16_t *numDevices, uint16_t *revision)
{
    if (KIND(desc) != K_LINK) return E_INVALID_DESCRIPTOR;
    int have = *numDevices;
    *numDevices = 1;
    *revision = 1;
    if (have < 1) return E_BUF_TOO_SMALL;
    copy_str(devInfo[0].deviceID, sizeof(devInfo[0].deviceID), setting("NIFB_STUB_DEVICE_ID", "564100 0001 VAFF0001"));
    copy_str(devInfo[0].pdTag, sizeof(devInfo[0].pdTag), setting("NIFB_STUB_PD_TAG", "VA_FF_1"));
    devInfo[0].nodeAddress = (uint8_t)atoi(setting("NIFB_STUB_NODE_ADDRESS", "20"));
    devInfo[0].flags = 0;
    devInfo[0].HseDeviceInfo = NULL;
    return E_OK;
}

int nifFreeDeviceList(nifDeviceInfo_t *devInfo, uint16_t numDevices)
{
    return E_OK;
}

int nifOpenPhysicalDevice(int ud, uint8_t intfOrDevID, const char *name, int *outDesc)
{
    *outDesc = 0;
    if (KIND(ud) != K_LINK && KIND(ud) != K_SESSION) return E_INVALID_DESCRIPTOR;
    const char *want = intfOrDevID ? setting("NIFB_STUB_DEVICE_ID", "564100 0001 VAFF0001") : setting("NIFB_STUB_PD_TAG", "VA_FF_1");
    if (!name || strcmp(name, want)) return E_NOT_FOUND;
    *outDesc = DESC(K_DEVICE, 1);
    return E_OK;
}

int nifGetVFDList(int desc, nifVFDInfo_t *info, uint16_t *numBuffers)
{
    if (KIND(desc) != K_DEVICE) return E_INVALID_DESCRIPTOR;
    int have = *numBuffers;
    *numBuffers = 1;
    if (have < 1) return E_BUF_TOO_SMALL;
    memset(&info[0], 0, sizeof(info[0]));
    copy_str(info[0].vfdTag, sizeof(info[0].vfdTag), "VA_FBAP");
    copy_str(info[0].vendor, sizeof(info[0].vendor), "VA");
    copy_str(info[0].model, sizeof(info[0].model), "FF-SIM");
    copy_str(info[0].revision, sizeof(info[0].revision), "1");
    info[0].ODVersion = 1;
    info[0].numTransducerBlocks = 1;
    info[0].numFunctionBlocks = 1;
    info[0].totalObjects = NUM_PARAMS;
    return E_OK;
}

int nifOpenVfd(int desc, const char *name, int *outDesc)
{
    *outDesc = 0;
    if (KIND(desc) != K_DEVICE) return E_INVALID_DESCRIPTOR;
    if (name && !strcmp(name, "MIB")) { *outDesc = DESC(K_MIB, 1); return E_OK; }
    if (!name || (strcmp(name, "#0") && strcmp(name, "VA_FBAP"))) return E_NOT_FOUND;
    *outDesc = DESC(K_VFD, 1);
    return E_OK;
}

int nifGetBlockList(int desc, uint8_t whichTypes, nifBlockInfo_t *info, uint16_t *numBlocks)
{
    if (KIND(desc) != K_VFD) return E_INVALID_DESCRIPTOR;
    int count = 0;
    for (int b = 0; b < NUM_BLOCKS; b++) if (blocks[b].blockType & whichTypes) count++;
    int have = *numBlocks;
    *numBlocks = (uint16_t)count;
    if (have < count) return E_BUF_TOO_SMALL;
    int i = 0;
    for (int b = 0; b < NUM_BLOCKS; b++) {
        if (!(blocks[b].blockType & whichTypes)) continue;
        memset(&info[i], 0, sizeof(info[i]));
        copy_str(info[i].fbTag, sizeof(info[i].fbTag), blocks[b].tag);
        info[i].startIndex = blocks[b].startIndex;
        info[i].ddItem = blocks[b].ddItem;
        info[i].ddRev = 1;
        info[i].profile = blocks[b].profile;
        info[i].numParams = blocks[b].numParams;
        info[i].ordNum = (uint16_t)b;
        info[i].blockType = blocks[b].blockType;
        i++;
    }
    return E_OK;
}

int nifOpenBlock(int desc, const char *name, int *outDesc)
{
    long n;
    *outDesc = 0;
    if (KIND(desc) != K_VFD) return E_INVALID_DESCRIPTOR;
    if (!name) return E_BAD_ARGUMENT;
    int b = -1;
    if (name[0] == '#' && parse_number(name + 1, &n)) {
        if (n < 0 || n >= NUM_BLOCKS) return E_ORDINAL_NUM_OUT_OF_RANGE;
        b = (int)n;
    } else {
        b = block_by_tag(name, strlen(name));
    }
    if (b < 0) return E_NOT_FOUND;
    *outDesc = DESC(K_BLOCK, b);
    return E_OK;
}

int nifGetObjectName(int ud, const char *name, char *outName)
{
    int sub, err;
    if (!valid_desc(ud)) return E_INVALID_DESCRIPTOR;
    param_t *p = resolve(ud, name, &sub, &err);
    if (!p) return err;
    if (sub) return E_NOT_FOUND;   /* elements have no names of their own */
    if (KIND(ud) == K_BLOCK)
        snprintf(outName, 33, "%s", p->name);
    else
        snprintf(outName, 33, "%s.%s", blocks[p->block].tag, p->name);
    return E_OK;
}

int nifGetObjectSize(int desc, const char *name, int16_t *length)
{
    int sub, err;
    *length = 0;
    if (!valid_desc(desc)) return E_INVALID_DESCRIPTOR;
    param_t *p = resolve(desc, name, &sub, &err);
    if (!p) return err;
    if (sub == 0) *length = (int16_t)param_size(p);
    else *length = p->objectCode == ODT_RECORD ? p->recordSizes[sub - 1] : p->elemSize;
    return E_OK;
}

int nifGetObjectType(int ud, const char *name, nifObjTypeList_t *typeData)
{
    int sub, err;
    memset(typeData, 0, sizeof(*typeData));
    if (!valid_desc(ud)) return E_INVALID_DESCRIPTOR;
    param_t *p = resolve(ud, name, &sub, &err);
    if (!p) return err;
    int count = sub ? 1 : p->numElems;
    typeData->objectCode = sub ? ODT_SIMPLEVAR : p->objectCode;
    typeData->numElems = (uint16_t)count;
    copy_str(typeData->blockTag, sizeof(typeData->blockTag), blocks[p->block].tag);
    typeData->allElems = calloc((size_t)count, sizeof(nifObjElem_t));
    for (int i = 0; i < count; i++) {
        int e = sub ? sub - 1 : i;
        typeData->allElems[i].objTypeIndex = p->objectCode == ODT_RECORD ? p->recordTypes[e] : p->elemType;
        typeData->allElems[i].objSize = p->objectCode == ODT_RECORD ? p->recordSizes[e] : p->elemSize;
    }
    return E_OK;
}

int nifFreeObjectType(nifObjTypeList_t *typeData)
{
    free(typeData->allElems);
    typeData->allElems = NULL;
    return E_OK;
}

static int element_offset(const param_t *p, int sub, int *size)
{
    int off = 0;
    if (p->objectCode == ODT_RECORD) {
        for (int i = 0; i < sub - 1; i++) off += p->recordSizes[i];
        *size = p->recordSizes[sub - 1];
    } else {
        off = (sub - 1) * p->elemSize;
        *size = p->elemSize;
    }
    return off;
}

int nifReadObject(int ud, const char *name, uint8_t *buffer, uint8_t *length)
{
    int sub, err, size, off = 0;
    if (!valid_desc(ud)) return E_INVALID_DESCRIPTOR;
    pthread_mutex_lock(&lock);
    param_t *p = resolve(ud, name, &sub, &err);
    if (!p) { pthread_mutex_unlock(&lock); *length = 0; return err; }
    if (sub) off = element_offset(p, sub, &size); else size = param_size(p);
    if (size > *length) { pthread_mutex_unlock(&lock); return E_BUF_TOO_SMALL; }
    memcpy(buffer, p->value + off, (size_t)size);
    *length = (uint8_t)size;
    pthread_mutex_unlock(&lock);
    return E_OK;
}

int nifWriteObject(int ud, const char *name, const uint8_t *buffer, uint8_t length)
{
    int sub, err, size, off = 0;
    if (!valid_desc(ud)) return E_INVALID_DESCRIPTOR;
    pthread_mutex_lock(&lock);
    param_t *p = resolve(ud, name, &sub, &err);
    if (!p) { pthread_mutex_unlock(&lock); return err; }
    if (!p->writable) { pthread_mutex_unlock(&lock); return E_DATA_NEVER_WRITABLE; }
    if (sub) off = element_offset(p, sub, &size); else size = param_size(p);
    if (length != size) { pthread_mutex_unlock(&lock); return E_PARAMETER_CHECK; }
    if (!strcmp(p->name, "RESERVED_A") && sub == 0) {
        /* Modbus RTU request in, reply out on the next read */
        uint8_t reply[RESERVED_A_SIZE];
        load_modbus();
        int n = modbus_answer(buffer, length, reply, RESERVED_A_SIZE);
        FILE *trace = getenv("NIFB_STUB_TRACE") ? fopen(getenv("NIFB_STUB_TRACE"), "a") : NULL;
        if (trace) {
            fprintf(trace, "request:");
            for (int i = 0; i < request_length(buffer, length) + 2 && i < length; i++) fprintf(trace, " %02X", buffer[i]);
            fprintf(trace, "\nreply:  ");
            for (int i = 0; i < n; i++) fprintf(trace, " %02X", reply[i]);
            fprintf(trace, "\n");
            fclose(trace);
        }
        memset(p->value, 0, RESERVED_A_SIZE);
        memcpy(p->value, reply, (size_t)n);
    } else {
        memcpy(p->value + off, buffer, (size_t)size);
    }
    pthread_mutex_unlock(&lock);
    return E_OK;
}
