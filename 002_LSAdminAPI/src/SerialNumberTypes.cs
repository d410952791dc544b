/*
 * Serial number kinds: kFloating 1 and kNamed 2.
 */
namespace LSAdminAPI
{
    public enum SerialNumberTypes : int
    {
        kFloating = 1,
        kNamed
    }
}
