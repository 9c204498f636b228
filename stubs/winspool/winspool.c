/* Stand-in for the Windows print spooler (winspool.drv) under Mono on Linux, built as
 * libwinspool.drv.so. Its printers, drivers, ports and jobs are tab-separated files in $SPOOLER_DIR
 * (see README.md); it serves only the levels JALDALIX asks for. Mono reads the last error from errno. */
#define _GNU_SOURCE
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t WCHAR;

typedef struct { WCHAR *pPrinterName, *pPortName; uint32_t Attributes, DeviceNotSelectedTimeout, TransmissionRetryTimeout; } PRINTER_INFO_5;
typedef struct
{
    WCHAR *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName;
    void *pOther[8]; /* pComment .. pSecurityDescriptor */
    uint32_t dwOther[8]; /* Attributes .. AveragePPM */
} PRINTER_INFO_2;
typedef struct
{
    uint32_t cVersion;
    WCHAR *pName, *pEnvironment, *pFiles[8]; /* pDriverPath .. pszzPreviousNames */
    uint32_t ftDriverDate[2];
    uint64_t dwlDriverVersion;
    WCHAR *pszMfgName, *pszOEMUrl, *pszHardwareID, *pszProvider, *pszOther[3], *pszInfPath;
    uint32_t dwPrinterDriverAttributes;
    WCHAR *pszzCoreDriverDependencies;
    uint32_t ftMinInboxDriverVerDate[2];
    uint64_t dwlMinInboxDriverVerVersion;
} DRIVER_INFO_8;
typedef struct { WCHAR *pPortName, *pMonitorName, *pDescription; uint32_t fPortType, Reserved; } PORT_INFO_2;
typedef struct { WCHAR *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1;

typedef struct { char name[512], doc[512], type[64]; uint32_t id; FILE *job; } HANDLE; /* a printer, its job */

typedef struct { char text[1 << 16]; char *f[256][8]; int n; } TABLE; /* a file, 8 fields a line */
static TABLE printers, drivers, ports;

static char *path(const char *name)
{
    static char p[4096];
    const char *dir = getenv("SPOOLER_DIR");
    snprintf(p, sizeof p, "%s/%s", dir ? dir : ".", name);
    return p;
}

static int load(TABLE *t, const char *name)
{
    FILE *fp = fopen(path(name), "r");
    size_t len = fp ? fread(t->text, 1, sizeof t->text - 1, fp) : 0;
    char *rest = t->text, *line;
    if ( fp )
        fclose(fp);
    t->text[len] = 0;
    for ( t->n = 0 ; (line = strsep(&rest, "\n")) && t->n < 256 ; )
    {
        line[strcspn(line, "\r")] = 0;
        if ( !*line )
            continue;
        for ( int i = 0 ; i < 8 ; i++ )
            t->f[t->n][i] = line ? strsep(&line, "\t") : "";
        t->n++;
    }
    return t->n;
}

static char **find(TABLE *t, const char *name)
{
    for ( int i = 0 ; i < t->n ; i++ )
        if ( !strcmp(t->f[i][0], name) )
            return t->f[i];
    return NULL;
}

static size_t conv(const char *to, const char *from, const void *in, size_t len, void *out, size_t size)
{
    iconv_t cd = iconv_open(to, from);
    char *i = (char *)in, *o = out;
    size_t left = size;
    iconv(cd, &i, &len, &o, &left);
    iconv_close(cd);
    return size - left;
}

static char *utf8(const WCHAR *s, char *out, size_t size)
{
    size_t n = 0;
    while ( s && s[n] )
        n++;
    out[conv("UTF-8", "UTF-16LE", s, 2 * n, out, size - 1)] = 0;
    return out;
}

/* The caller's buffer: records from its start, their strings from `end` on. Nothing is written past
 * cb, and `end` still grows, so that it ends as the size needed. */
typedef struct { uint8_t *buf; size_t cb, end; } OUT;

static void put(OUT *o, size_t at, const void *data, size_t len)
{
    if ( at + len <= o->cb )
        memcpy(o->buf + at, data, len);
}

static WCHAR *str(OUT *o, const char *s)
{
    WCHAR w[1024];
    size_t len = conv("UTF-16LE", "UTF-8", s, strlen(s), w, sizeof w - 2);
    WCHAR *p = (WCHAR *)(o->buf + o->end);
    w[len / 2] = 0;
    put(o, o->end, w, len + 2);
    o->end += len + 2;
    return p;
}

static int finish(OUT *o, uint32_t *needed, uint32_t *returned, int n)
{
    int fits = o->end <= o->cb;
    *needed = o->end;
    if ( returned )
        *returned = fits ? n : 0;
    if ( !fits )
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
    return fits;
}

/* drivers.txt: name, environment, provider, version a.b.c.d, date yyyy-mm-dd, INF path, hardware ID */
static void driver(OUT *o, int i, char **f)
{
    DRIVER_INFO_8 r = { 3 };
    unsigned v[4] = { 0 };
    struct tm tm = { 0 };
    uint64_t ft;
    r.pName = str(o, f[0]);
    r.pEnvironment = str(o, f[1]);
    r.pszProvider = str(o, f[2]);
    sscanf(f[3], "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]);
    r.dwlDriverVersion = (uint64_t)v[0] << 48 | (uint64_t)v[1] << 32 | v[2] << 16 | v[3];
    sscanf(f[4], "%d-%d-%d", &tm.tm_year, &tm.tm_mon, &tm.tm_mday);
    tm.tm_year -= 1900;
    tm.tm_mon -= 1;
    ft = (timegm(&tm) + 11644473600ULL) * 10000000ULL; /* 100 ns since 1601, UTC */
    r.ftDriverDate[0] = (uint32_t)ft;
    r.ftDriverDate[1] = ft >> 32;
    r.pszInfPath = str(o, f[5]);
    r.pszHardwareID = str(o, f[6]);
    put(o, i * sizeof r, &r, sizeof r);
}

/* printers.txt: name, port, driver name, status */
int EnumPrintersW(uint32_t flags, const WCHAR *name, uint32_t level, uint8_t *buf, uint32_t cb, uint32_t *needed, uint32_t *returned)
{
    int n = load(&printers, "printers.txt");
    OUT o = { buf, cb, n * sizeof(PRINTER_INFO_5) };
    for ( int i = 0 ; i < n ; i++ )
    {
        PRINTER_INFO_5 r = { str(&o, printers.f[i][0]), str(&o, printers.f[i][1]) };
        put(&o, i * sizeof r, &r, sizeof r);
    }
    return finish(&o, needed, returned, n);
}

int OpenPrinterW(const WCHAR *name, HANDLE **handle, void *defaults)
{
    HANDLE h = { "" };
    load(&printers, "printers.txt");
    *handle = NULL;
    if ( !find(&printers, utf8(name, h.name, sizeof h.name)) )
    {
        errno = 1801; /* ERROR_INVALID_PRINTER_NAME */
        return 0;
    }
    *handle = malloc(sizeof h);
    **handle = h;
    return 1;
}

int ClosePrinter(HANDLE *h)
{
    free(h);
    return h != NULL;
}

int GetPrinterW(HANDLE *h, uint32_t level, uint8_t *buf, uint32_t cb, uint32_t *needed)
{
    OUT o = { buf, cb, sizeof(PRINTER_INFO_2) };
    PRINTER_INFO_2 r = { 0 };
    char **f;
    load(&printers, "printers.txt");
    if ( !(f = find(&printers, h->name)) )
    {
        errno = 1801; /* ERROR_INVALID_PRINTER_NAME */
        return 0;
    }
    r.pPrinterName = str(&o, f[0]);
    r.pPortName = str(&o, f[1]);
    r.pDriverName = str(&o, f[2]);
    put(&o, 0, &r, sizeof r);
    return finish(&o, needed, NULL, 1);
}

/* Writes the record's port back into printers.txt. */
int SetPrinterW(HANDLE *h, uint32_t level, const PRINTER_INFO_2 *info, uint32_t command)
{
    char port[512];
    FILE *fp;
    load(&printers, "printers.txt");
    if ( !(fp = fopen(path("printers.txt"), "w")) )
        return 0;
    for ( int i = 0 ; i < printers.n ; i++ )
    {
        char **f = printers.f[i];
        fprintf(fp, "%s\t%s\t%s\t%s\n", f[0], strcmp(f[0], h->name) ? f[1] : utf8(info->pPortName, port, sizeof port), f[2], f[3]);
    }
    fclose(fp);
    return 1;
}

int GetPrinterDriverW(HANDLE *h, const WCHAR *environment, uint32_t level, uint8_t *buf, uint32_t cb, uint32_t *needed)
{
    char **f, **d = NULL;
    OUT o = { buf, cb, sizeof(DRIVER_INFO_8) };
    load(&printers, "printers.txt");
    load(&drivers, "drivers.txt");
    if ( (f = find(&printers, h->name)) )
        d = find(&drivers, f[2]);
    if ( !d )
    {
        errno = 1797; /* ERROR_UNKNOWN_PRINTER_DRIVER */
        return 0;
    }
    driver(&o, 0, d);
    return finish(&o, needed, NULL, 1);
}

int EnumPrinterDriversW(const WCHAR *name, const WCHAR *environment, uint32_t level, uint8_t *buf, uint32_t cb, uint32_t *needed, uint32_t *returned)
{
    int n = load(&drivers, "drivers.txt");
    OUT o = { buf, cb, n * sizeof(DRIVER_INFO_8) };
    for ( int i = 0 ; i < n ; i++ )
        driver(&o, i, drivers.f[i]);
    return finish(&o, needed, returned, n);
}

/* ports.txt: name, monitor, description, type (the sum of the PORT_TYPE_* flags) */
int EnumPortsW(const WCHAR *name, uint32_t level, uint8_t *buf, uint32_t cb, uint32_t *needed, uint32_t *returned)
{
    int n = load(&ports, "ports.txt");
    OUT o = { buf, cb, n * sizeof(PORT_INFO_2) };
    for ( int i = 0 ; i < n ; i++ )
    {
        char **f = ports.f[i];
        PORT_INFO_2 r = { str(&o, f[0]), str(&o, f[1]), str(&o, f[2]), strtoul(f[3], NULL, 10) };
        put(&o, i * sizeof r, &r, sizeof r);
    }
    return finish(&o, needed, returned, n);
}

/* Opens the first free job<id>.prn; the job's id, or 0. */
uint32_t StartDocPrinterW(HANDLE *h, uint32_t level, const DOC_INFO_1 *doc)
{
    char file[32];
    utf8(doc->pDocName, h->doc, sizeof h->doc);
    utf8(doc->pDatatype, h->type, sizeof h->type);
    for ( h->id = 1 ; ; h->id++ )
    {
        snprintf(file, sizeof file, "job%u.prn", h->id);
        if ( (h->job = fopen(path(file), "wbx")) || errno != EEXIST )
            break;
    }
    return h->job ? h->id : 0;
}

int WritePrinter(HANDLE *h, const void *data, uint32_t cb, uint32_t *written)
{
    *written = fwrite(data, 1, cb, h->job);
    return *written == cb;
}

/* Closes the job's file and appends "id, printer, document name, datatype" to jobs.txt. */
int EndDocPrinter(HANDLE *h)
{
    FILE *fp;
    fclose(h->job);
    h->job = NULL;
    if ( !(fp = fopen(path("jobs.txt"), "a")) )
        return 0;
    fprintf(fp, "%u\t%s\t%s\t%s\n", h->id, h->name, h->doc, h->type);
    fclose(fp);
    return 1;
}
