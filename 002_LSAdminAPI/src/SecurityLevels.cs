/*
 * Four access levels with explicit values, from kNoAccess 1 to kFullControl 4.
 */
namespace LSAdminAPI
{
    public enum SecurityLevels : int
    {
        kNoAccess = 1,
        kRetrieveUsers = 2, 
        kManageUsers = 3,
        kFullControl = 4
    }
}
