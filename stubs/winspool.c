/*
 * Stand-in for the Windows spooler library (winspool.drv) over CUPS, for runs on Linux under Mono.
 * It exports the entry points that src/Rensavio/API/PrintSpool declares, under the same names:
 * a printer is the CUPS queue of that name, a RAW document becomes a raw CUPS job, GetPrinter
 * level 2 reports a stopped queue as offline, and EnumJobs level 1 lists the queue's unfinished
 * jobs. Mono passes strings as UTF-8 char*. Built by stubs/start into libwinspool.drv.so.
 */
#include <cups/cups.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define PRINTER_STATUS_OFFLINE 0x80
#define PRINTER_ATTRIBUTE_WORK_OFFLINE 0x400
#define JOB_STATUS_PAUSED 0x1
#define JOB_STATUS_ERROR 0x2
#define JOB_STATUS_SPOOLING 0x8
#define JOB_STATUS_PRINTING 0x10

typedef struct { char *pDocName, *pOutputFile, *pDataType; } DOC_INFO_1;

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct {
    uint32_t JobId;
    char *pPrinterName, *pMachineName, *pUserName, *pDocument, *pDatatype, *pStatus;
    uint32_t Status, Priority, Position, TotalPages, PagesPrinted;
    uint16_t Submitted[8];
} JOB_INFO_1;

typedef struct { char name[256]; int job; } PRINTER;

/* The queue's state (3 idle, 4 processing, 5 stopped), or 0 when there is no such queue. */
static int queue_state(const char *name)
{
    char uri[1024];
    int state = 0;
    ipp_t *request = ippNewRequest(IPP_OP_GET_PRINTER_ATTRIBUTES);
    httpAssembleURIf(HTTP_URI_CODING_ALL, uri, sizeof(uri), "ipp", NULL, "localhost", 0, "/printers/%s", name);
    ippAddString(request, IPP_TAG_OPERATION, IPP_TAG_URI, "printer-uri", NULL, uri);
    ipp_t *response = cupsDoRequest(CUPS_HTTP_DEFAULT, request, "/");
    ipp_attribute_t *attr = response ? ippFindAttribute(response, "printer-state", IPP_TAG_ENUM) : NULL;
    if (attr && cupsLastError() <= IPP_STATUS_OK_CONFLICTING)
        state = ippGetInteger(attr, 0);
    ippDelete(response);
    return state;
}

int OpenPrinter(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    *handle = NULL;
    if (name == NULL || strlen(name) >= sizeof(((PRINTER *)0)->name) || queue_state(name) == 0)
        return 0;
    PRINTER *p = calloc(1, sizeof(PRINTER));
    strcpy(p->name, name);
    *handle = p;
    return 1;
}

int ClosePrinter(void *handle)
{
    free(handle);
    return handle != NULL;
}

int StartDocPrinter(void *handle, uint32_t level, DOC_INFO_1 *doc)
{
    PRINTER *p = handle;
    if (level != 1 || (doc->pDataType && strcmp(doc->pDataType, "RAW") != 0))
        return 0;
    p->job = cupsCreateJob(CUPS_HTTP_DEFAULT, p->name, doc->pDocName ? doc->pDocName : "", 0, NULL);
    if (p->job == 0)
        return 0;
    if (cupsStartDocument(CUPS_HTTP_DEFAULT, p->name, p->job, doc->pDocName, CUPS_FORMAT_RAW, 1) != HTTP_STATUS_CONTINUE) {
        cupsCancelJob2(CUPS_HTTP_DEFAULT, p->name, p->job, 0);
        return p->job = 0;
    }
    return p->job;
}

int StartPagePrinter(void *handle) { return ((PRINTER *)handle)->job != 0; }

int EndPagePrinter(void *handle) { return ((PRINTER *)handle)->job != 0; }

int WritePrinter(void *handle, const void *buf, uint32_t count, uint32_t *written)
{
    PRINTER *p = handle;
    *written = 0;
    if (p->job == 0 || cupsWriteRequestData(CUPS_HTTP_DEFAULT, buf, count) != HTTP_STATUS_CONTINUE)
        return 0;
    *written = count;
    return 1;
}

int EndDocPrinter(void *handle)
{
    PRINTER *p = handle;
    int ok = p->job != 0 && cupsFinishDocument(CUPS_HTTP_DEFAULT, p->name) == IPP_STATUS_OK;
    p->job = 0;
    return ok;
}

/* Copies s behind the structures at *next, for the caller's buffer; NULL stays NULL. */
static char *put(char **next, const char *s)
{
    if (s == NULL)
        return NULL;
    char *d = strcpy(*next, s);
    *next += strlen(s) + 1;
    return d;
}

int GetPrinter(void *handle, uint32_t level, void *buf, uint32_t size, uint32_t *needed)
{
    PRINTER *p = handle;
    int state;
    if (level != 2 || (state = queue_state(p->name)) == 0)
        return 0;
    *needed = sizeof(PRINTER_INFO_2) + 2 * (strlen(p->name) + 1) + sizeof("RAW");
    if (buf == NULL || size < *needed)
        return 0;
    PRINTER_INFO_2 *info = memset(buf, 0, sizeof(PRINTER_INFO_2));
    char *next = (char *)(info + 1);
    info->pPrinterName = put(&next, p->name);
    info->pShareName = put(&next, p->name);
    info->pDatatype = put(&next, "RAW");
    if (state == IPP_PSTATE_STOPPED) {
        info->Status = PRINTER_STATUS_OFFLINE;
        info->Attributes = PRINTER_ATTRIBUTE_WORK_OFFLINE;
    }
    return 1;
}

int EnumJobs(void *handle, uint32_t first, uint32_t count, uint32_t level, void *buf, uint32_t size,
             uint32_t *needed, uint32_t *returned)
{
    PRINTER *p = handle;
    cups_job_t *jobs;
    int n = cupsGetJobs2(CUPS_HTTP_DEFAULT, &jobs, p->name, 0, CUPS_WHICHJOBS_ACTIVE);
    int stopped = queue_state(p->name) == IPP_PSTATE_STOPPED;
    *returned = 0;
    if (level != 1 || n < 0)
        return 0;
    int from = first < (uint32_t)n ? (int)first : n;
    int last = n - from > (int)count ? from + (int)count : n;
    *needed = 0;
    for (int i = from; i < last; i++)
        *needed += sizeof(JOB_INFO_1) + strlen(p->name) + strlen(jobs[i].user) + strlen(jobs[i].title) + 3;
    int ok = size >= *needed && (buf != NULL || *needed == 0);
    if (ok) {
        JOB_INFO_1 *info = memset(buf, 0, *needed);
        char *next = (char *)(info + (last - from));
        for (int i = from; i < last; i++, info++) {
            ipp_jstate_t state = jobs[i].state;
            info->JobId = jobs[i].id;
            info->pPrinterName = put(&next, p->name);
            info->pUserName = put(&next, jobs[i].user);
            info->pDocument = put(&next, jobs[i].title);
            info->Position = i + 1;
            info->Status = JOB_STATUS_SPOOLING;
            if (state == IPP_JSTATE_PROCESSING)
                info->Status |= JOB_STATUS_PRINTING;
            if (state == IPP_JSTATE_HELD)
                info->Status |= JOB_STATUS_PAUSED;
            if (state == IPP_JSTATE_STOPPED || stopped)
                info->Status |= JOB_STATUS_ERROR;
        }
        *returned = last - from;
    }
    cupsFreeJobs(n, jobs);
    return ok;
}
