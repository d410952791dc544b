// Stand-in for Visual Studio's internal interop assembly, which ships with Visual Studio only:
// the type names the Visual Studio SDK loads when it runs in the Visual Studio host stand-in
// (stubs/VSHost). The host offers none of these services, so the SDK finds none of them.
namespace Microsoft.Internal.VisualStudio.Shell.Interop
{
    public interface IVsFeatureFlags { }
    public interface SVsFeatureFlags { }
    public interface SVsUnifiedSettingsManager { }
    public interface SVsUnifiedSettingsMetadata { }
    public interface IVsSolutionBatch { }
    public interface IVsSolutionReloadBatch2 { }
    public interface IVsSolutionReloadBatchHandler2 { }
    public interface IVsProjectDefinitionInSolution { }
    public interface IVsProfileLazyImportControl
    {
        void CompletePendingLazyImportsForLoadedPackages();
    }
}

namespace Microsoft.Internal.VisualStudio.Shell.Interop
{
    public struct ContextStateInfo
    {
        public Microsoft.VisualStudio.Shell.Interop.UIContextState State;
    }

    public delegate void UnderLockCallback(ContextStateInfo[] uiContextInfo);

    public interface IVsUIContextManagerPrivate
    {
        void InvokeCallbackUnderLock(System.Guid[] contexts, UnderLockCallback callback);
    }
}
