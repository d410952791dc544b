/*
 * SCM server stand-in, the package library: replaces the SCM product's native package library
 * (SurroundSCMVSPackage64.dll) that the plug-in's SSCMVSIPImportedFunctions imports. It works on
 * the server folder that server.c describes. The real library's own windows (login, repository
 * chooser, history, differences, ...) are not rebuilt: where one would show, the choice is taken
 * from the arguments or the server folder, and what the window would show is written to
 * standard output.
 *
 * Return codes are the plug-in's SSCMVSIPErrorCode values; status bits its SSCMVSIPFileStatus.
 */
#include "server.c"
#include <fnmatch.h>
#include <dirent.h>
#include <stdarg.h>

/* SSCMVSIPErrorCode */
#define cmdStat_OK 0
#define cmdStat_OperationCancelled 2
#define cmdStat_NotAllowed 6
#define cmdStat_UnknownUser 4
#define cmdStat_ServerNotFound 10
#define cmdStat_InvalidParameter 12
#define cmdStat_GeneralError 17
#define cmdStat_SCM_NoWorkingDir 45
#define cmdStat_SCM_FileCheckedOutToAnother 47
#define cmdStat_SCM_FileNotCheckedOut 48
#define cmdStat_SCM_FileAlreadyExists 51
#define cmdStat_SCM_CheckinSkipped 54
#define cmdStat_SCM_DeleteFailedFileCheckedOut 65
#define cmdStat_NotInitialized 82
#define cmdStat_NoWorkflowDefined 85
#define cmdStat_SCM_RenameNotAllowedFileCheckedOut 122
#define cmdStat_SCM_FileNotFound 163

/* SSCMVSIPFileStatus */
#define VSIP_STATUS_CONTROLLED 0x1
#define VSIP_STATUS_CHECKEDOUT 0x2
#define VSIP_STATUS_OUTOTHER 0x4
#define VSIP_STATUS_OUTEXCLUSIVE 0x8
#define VSIP_STATUS_MODIFIED 0x800

/* The context menu items the server offers (ContextMenuDefaults): all of them. */
#define CONTEXT_MENU_ITEMS 11

typedef int BOOL;

/* Every call but VsipInitialize needs the session it made, until VsipUninitialize ends it. */
#define NEEDS_SESSION(s) if (!(s) || (s)->ended) return cmdStat_NotInitialized
/* A call on the server's bindings or files needs the server folder too. */
#define NEEDS_SERVER(s) NEEDS_SESSION(s); if (!server_root()) return cmdStat_ServerNotFound

typedef struct {
    char user[256];
    int connected;
    int ended;
    char comment[1024];
} Session;

/* Runs a per-file operation over a file list, each result into its slot. An operation gets no
   record (NULL) for a file whose folder is bound to no repository. */
typedef int (*FileOp)(Session *s, const char *file, const char *record, const void *arg);

static int each_file(Session *s, int n, const char **files, int *codes, FileOp op, const void *arg)
{
    char file[4096], record[4200];
    for (int i = 0; i < n; i++) {
        unix_path(files[i], file, sizeof file);
        codes[i] = op(s, file, server_record(file, record, sizeof record) ? record : NULL, arg);
    }
    return cmdStat_OK;
}

/* ---- session ---- */

int VsipInitialize(Session **context, const char *caller, int n, const char **names, const char **paths)
{
    if (!server_root())
        return cmdStat_ServerNotFound;
    *context = calloc(1, sizeof(Session));
    server_user((*context)->user, sizeof (*context)->user);
    return cmdStat_OK;
}

int VsipResetProjectMappings(Session **context, int n, const char **names, const char **paths)
{
    return *context ? cmdStat_OK : cmdStat_InvalidParameter;
}

int VsipUninitialize(Session *s, const char *caller)
{
    NEEDS_SESSION(s);
    /* The package may still call with this context; it stays allocated and answers "not initialized". */
    s->ended = 1;
    return cmdStat_OK;
}

/* The login window is not rebuilt: the user is the one the server folder names. */
int VsipConnect(Session *s, void *window, char *name, char *server, BOOL forcePrompt, char *lazyLocking)
{
    NEEDS_SESSION(s);
    char path[4096], setting[16];
    if (!server_root())
        return cmdStat_ServerNotFound;
    server_path(path, sizeof path, "users");
    if (file_exists(path) && server_check_user(s->user, NULL) < 0)
        return cmdStat_UnknownUser;
    s->connected = 1;
    snprintf(name, 256, "%s", s->user);
    snprintf(server, 256, "%s", server_root());
    *lazyLocking = atoi(server_setting("lazy_locking", "0", setting, sizeof setting)) != 0;
    return cmdStat_OK;
}

int VsipDisconnect(Session *s, const char *name, const char *server)
{
    NEEDS_SESSION(s);
    s->connected = 0;
    return cmdStat_OK;
}

int VsipRefreshConnection(Session *s)
{
    NEEDS_SESSION(s);
    s->connected = server_root() != NULL;
    return s->connected ? cmdStat_OK : cmdStat_ServerNotFound;
}

int VsipGetContextMenuDefaults(Session *s, int max, int *items)
{
    NEEDS_SESSION(s);
    int i;
    for (i = 0; i < CONTEXT_MENU_ITEMS && i < max - 1; i++)
        items[i] = i + 1;
    items[i] = 0;
    return cmdStat_OK;
}

static int setting_flag(const char *key)
{
    char value[16];
    return atoi(server_setting(key, "0", value, sizeof value)) != 0;
}

int VsipIsIssuePlugInActive(Session *s, BOOL *active)
{
    NEEDS_SESSION(s);
    *active = setting_flag("issue_plugin");
    return cmdStat_OK;
}

int VsipIsTestTrackIntegrationEnabled(Session *s, BOOL *enabled)
{
    NEEDS_SESSION(s);
    *enabled = setting_flag("testtrack");
    return cmdStat_OK;
}

/* ---- ignore lists ---- */

int VsipGetIgnoreLists(Session *s, const char *projectPath, char *files, char *folders)
{
    NEEDS_SESSION(s);
    server_setting("ignore_files", "", files, 256);
    server_setting("ignore_folders", "", folders, 256);
    return cmdStat_OK;
}

int VsipRefreshIgnoreFileSession(Session *s, const char *projectPath)
{
    NEEDS_SESSION(s);
    return cmdStat_OK;
}

/* Whether the path's name matches an ignored file pattern, or a folder on it an ignored folder. */
int VsipShouldIgnorePath(Session *s, const char *path, char *ignore)
{
    NEEDS_SESSION(s);
    char file[4096], patterns[1024], *pattern, *save;
    unix_path(path, file, sizeof file);
    const char *name = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    *ignore = 0;
    server_setting("ignore_files", "", patterns, sizeof patterns);
    for (pattern = strtok_r(patterns, ";", &save); pattern && !*ignore; pattern = strtok_r(NULL, ";", &save))
        *ignore = fnmatch(pattern, name, 0) == 0;
    server_setting("ignore_folders", "", patterns, sizeof patterns);
    for (pattern = strtok_r(patterns, ";", &save); pattern && !*ignore; pattern = strtok_r(NULL, ";", &save)) {
        char part[1100];
        snprintf(part, sizeof part, "/%s/", pattern);
        *ignore = strstr(file, part) != NULL;
    }
    return cmdStat_OK;
}

/* ---- bindings ---- */

/*
 * The repository chooser is not rebuilt: the path (whose last part carries the solution's or
 * project's name) is bound to the repository of that name on the mainline branch, or below the
 * repository its parent folder is bound to.
 */
int VsipBind(Session *s, void *window, const char *path, BOOL isSolution, BOOL isWeb, char *branch, char *repo, BOOL showNew)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096], parent[4096], name[1024], mainline[256];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    snprintf(name, sizeof name, "%s", strrchr(file, '/') ? strrchr(file, '/') + 1 : file);
    name[strcspn(name, ".")] = 0;
    parent_dir(dir, parent, sizeof parent);
    if (!isSolution && server_binding(parent, branch, repo, 256)) {
        strncat(repo, dir + strlen(parent), 255 - strlen(repo));
    } else {
        server_setting("mainline", "Mainline", mainline, sizeof mainline);
        snprintf(branch, 256, "%s", mainline);
        snprintf(repo, 256, "%s/%s", mainline, name);
    }
    server_bind(dir, branch, repo);
    printf("[server] bound %s to %s on branch %s\n", dir, repo, branch);
    fflush(stdout);
    return cmdStat_OK;
}

int VsipRefreshBind(Session *s, const char *path, char *branch, char *repo)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    if (!server_binding(dir, branch, repo, 256))
        branch[0] = repo[0] = 0;
    return cmdStat_OK;
}

int VsipUnbind(Session *s, const char *path)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    server_bind(dir, NULL, NULL);
    return cmdStat_OK;
}

int VsipSetWorkingDirectory(Session *s, void *window, const char *path, const char *branch, const char *repo)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    server_bind(dir, branch, repo);
    return cmdStat_OK;
}

/* ---- batches: add and check in ---- */

/* The options of a batch are opaque to the package, and never empty. */
int VsipGetDefaultOptions(Session *s, char *options)
{
    NEEDS_SESSION(s);
    snprintf(options, 256, "default");
    return cmdStat_OK;
}

int VsipMakeOptionsValid(Session *s, void *window, const char *root, char *comment, char *options)
{
    NEEDS_SESSION(s);
    return cmdStat_OK;
}

int VsipBeginBatch(Session *s, const char *comment, const char *options)
{
    NEEDS_SESSION(s);
    snprintf(s->comment, sizeof s->comment, "%s", comment ? comment : "");
    return cmdStat_OK;
}

int VsipEndBatch(Session *s, void *window)
{
    NEEDS_SESSION(s);
    s->comment[0] = 0;
    return cmdStat_OK;
}

/* Adds a working file to the server as version 1, read-only unless kept checked out. */
static int add_file(Session *s, const char *file, const char *record, const void *keep)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    if (record_version(record) > 0)
        return cmdStat_SCM_FileAlreadyExists;
    if (record_add_version(record, file, s->user, s->comment) < 0)
        return cmdStat_SCM_FileNotFound;
    record_set_checkout(record, *(const int *)keep ? s->user : NULL);
    set_writable(file, *(const int *)keep);
    set_work_version(file, 1);
    return cmdStat_OK;
}

/* Stores the user's checked-out file as a new version; keeps or ends the check-out. */
static int check_in_file(Session *s, const char *file, const char *record, const void *keep)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    char owner[256];
    if (!record_checkout(record, owner, sizeof owner) || strcmp(owner, s->user) != 0)
        return cmdStat_SCM_FileNotCheckedOut;
    int version = record_add_version(record, file, s->user, s->comment);
    if (version < 0)
        return cmdStat_SCM_FileNotFound;
    set_work_version(file, version);
    if (!*(const int *)keep) {
        record_set_checkout(record, NULL);
        set_writable(file, 0);
    }
    return cmdStat_OK;
}

int VsipBatchCommit(Session *s, void *window, const char *root, int nAdd, const char **add, int *addCodes,
                    int nCheckIn, const char **checkIn, int *checkInCodes, BOOL keepCheckedOut)
{
    NEEDS_SERVER(s);
    int keep = keepCheckedOut != 0;
    each_file(s, nAdd, add, addCodes, add_file, &keep);
    return each_file(s, nCheckIn, checkIn, checkInCodes, check_in_file, &keep);
}

int VsipCheckIn(Session *s, void *window, int n, const char **files, BOOL keepCheckedOut, const char *comment,
                const char *options, int *codes)
{
    NEEDS_SERVER(s);
    int keep = keepCheckedOut != 0;
    snprintf(s->comment, sizeof s->comment, "%s", comment ? comment : "");
    return each_file(s, n, files, codes, check_in_file, &keep);
}

/* ---- get, check out, undo ---- */

typedef struct {
    char *text;
    size_t size;
} Log;

/* Writes the newest version over the working file, read-only; a file checked out here is kept. */
static int get_file(Session *s, const char *file, const char *record, const void *arg)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    char owner[256];
    Log *log = (Log *)arg;
    size_t used = strlen(log->text);
    if (record_version(record) == 0)
        return cmdStat_SCM_FileNotFound;
    if (record_checkout(record, owner, sizeof owner) && strcmp(owner, s->user) == 0) {
        snprintf(log->text + used, log->size - used, "%s is checked out: not replaced.\n", file);
        return cmdStat_OK;
    }
    if (record_get(record, file) != 0)
        return cmdStat_SCM_FileNotFound;
    set_writable(file, 0);
    set_work_version(file, record_version(record));
    return cmdStat_OK;
}

int VsipGet(Session *s, void *window, int n, const char **files, const char *options, int *codes, char *logText)
{
    NEEDS_SERVER(s);
    Log log = { logText, (size_t)256 * (n > 0 ? n : 1) };
    int result = cmdStat_OK;
    logText[0] = 0;
    each_file(s, n, files, codes, get_file, &log);
    for (int i = 0; i < n; i++)
        if (codes[i] != cmdStat_OK)
            result = codes[i];
    return result;
}

static int check_out_file(Session *s, const char *file, const char *record, const void *arg)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    char owner[256];
    if (record_version(record) == 0)
        return cmdStat_SCM_FileNotFound;
    if (record_checkout(record, owner, sizeof owner))
        return strcmp(owner, s->user) == 0 ? cmdStat_SCM_CheckinSkipped : cmdStat_SCM_FileCheckedOutToAnother;
    record_set_checkout(record, s->user);
    set_writable(file, 1);
    return cmdStat_OK;
}

int VsipCheckOut(Session *s, void *window, int n, const char **files, const char *comment, const char *options, int *codes)
{
    NEEDS_SERVER(s);
    return each_file(s, n, files, codes, check_out_file, NULL);
}

static int undo_check_out_file(Session *s, const char *file, const char *record, const void *arg)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    char owner[256];
    if (!record_checkout(record, owner, sizeof owner) || strcmp(owner, s->user) != 0)
        return cmdStat_SCM_FileNotCheckedOut;
    if (record_get(record, file) != 0)
        return cmdStat_SCM_FileNotFound;
    record_set_checkout(record, NULL);
    set_writable(file, 0);
    set_work_version(file, record_version(record));
    return cmdStat_OK;
}

int VsipUndoCheckOut(Session *s, void *window, int n, const char **files, const char *options, int *codes)
{
    NEEDS_SERVER(s);
    return each_file(s, n, files, codes, undo_check_out_file, NULL);
}

/* ---- status ---- */

static int file_status(Session *s, const char *file, const char *record, const void *arg)
{
    char owner[256], tip[4300];
    int version = record ? record_version(record) : 0;
    if (version == 0)
        return 0;
    int status = VSIP_STATUS_CONTROLLED;
    if (record_checkout(record, owner, sizeof owner))
        status |= VSIP_STATUS_OUTEXCLUSIVE | (strcmp(owner, s->user) == 0 ? VSIP_STATUS_CHECKEDOUT : VSIP_STATUS_OUTOTHER);
    snprintf(tip, sizeof tip, "%s/%d", record, version);
    if (file_exists(file) && !same_contents(file, tip))
        status |= VSIP_STATUS_MODIFIED;
    return status;
}

int VsipQueryInfo(Session *s, int n, const char **files, int *status)
{
    NEEDS_SERVER(s);
    return each_file(s, n, files, status, file_status, NULL);
}

/* ---- workflow ---- */

#define WORKFLOW_ID 1

/* Each controlled file's workflow and state; without a workflow on the server, the slots stay
   as they came (no state). */
int VsipQueryStateInfo(Session *s, unsigned n, const char **files, unsigned *workflows, unsigned *states, BOOL *canOverride)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200];
    Workflow w;
    if (!server_workflow(&w))
        return cmdStat_OK;
    for (unsigned i = 0; i < n; i++) {
        unix_path(files[i], file, sizeof file);
        if (server_record(file, record, sizeof record) && record_version(record) > 0) {
            workflows[i] = WORKFLOW_ID;
            states[i] = record_state(record, &w);
            canOverride[i] = 0;
        }
    }
    return cmdStat_OK;
}

int VsipGetWorkflowStateCount(Session *s, unsigned workflow, unsigned *count)
{
    NEEDS_SERVER(s);
    Workflow w;
    if (workflow != WORKFLOW_ID || !server_workflow(&w))
        return cmdStat_NoWorkflowDefined;
    *count = (unsigned)w.states;
    return cmdStat_OK;
}

static int transition_count(const Workflow *w, unsigned state)
{
    int count = 0;
    for (int t = 0; t < w->transitions; t++)
        count += w->from[t] == state;
    return count;
}

int VsipGetWorkflowStateInfos(Session *s, unsigned workflow, unsigned count, unsigned *ids, char **names, unsigned *transitions)
{
    NEEDS_SERVER(s);
    Workflow w;
    if (workflow != WORKFLOW_ID || !server_workflow(&w))
        return cmdStat_NoWorkflowDefined;
    for (unsigned i = 0; i < count && i < (unsigned)w.states; i++) {
        ids[i] = w.ids[i];
        snprintf(names[i], 40, "%s", w.names[i]);
        transitions[i] = (unsigned)transition_count(&w, w.ids[i]);
    }
    return cmdStat_OK;
}

int VsipGetWorkflowStateTransitions(Session *s, unsigned workflow, unsigned state, unsigned count, unsigned *targets)
{
    NEEDS_SERVER(s);
    Workflow w;
    unsigned found = 0;
    if (workflow != WORKFLOW_ID || !server_workflow(&w))
        return cmdStat_NoWorkflowDefined;
    for (int t = 0; t < w.transitions && found < count; t++)
        if (w.from[t] == state)
            targets[found++] = w.to[t];
    return cmdStat_OK;
}

int VsipGetStateCount(Session *s)
{
    Workflow w;
    return server_workflow(&w);
}

int VsipGetStates(Session *s, char **names)
{
    Workflow w;
    int count = server_workflow(&w);
    for (int i = 0; i < count; i++)
        snprintf(names[i], 36, "%s", w.names[i]);
    return count;
}

/* Moves each file to the named state (with no name, to the one chosen in the state chooser),
   where its state has a transition to it. */
int VsipChangeState(Session *s, void *window, int n, const char **files, const char *stateName)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200], chosen[64];
    Workflow w;
    int target = -1, result = cmdStat_OK;
    if (!server_workflow(&w))
        return cmdStat_NoWorkflowDefined;
    if (!stateName || !*stateName) {
        /* The state chooser is not rebuilt: the settings' change_state is the choice. */
        stateName = server_setting("change_state", "", chosen, sizeof chosen);
        if (!*stateName)
            return cmdStat_OperationCancelled;
    }
    for (int i = 0; i < w.states; i++)
        if (strcmp(w.names[i], stateName) == 0)
            target = i;
    if (target < 0)
        return cmdStat_InvalidParameter;
    for (int i = 0; i < n; i++) {
        unix_path(files[i], file, sizeof file);
        if (!server_record(file, record, sizeof record) || record_version(record) == 0) {
            result = cmdStat_SCM_FileNotFound;
            continue;
        }
        unsigned from = record_state(record, &w);
        int allowed = 0;
        for (int t = 0; t < w.transitions; t++)
            allowed |= w.from[t] == from && w.to[t] == w.ids[target];
        if (!allowed) {
            result = cmdStat_NotAllowed;
            continue;
        }
        record_set_state(record, w.ids[target]);
        printf("[server] %s is now %s\n", file, w.names[target]);
    }
    fflush(stdout);
    return result;
}

/* ---- remove and rename ---- */

static int remove_file(Session *s, const char *file, const char *record, const void *arg)
{
    if (!record)
        return cmdStat_SCM_NoWorkingDir;
    char owner[256], removed[4300];
    if (record_version(record) == 0)
        return cmdStat_SCM_FileNotFound;
    if (record_checkout(record, owner, sizeof owner) && strcmp(owner, s->user) != 0)
        return cmdStat_SCM_DeleteFailedFileCheckedOut;
    snprintf(removed, sizeof removed, "%s.removed", record);
    return rename(record, removed) == 0 ? cmdStat_OK : cmdStat_GeneralError;
}

int VsipRemove(Session *s, void *window, int n, const char **files, int *codes)
{
    NEEDS_SERVER(s);
    return each_file(s, n, files, codes, remove_file, NULL);
}

int VsipRename(Session *s, void *window, const char *oldName, const char *newName)
{
    NEEDS_SERVER(s);
    char oldFile[4096], newFile[4096], oldRecord[4200], newRecord[4200], owner[256];
    unix_path(oldName, oldFile, sizeof oldFile);
    unix_path(newName, newFile, sizeof newFile);
    if (!server_record(oldFile, oldRecord, sizeof oldRecord) || !server_record(newFile, newRecord, sizeof newRecord))
        return cmdStat_SCM_NoWorkingDir;
    if (record_version(oldRecord) == 0)
        return cmdStat_SCM_FileNotFound;
    if (record_version(newRecord) > 0)
        return cmdStat_SCM_FileAlreadyExists;
    if (record_checkout(oldRecord, owner, sizeof owner))
        return cmdStat_SCM_RenameNotAllowedFileCheckedOut;
    return rename(oldRecord, newRecord) == 0 ? cmdStat_OK : cmdStat_GeneralError;
}

/* ---- what the library's own windows would show, written to standard output ---- */

#define cmdStat_SCM_FileAlreadyLabeled 70
#define cmdStat_MergeConflictWarning 74

static void say(const char *format, ...) __attribute__((format(printf, 1, 2)));
static void say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    fputs("[server] ", stdout);
    vprintf(format, args);
    fputc('\n', stdout);
    va_end(args);
    fflush(stdout);
}

/* A text file's lines. */
typedef struct {
    char **lines;
    int count;
} Lines;

static Lines read_lines(const char *path)
{
    Lines text = { NULL, 0 };
    char line[4096];
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        text.lines = realloc(text.lines, sizeof(char *) * (text.count + 1));
        text.lines[text.count++] = strdup(line);
    }
    if (f)
        fclose(f);
    return text;
}

static void free_lines(Lines *text)
{
    for (int i = 0; i < text->count; i++)
        free(text->lines[i]);
    free(text->lines);
}

static Lines version_lines(const char *record, int version)
{
    char path[4300];
    snprintf(path, sizeof path, "%s/%d", record, version);
    return read_lines(path);
}

/*
 * For each line of b, the line of a it is kept from, or -1 when b inserted it (a longest
 * common subsequence of the two).
 */
static int *match_lines(const Lines *a, const Lines *b)
{
    int n = a->count, m = b->count;
    int *length = calloc((size_t)(n + 1) * (m + 1), sizeof(int));
    int *from = malloc(sizeof(int) * (m > 0 ? m : 1));
    for (int i = n - 1; i >= 0; i--)
        for (int j = m - 1; j >= 0; j--)
            length[i * (m + 1) + j] = strcmp(a->lines[i], b->lines[j]) == 0 ? length[(i + 1) * (m + 1) + j + 1] + 1
                : length[(i + 1) * (m + 1) + j] > length[i * (m + 1) + j + 1] ? length[(i + 1) * (m + 1) + j] : length[i * (m + 1) + j + 1];
    for (int j = 0; j < m; j++)
        from[j] = -1;
    for (int i = 0, j = 0; i < n && j < m; )
        if (strcmp(a->lines[i], b->lines[j]) == 0)
            from[j++] = i++;
        else if (length[(i + 1) * (m + 1) + j] >= length[i * (m + 1) + j + 1])
            i++;
        else
            j++;
    free(length);
    return from;
}

/* The lines of a that b drops and those b adds, in order. */
static void print_diff(const Lines *a, const Lines *b)
{
    int *from = match_lines(a, b);
    int i = 0;
    for (int j = 0; j <= b->count; j++) {
        int next = j < b->count ? from[j] : a->count;
        if (next < 0)
            continue;
        for (; i < next; i++)
            say("- %d: %s", i + 1, a->lines[i]);
        i = next + 1;
    }
    for (int j = 0; j < b->count; j++)
        if (from[j] < 0)
            say("+ %d: %s", j + 1, b->lines[j]);
    free(from);
}

typedef struct {
    int version;
    char user[256], date[64], comment[1024];
} Entry;

/* The record's log, one entry a version, oldest first; returns the count. */
static int read_log(const char *record, Entry **entries)
{
    char path[4300], line[2048];
    int count = 0;
    *entries = NULL;
    snprintf(path, sizeof path, "%s/log", record);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        *entries = realloc(*entries, sizeof(Entry) * (count + 1));
        Entry *e = &(*entries)[count++];
        memset(e, 0, sizeof *e);
        sscanf(line, "%d\t%255[^\t]\t%63[^\t]\t%1023[^\n]", &e->version, e->user, e->date, e->comment);
    }
    if (f)
        fclose(f);
    return count;
}

/* Prints each version of a record, newest first. */
static void print_history(const char *name, const char *record)
{
    Entry *entries;
    int count = read_log(record, &entries);
    say("history of %s:", name);
    for (int i = count - 1; i >= 0; i--)
        say("  version %d  %s  %s  %s", entries[i].version, entries[i].user, entries[i].date, entries[i].comment);
    free(entries);
}

/* Calls visit for each file record under a server folder. */
static void each_record(const char *dir, void (*visit)(const char *record, void *arg), void *arg)
{
    char path[4300];
    DIR *d = opendir(dir);
    struct dirent *entry;
    while (d && (entry = readdir(d))) {
        if (entry->d_name[0] == '.' || strstr(entry->d_name, ".removed"))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, entry->d_name);
        char log[4400];
        snprintf(log, sizeof log, "%s/log", path);
        if (file_exists(log))
            visit(path, arg);
        else if (entry->d_type == DT_DIR)
            each_record(path, visit, arg);
    }
    if (d)
        closedir(d);
}

static void visit_history(const char *record, void *arg)
{
    print_history(record + strlen((const char *)arg) + 1, record);
}

/* The server folder of a working folder's repository. */
static int repository_dir(const char *dir, char *out, size_t size)
{
    char branch[1024], repo[2048];
    if (!server_binding(dir, branch, repo, sizeof repo))
        return 0;
    snprintf(out, size, "%s/repo/%s/%s", server_root(), branch, repo);
    return 1;
}

/* The history window: a file's versions, or those of every file under a folder's repository. */
int VsipHistory(Session *s, void *window, const char *path, BOOL isFile, BOOL allowChangeActions)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200], dir[4096], repository[4300];
    unix_path(path, file, sizeof file);
    if (server_record(file, record, sizeof record) && record_version(record) > 0) {
        print_history(file, record);
        return cmdStat_OK;
    }
    parent_dir(file, dir, sizeof dir);
    if (!repository_dir(dir, repository, sizeof repository))
        return cmdStat_SCM_NoWorkingDir;
    each_record(repository, visit_history, repository);
    return cmdStat_OK;
}

/* A working file's server record and its newest version, for the windows that show versions. */
static int versioned_record(const char *path, char *file, char *record, int *newest)
{
    unix_path(path, file, 4096);
    if (!server_record(file, record, 4200))
        return cmdStat_SCM_NoWorkingDir;
    *newest = record_version(record);
    return *newest == 0 ? cmdStat_SCM_FileNotFound : cmdStat_OK;
}

/* The differences window: the lines of the newest version the working file changes. */
int VsipDiff(Session *s, void *window, const char *path, BOOL isFile)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200];
    int version, code = versioned_record(path, file, record, &version);
    if (code != cmdStat_OK)
        return code;
    Lines server = version_lines(record, version), working = read_lines(file);
    say("differences between version %d and %s:", version, file);
    print_diff(&server, &working);
    free_lines(&server);
    free_lines(&working);
    return cmdStat_OK;
}

/* The annotation window: each line of the newest version with the version that last changed it. */
int VsipAnnotate(Session *s, void *window, const char *path)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200];
    int newest, code = versioned_record(path, file, record, &newest);
    if (code != cmdStat_OK)
        return code;
    Lines previous = version_lines(record, 1);
    int *origin = malloc(sizeof(int) * (previous.count + 1));
    for (int i = 0; i < previous.count; i++)
        origin[i] = 1;
    for (int v = 2; v <= newest; v++) {
        Lines current = version_lines(record, v);
        int *from = match_lines(&previous, &current), *next = malloc(sizeof(int) * (current.count + 1));
        for (int j = 0; j < current.count; j++)
            next[j] = from[j] < 0 ? v : origin[from[j]];
        free(from);
        free(origin);
        free_lines(&previous);
        origin = next;
        previous = current;
    }
    say("annotation of %s:", file);
    for (int i = 0; i < previous.count; i++)
        say("  %d: %s", origin[i], previous.lines[i]);
    free(origin);
    free_lines(&previous);
    return cmdStat_OK;
}

/* A change of one side to the original: lines [from, to) replaced by its lines [first, last). */
typedef struct {
    int from, to, first, last;
} Hunk;

/* The changes that turn a into b, in order; returns their count. */
static int hunks(const Lines *a, const Lines *b, Hunk **out)
{
    int *from = match_lines(a, b), count = 0, i = 0, j = 0;
    *out = malloc(sizeof(Hunk) * (b->count + 1));
    for (int k = 0; k <= b->count; k++) {
        if (k < b->count && from[k] < 0)
            continue;
        int ai = k < b->count ? from[k] : a->count;
        if (ai > i || k > j)
            (*out)[count++] = (Hunk){ i, ai, j, k };
        i = ai + 1;
        j = k + 1;
    }
    free(from);
    return count;
}

/*
 * Merges the newest version into the working file: the lines the server changed since the
 * working file's base version come in where the working file did not change them; where both
 * changed the same lines, the working file's stay, the conflict is printed and the answer is a
 * conflict warning.
 */
int VsipMerge(Session *s, void *window, const char *path)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200];
    int newest, code = versioned_record(path, file, record, &newest);
    if (code != cmdStat_OK)
        return code;
    int base = work_version(file);
    if (base == 0 || base == newest) {
        say("%s: nothing to merge (based on version %d)", file, newest);
        return cmdStat_OK;
    }
    Lines original = version_lines(record, base), theirs = version_lines(record, newest), ours = read_lines(file);
    Hunk *t, *o;
    int nt = hunks(&original, &theirs, &t), no = hunks(&original, &ours, &o), ti = 0, oi = 0, pos = 0, conflicts = 0;
    say("merging version %d into %s (based on version %d):", newest, file, base);
    chmod(file, 0644);
    FILE *out = fopen(file, "w");
    while (ti < nt || oi < no) {
        int conflict = ti < nt && oi < no && t[ti].from <= o[oi].to && o[oi].from <= t[ti].to;
        int takeOurs = conflict || (oi < no && (ti >= nt || o[oi].from <= t[ti].from));
        Hunk h = takeOurs ? o[oi] : t[ti];
        for (; pos < h.from; pos++)
            fprintf(out, "%s\n", original.lines[pos]);
        if (conflict) {
            say("conflict at line %d: the working file's lines are kept", h.from + 1);
            conflicts++;
            ti++;
        }
        for (int k = h.first; k < h.last; k++) {
            fprintf(out, "%s\n", takeOurs ? ours.lines[k] : theirs.lines[k]);
            if (!takeOurs)
                say("+ %s", theirs.lines[k]);
        }
        if (!takeOurs)
            for (int k = h.from; k < h.to; k++)
                say("- %s", original.lines[k]);
        pos = h.to > pos ? h.to : pos;
        if (takeOurs)
            oi++;
        else
            ti++;
    }
    for (; pos < original.count; pos++)
        fprintf(out, "%s\n", original.lines[pos]);
    fclose(out);
    set_work_version(file, newest);
    say("%d conflict(s)", conflicts);
    free(t);
    free(o);
    free_lines(&original);
    free_lines(&theirs);
    free_lines(&ours);
    return conflicts ? cmdStat_MergeConflictWarning : cmdStat_OK;
}

/* Labels the newest version of each file with the settings' label; without one, the label
   window was cancelled. */
int VsipLabel(Session *s, void *window, int n, const char **files)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200], path[4300], label[256], line[512];
    int result = cmdStat_OK;
    if (!*server_setting("label", "", label, sizeof label))
        return cmdStat_OperationCancelled;
    for (int i = 0; i < n; i++) {
        unix_path(files[i], file, sizeof file);
        if (!server_record(file, record, sizeof record) || record_version(record) == 0) {
            result = cmdStat_SCM_FileNotFound;
            continue;
        }
        snprintf(path, sizeof path, "%s/labels", record);
        FILE *f = fopen(path, "a+");
        rewind(f);
        int labelled = 0;
        size_t len = strlen(label);
        while (fgets(line, sizeof line, f))
            labelled |= strncmp(line, label, len) == 0 && line[len] == '\t';
        if (labelled) {
            result = cmdStat_SCM_FileAlreadyLabeled;
        } else {
            fprintf(f, "%s\t%d\n", label, record_version(record));
            say("labelled version %d of %s \"%s\"", record_version(record), file, label);
        }
        fclose(f);
    }
    return result;
}

/* The properties window: the file's server record. */
int VsipProperties(Session *s, void *window, const char *path, BOOL isFile)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096], record[4200], branch[1024], repo[2048], owner[256];
    Workflow w;
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    if (!server_binding(dir, branch, repo, sizeof repo) || !server_record(file, record, sizeof record))
        return cmdStat_SCM_NoWorkingDir;
    int version = record_version(record);
    if (version == 0)
        return cmdStat_SCM_FileNotFound;
    say("properties of %s:", file);
    say("  repository: %s", repo);
    say("  branch: %s", branch);
    say("  version: %d", version);
    if (server_workflow(&w)) {
        unsigned state = record_state(record, &w);
        for (int i = 0; i < w.states; i++)
            if (w.ids[i] == state)
                say("  state: %s", w.names[i]);
    }
    if (record_checkout(record, owner, sizeof owner))
        say("  checked out by: %s", owner);
    else
        say("  checked out by: nobody");
    return cmdStat_OK;
}

static void visit_pending(const char *record, void *arg)
{
    char owner[256];
    if (record_checkout(record, owner, sizeof owner) && strcmp(owner, ((Session *)arg)->user) == 0)
        say("  %s", record + strlen(server_root()) + strlen("/repo/"));
}

/* The changelist window: the user's pending changes, the files checked out to the user. */
int VsipChangelist(Session *s, void *window)
{
    NEEDS_SERVER(s);
    char repo[4200];
    snprintf(repo, sizeof repo, "%s/repo", server_root());
    say("pending changes of %s:", s->user);
    each_record(repo, visit_pending, s);
    return cmdStat_OK;
}

int VsipChangelist2(Session *s, void *window, char *changesWereMade)
{
    NEEDS_SERVER(s);
    *changesWereMade = 0;
    return VsipChangelist(s, window);
}

/* No issue tracker here: the settings' issue is the one the files are attached to. */
int VsipAttachToTTPro(Session *s, void *window, int n, const char **files)
{
    NEEDS_SESSION(s);
    char issue[256], file[4096];
    if (!*server_setting("issue", "", issue, sizeof issue))
        return cmdStat_OperationCancelled;
    for (int i = 0; i < n; i++) {
        unix_path(files[i], file, sizeof file);
        say("attached %s to issue %s", file, issue);
    }
    return cmdStat_OK;
}

int VsipShowInSurround(Session *s, const char *path)
{
    NEEDS_SERVER(s);
    char file[4096], record[4200];
    unix_path(path, file, sizeof file);
    if (!server_record(file, record, sizeof record))
        return cmdStat_SCM_NoWorkingDir;
    say("the client would show %s", record + strlen(server_root()) + strlen("/repo/"));
    return cmdStat_OK;
}

int VsipRunScc(void)
{
    say("the client would start, on the server %s", server_root() ? server_root() : "(none)");
    return cmdStat_OK;
}

/* The advanced options window: the options the settings give for the command type. */
int VsipShowAdvancedDlg(Session *s, void *window, int commandType, const char *path, char *options)
{
    NEEDS_SESSION(s);
    char key[64];
    snprintf(key, sizeof key, "advanced_%d", commandType);
    server_setting(key, options, options, 256);
    say("advanced options for command %d: %s", commandType, options);
    return cmdStat_OK;
}

/* ---- opening from source control ---- */

typedef struct {
    const char *repository;
    const char *folder;
} Fetch;

/* Gets a record's newest version into the same place under the fetched folder. */
static void visit_fetch(const char *record, void *arg)
{
    const Fetch *fetch = arg;
    char file[4600], dir[4600];
    snprintf(file, sizeof file, "%s%s", fetch->folder, record + strlen(fetch->repository));
    parent_dir(file, dir, sizeof dir);
    make_dirs(dir);
    record_get(record, file);
    set_writable(file, 0);
    set_work_version(file, record_version(record));
}

/* Binds a local folder to a repository and gets every file of it there. */
static int fetch(const char *branch, const char *repo, const char *folder)
{
    char repository[4300];
    snprintf(repository, sizeof repository, "%s/repo/%s/%s", server_root(), branch, repo);
    if (!file_exists(repository))
        return cmdStat_SCM_FileNotFound;
    make_dirs(folder);
    server_bind(folder, branch, repo);
    Fetch f = { repository, folder };
    each_record(repository, visit_fetch, &f);
    say("got %s on branch %s into %s", repo, branch, folder);
    return cmdStat_OK;
}

/* The repository browser is not rebuilt: the settings name the repository and the folder. */
int VsipOpenFromSCC(Session *s, void *window, char *name, char *branch)
{
    NEEDS_SERVER(s);
    char repo[1024], folder[4096], local[4096], mainline[256];
    if (!*server_setting("open_repository", "", repo, sizeof repo) || !*server_setting("open_folder", "", local, sizeof local))
        return cmdStat_OperationCancelled;
    unix_path(local, folder, sizeof folder);
    server_setting("mainline", "Mainline", mainline, sizeof mainline);
    server_setting("open_branch", mainline, branch, 256);
    int result = fetch(branch, repo, folder);
    snprintf(name, 256, "%s", folder);
    return result;
}

int VsipCreateDirectoryForProject(Session *s, const char *branch, const char *repo, const char *path)
{
    NEEDS_SERVER(s);
    char folder[4096];
    unix_path(path, folder, sizeof folder);
    return fetch(branch, repo, folder);
}

/* The branch and repository browser: the settings' choice, else the folder's binding. */
int VsipSelectBranchRepository(Session *s, void *window, const char *path, char *branch, char *repo, BOOL showNew)
{
    NEEDS_SERVER(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    if (!server_binding(dir, branch, repo, 256))
        branch[0] = repo[0] = 0;
    server_setting("browse_branch", branch, branch, 256);
    server_setting("browse_repository", repo, repo, 256);
    return *repo ? cmdStat_OK : cmdStat_OperationCancelled;
}
