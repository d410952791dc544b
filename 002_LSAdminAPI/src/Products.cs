/*
 * Product codes numbered 1 through 8, from kTTP to kSOAP.
 */
namespace LSAdminAPI
{
    public enum Products : int
    {
        kTTP = 1,
        kSCM,
        kTCM,
        kRM,
        kALMRP,
        kRMReviewer,
        kAlreliaSuite,
        kSOAP
    }
}
