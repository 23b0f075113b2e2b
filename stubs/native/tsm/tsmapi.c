/*
 * Stand-in for the TSM (Tivoli Storage Manager / Spectrum Protect) client API library "tsmapi64"
 * and the TSM server behind it, which can't be had here. It exports only the API functions that
 * HybridStore's TsmConnection calls (005_HybridStore/src/TSM/TsmConnection.cs) with the structure
 * layouts of the TSM folder, and keeps the archive in a plain folder: the "server" is the folder
 * named by the TCPSERVERADDRESS line of the options file given to dsmInitEx (the location's
 * DsmiConfig). Each archived object is <folder>/<object id>.dat (the data) and <id>.obj (its
 * name, management class, insert time, hold and retention-activated flags); registered file
 * spaces are listed in <folder>/filespaces. Sends, deletes and retention events take effect
 * when their transaction is committed. No management-class policy or expiration runs here.
 */
#include <dirent.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

typedef uint16_t dsUint16_t;
typedef uint32_t dsUint32_t;
typedef int16_t dsInt16_t;
typedef int dsmBool_t;
typedef struct { dsUint32_t hi, lo; } dsStruct64_t;
typedef struct { dsUint16_t year; uint8_t month, day, hour, minute, second; } dsmDate;
typedef struct { char fs[1025]; char hl[1025]; char ll[257]; uint8_t objType; } dsmObjName;

/* Only the leading fields that the stand-in reads or writes are declared. */
typedef struct { dsUint16_t stVersion; void *apiVersionExP; char *clientNodeNameP, *clientOwnerNameP,
    *clientPasswordP, *userNameP, *userPasswordP, *applicationTypeP, *configfile, *options; } dsmInitExIn_t;
typedef struct { dsUint16_t stVersion; char *fsName; } regFSData;
typedef struct { dsUint16_t stVersion; dsUint32_t bufferLen, numBytes; char *bufferPtr; } DataBlk;
typedef struct { dsUint16_t stVersion; char owner[65]; dsStruct64_t sizeEstimate; dsmBool_t objCompressed;
    dsUint16_t objInfoLength; void *objInfo; char *mcNameP; } ObjAttr;
typedef struct { dsUint16_t stVersion; dsUint32_t dsmHandle; } dsmEndSendObjExIn_t;
typedef struct { dsUint16_t stVersion; dsStruct64_t totalBytesSent; } dsmEndSendObjExOut_t;
typedef struct { dsUint16_t stVersion; dsUint32_t dsmHandle; uint8_t vote; } dsmEndTxnExIn_t;
typedef struct { dsUint16_t stVersion; dsUint16_t reason; } dsmEndTxnExOut_t;
typedef struct { dsUint16_t stVersion; dsmObjName *objName; } qryArchiveData;
typedef struct { dsUint32_t top, hi_hi, hi_lo, lo_hi, lo_lo; } dsUint160_t;
typedef struct {
    dsUint16_t stVersion; dsmObjName objName; dsUint32_t copyGroup; char mcName[31]; char owner[65];
    dsStruct64_t objId, reserved; uint8_t mediaClass; dsmDate insDate, expDate; char descr[256];
    dsUint16_t objInfolen; char objInfo[255]; dsUint160_t restoreOrderExt; dsStruct64_t sizeEstimate;
    uint8_t compressType, retentionInitiated, objHeld, encryptionType;
} qryRespArchiveData;
typedef struct { dsUint16_t stVersion; dsStruct64_t offset, length; } PartialObjData;
typedef struct { dsUint16_t stVersion; dsUint32_t numObjId; dsStruct64_t *objId; PartialObjData *partialObjData; } dsmGetList;
typedef union {
    struct { dsUint16_t stVersion; void *objNameP; dsUint32_t copyGroup; } backInfo;
    struct { dsUint16_t stVersion; dsStruct64_t objId; } archInfo;
} dsmDelInfo;
typedef struct { dsUint16_t stVersion; dsUint32_t numObjId; dsStruct64_t *objId; } dsmObjList;
typedef struct { dsUint16_t stVersion; dsUint32_t dsmHandle; int eventType; dsmObjList objList; } dsmRetentionEventIn_t;

enum { RC_OK = 0, RC_NO_MATCH = 2, RC_INVALID_OFFSET = 33, RC_ACCESS_DENIED = 106, RC_INVALID_HANDLE = 110,
    RC_FINISHED = 121, RC_INVALID_OPT = 400, RC_NO_OPT_FILE = 406, RC_BAD_CALL_SEQUENCE = 2041,
    RC_FS_NOT_REGISTERED = 2061, RC_FS_ALREADY_REGED = 2062, RC_MORE_DATA = 2200, RC_NEEDTO_CALL_BINDMC = 2301,
    RC_DELETE_NOT_ALLOWED = 248, RC_OBJECT_ALREADY_HELD = 250 };
enum { OP_SEND, OP_DELETE, OP_ACTIVATE, OP_HOLD, OP_RELEASE };  /* from OP_ACTIVATE in dsmEventType_t order */
#define MAX_SESSIONS 64
#define MAX_OPS 256

typedef struct { uint64_t id; char fs[1025], hl[1025], ll[257], mc[31]; long long inserted; int held, activated; } Object;
typedef struct { int op; uint64_t id; Object obj; } Pending;
typedef struct {
    int used, inTxn, bound, queried, nPending, nFound, nextFound, nGet;
    char server[1024];
    Pending pending[MAX_OPS];
    FILE *send, *get;
    long long sendBytes, getLeft;
    uint64_t *found, *getIds;
    PartialObjData *getParts;
} Session;

static Session sessions[MAX_SESSIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint64_t lastId;

static uint64_t Id64(dsStruct64_t v) { return ((uint64_t)v.hi << 32) | v.lo; }
static dsStruct64_t Struct64(uint64_t v) { dsStruct64_t r = { (dsUint32_t)(v >> 32), (dsUint32_t)v }; return r; }

static Session *Get(dsUint32_t handle)
{
    return handle >= 1 && handle <= MAX_SESSIONS && sessions[handle - 1].used ? &sessions[handle - 1] : NULL;
}

static void ObjPath(char *buf, Session *s, uint64_t id, const char *ext)
{
    snprintf(buf, 1200, "%s/%016llx.%s", s->server, (unsigned long long)id, ext);
}

static int LoadObject(Session *s, uint64_t id, Object *o)
{
    char path[1200];
    ObjPath(path, s, id, "obj");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    memset(o, 0, sizeof(*o));
    o->id = id;
    int ok = fscanf(f, "%1024[^\n]\n%1024[^\n]\n%256[^\n]\n%30[^\n]\n%lld %d %d", o->fs, o->hl, o->ll, o->mc,
                    &o->inserted, &o->held, &o->activated) == 7;
    fclose(f);
    return ok;
}

static int SaveObject(Session *s, Object *o)
{
    char path[1200];
    ObjPath(path, s, o->id, "obj");
    FILE *f = fopen(path, "w");
    if (!f)
        return 0;
    fprintf(f, "%s\n%s\n%s\n%s\n%lld %d %d\n", o->fs, o->hl, o->ll, o->mc, o->inserted, o->held, o->activated);
    return fclose(f) == 0;
}

static dsInt16_t AddPending(Session *s, int op, uint64_t id, Object *o)
{
    if (!s->inTxn)
        return RC_BAD_CALL_SEQUENCE;
    if (s->nPending == MAX_OPS)
        return RC_BAD_CALL_SEQUENCE;
    s->pending[s->nPending].op = op;
    s->pending[s->nPending].id = id;
    if (o)
        s->pending[s->nPending].obj = *o;
    s->nPending++;
    return RC_OK;
}

static void AbortPending(Session *s)
{
    char path[1200];
    if (s->send)
    {
        fclose(s->send);
        s->send = NULL;
    }
    for (int i = 0; i < s->nPending; i++)
        if (s->pending[i].op == OP_SEND)
        {
            ObjPath(path, s, s->pending[i].id, "tmp");
            remove(path);
        }
    s->nPending = 0;
    s->inTxn = 0;
}

static void FreeLists(Session *s)
{
    free(s->found);
    free(s->getIds);
    free(s->getParts);
    s->found = s->getIds = NULL;
    s->getParts = NULL;
    s->nFound = s->nGet = 0;
    if (s->get)
        fclose(s->get);
    s->get = NULL;
}

dsInt16_t dsmSetUp(dsmBool_t mtFlag, void *envSetUpP)
{
    return RC_OK;
}

dsInt16_t dsmInitEx(dsUint32_t *handleP, dsmInitExIn_t *in, void *out)
{
    char line[1200], key[64], value[1024] = "";
    FILE *f = in->configfile && *in->configfile ? fopen(in->configfile, "r") : NULL;
    *handleP = 0;
    if (!f)
        return RC_NO_OPT_FILE;
    while (fgets(line, sizeof(line), f))
        if (sscanf(line, " %63s %1023[^\r\n]", key, value) == 2 && strcasecmp(key, "TCPSERVERADDRESS") == 0)
            break;
        else
            value[0] = 0;
    fclose(f);
    if (!value[0])
        return RC_INVALID_OPT;
    mkdir(value, 0777);
    struct stat st;
    if (stat(value, &st) != 0 || !S_ISDIR(st.st_mode))
        return RC_ACCESS_DENIED;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (!sessions[i].used)
        {
            memset(&sessions[i], 0, sizeof(Session));
            sessions[i].used = 1;
            snprintf(sessions[i].server, sizeof(sessions[i].server), "%s", value);
            *handleP = i + 1;
            break;
        }
    pthread_mutex_unlock(&lock);
    return *handleP ? RC_OK : RC_INVALID_HANDLE;
}

dsInt16_t dsmTerminate(dsUint32_t handle)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    AbortPending(s);
    FreeLists(s);
    s->used = 0;
    return RC_OK;
}

dsInt16_t dsmRCMsg(dsUint32_t handle, dsInt16_t rc, char *msg)
{
    const char *text;
    switch (rc)
    {
    case RC_OK: text = "The operation completed successfully."; break;
    case RC_NO_MATCH: text = "No object on the server matches the request."; break;
    case RC_INVALID_OFFSET: text = "The offset of the partial object is beyond its end."; break;
    case RC_ACCESS_DENIED: text = "The server storage could not be accessed."; break;
    case RC_INVALID_HANDLE: text = "The session handle is not valid."; break;
    case RC_FINISHED: text = "There is no more data."; break;
    case RC_INVALID_OPT: text = "The options file names no TCPSERVERADDRESS."; break;
    case RC_NO_OPT_FILE: text = "The options file could not be found."; break;
    case RC_BAD_CALL_SEQUENCE: text = "The call is not allowed in this state of the session."; break;
    case RC_FS_NOT_REGISTERED: text = "The file space is not registered."; break;
    case RC_FS_ALREADY_REGED: text = "The file space is already registered."; break;
    case RC_MORE_DATA: text = "There is more data."; break;
    case RC_NEEDTO_CALL_BINDMC: text = "The object must be bound to a management class first."; break;
    case RC_DELETE_NOT_ALLOWED: text = "The object is held and cannot be deleted."; break;
    case RC_OBJECT_ALREADY_HELD: text = "The object is already held."; break;
    default: text = "Unknown return code."; break;
    }
    snprintf(msg, 1025, "ANS%04d %s", rc, text);
    return RC_OK;
}

static int FileSpaceRegistered(Session *s, const char *fs)
{
    char path[1200], line[1100];
    int found = 0;
    snprintf(path, sizeof(path), "%s/filespaces", s->server);
    FILE *f = fopen(path, "r");
    while (f && !found && fgets(line, sizeof(line), f))
        found = strcmp(strtok(line, "\n") ? line : "", fs) == 0;
    if (f)
        fclose(f);
    return found;
}

dsInt16_t dsmRegisterFS(dsUint32_t handle, regFSData *fsData)
{
    Session *s = Get(handle);
    char path[1200];
    if (!s)
        return RC_INVALID_HANDLE;
    snprintf(path, sizeof(path), "%s/filespaces", s->server);
    pthread_mutex_lock(&lock);
    FILE *f = NULL;
    dsInt16_t rc = FileSpaceRegistered(s, fsData->fsName) ? RC_FS_ALREADY_REGED
        : (f = fopen(path, "a")) ? RC_OK : RC_ACCESS_DENIED;
    if (f)
    {
        fprintf(f, "%s\n", fsData->fsName);
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

dsInt16_t dsmBeginTxn(dsUint32_t handle)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    if (s->inTxn)
        return RC_BAD_CALL_SEQUENCE;
    s->inTxn = 1;
    s->nPending = 0;
    return RC_OK;
}

dsInt16_t dsmEndTxnEx(dsmEndTxnExIn_t *in, dsmEndTxnExOut_t *out)
{
    Session *s = Get(in->dsmHandle);
    char from[1200], to[1200];
    if (!s)
        return RC_INVALID_HANDLE;
    if (!s->inTxn || s->send)
        return RC_BAD_CALL_SEQUENCE;
    out->reason = 0;
    if (in->vote != 1)
    {
        AbortPending(s);
        return RC_OK;
    }
    dsInt16_t rc = RC_OK;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < s->nPending && rc == RC_OK; i++)
    {
        Pending *p = &s->pending[i];
        Object o;
        ObjPath(from, s, p->id, "tmp");
        ObjPath(to, s, p->id, "dat");
        if (p->op == OP_SEND)
            rc = SaveObject(s, &p->obj) && rename(from, to) == 0 ? RC_OK : RC_ACCESS_DENIED;
        else if (!LoadObject(s, p->id, &o))
            rc = RC_NO_MATCH;
        else if (p->op == OP_DELETE)
        {
            remove(to);
            ObjPath(to, s, p->id, "obj");
            remove(to);
        }
        else
        {
            o.held = p->op == OP_HOLD ? 1 : p->op == OP_RELEASE ? 0 : o.held;
            o.activated |= p->op == OP_ACTIVATE;
            rc = SaveObject(s, &o) ? RC_OK : RC_ACCESS_DENIED;
        }
    }
    pthread_mutex_unlock(&lock);
    s->nPending = 0;
    s->inTxn = 0;
    return rc;
}

dsInt16_t dsmBindMC(dsUint32_t handle, dsmObjName *objName, int sendType, void *mcBindKey)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    s->bound = 1;
    return RC_OK;
}

dsInt16_t dsmSendObj(dsUint32_t handle, int sendType, void *sendBuff, dsmObjName *objName, ObjAttr *attr, DataBlk *data)
{
    Session *s = Get(handle);
    char path[1200];
    Object o = { 0 };
    if (!s)
        return RC_INVALID_HANDLE;
    if (!s->inTxn || s->send || sendType != 1)
        return RC_BAD_CALL_SEQUENCE;
    if (!s->bound)
        return RC_NEEDTO_CALL_BINDMC;
    if (!FileSpaceRegistered(s, objName->fs))
        return RC_FS_NOT_REGISTERED;
    pthread_mutex_lock(&lock);
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    uint64_t id = (uint64_t)now.tv_sec * 1000000000ull + now.tv_nsec;
    lastId = id = id > lastId ? id : lastId + 1;
    pthread_mutex_unlock(&lock);
    o.id = id;
    o.inserted = now.tv_sec;
    snprintf(o.fs, sizeof(o.fs), "%s", objName->fs);
    snprintf(o.hl, sizeof(o.hl), "%s", objName->hl);
    snprintf(o.ll, sizeof(o.ll), "%s", objName->ll);
    snprintf(o.mc, sizeof(o.mc), "%s", attr->mcNameP && *attr->mcNameP ? attr->mcNameP : "STANDARD");
    dsInt16_t rc = AddPending(s, OP_SEND, id, &o);
    if (rc != RC_OK)
        return rc;
    ObjPath(path, s, id, "tmp");
    if (!(s->send = fopen(path, "wb")))
        return RC_ACCESS_DENIED;
    s->bound = 0;
    s->sendBytes = 0;
    if (data && data->numBytes)
    {
        s->sendBytes = data->numBytes;
        return fwrite(data->bufferPtr, 1, data->numBytes, s->send) == data->numBytes ? RC_OK : RC_ACCESS_DENIED;
    }
    return RC_OK;
}

dsInt16_t dsmSendData(dsUint32_t handle, DataBlk *data)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    if (!s->send)
        return RC_BAD_CALL_SEQUENCE;
    s->sendBytes += data->numBytes;
    return fwrite(data->bufferPtr, 1, data->numBytes, s->send) == data->numBytes ? RC_OK : RC_ACCESS_DENIED;
}

dsInt16_t dsmEndSendObjEx(dsmEndSendObjExIn_t *in, dsmEndSendObjExOut_t *out)
{
    Session *s = Get(in->dsmHandle);
    if (!s)
        return RC_INVALID_HANDLE;
    if (!s->send)
        return RC_BAD_CALL_SEQUENCE;
    int failed = fclose(s->send) != 0;
    s->send = NULL;
    out->totalBytesSent = Struct64(s->sendBytes);
    return failed ? RC_ACCESS_DENIED : RC_OK;
}

dsInt16_t dsmBeginQuery(dsUint32_t handle, int queryType, qryArchiveData *query)
{
    Session *s = Get(handle);
    Object o;
    if (!s)
        return RC_INVALID_HANDLE;
    if (s->queried || queryType != 0)
        return RC_BAD_CALL_SEQUENCE;
    DIR *dir = opendir(s->server);
    if (!dir)
        return RC_ACCESS_DENIED;
    FreeLists(s);
    struct dirent *e;
    int capacity = 0;
    unsigned long long id;
    char ext[8];
    while ((e = readdir(dir)))
        if (sscanf(e->d_name, "%16llx.%3s", &id, ext) == 2 && strcmp(ext, "obj") == 0 && LoadObject(s, id, &o) &&
            strcmp(o.fs, query->objName->fs) == 0 && strcmp(o.hl, query->objName->hl) == 0 &&
            strcmp(o.ll, query->objName->ll) == 0)
        {
            if (s->nFound == capacity)
                s->found = realloc(s->found, (capacity = capacity * 2 + 4) * sizeof(uint64_t));
            s->found[s->nFound++] = id;
        }
    closedir(dir);
    s->queried = 1;
    s->nextFound = 0;
    return RC_OK;
}

dsInt16_t dsmGetNextQObj(dsUint32_t handle, DataBlk *data)
{
    Session *s = Get(handle);
    Object o;
    if (!s)
        return RC_INVALID_HANDLE;
    if (!s->queried || data->bufferLen < sizeof(qryRespArchiveData))
        return RC_BAD_CALL_SEQUENCE;
    while (s->nextFound < s->nFound)
        if (LoadObject(s, s->found[s->nextFound++], &o))
        {
            qryRespArchiveData *r = (qryRespArchiveData *)data->bufferPtr;
            char path[1200];
            struct stat st;
            struct tm tm;
            time_t t = (time_t)o.inserted;
            ObjPath(path, s, o.id, "dat");
            memset(&r->objName, 0, sizeof(*r) - offsetof(qryRespArchiveData, objName));
            memcpy(r->objName.fs, o.fs, sizeof(o.fs));
            memcpy(r->objName.hl, o.hl, sizeof(o.hl));
            memcpy(r->objName.ll, o.ll, sizeof(o.ll));
            r->objName.objType = 1;
            memcpy(r->mcName, o.mc, sizeof(o.mc));
            r->objId = Struct64(o.id);
            gmtime_r(&t, &tm);
            r->insDate = (dsmDate){ tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec };
            r->expDate.year = 0xFFFF;
            r->sizeEstimate = Struct64(stat(path, &st) == 0 ? st.st_size : 0);
            r->retentionInitiated = o.activated;
            r->objHeld = o.held;
            data->numBytes = sizeof(qryRespArchiveData);
            return RC_MORE_DATA;
        }
    return RC_FINISHED;
}

dsInt16_t dsmEndQuery(dsUint32_t handle)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    FreeLists(s);
    s->queried = 0;
    return RC_OK;
}

dsInt16_t dsmBeginGetData(dsUint32_t handle, dsmBool_t mountWait, int getType, dsmGetList *list)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    if (s->queried || getType != 1 || !list->numObjId)
        return RC_BAD_CALL_SEQUENCE;
    FreeLists(s);
    s->getIds = calloc(list->numObjId, sizeof(uint64_t));
    s->getParts = calloc(list->numObjId, sizeof(PartialObjData));
    for (dsUint32_t i = 0; i < list->numObjId; i++)
    {
        s->getIds[i] = Id64(list->objId[i]);
        if (list->partialObjData)
            s->getParts[i] = list->partialObjData[i];
    }
    s->nGet = list->numObjId;
    return RC_OK;
}

static dsInt16_t ReadData(Session *s, DataBlk *data)
{
    size_t want = s->getLeft < data->bufferLen ? (size_t)s->getLeft : data->bufferLen;
    size_t got = fread(data->bufferPtr, 1, want, s->get);
    data->numBytes = (dsUint32_t)got;
    s->getLeft -= got;
    if (got < want)
        s->getLeft = 0;
    return s->getLeft > 0 ? RC_MORE_DATA : RC_FINISHED;
}

dsInt16_t dsmGetObj(dsUint32_t handle, dsStruct64_t *objId, DataBlk *data)
{
    Session *s = Get(handle);
    char path[1200];
    struct stat st;
    int i = 0;
    if (!s)
        return RC_INVALID_HANDLE;
    while (i < s->nGet && s->getIds[i] != Id64(*objId))
        i++;
    if (i == s->nGet || s->get)
        return RC_BAD_CALL_SEQUENCE;
    ObjPath(path, s, s->getIds[i], "dat");
    if (stat(path, &st) != 0 || !(s->get = fopen(path, "rb")))
        return RC_NO_MATCH;
    long long offset = (long long)Id64(s->getParts[i].offset), length = (long long)Id64(s->getParts[i].length);
    if (offset > st.st_size)
        return RC_INVALID_OFFSET;
    fseeko(s->get, offset, SEEK_SET);
    s->getLeft = length > 0 && length < st.st_size - offset ? length : st.st_size - offset;
    return ReadData(s, data);
}

dsInt16_t dsmGetData(dsUint32_t handle, DataBlk *data)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    return s->get ? ReadData(s, data) : RC_BAD_CALL_SEQUENCE;
}

dsInt16_t dsmEndGetObj(dsUint32_t handle)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    if (s->get)
        fclose(s->get);
    s->get = NULL;
    return RC_OK;
}

dsInt16_t dsmEndGetData(dsUint32_t handle)
{
    Session *s = Get(handle);
    if (!s)
        return RC_INVALID_HANDLE;
    FreeLists(s);
    return RC_OK;
}

dsInt16_t dsmDeleteObj(dsUint32_t handle, int delType, dsmDelInfo delInfo)
{
    Session *s = Get(handle);
    Object o;
    if (!s)
        return RC_INVALID_HANDLE;
    if (delType != 0)
        return RC_BAD_CALL_SEQUENCE;
    uint64_t id = Id64(delInfo.archInfo.objId);
    if (!LoadObject(s, id, &o))
        return RC_NO_MATCH;
    return o.held ? RC_DELETE_NOT_ALLOWED : AddPending(s, OP_DELETE, id, NULL);
}

dsInt16_t dsmRetentionEvent(dsmRetentionEventIn_t *in, void *out)
{
    Session *s = Get(in->dsmHandle);
    Object o;
    dsInt16_t rc = RC_OK;
    if (!s)
        return RC_INVALID_HANDLE;
    for (dsUint32_t i = 0; i < in->objList.numObjId && rc == RC_OK; i++)
    {
        uint64_t id = Id64(in->objList.objId[i]);
        if (!LoadObject(s, id, &o))
            rc = RC_NO_MATCH;
        else if (in->eventType == 1 && o.held)
            rc = RC_OBJECT_ALREADY_HELD;
        else
            rc = AddPending(s, OP_ACTIVATE + in->eventType, id, NULL);
    }
    return rc;
}
