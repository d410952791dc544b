/*
 * SCM server stand-in, the server's side: the SCM server cannot be had on this machine, so the
 * server is a folder on it, named by the environment variable SSCM_SERVER_ROOT. Both native
 * stand-ins (the client library behind part 001 and the package library behind the plug-in)
 * include this file, so the layout is kept here alone.
 *
 * Layout of the server folder:
 *   users      one user a line: "<name> <password>"
 *   sessions   one issued login a line: "<cookie> <name>"
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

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
