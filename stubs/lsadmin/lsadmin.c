/*
 * Licence server stand-in: replaces the licence server's admin library (lsadmin.dll) for
 * part 002 (LSAdminAPI) on this machine. No licence server can be had here, so this one
 * always refuses: LSAdminConnect answers "logon not allowed", and every other call that
 * would reach the server answers "not connected". Only the handle and the Free calls work.
 * Nothing (setting, date or key) makes it accept.
 */
#include <stdlib.h>

#define APIERROR_LOGONNOTALLOWED 4
#define APIERROR_NOTCONNECTED 9

typedef struct { int connected; } LSAdmin;

int CreateLSAdmin(void **h) { *h = calloc(1, sizeof(LSAdmin)); return *h ? 0 : 2; }
int DestroyLSAdmin(void *h) { free(h); return 0; }

int LSAdminConnect(void *h, const char *server, int port, const char *user, const char *pw) { return APIERROR_LOGONNOTALLOWED; }

#define REFUSE(name, ...) int name(void *h, __VA_ARGS__) { return APIERROR_NOTCONNECTED; }
int LSAdminDisconnect(void *h) { return APIERROR_NOTCONNECTED; }
REFUSE(LSAdminImportLDAPUser, const char *name, const char *user, const char *ldap, int level, const int *lic, int n)
REFUSE(LSAdminAddUser, const char *a, const char *b, const char *c, const char *d, const char *e, const char *f,
       const char *g, const char *i, const char *j, const char *k, const char *l, int level, const int *lic, int n)
REFUSE(LSAdminAddCloudUser, const char *a, const char *b, const char *c, const char *d, const char *e, const char *f,
       const char *g, const char *i, const char *j, const char *k, const char *l, int level, const int *lic, int n,
       const char *cloudid)
REFUSE(LSAdminAddUserEx, void *user)
REFUSE(LSAdminGetUsers, const char **names, int n, void ***out, int *count)
REFUSE(LSAdminEditUser, const char *name, void *user)
REFUSE(LSAdminAssociateToLDAPUser, const char *user, const char *ldapUser, const char *ldap)
REFUSE(LSAdminAddPool, void *pool)
REFUSE(LSAdminGetPools, void ***out, int *count)
REFUSE(LSAdminEditPools, void **pools, int n)
REFUSE(LSAdminDeletePool, unsigned id)
REFUSE(LSAdminAddSerialNumber, const char *sn)
REFUSE(LSAdminGetSerialNumbers, void ***out, int *count)
REFUSE(LSAdminDeleteSerialNumber, unsigned id)
REFUSE(LSAdminGetLoggedInUsers, void ***out, int *count)
REFUSE(LSAdminGetUsedFloatingLicenses, void ***out, int *count)
REFUSE(LSAdminGetAvailableFloatingLicenses, void ***out, int *count)
REFUSE(LSAdminGetLicenseServerVersion, int *version)

/* The lists this library hands out are arrays of separately allocated blocks. */
static void free_list(void **list, int n) { for (int i = 0; list && i < n; i++) free(list[i]); free(list); }
void LSAdminFreeGlobalUsers(void **list, int n) { free_list(list, n); }
void LSAdminFreePools(void **list, int n) { free_list(list, n); }
void LSAdminFreeSerialNumbers(void **list, int n) { free_list(list, n); }
void LSAdminFreeLoggedInUsers(void **list, int n) { free_list(list, n); }
void LSAdminFreeLicenseCounts(void **list, int n) { free_list(list, n); }
