/*
 * User kinds: kUser 1 and kCustomer 2.
 */
namespace LSAdminAPI
{
    public enum UserTypes : int
    {
        kUser = 1,
        kCustomer
    }
}
