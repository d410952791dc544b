/*
 * Integer license kinds from 1 to 12. Each floating kind is odd and its named partner is even, for
 * example kTTPFloating 1 and kTTPNamed 2.
 */
namespace LSAdminAPI
{
    public enum LicenseTypes : int
    {
        kTTPFloating = 1,
        kTTPNamed,
        kSCMFloating,
        kSCMNamed, 
        kTCMFloating,
        kTCMNamed,
        kRMFloating,
        kRMNamed,
        kRMReviewerFloating,
        kRMReviewerNamed,
        kAlreliaSuiteFloating,
        kAlreliaSuiteNamed
    }
}
