/*
 * SCM server stand-in, the server's side: the SCM server cannot be had on this machine, so the
 * server is a folder on it, named by the environment variable SSCM_SERVER_ROOT. Both native
 * stand-ins (the client library behind part 001 and the package library behind the plug-in)
 * include this file, so the layout is kept here alone.
 *
 * Layout of the server folder (all plain text):
 *   users      one user a line: "<name> <password>"
 *   sessions   one issued login a line: "<cookie> <name>"
 *   settings   "<key>=<value>" lines: user (the user working here; else the machine's user),
 *              mainline (the mainline branch; else "Mainline"), lazy_locking, issue_plugin,
 *              testtrack (0 or 1), ignore_files, ignore_folders (";"-separated patterns);
 *              and the choices made in the library's windows, which are not rebuilt: issue
 *              (the issue files are attached to), label, change_state, advanced_<command type>
 *              (the advanced options), open_repository, open_branch and open_folder (what
 *              to open from source control, and where), browse_branch and browse_repository
 *   bindings   one bound working folder a line: "<folder>\t<branch>\t<repository>"; a folder
 *              below a bound one is bound to the repository below
 *   repo/<branch>/<repository>/<file name>/   one file on the server:
 *              1, 2, ...  the contents of each version
 *              log        one line a version: "<version>\t<user>\t<date>\t<comment>"
 *              checkout   the user who has it checked out, if anyone
 *              state      the id of its workflow state (else the workflow's first state)
 *              labels     one label a line: "<label>\t<version>"
 *   workflow   the server's one workflow (id 1), if it has one: "state <id> <name>" lines, the
 *              first the state new files start in, and "transition <from id> <to id>" lines
 *
 * A working folder holds a .MySCMServerInfo file: "<file name>\t<version>" lines, the version
 * each working file was last got, added or checked in as (the base a merge starts from).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <pwd.h>

/* Each stand-in uses only part of the server. */
#pragma GCC diagnostic ignored "-Wunused-function"

/* The server folder, or NULL when the setting is missing or names no folder. */
static const char *server_root(void)
{
    struct stat st;
    const char *root = getenv("SSCM_SERVER_ROOT");
    return root && *root && stat(root, &st) == 0 && S_ISDIR(st.st_mode) ? root : NULL;
}

static void server_path(char *buf, size_t size, const char *name)
{
    snprintf(buf, size, "%s/%s", server_root(), name);
}

/* 1 when the users file has this user with this password, 0 when not, -1 without a user. */
static int server_check_user(const char *user, const char *password)
{
    char path[4096], line[1024], name[512], pw[512];
    int found = -1;
    server_path(path, sizeof path, "users");
    FILE *f = fopen(path, "r");
    if (!f)
        return -1;
    while (found < 0 && fgets(line, sizeof line, f)) {
        pw[0] = 0;
        if (sscanf(line, "%511s %511s", name, pw) >= 1 && strcmp(name, user) == 0)
            found = strcmp(pw, password ? password : "") == 0;
    }
    fclose(f);
    return found;
}

/* Records a login in the sessions file and returns its cookie (1, 2, ... in order). */
static int server_open_session(const char *user)
{
    char path[4096], line[1024];
    int cookie = 1;
    server_path(path, sizeof path, "sessions");
    FILE *f = fopen(path, "a+");
    if (!f)
        return 0;
    rewind(f);
    while (fgets(line, sizeof line, f))
        cookie++;
    fprintf(f, "%d %s\n", cookie, user);
    fclose(f);
    return cookie;
}

/* A setting from the settings file, or the given default. */
static const char *server_setting(const char *key, const char *fallback, char *buf, size_t size)
{
    char path[4096], line[2048];
    size_t len = strlen(key);
    if (buf != fallback)
        snprintf(buf, size, "%s", fallback);
    server_path(path, sizeof path, "settings");
    FILE *f = fopen(path, "r");
    if (!f)
        return buf;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, key, len) == 0 && line[len] == '=')
            snprintf(buf, size, "%s", line + len + 1);
    }
    fclose(f);
    return buf;
}

/* The user working here: the settings' user, else the machine's. */
static const char *server_user(char *buf, size_t size)
{
    struct passwd *pw = getpwuid(getuid());
    const char *machine = getenv("USER") ? getenv("USER") : pw ? pw->pw_name : "user";
    return server_setting("user", machine, buf, size);
}

/* A path as this machine writes it: the package sends Windows paths (backslashes). */
static void unix_path(const char *in, char *out, size_t size)
{
    snprintf(out, size, "%s", in ? in : "");
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
    size_t len = strlen(out);
    while (len > 1 && out[len - 1] == '/')
        out[--len] = 0;
}

static void parent_dir(const char *path, char *out, size_t size)
{
    snprintf(out, size, "%s", path);
    char *slash = strrchr(out, '/');
    if (slash && slash != out)
        *slash = 0;
}

static int make_dirs(const char *path)
{
    char buf[4096];
    snprintf(buf, sizeof buf, "%s", path);
    for (char *p = buf + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(buf, 0777);
            *p = '/';
        }
    return mkdir(buf, 0777) == 0 || errno == EEXIST ? 0 : -1;
}

/*
 * The branch and repository of a working folder: those of the nearest bound folder at or above
 * it, with the rest of the path below the repository. Returns 0 when none is bound.
 */
static int server_binding(const char *dir, char *branch, char *repo, size_t size)
{
    char path[4096], line[4096], bound[4096], b[1024], r[2048];
    size_t best = 0;
    server_path(path, sizeof path, "bindings");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%4095[^\t]\t%1023[^\t]\t%2047[^\t]", bound, b, r) != 3)
            continue;
        size_t len = strlen(bound);
        if (len > best && strncmp(dir, bound, len) == 0 && (dir[len] == 0 || dir[len] == '/')) {
            best = len;
            snprintf(branch, size, "%s", b);
            snprintf(repo, size, "%s%s", r, dir + len);
        }
    }
    fclose(f);
    return best > 0;
}

/* Binds a working folder (replacing its binding); an empty branch removes it. */
static void server_bind(const char *dir, const char *branch, const char *repo)
{
    char path[4096], temp[4200], line[4096];
    size_t len = strlen(dir);
    server_path(path, sizeof path, "bindings");
    snprintf(temp, sizeof temp, "%s.new", path);
    FILE *out = fopen(temp, "w");
    FILE *in = fopen(path, "r");
    while (in && fgets(line, sizeof line, in))
        if (!(strncmp(line, dir, len) == 0 && line[len] == '\t'))
            fputs(line, out);
    if (in)
        fclose(in);
    if (branch && *branch)
        fprintf(out, "%s\t%s\t%s\n", dir, branch, repo);
    fclose(out);
    rename(temp, path);
}

/* The server record of a working file, or 0 when its folder is not bound. */
static int server_record(const char *file, char *record, size_t size)
{
    char dir[4096], branch[1024], repo[2048];
    parent_dir(file, dir, sizeof dir);
    if (!server_binding(dir, branch, repo, sizeof repo))
        return 0;
    const char *name = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    snprintf(record, size, "%s/repo/%s/%s/%s", server_root(), branch, repo, name);
    return 1;
}

static int file_exists(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0;
}

/* The newest version of a record (0 when it has none). */
static int record_version(const char *record)
{
    char path[4200], line[4096];
    int version = 0;
    snprintf(path, sizeof path, "%s/log", record);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f))
        version = atoi(line);
    if (f)
        fclose(f);
    return version;
}

/* Who has the record checked out: 0 when nobody, else the user's name in buf. */
static int record_checkout(const char *record, char *buf, size_t size)
{
    char path[4200];
    snprintf(path, sizeof path, "%s/checkout", record);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    buf[0] = 0;
    if (fgets(buf, (int)size, f))
        buf[strcspn(buf, "\r\n")] = 0;
    fclose(f);
    return 1;
}

static void record_set_checkout(const char *record, const char *user)
{
    char path[4200];
    snprintf(path, sizeof path, "%s/checkout", record);
    if (!user) {
        unlink(path);
        return;
    }
    FILE *f = fopen(path, "w");
    fprintf(f, "%s\n", user);
    fclose(f);
}

static int copy_file(const char *from, const char *to)
{
    char buf[65536];
    size_t n;
    FILE *in = fopen(from, "rb");
    if (!in)
        return -1;
    chmod(to, 0644);
    FILE *out = fopen(to, "wb");
    if (!out) {
        fclose(in);
        return -1;
    }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

/* 1 when two files have the same contents. */
static int same_contents(const char *a, const char *b)
{
    FILE *fa = fopen(a, "rb"), *fb = fopen(b, "rb");
    int same = fa && fb;
    while (same) {
        int ca = fgetc(fa), cb = fgetc(fb);
        same = ca == cb;
        if (ca == EOF || cb == EOF)
            break;
    }
    if (fa)
        fclose(fa);
    if (fb)
        fclose(fb);
    return same;
}

/* Stores the working file as the record's next version. */
static int record_add_version(const char *record, const char *file, const char *user, const char *comment)
{
    char path[4200], date[64];
    int version = record_version(record) + 1;
    time_t now = time(NULL);
    make_dirs(record);
    snprintf(path, sizeof path, "%s/%d", record, version);
    if (copy_file(file, path) != 0)
        return -1;
    strftime(date, sizeof date, "%Y-%m-%d %H:%M:%S", localtime(&now));
    snprintf(path, sizeof path, "%s/log", record);
    FILE *f = fopen(path, "a");
    fprintf(f, "%d\t%s\t%s\t", version, user, date);
    for (const char *c = comment ? comment : ""; *c; c++)
        fputc(*c == '\n' || *c == '\t' ? ' ' : *c, f);
    fputc('\n', f);
    fclose(f);
    return version;
}

/* Writes the record's newest version into the working file. */
static int record_get(const char *record, const char *file)
{
    char path[4200];
    snprintf(path, sizeof path, "%s/%d", record, record_version(record));
    return copy_file(path, file);
}

static void set_writable(const char *file, int writable)
{
    chmod(file, writable ? 0644 : 0444);
}

/* Reads the workflow: its states' ids and names, and its transitions. Returns the state count. */
typedef struct {
    unsigned ids[64];
    char names[64][40];
    unsigned from[256], to[256];
    int states, transitions;
} Workflow;

static int server_workflow(Workflow *w)
{
    char path[4096], line[256];
    memset(w, 0, sizeof *w);
    server_path(path, sizeof path, "workflow");
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (w->states < 64 && sscanf(line, "state %u %39[^\n]", &w->ids[w->states], w->names[w->states]) == 2)
            w->states++;
        else if (w->transitions < 256 && sscanf(line, "transition %u %u", &w->from[w->transitions], &w->to[w->transitions]) == 2)
            w->transitions++;
    }
    if (f)
        fclose(f);
    return w->states;
}

/* A record's workflow state id: the one set, else the first state's. */
static unsigned record_state(const char *record, const Workflow *w)
{
    char path[4200];
    unsigned state = w->ids[0];
    snprintf(path, sizeof path, "%s/state", record);
    FILE *f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%u", &state) != 1)
            state = w->ids[0];
        fclose(f);
    }
    return state;
}

static void record_set_state(const char *record, unsigned state)
{
    char path[4200];
    snprintf(path, sizeof path, "%s/state", record);
    FILE *f = fopen(path, "w");
    fprintf(f, "%u\n", state);
    fclose(f);
}

/* The version a working file is based on (0 when unknown). */
static int work_version(const char *file)
{
    char dir[4096], info[4200], line[4096], name[1024];
    int version = 0, v;
    const char *base = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    parent_dir(file, dir, sizeof dir);
    snprintf(info, sizeof info, "%s/.MySCMServerInfo", dir);
    FILE *f = fopen(info, "r");
    while (f && fgets(line, sizeof line, f))
        if (sscanf(line, "%1023[^\t]\t%d", name, &v) == 2 && strcmp(name, base) == 0)
            version = v;
    if (f)
        fclose(f);
    return version;
}

static void set_work_version(const char *file, int version)
{
    char dir[4096], info[4200], temp[4300], line[4096];
    const char *base = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    size_t len = strlen(base);
    parent_dir(file, dir, sizeof dir);
    snprintf(info, sizeof info, "%s/.MySCMServerInfo", dir);
    snprintf(temp, sizeof temp, "%s.new", info);
    FILE *in = fopen(info, "r"), *out = fopen(temp, "w");
    if (!out)
        return;
    while (in && fgets(line, sizeof line, in))
        if (!(strncmp(line, base, len) == 0 && line[len] == '\t'))
            fputs(line, out);
    if (in)
        fclose(in);
    fprintf(out, "%s\t%d\n", base, version);
    fclose(out);
    rename(temp, info);
}
