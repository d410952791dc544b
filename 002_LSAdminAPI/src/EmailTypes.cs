/*
 * Integer codes for email kinds, counted from 1: kInternetEmail 1, kMAPIEmail 2, kOtherEmail 3.
 */
namespace LSAdminAPI
{
    public enum EmailTypes : int
    {
        kInternetEmail = 1,
        kMAPIEmail,
        kOtherEmail
    }
}
