/*
 * Stand-in for the VMS's native toolkit library VideoOS.Toolkit.PInvoke.dll (the host's, not served):
 * the 26 entry points that 008 VideoOS.Toolkit.NetCore imports, built here with gcc as
 * libVideoOS.Toolkit.PInvoke.so. A toolkit instance is a media source held in memory: the XML given to
 * CreateInstance lists its data items, in time order, and the source's own properties:
 *
 *   <toolkit>
 *     <property name="device" value="camera 1"/>
 *     <item begin="1000" end="1040" type="1"><property name="codec" value="H264"/><body>frame</body></item>
 *     <item begin="2000" end="2000" type="5"><item begin="2000" end="2040"><body>a</body></item></item>
 *   </toolkit>
 *
 * begin/end are Unix times in ms; type is the DataType code; nested items make the item's vector.
 * Playback keeps a cursor between items (MoveTo/MoveFirst/MoveLast set it, GetNextData/GetPreviousData
 * deliver the item after/before it and step over it); live data delivers the items in turn.
 * Errors go to the caller's error callback.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef void (*ErrorCallback)(const char *errorStr, uint64_t errSize, int errorCode);
typedef void (*ConnectCallback)(const char *propertiesStr, uint64_t propertiesSize);
typedef void (*DataCallback)(void *dataPtr, int dataType);

typedef struct Property {
    char *name;
    char *value;
} Property;

typedef struct Item {
    int64_t begin, end;
    int type;
    char *body;
    size_t bodySize;
    Property *properties;
    int propertyCount;
    struct Item **children;
    int childCount;
} Item;

typedef struct Instance {
    Item root;      /* top-level properties and items of the source */
    int cursor;     /* playback: index of the item GetNextData delivers */
    int liveIndex;  /* live: index of the item GetLiveData delivers */
    int connected, live, broken;
} Instance;

enum { ERR_INSTANCE = 1, ERR_CONFIGURATION = 2, ERR_NOT_CONNECTED = 3, ERR_NOT_LIVE = 4 };
enum { MOVED_OK = 0, NOT_MOVED = 1 };
enum { DATA_RETRIEVED = 0, NO_DATA_AVAILABLE = 1 };
enum { NEAREST = 0, BEFORE = 1, AT_OR_BEFORE = 2, AFTER = 3, AT_OR_AFTER = 4 };

static void report(ErrorCallback cb, const char *text, int code) {
    if (cb) cb(text, strlen(text), code);
}

static char *copy(const char *start, size_t length) {
    char *s = malloc(length + 1);
    memcpy(s, start, length);
    s[length] = 0;
    return s;
}

/* Value of attribute name="..." inside the tag text [tag, tagEnd), or NULL. */
static char *attribute(const char *tag, const char *tagEnd, const char *name) {
    size_t n = strlen(name);
    for (const char *p = tag + 1; p + n + 2 < tagEnd; p++) {
        if ((p[-1] == ' ' || p[-1] == '\t' || p[-1] == '\n') && strncmp(p, name, n) == 0 && p[n] == '=' && p[n + 1] == '"') {
            const char *v = p + n + 2, *e = strchr(v, '"');
            return e && e < tagEnd ? copy(v, e - v) : NULL;
        }
    }
    return NULL;
}

static void addProperty(Item *item, char *name, char *value) {
    for (int i = 0; i < item->propertyCount; i++) {
        if (strcmp(item->properties[i].name, name) == 0) {
            free(item->properties[i].value);
            item->properties[i].value = value;
            free(name);
            return;
        }
    }
    item->properties = realloc(item->properties, (item->propertyCount + 1) * sizeof(Property));
    item->properties[item->propertyCount].name = name;
    item->properties[item->propertyCount].value = value;
    item->propertyCount++;
}

/* Reads the content of an element up to its closing tag; returns the position after it. */
static const char *parseContent(const char *p, Item *item, const char *closing) {
    while (p && *p) {
        const char *lt = strchr(p, '<');
        if (!lt) return NULL;
        if (strncmp(lt, closing, strlen(closing)) == 0) return lt + strlen(closing);
        const char *gt = strchr(lt, '>');
        if (!gt) return NULL;
        int selfClosing = gt[-1] == '/';
        if (strncmp(lt, "<property", 9) == 0) {
            char *name = attribute(lt, gt, "name"), *value = attribute(lt, gt, "value");
            if (name) addProperty(item, name, value ? value : copy("", 0));
            else free(value);
            p = gt + 1;
        } else if (strncmp(lt, "<body>", 6) == 0) {
            const char *end = strstr(gt + 1, "</body>");
            if (!end) return NULL;
            free(item->body);
            item->body = copy(gt + 1, end - gt - 1);
            item->bodySize = end - gt - 1;
            p = end + 7;
        } else if (strncmp(lt, "<item", 5) == 0) {
            Item *child = calloc(1, sizeof(Item));
            char *begin = attribute(lt, gt, "begin"), *end = attribute(lt, gt, "end"), *type = attribute(lt, gt, "type");
            child->begin = begin ? strtoll(begin, NULL, 10) : 0;
            child->end = end ? strtoll(end, NULL, 10) : child->begin;
            child->type = type ? atoi(type) : 1;
            free(begin); free(end); free(type);
            item->children = realloc(item->children, (item->childCount + 1) * sizeof(Item *));
            item->children[item->childCount++] = child;
            p = selfClosing ? gt + 1 : parseContent(gt + 1, child, "</item>");
        } else {
            p = gt + 1;
        }
    }
    return NULL;
}

static void freeItem(Item *item) {
    for (int i = 0; i < item->propertyCount; i++) {
        free(item->properties[i].name);
        free(item->properties[i].value);
    }
    for (int i = 0; i < item->childCount; i++) {
        freeItem(item->children[i]);
        free(item->children[i]);
    }
    free(item->properties);
    free(item->children);
    free(item->body);
}

static int ready(Instance *instance, ErrorCallback cb) {
    if (!instance) { report(cb, "Invalid toolkit instance", ERR_INSTANCE); return 0; }
    if (!instance->connected) { report(cb, "Toolkit is not connected", ERR_NOT_CONNECTED); return 0; }
    return 1;
}

void *CreateInstance(const char *xml, ErrorCallback errorCallback) {
    const char *start = xml ? strstr(xml, "<toolkit>") : NULL;
    if (!start) {
        report(errorCallback, "Invalid toolkit configuration", ERR_CONFIGURATION);
        return NULL;
    }
    Instance *instance = calloc(1, sizeof(Instance));
    if (!parseContent(start + 9, &instance->root, "</toolkit>")) {
        report(errorCallback, "Invalid toolkit configuration", ERR_CONFIGURATION);
        freeItem(&instance->root);
        free(instance);
        return NULL;
    }
    return instance;
}

void DeleteInstance(Instance *instance, ErrorCallback errorCallback) {
    if (!instance) { report(errorCallback, "Invalid toolkit instance", ERR_INSTANCE); return; }
    freeItem(&instance->root);
    free(instance);
}

void ImToolkit_Break(Instance *instance, ErrorCallback errorCallback) {
    if (!instance) { report(errorCallback, "Invalid toolkit instance", ERR_INSTANCE); return; }
    instance->broken = 1;
}

void ImSourceToolkit_Connect(Instance *instance, int64_t timeout, ErrorCallback errorCallback) {
    if (!instance) { report(errorCallback, "Invalid toolkit instance", ERR_INSTANCE); return; }
    instance->connected = 1;
    instance->broken = 0;
}

/* Answers with "name=value;" for each requested name (separated by ';' or ',') the source has. */
void ImSourceToolkit_ConnectWithProperties(Instance *instance, const char *requestedProperties, int64_t timeout,
                                           ConnectCallback connectCallback, ErrorCallback errorCallback) {
    ImSourceToolkit_Connect(instance, timeout, errorCallback);
    if (!instance) return;
    size_t size = 1;
    for (int i = 0; i < instance->root.propertyCount; i++)
        size += strlen(instance->root.properties[i].name) + strlen(instance->root.properties[i].value) + 2;
    char *answer = calloc(1, size);
    char *names = copy(requestedProperties ? requestedProperties : "", requestedProperties ? strlen(requestedProperties) : 0);
    for (char *name = strtok(names, ";,"); name; name = strtok(NULL, ";,")) {
        for (int i = 0; i < instance->root.propertyCount; i++) {
            if (strcmp(instance->root.properties[i].name, name) == 0) {
                strcat(answer, name);
                strcat(answer, "=");
                strcat(answer, instance->root.properties[i].value);
                strcat(answer, ";");
            }
        }
    }
    if (connectCallback) connectCallback(answer, strlen(answer));
    free(names);
    free(answer);
}

void ImSourceToolkit_Disconnect(Instance *instance, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback)) return;
    instance->connected = 0;
    instance->live = 0;
}

void ImSourceToolkit_UpdateConfiguration(Instance *instance, const char *name, const char *value, ErrorCallback errorCallback) {
    if (!instance) { report(errorCallback, "Invalid toolkit instance", ERR_INSTANCE); return; }
    if (!name) { report(errorCallback, "Missing configuration name", ERR_CONFIGURATION); return; }
    addProperty(&instance->root, copy(name, strlen(name)), copy(value ? value : "", value ? strlen(value) : 0));
}

void ImLiveSourceToolkit_StartLiveStream(Instance *instance, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback)) return;
    instance->live = 1;
    instance->liveIndex = 0;
}

void ImLiveSourceToolkit_StopLiveStream(Instance *instance, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback)) return;
    instance->live = 0;
}

int ImLiveSourceToolkit_GetLiveData(Instance *instance, int64_t timeout, DataCallback callback, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback)) return NO_DATA_AVAILABLE;
    if (!instance->live) { report(errorCallback, "Live stream is not started", ERR_NOT_LIVE); return NO_DATA_AVAILABLE; }
    if (instance->broken || instance->liveIndex >= instance->root.childCount) return NO_DATA_AVAILABLE;
    Item *item = instance->root.children[instance->liveIndex++];
    if (callback) callback(item, item->type);
    return DATA_RETRIEVED;
}

int ImPlaybackSourceToolkit_MoveTo(Instance *instance, int64_t timestamp, int searchCriteria, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback)) return NOT_MOVED;
    int found = -1;
    for (int i = 0; i < instance->root.childCount; i++) {
        int64_t begin = instance->root.children[i]->begin;
        switch (searchCriteria) {
        case NEAREST:
            if (found < 0 || llabs(begin - timestamp) < llabs(instance->root.children[found]->begin - timestamp)) found = i;
            break;
        case BEFORE: if (begin < timestamp) found = i; break;
        case AT_OR_BEFORE: if (begin <= timestamp) found = i; break;
        case AFTER: if (begin > timestamp && found < 0) found = i; break;
        case AT_OR_AFTER: if (begin >= timestamp && found < 0) found = i; break;
        }
    }
    if (found < 0) return NOT_MOVED;
    instance->cursor = found;
    return MOVED_OK;
}

int ImPlaybackSourceToolkit_MoveFirst(Instance *instance, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback) || instance->root.childCount == 0) return NOT_MOVED;
    instance->cursor = 0;
    return MOVED_OK;
}

int ImPlaybackSourceToolkit_MoveLast(Instance *instance, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback) || instance->root.childCount == 0) return NOT_MOVED;
    instance->cursor = instance->root.childCount - 1;
    return MOVED_OK;
}

int ImPlaybackSourceToolkit_GetNextData(Instance *instance, DataCallback callback, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback) || instance->cursor >= instance->root.childCount) return NO_DATA_AVAILABLE;
    Item *item = instance->root.children[instance->cursor++];
    if (callback) callback(item, item->type);
    return DATA_RETRIEVED;
}

int ImPlaybackSourceToolkit_GetPreviousData(Instance *instance, DataCallback callback, ErrorCallback errorCallback) {
    if (!ready(instance, errorCallback) || instance->cursor <= 0) return NO_DATA_AVAILABLE;
    Item *item = instance->root.children[--instance->cursor];
    if (callback) callback(item, item->type);
    return DATA_RETRIEVED;
}

/* The media body is the payload of media items (DataType MediaData = 1); other items have none. */
uint64_t ImMediaData_GetMediaBodySize(Item *item) { return item && item->type == 1 ? item->bodySize : 0; }
void *ImMediaData_GetMediaBodyPointer(Item *item) { return item && item->type == 1 ? item->body : NULL; }

uint64_t ImData_GetDataSize(Item *item) { return item ? item->bodySize : 0; }
void *ImData_GetDataPointer(Item *item) { return item ? item->body : NULL; }
int64_t ImData_GetBeginTimeStamp(Item *item) { return item ? item->begin : 0; }
int64_t ImData_GetEndTimeStamp(Item *item) { return item ? item->end : 0; }

void *ImData_GetProperty(Item *item, const char *propertyName) {
    for (int i = 0; item && propertyName && i < item->propertyCount; i++)
        if (strcmp(item->properties[i].name, propertyName) == 0) return &item->properties[i];
    return NULL;
}

void **ImData_GetVector(Item *item, int *size) {
    *size = item ? item->childCount : 0;
    void **vector = malloc((*size > 0 ? *size : 1) * sizeof(void *));
    for (int i = 0; i < *size; i++) vector[i] = item->children[i];
    return vector;
}

void *ImData_DeleteVector(void **vector) {
    free(vector);
    return NULL;
}

void *ImProperty_GetDataPointer(Property *property) { return property ? property->value : NULL; }
uint64_t ImProperty_GetDataSize(Property *property) { return property ? strlen(property->value) : 0; }
