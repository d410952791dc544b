/// <summary>
/// The native client library's structs and enums, as Module1's declarations name them. Only the
/// fields that a job reads or writes are declared; the others are opaque here.
/// </summary>
namespace UnmanagedInterface
{
    /// <summary>
    /// A session with the server: the server fills in the cookie when it accepts the login.
    /// </summary>
    internal struct SSCMContext
    {
        internal int cookie;
    }

    internal struct SSCMConnectOptions { }
    internal struct CheckoutOptions { }
    internal struct UndoCheckoutOptions { }
    internal struct CheckinOptions { }
    internal struct AddOptions { }
    internal struct SSCMFile { }
    internal struct SSCMRepo { }
    internal struct SSCMBranch { }
    internal struct SSCMLabel { }
    internal struct SSCMState { }
    internal struct SSCMCustomField { }
    internal struct Changelist { }
    internal struct ShareInfo { }
    internal struct CheckoutInfo { }
    internal struct FileHistoryItem { }

    internal enum SSCMTimestampType { }
    internal enum SSCMBranchType { }
    internal enum SSCMEmailType { }
    internal enum SSCMLicenseType { }
    internal enum SSCMFileAction { }
}
