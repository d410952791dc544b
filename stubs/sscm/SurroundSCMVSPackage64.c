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

/* Every call but VsipInitialize needs the session it made. */
#define NEEDS_SESSION(s) if (!(s)) return cmdStat_NotInitialized

typedef struct {
    char user[256];
    int connected;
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
    free(s);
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
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    if (!server_binding(dir, branch, repo, 256))
        branch[0] = repo[0] = 0;
    return cmdStat_OK;
}

int VsipUnbind(Session *s, const char *path)
{
    NEEDS_SESSION(s);
    char file[4096], dir[4096];
    unix_path(path, file, sizeof file);
    parent_dir(file, dir, sizeof dir);
    server_bind(dir, NULL, NULL);
    return cmdStat_OK;
}

int VsipSetWorkingDirectory(Session *s, void *window, const char *path, const char *branch, const char *repo)
{
    NEEDS_SESSION(s);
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
    if (record_add_version(record, file, s->user, s->comment) < 0)
        return cmdStat_SCM_FileNotFound;
    if (!*(const int *)keep) {
        record_set_checkout(record, NULL);
        set_writable(file, 0);
    }
    return cmdStat_OK;
}

int VsipBatchCommit(Session *s, void *window, const char *root, int nAdd, const char **add, int *addCodes,
                    int nCheckIn, const char **checkIn, int *checkInCodes, BOOL keepCheckedOut)
{
    NEEDS_SESSION(s);
    int keep = keepCheckedOut != 0;
    each_file(s, nAdd, add, addCodes, add_file, &keep);
    return each_file(s, nCheckIn, checkIn, checkInCodes, check_in_file, &keep);
}

int VsipCheckIn(Session *s, void *window, int n, const char **files, BOOL keepCheckedOut, const char *comment,
                const char *options, int *codes)
{
    NEEDS_SESSION(s);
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
    return cmdStat_OK;
}

int VsipGet(Session *s, void *window, int n, const char **files, const char *options, int *codes, char *logText)
{
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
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
    return cmdStat_OK;
}

int VsipUndoCheckOut(Session *s, void *window, int n, const char **files, const char *options, int *codes)
{
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
    return each_file(s, n, files, status, file_status, NULL);
}

/* ---- workflow ---- */

#define WORKFLOW_ID 1

/* Each controlled file's workflow and state; without a workflow on the server, the slots stay
   as they came (no state). */
int VsipQueryStateInfo(Session *s, unsigned n, const char **files, unsigned *workflows, unsigned *states, BOOL *canOverride)
{
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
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
    NEEDS_SESSION(s);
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

/* Moves each file to the named state, where its state has a transition to it. */
int VsipChangeState(Session *s, void *window, int n, const char **files, const char *stateName)
{
    NEEDS_SESSION(s);
    char file[4096], record[4200];
    Workflow w;
    int target = -1, result = cmdStat_OK;
    if (!server_workflow(&w))
        return cmdStat_NoWorkflowDefined;
    for (int i = 0; i < w.states; i++)
        if (strcmp(w.names[i], stateName ? stateName : "") == 0)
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
    NEEDS_SESSION(s);
    return each_file(s, n, files, codes, remove_file, NULL);
}

int VsipRename(Session *s, void *window, const char *oldName, const char *newName)
{
    NEEDS_SESSION(s);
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
