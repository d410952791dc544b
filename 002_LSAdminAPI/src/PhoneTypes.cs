/*
 * Phone number kinds numbered 1 through 5, from kWorkPhone to kMobilePhone.
 */
namespace LSAdminAPI
{
    public enum PhoneTypes : int
    {
        kWorkPhone = 1,
        kFaxPhone,
        kHomePhone,
        kPagerPhone,
        kMobilePhone
    }
}
