/*
 * Declares the managed entry points into the native package DLL through platform invoke, plus a
 * list-view row type that links a displayed file to its tree node and project. Every import except
 * VsipRunScc takes an opaque context pointer first. VsipInitialize and VsipResetProjectMappings
 * receive that pointer by reference, so they are where it gets written, and the other calls pass
 * it back by value. Multi-file calls pair a count with a file-name array, and often with a
 * parallel return-code array that comes back through In/Out marshaling. Text results come back
 * through StringBuilder buffers that the caller presizes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The fixed Guid gives the class a stable identity if it is exposed to COM; every member is
    /// static or const, so the class only groups the imports.
    /// </summary>
    [Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPImportedFunctions
    {
        /// <summary>
        /// The loader resolves this name on the first call to any import; if the DLL cannot be
        /// found, that call throws DllNotFoundException instead of returning an int.
        /// </summary>
        const string VSPACKAGE_DLL = "SurroundSCMVSPackage64.dll";

        /// <summary>
        /// nFiles tells the native side how many entries to read from lpFileNames and write into
        /// lpReturnCode, so both arrays need at least nFiles elements; per-file codes reach the
        /// caller because the array is In, Out. The native side can only use logMessage's current
        /// capacity, so reserve room before the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGet(
            void* pContext, 
            [In] IntPtr pWindow,
            [In]int nFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
            [MarshalAs(UnmanagedType.LPStr)] string advancedOptions,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode,
            [In] [Out] [MarshalAs(UnmanagedType.LPStr)] StringBuilder logMessage);

        /// <summary>
        /// Same count and array contract as VsipGet; comments and advancedOptions go in as ANSI
        /// copies and nothing is written back to them.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipCheckOut(
            void* pContext, 
           [In] IntPtr pWindow,
           [In] int nFiles,
           [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
           [MarshalAs(UnmanagedType.LPStr)] string comments,
            [MarshalAs(UnmanagedType.LPStr)] string advancedOptions,
           [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode);

        /// <summary>
        /// Follows the VsipGet contract without a log buffer; each lpReturnCode slot receives the
        /// result for the file at the same index.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipUndoCheckOut(
            void* pContext, 
           [In] IntPtr pWindow,
           [In] int nFiles,
           [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
           [MarshalAs(UnmanagedType.LPStr)] string advancedOptions,
           [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode);

        /// <summary>
        /// bKeepCheckedOut has no MarshalAs, so it uses the default four-byte Win32 BOOL;
        /// lpReturnCode is filled per file as in VsipGet.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipCheckIn(
            void* pContext, 
            [In] IntPtr pWindow,
            [In] int nFiles,
           [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
           [In] bool bKeepCheckedOut,
           [MarshalAs(UnmanagedType.LPStr)] string comments,
           [MarshalAs(UnmanagedType.LPStr)] string advancedOptions,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode);

        /// <summary>
        /// Takes no comment or option strings, unlike check-in and check-out; results still come
        /// back per file in lpReturnCode.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipAdd(
            void* pContext, 
            [In] IntPtr pWindow,
           [In] int nFiles,
           [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode
            );

        /// <summary>
        /// Same shape as VsipAdd: nFiles, names and a return-code array of at least nFiles
        /// elements.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipRemove(
            void* pContext, 
            [In] IntPtr pWindow,
            [In] int nFiles,
           [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
           [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode);

        /// <summary>
        /// Works on one file pair only and has no return-code array, so the int return value is the
        /// only result.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipRename(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [MarshalAs(UnmanagedType.LPStr)] string lpNewFileName);

        /// <summary>
        /// bIsFile has no MarshalAs here, but the default four-byte BOOL matches the explicit
        /// UnmanagedType.Bool used by VsipHistory and VsipProperties.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipDiff(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [In] bool bIsFile);

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipMerge(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        /// <summary>
        /// One lpStateName applies to all nFiles entries, and no per-file result array exists, so
        /// partial outcomes show only in the return value.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipChangeState(
            void* pContext, 
            [In] IntPtr pWindow,
            [In]    int nFiles, 
            [MarshalAs(UnmanagedType.LPArray)]    string[] lpFileNames, 
            [MarshalAs(UnmanagedType.LPStr)]    string lpStateName);

        /// <summary>
        /// Both flags are declared explicitly as four-byte BOOL; the native side only reads them.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipHistory(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [MarshalAs(UnmanagedType.Bool), In]      bool    bIsFile, 
            [MarshalAs(UnmanagedType.Bool), In]     bool    bAllowChangeActions);

        /// <summary>
        /// Acts on nFiles names with no per-file results.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipLabel(
            void* pContext, 
            [In] IntPtr pWindow,
            [In] int nFiles, 
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames);

        /// <summary>
        /// Single-path call like VsipDiff, with the flag marshaled explicitly as BOOL.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipProperties(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [MarshalAs(UnmanagedType.Bool), In] bool bIsFile);

        /// <summary>
        /// Takes only the context and parent window; VsipChangelist2 is the variant that also
        /// reports whether anything changed.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipChangelist(
            void* pContext, 
            [In] IntPtr pWindow);

        /// <summary>
        /// The caller passes the address of a local bool, for example &amp;changed, and reads it
        /// after the call; the pointer must stay valid for the duration of the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipChangelist2(
            void* pContext,
            [In]  IntPtr pWindow,
            [In, Out] bool* pbChangesWereMade);

        /// <summary>
        /// Unlike the action calls, it takes no window handle; each lpReturnCode slot receives the
        /// result for the file at the same index.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipQueryInfo(
            void* pContext, 
            [In] int nFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpReturnCode
            );

        /// <summary>
        /// The count here is uint. lpWorkflowIDs, lpCurrentStatesIDs and lpCanOverrride are
        /// parallel outputs, so each must hold at least nFiles elements; index i in all three
        /// describes lpFileNames[i].
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipQueryStateInfo(
            void* pContext, 
            uint nFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] uint[] lpWorkflowIDs,
            [MarshalAs(UnmanagedType.LPArray), In, Out] uint[] lpCurrentStatesIDs,
            [MarshalAs(UnmanagedType.LPArray), In, Out] bool[] lpCanOverrride);

        /// <summary>
        /// The native side writes the count through the ref parameter, so initialise the variable
        /// before passing it in and read it afterwards to size the arrays for
        /// VsipGetWorkflowStateInfos.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetWorkflowStateCount(
            void* pContext,
            uint workflowID,
            [In][Out][MarshalAs(UnmanagedType.U4)]
			ref uint nStateCount);

        /// <summary>
        /// Allocate lpStateIDs, lpStateNames and lpTransitionCounts with nStateCount elements each.
        /// For example, a count of 3 needs three-element arrays, and the three entries at index i
        /// describe one state.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetWorkflowStateInfos(
            void* pContext,
            uint workflowID,
            uint nStateCount,
            [MarshalAs(UnmanagedType.LPArray), In, Out] uint[] lpStateIDs,
            [MarshalAs(UnmanagedType.LPArray), In, Out] string[] lpStateNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] uint[] lpTransitionCounts);

        /// <summary>
        /// lpTransitionStateIDs must hold at least nTransitionCount elements for the given
        /// workflowID and stateID.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetWorkflowStateTransitions(
            void* pContext,
            uint workflowID,
            uint stateID,
            uint nTransitionCount,
            [MarshalAs(UnmanagedType.LPArray), In, Out] uint[] lpTransitionStateIDs);


        /// <summary>
        /// lpStates is passed In, Out, so the caller allocates it and the native side fills it; the
        /// context carries everything else.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetStates(
            void* pContext,
            [MarshalAs(UnmanagedType.LPArray), In, Out] string[] lpStates);

        /// <summary>
        /// Returns its answer as the int result rather than through an out parameter.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetStateCount(
            void* pContext);

        /// <summary>
        /// The only import with no context parameter and no unsafe modifier, so it needs no pointer
        /// from VsipInitialize.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public static extern int VsipRunScc();

        /// <summary>
        /// fileName and branch are In, Out ANSI buffers; their capacity before the call limits what
        /// the native side can write back.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipOpenFromSCC(
            void* pContext,
            [In] IntPtr pWindow,   
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder fileName,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder branch);

        /// <summary>
        /// The native side writes the new context into the caller's pointer variable.
        /// lpProjectNames and lpProjectPaths are parallel, so entry i of each describes one
        /// project, and both need at least nProjects elements.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipInitialize(
            ref void* pContext, 
            [MarshalAs(UnmanagedType.LPStr), In]   string   lpCallername,
            [In] int nProjects,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectNames,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectPaths
);

        /// <summary>
        /// Takes the context by reference, so the caller must keep whatever pointer value is left
        /// after the call; the project arrays follow the VsipInitialize rules.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipResetProjectMappings(
            ref void* pContext,
            [In] int nProjects,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectNames,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpProjectPaths
);

        /// <summary>
        /// Takes the context by value and the same caller-name string form as VsipInitialize.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipUninitialize(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr), In]   string   lpCallername);

        /// <summary>
        /// connection_name and connection_server are In, Out buffers that must be presized.
        /// bForcePrompt is a four-byte BOOL, and bAllowLazyLocking is the address of a caller's
        /// bool, read after the call.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipConnect(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder connection_name,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder connection_server,
            bool bForcePrompt,
             [In, Out] bool* bAllowLazyLocking);

        /// <summary>
        /// nMaxSize tells the native side how many slots lpDefaults has, so the array must be at
        /// least that long.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
            public unsafe extern static int VsipGetContextMenuDefaults(
            void* pContext, 
            [In] int nMaxSize,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpDefaults);

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipDisconnect(
            void* pContext,
            [MarshalAs(UnmanagedType.LPStr), In, Out] string connection_name,
            [MarshalAs(UnmanagedType.LPStr), In, Out] string connection_server);

        /// <summary>
        /// branch and repo carry values in and out, so presize both; bShowNewPendingRepos uses
        /// default BOOL marshaling.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipSelectBranchRepository(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder branch,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder repo,
            bool bShowNewPendingRepos
            );

        /// <summary>
        /// Inputs only; the branch and repo strings are passed as ANSI copies.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipSetWorkingDirectory(
            void* pContext,
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName,
            [MarshalAs(UnmanagedType.LPStr)]string branch,
             [MarshalAs(UnmanagedType.LPStr)]string repo
            );

        /// <summary>
        /// lpFileNames is a single ANSI string here, not an array. isSoln and isWebSite are
        /// independent BOOL flags, and branch and repo are In, Out buffers as in
        /// VsipSelectBranchRepository.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipBind(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileNames,
            bool isSoln,
            bool isWebSite,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder branch,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder repo,
            bool bShowNewPendingRepos
            );

        /// <summary>
        /// Takes only the context and one path string.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipUnbind(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string lpFileNames);

        /// <summary>
        /// The native side writes branch and repo for filePath into the caller's presized builders.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipRefreshBind(
            void* pContext,
            [MarshalAs(UnmanagedType.LPStr)] string filePath,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder branch,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder repo
            );

        /// <summary>
        /// The ref bool is marshaled as a four-byte BOOL and copied back into the caller's
        /// variable.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipIsMultiCheckoutEnabled(
            void* pContext,
            [MarshalAs(UnmanagedType.Bool), In, Out] ref bool pbMultiCheckout);

        /// <summary>
        /// advancedOptions carries the current options in and the resulting text out, within the
        /// builder's capacity; commandType is a plain int.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipShowAdvancedDlg(
            void* pContext,
            [In] IntPtr pWindow,
            int commandType,
            [MarshalAs(UnmanagedType.LPStr)] string projectName,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder advancedOptions
            );

        /// <summary>
        /// All three arguments are input-only ANSI strings.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipCreateDirectoryForProject(
            void* pContext,
             [MarshalAs(UnmanagedType.LPStr)] string projectBranch,
             [MarshalAs(UnmanagedType.LPStr)] string projectRepo,
            [MarshalAs(UnmanagedType.LPStr)] string projectPath
            );

        /// <summary>
        /// Needs no window handle, unlike VsipAnnotate below.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipShowInSurround(
            void* pContext,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName
            );

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipAnnotate(
            void* pContext,
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName
            );

        /// <summary>
        /// Uses the nFiles plus names pattern with no per-file result array.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipAttachToTTPro(
            void* pContext,
            [In] IntPtr pWindow,
            [In] int nFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpFileNames
            );

        /// <summary>
        /// Result is returned through the ref bool as a four-byte BOOL, the same pattern as
        /// VsipIsTestTrackIntegrationEnabled.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipIsIssuePlugInActive(
           void* pContext,
           [MarshalAs(UnmanagedType.Bool), In, Out] ref bool bActive
            );

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipIsTestTrackIntegrationEnabled(
            void* pContext,
            [MarshalAs(UnmanagedType.Bool), In, Out] ref bool bEnabled
            );

        /// <summary>
        /// Fills the caller's builder, so reserve capacity first.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetDefaultOptions(
            void* pContext,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder advancedOptions
            );

        /// <summary>
        /// comment and advancedOptions both go in and can come back altered, so presize each
        /// builder for the text the native side may write.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipMakeOptionsValid(
          void* pContext,
          [In] IntPtr pWindow,
          [MarshalAs(UnmanagedType.LPStr)] string projectPath,
          [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder comment,
          [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder advancedOptions
          );

        /// <summary>
        /// Holds two independent groups: lpAddReturnCode must hold nAddFiles entries and
        /// lpCheckInReturnCode must hold nCheckinFiles entries. bKeepCheckedOut is a BOOL that sits
        /// after both groups in the argument order.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipBatchCommit(
            void* pContext, 
            [In] IntPtr pWindow,
            [MarshalAs(UnmanagedType.LPStr)] string projectName,
            int nAddFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpAddFileNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpAddReturnCode,
            int nCheckinFiles,
            [MarshalAs(UnmanagedType.LPArray)] string[] lpCheckinFileNames,
            [MarshalAs(UnmanagedType.LPArray), In, Out] int[] lpCheckInReturnCode,
            bool bKeepCheckedOut);

        /// <summary>
        /// Carries comment and option strings and returns only an int; VsipEndBatch takes the
        /// window handle instead.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipBeginBatch(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string comments,
            [MarshalAs(UnmanagedType.LPStr)] string advancedOptions);

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipEndBatch(
            void* pContext, 
            [In] IntPtr pWindow
        );

        /// <summary>
        /// extensions and names are separate In, Out builders filled for projectPath; each is
        /// limited by its own capacity.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipGetIgnoreLists(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string projectPath,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder extensions,
            [MarshalAs(UnmanagedType.LPStr), In, Out] StringBuilder names);

        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipRefreshIgnoreFileSession(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string projectPath
            );

        /// <summary>
        /// pbShouldIgnore points at a caller's bool that is read after the call, as with
        /// VsipChangelist2.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipShouldIgnorePath(
            void* pContext, 
            [MarshalAs(UnmanagedType.LPStr)] string path,
            [In, Out] bool* pbShouldIgnore
            );


        /// <summary>
        /// Takes only the context, so it can be called whenever a context pointer is held.
        /// </summary>
        [DllImport(VSPACKAGE_DLL)]
        public unsafe extern static int VsipRefreshConnection(
            void* pContext
            );
    }

    /// <summary>
    /// A ListViewItem that also carries a tree node, an IVsHierarchy project, a new-file flag and a
    /// list of child file paths, set and read by code that builds the list view.
    /// </summary>
    public class SSCMVSIPListViewItem : ListViewItem
    {
        private SSCMVSIPNode _treeViewNode = null;
        private IVsHierarchy _project = null;
        /// <summary>
        /// Stays null until the first AddChildFile call, so callers reading ChildFiles must handle
        /// null.
        /// </summary>
        List<string> _childFiles = null;
        private bool _fileIsNew = false;

        public SSCMVSIPListViewItem()
        {
        }

        /// <summary>
        /// Creates the list lazily on first use and appends without checking for duplicates, so
        /// adding the same path twice stores it twice.
        /// </summary>
        public void AddChildFile(string file)
        {
            if (_childFiles == null)
                _childFiles = new List<string>();
            _childFiles.Add(file);
        }

        public SSCMVSIPNode TwinNode
        {
            get { return _treeViewNode; }
            set { _treeViewNode = value; }
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller show up in this item; the value is
        /// null if no child was ever added.
        /// </summary>
        public List<string> ChildFiles
        {
            get { return _childFiles; }
        }

        public bool FileIsNew
        {
            get { return _fileIsNew; }
            set { _fileIsNew = value; }
        }

        public IVsHierarchy Project
        {
            get { return _project; }
            set { _project = value; }
        }

        /// <summary>
        /// Returns false when obj is null or when this item has fewer than three sub-items;
        /// otherwise it compares only columns 0 and 2. For example, rows "a.cs | x | C:\src" and
        /// "a.cs | y | C:\src" count as equal because column 1 is ignored.
        /// </summary>
        public bool CheckIfEqual(SSCMVSIPListViewItem obj)
        {
            return (obj != null
                  && SubItems != null && SubItems.Count > 2
                  && SubItems[0].Text == obj.SubItems[0].Text
                  && SubItems[2].Text == obj.SubItems[2].Text);
        }
    }
}
