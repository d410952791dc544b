/*
 * Runs one batched source-control commit through a native library: a connection context is set,
 * options and a comment are fetched or validated, a batch is begun, and the listed files are added
 * and checked in with a single native call. Per-file results are then written to an output window,
 * and the batch is ended. All state lives in one instance, and an ordered state machine
 * (Uninitialized, Initialized, OptionsSet, Validated, Batching) decides which setters and native
 * calls take effect. Callers set Context first, then optionally RootPath, Options, Comment and the
 * two file lists, call CommitChanges, and call EndBatch afterwards, because CommitChanges leaves
 * the state at Batching. Exceptions inside the native-call paths are caught and dropped, so a
 * failure mostly shows up as a state that did not advance or as the returned error code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Holds one connection's batch settings, pending file lists and last per-file results, and
    /// moves through SSCMVSIPBatchState as native calls succeed. Nothing here locks, so each
    /// instance is meant to be driven from one caller at a time.
    /// </summary>
    class SSCMVSIPBatchManager
    {
        /// <summary>
        /// Opaque native connection handle passed as the first argument to every Vsip call. It is
        /// null until Context is set, and while it is null the State setter forces the state to
        /// Uninitialized.
        /// </summary>
        private unsafe void* _connectionContext = null;
        /// <summary>
        /// Stores the provider service and, when it is non-null, caches its provider's output
        /// window for PrintResults. Context is left null, so a new instance starts Uninitialized
        /// and every batch operation returns early until Context is assigned.
        /// </summary>
        public unsafe SSCMVSIPBatchManager(SSCMVSIPProviderService providerService)
        {
            _providerService = providerService;
            if(ProviderService != null)
                OutputWindow = ProviderService.Provider.OutputWindow;
        }

        /// <summary>
        /// Returns the manager to its starting state so a new Context can be accepted. The file
        /// lists, Options and Comment are not reset here.
        /// </summary>
        public unsafe void Uninitialize()
        {
            try { 
            // Setting null goes through the Context setter, which clears the handle and drops
            // State to Uninitialized whatever state it was in.
            Context = null;
            // RootPath and KeepCheckedOut go back to their field defaults, "" and false.
            RootPath = "";
            KeepCheckedOut = false;
            }
            catch 
            { 
            }
            
        }

        /// <summary>
        /// Source of the output window and of the solution-close blocking calls. Either may be
        /// null, and both uses check for that.
        /// </summary>
        private SSCMVSIPProviderService _providerService = null;
        /// <summary>
        /// Target of PrintResults. When it is null, no per-file results are reported.
        /// </summary>
        private SSCMVSIPOutputToolWindow _outputWindow = null;
        /// <summary>
        /// Path passed to VsipMakeOptionsValid and VsipBatchCommit. It starts empty and is reset to
        /// empty by Uninitialize.
        /// </summary>
        private string _rootPath = "";
        /// <summary>
        /// Passed as the last argument of VsipBatchCommit.
        /// </summary>
        private bool _keepCheckedOut = false;
        /// <summary>
        /// Option string sent to VsipBeginBatch. It is filled from VsipGetDefaultOptions whenever
        /// it is set empty or null.
        /// </summary>
        private string _options = "";
        /// <summary>
        /// Comment sent to VsipBeginBatch. It is never null, because the setter maps null to "".
        /// </summary>
        private string _comment = "";

        /// <summary>
        /// Files to add in the next commit, kept without duplicates and sorted when assigned
        /// through FilesToAdd. It is replaced by an empty list after each commit attempt that
        /// reaches the native call stage.
        /// </summary>
        private List<string> _listAddFiles = new List<string>();
        /// <summary>
        /// One native result code per entry of _listAddFiles, in the same order. It is non-null
        /// only between a successful VsipBatchCommit and the cleanup at the end of CommitChanges.
        /// </summary>
        private int[] _addReturnCodes = null;

        /// <summary>
        /// Files to check in during the next commit. It follows the same dedupe, sort and reset
        /// rules as _listAddFiles.
        /// </summary>
        private List<string> _listCheckInFiles = new List<string>();
        /// <summary>
        /// One result code per entry of _listCheckInFiles, in the same order. Like _addReturnCodes,
        /// it is set only after a successful commit and cleared right after printing.
        /// </summary>
        private int[] _checkInReturnCodes = null;

        /// <summary>
        /// Members are declared in progress order, and the code depends on that order by comparing
        /// states with &lt; and &gt;=. Inserting or reordering members changes every guard in the
        /// class.
        /// </summary>
        private enum SSCMVSIPBatchState
        {
            /// <summary>
            /// No context is held, and every batch operation returns early.
            /// </summary>
            Uninitialized,
            /// <summary>
            /// A context is held, but options have not been fetched or set yet.
            /// </summary>
            Initialized,
            /// <summary>
            /// An options string has been assigned, either by the caller or from native defaults.
            /// </summary>
            OptionsSet,
            /// <summary>
            /// VsipMakeOptionsValid accepted the options and comment.
            /// </summary>
            Validated,
            /// <summary>
            /// VsipBeginBatch succeeded. From here Options and Comment changes are ignored until
            /// EndBatch.
            /// </summary>
            Batching
        }
        /// <summary>
        /// Read and written only through the State property, whose setter overrides the requested
        /// value with Uninitialized when no context is held.
        /// </summary>
        private SSCMVSIPBatchState _state = SSCMVSIPBatchState.Uninitialized;

        /// <summary>
        /// Native connection handle and the entry point of the state machine. While the state is
        /// below Initialized, any value is stored and the state moves to Initialized; a null value
        /// ends at Uninitialized instead, through the State setter. Once initialized, a non-null
        /// value is ignored, so replacing a connection needs a null assignment first, for example
        /// through Uninitialize.
        /// </summary>
        public unsafe void* Context
        {
            get { return _connectionContext; }
            set
            {
                // The handle is stored before the state is set, because the State setter reads
                // Context and would otherwise see the old null handle and stay Uninitialized.
                if (State < SSCMVSIPBatchState.Initialized)
                {
                    _connectionContext = value;
                    State = SSCMVSIPBatchState.Initialized;
                }
                else if (value == null)
                {
                    // Only null is accepted after initialization. It clears the handle and drops
                    // to Uninitialized, discarding OptionsSet, Validated or Batching.
                    _connectionContext = value;
                    State = SSCMVSIPBatchState.Uninitialized;
                }
            }
        }

        /// <summary>
        /// The constructor uses this service to find the output window. Setting it later does not
        /// refresh OutputWindow.
        /// </summary>
        public SSCMVSIPProviderService ProviderService
        {
            get { return _providerService; }
            set { _providerService = value; }
        }

        /// <summary>
        /// Window that receives the per-file "Add" and "Check In" status lines. It may be null.
        /// </summary>
        public SSCMVSIPOutputToolWindow OutputWindow
        {
            get { return _outputWindow; }
            set { _outputWindow = value; }
        }

        /// <summary>
        /// Passed unchanged to the native validation and commit calls, and never checked here.
        /// </summary>
        public string RootPath
        {
            get { return _rootPath; }
            set { _rootPath = value; }
        }

        /// <summary>
        /// Read only when VsipBatchCommit is called.
        /// </summary>
        public bool KeepCheckedOut
        {
            get { return _keepCheckedOut; }
            set { _keepCheckedOut = value; }
        }

        /// <summary>
        /// Assignments are honoured only below Batching, and they always leave the state at
        /// OptionsSet. An empty or null value is replaced by native defaults instead of being
        /// stored.
        /// </summary>
        public string Options
        {
            get { return _options; }
            set 
            {
                // Once a batch has begun, the options given to VsipBeginBatch stay fixed, so later
                // assignments are dropped silently.
                if (State < SSCMVSIPBatchState.Batching)
                {
                    // SetWithDefaultOptions assigns the native defaults back through this setter,
                    // so on success the non-empty branch runs there. With no context,
                    // SetWithDefaultOptions returns at once and _options keeps its previous value.
                    if (value == null || value.Length == 0)
                        SetWithDefaultOptions();
                    else
                        _options = value;
                    // Runs after a Validated state too, so assigning Options at any time before
                    // Batching steps the state back to OptionsSet. The next StartBatch then
                    // validates again. Without a context, the State setter turns this into
                    // Uninitialized.
                    State = SSCMVSIPBatchState.OptionsSet;
                }
            }
        }

        /// <summary>
        /// Comment for the batch. Changes are accepted only before Batching, and null is stored as
        /// "". Unlike Options, setting it does not change the state.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set 
            {
                // With no braces, the nested if/else is the whole body of this guard, so both the
                // null and non-null branches are skipped once Batching.
                if (State < SSCMVSIPBatchState.Batching)
                    if (value == null)
                        _comment = "";
                    else
                        _comment = value;
            }
        }

        /// <summary>
        /// The getter returns the live list, so items added to it directly are neither deduplicated
        /// nor sorted. Assigning a list stores a deduplicated, sorted copy and leaves the caller's
        /// list object unchanged. Assigning null installs a fresh empty list.
        /// </summary>
        public List<string> FilesToAdd
        {
            get { return _listAddFiles; }
            set
            {
                // A null assignment is how CommitChanges empties the list after a commit.
                if (value != null)
                {
                    // The field briefly refers to the caller's list. RemoveDuplicatesAndSort then
                    // replaces it through ref with a new list.
                    _listAddFiles = value;
                    RemoveDuplicatesAndSort(ref _listAddFiles);
                }
                else
                    _listAddFiles = new List<string>();
            }
        }

        /// <summary>
        /// Private holder for the add results. PrintResults depends on it having exactly as many
        /// entries as FilesToAdd, which CommitChanges ensures by sizing the array from that list.
        /// </summary>
        private int[] AddResults
        {
            get { return _addReturnCodes; }
            set { _addReturnCodes = value; }
        }

        /// <summary>
        /// Same rules as FilesToAdd: the getter returns the live list, assignment stores a
        /// deduplicated, sorted copy, and null yields an empty list.
        /// </summary>
        public List<string> FilesToCheckIn
        {
            get { return _listCheckInFiles; }
            set
            {
                if (value != null)
                {
                    _listCheckInFiles = value;
                    RemoveDuplicatesAndSort(ref _listCheckInFiles);
                }
                else
                    _listCheckInFiles = new List<string>();
            }
        }

        /// <summary>
        /// Private holder for the check-in results, index-aligned with FilesToCheckIn in the same
        /// way AddResults is with FilesToAdd.
        /// </summary>
        private int[] CheckInResults
        {
            get { return _checkInReturnCodes; }
            set { _checkInReturnCodes = value; }
        }

        /// <summary>
        /// Every state change goes through this setter. The requested value is kept only while a
        /// context is held; otherwise the state becomes Uninitialized. For example, Options = "x"
        /// with no context ends in Uninitialized, not OptionsSet.
        /// </summary>
        private unsafe SSCMVSIPBatchState State
        {
            get { return _state; }
            set 
            { 
                try 
                { 
                    // Reading Context here is what ties the state to the handle, so no path can
                    // leave a non-Uninitialized state with a null handle.
                    if (Context == null)
                        _state = SSCMVSIPBatchState.Uninitialized;
                    else
                        _state = value;
                } 
                catch 
                { 
                } 
            }
        }

        /// <summary>
        /// Starts a batch if needed, then sends both file lists in one VsipBatchCommit call. The
        /// method returns cmdStat_NotInitialized without a context, and cmdStat_UnknownErr when the
        /// batch could not reach Batching; in that case the file lists are kept. Otherwise it
        /// returns the native code. On success it also prints per-file results. It does not end the
        /// batch, so the caller must follow it with EndBatch before options or comment can change.
        /// </summary>
        public unsafe SSCMVSIPErrorCode CommitChanges(IntPtr pWindow)
        {
            // Checked before StartBatch, because StartBatch returns silently without a context and
            // the caller needs a distinct error for that case.
            if (State < SSCMVSIPBatchState.Initialized)
                return SSCMVSIPErrorCode.cmdStat_NotInitialized;

            SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
            
            // start batch, prompts for comments and options
            StartBatch(pWindow);
            // StartBatch reports nothing back, so the state is the only sign that VsipBeginBatch
            // succeeded.
            if (State < SSCMVSIPBatchState.Batching)
                return SSCMVSIPErrorCode.cmdStat_UnknownErr;

            try
            {
                // get files into array form
                List<string> addFiles = FilesToAdd;
                List<string> checkInFiles = FilesToCheckIn;

                // The result arrays are sized from the same list instances passed below, so index
                // i of each result array refers to entry i of its file list. An empty list gives a
                // zero-length array and a count of 0.
                int[] addResults = new int[addFiles.Count];
                int[] checkinResults = new int[checkInFiles.Count];

                // Solution close stays blocked while the native commit runs. The matching release
                // at the end of the method runs whether or not the try block throws.
                BeginCloseBlocking();
                // The native call receives each list's count, the list as an array and an int
                // array of the same length. After an OK return those arrays are read as one result
                // code per file. The return value is cast straight into SSCMVSIPErrorCode.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBatchCommit(Context, pWindow, RootPath, addFiles.Count, addFiles.ToArray(), addResults, checkInFiles.Count, checkInFiles.ToArray(), checkinResults, KeepCheckedOut);
                // Per-file results are stored and printed only when the overall call returns OK.
                // Any other code skips printing and is just returned.
                if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    AddResults = addResults;
                    CheckInResults = checkinResults;
                    PrintResults();
                }


            }
            catch { }
            // Runs after the try/catch, so blocking is released even when the commit or printing
            // throws.
            EndCloseBlocking();

            // clean up
            FilesToAdd = null;
            // Setting the lists to null through their setters installs new empty lists, so the
            // next commit starts with nothing queued. Results are cleared after PrintResults has
            // used them. The state stays at Batching.
            AddResults = null;
            FilesToCheckIn = null;
            CheckInResults = null;


            // This is the native commit code. If an exception is thrown before VsipBatchCommit
            // returns, ret keeps its initial cmdStat_OK.
            return ret;
        }

        /// <summary>
        /// Closes the current native batch and returns the manager to a state where options and
        /// comment may change again. It does nothing unless the state is Batching.
        /// </summary>
        public unsafe void EndBatch(IntPtr pWindow)
        {
            // A batch that never began is not ended, so calling EndBatch twice, or after a failed
            // StartBatch, makes no native call.
            if (State < SSCMVSIPBatchState.Batching)
                return;

            try
            {
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                BeginCloseBlocking();
                // The native end-batch code is stored in ret, but nothing below depends on it: the
                // state is reset whatever the call returns or throws.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipEndBatch(Context, pWindow);
            }
            catch { }
            EndCloseBlocking();

            // The order of these three steps matters. Leaving Batching first lets the Comment and
            // Options setters act. Options = "" then fetches native defaults and sets OptionsSet,
            // so with a context the final state is OptionsSet and the next StartBatch validates
            // again.
            State = SSCMVSIPBatchState.Validated;
            Comment = "";
            Options = "";
        }

        /// <summary>
        /// Asks the native library to validate or complete the option and comment strings for
        /// RootPath, and adopts whatever it writes back. It acts only in states Initialized through
        /// Validated. The state reaches Validated only on an OK return.
        /// </summary>
        private unsafe void MakeOptionsValid(IntPtr pWindow)
        {
            // It is skipped during a batch, so the options given to VsipBeginBatch stay fixed, and
            // it is skipped without a context.
            if (State >= SSCMVSIPBatchState.Batching || State < SSCMVSIPBatchState.Initialized)
                return;

            // if we don't already have options, get defaults
            if (State < SSCMVSIPBatchState.OptionsSet)
                SetWithDefaultOptions();

            try
            {
                // The StringBuilders are buffers the native side may rewrite. Their initial
                // capacity is 256 characters, and the current values are copied in first.
                StringBuilder Opts = new StringBuilder(256);
                Opts.Append(Options);
                StringBuilder Cmmt = new StringBuilder(256);
                Cmmt.Append(Comment);

                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                // Both builders are read back after the call, and only when it returns OK.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipMakeOptionsValid(Context, pWindow, RootPath, Cmmt, Opts);
                if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    // Going through the setter means an empty result is replaced by native
                    // defaults, and the state is set to OptionsSet. The next step overrides that.
                    Options = Opts.ToString();
                    Comment = Cmmt.ToString();
                    // This must come after the two setters: the Options setter just set
                    // OptionsSet, and this line raises it to Validated.
                    State = SSCMVSIPBatchState.Validated;
                }
            }
            catch { }
        }

        /// <summary>
        /// Fetches the native default option string and stores it as Options, leaving the state at
        /// OptionsSet. On a non-OK return or an exception, Options and the state stay as they were.
        /// Like MakeOptionsValid, it acts only from Initialized up to, but not including, Batching.
        /// </summary>
        public unsafe void SetWithDefaultOptions()
        {
            // The Options setter calls this method for empty values, and this guard is what makes
            // that call a no-op without a context or during a batch.
            if (State >= SSCMVSIPBatchState.Batching || State < SSCMVSIPBatchState.Initialized)
                return;

            try
            {
                StringBuilder Opts = new StringBuilder(256);
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                // The native call fills Opts, which starts empty with room for 256 characters.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipGetDefaultOptions(Context, Opts);
                if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                {
                    // The Options setter stores the result when it is non-empty and sets
                    // OptionsSet, so the following line repeats that state.
                    Options = Opts.ToString();
                    State = SSCMVSIPBatchState.OptionsSet;
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves the manager into Batching by calling VsipBeginBatch with the current Comment and
        /// Options, validating them first when the state is below Validated. It does nothing
        /// without a context. Callers learn the outcome only from the state, as CommitChanges does.
        /// </summary>
        public unsafe void StartBatch(IntPtr pWindow)
        {
            // Without a context no native call is made, and the state stays Uninitialized.
            if (State < SSCMVSIPBatchState.Initialized)
                return;
            else if (State > SSCMVSIPBatchState.Batching)
                return;

            try
            {
                // After EndBatch the state is OptionsSet, so every new batch goes through
                // validation again. A caller who assigned Options also drops back to OptionsSet
                // and is revalidated.
                if (State < SSCMVSIPBatchState.Validated)
                    MakeOptionsValid(pWindow);
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_UnknownErr;
                // VsipBeginBatch is called even if validation did not reach Validated, using
                // whatever Comment and Options are held at that point.
                ret = (SSCMVSIPErrorCode)SSCMVSIPImportedFunctions.VsipBeginBatch(Context, Comment, Options);
                // Only an OK return reaches Batching. Any other code leaves the state unchanged,
                // and CommitChanges then returns cmdStat_UnknownErr.
                if (ret == SSCMVSIPErrorCode.cmdStat_OK)
                    State = SSCMVSIPBatchState.Batching;
            }
            catch { }
        }

        /// <summary>
        /// Writes one status line per file for the last commit: an OK line with the file name, or
        /// an error line with the text from SCMGetDefaultErrorTextForCmdStatus. It runs only from
        /// CommitChanges, after both result arrays have been stored and before the lists are
        /// cleared.
        /// </summary>
        private void PrintResults() 
        {
            if(OutputWindow == null)
                return;

            try
            {
                // do not assume these arrays are the same size and contain all the same files
                SSCMVSIPErrorCode ret = SSCMVSIPErrorCode.cmdStat_OK;
                string file = "";
                string str = "";
                // The loop runs over the result array and indexes the file list with the same
                // position. CommitChanges built the array from this list, so both have the same
                // length. For files {"a.cs","b.cs"} with codes {OK,
                // cmdStat_SCM_FileAlreadyExists}, this writes "a.cs." as OK and "File already
                // exists. for file b.cs." as an error.
                for (int ii = 0; ii < AddResults.Length; ++ii)
                {
                    ret = (SSCMVSIPErrorCode)AddResults[ii];
                    // Because the list was deduplicated and sorted when assigned, these are the
                    // normalized names, in the same order they were sent to the native side.
                    file = FilesToAdd[ii];

                    if (ret != SSCMVSIPErrorCode.cmdStat_OK)
                    {
                        str = SCMGetDefaultErrorTextForCmdStatus(ret);
                        OutputWindow.AppendStatusMessage("Add", "Error", str + " for file " + file + ".");
                    }
                    else
                    {
                        OutputWindow.AppendStatusMessage("Add", "OK", file + ".");
                    }
                }

                // The check-in results are read separately from the add results, and the two lists
                // may have different lengths.
                for (int ii = 0; ii < CheckInResults.Length; ++ii)
                {
                    ret = (SSCMVSIPErrorCode)CheckInResults[ii];
                    file = FilesToCheckIn[ii];

                    // For check-in, cmdStat_SCM_FileNotCheckedOut is reported as OK, the same as
                    // success, so only other non-OK codes produce an error line.
                    if (ret != SSCMVSIPErrorCode.cmdStat_OK && ret != SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut)
                    {
                        str = SCMGetDefaultErrorTextForCmdStatus(ret);
                        OutputWindow.AppendStatusMessage("Check In", "Error", str + " for file " + file + ".");
                    }
                    else
                    {
                        OutputWindow.AppendStatusMessage("Check In", "OK", file + ".");
                    }
                }
            }
            catch { }
        }
 
        /// <summary>
        /// Asks the provider service to hold off solution close. It is skipped when no service is
        /// set, and is always paired with EndCloseBlocking.
        /// </summary>
        private void BeginCloseBlocking() { if (ProviderService != null) ProviderService.StartBlockingSolutionClose(); }
        /// <summary>
        /// Releases the hold taken by BeginCloseBlocking, again only when a service is set.
        /// </summary>
        private void EndCloseBlocking() { if (ProviderService != null) ProviderService.ReleaseSolutionCloseBlocking(); }

        /// <summary>
        /// Turns a command status into user-facing text for the output window. Each case assigns
        /// its own message, and some codes share text: cmdStat_RecordNotFound and
        /// cmdStat_EditRecordNotFound give the same sentence. Codes with no case fall to the
        /// default branch.
        /// </summary>
        private string SCMGetDefaultErrorTextForCmdStatus(SSCMVSIPErrorCode cmdStatByte)
        {
            // Every branch below, the default included, overwrites this value before it is
            // returned.
            string strResult = "Unknown error";
            switch (cmdStatByte)
            {
                // An OK code gets a message too, although PrintResults only calls this method for
                // non-OK codes.
                case SSCMVSIPErrorCode.cmdStat_OK:
                    strResult = "OK";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDatabase:
                    strResult = "Invalid repository";
                    break;
                case SSCMVSIPErrorCode.cmdStat_OperationCancelled:
                    strResult = "Operation aborted due to user cancel or previous errors";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingParam:
                    strResult = "Missing parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnknownUser:
                    strResult = "Unknown user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidPassword:
                    strResult = "Invalid password";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotAllowed:
                    strResult = "You do not have proper security access to perform the selected action or server cannot get your security information due to cache lock or other reason";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordNotFound:
                    strResult = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_EditRecordNotFound:
                    strResult = "Record not found; the selected item may not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UserAlreadyLoggedIn:
                    strResult = "User already logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNotFound:
                    strResult = "Server not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErr:
                    strResult = "Communication error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidParameter:
                    strResult = "Invalid parameter";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseError:
                    strResult = "Database error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxConcurrentUsers:
                    strResult = "The maximum number of users for your license number has been\nreached.  Contact Alrelia Software to obtain additional licenses.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MissingWebPage:
                    strResult = "Missing web page";
                    break;
                case SSCMVSIPErrorCode.cmdStat_UnsupportedCommand:
                    strResult = "Unsupported Command";
                    break;
                case SSCMVSIPErrorCode.cmdStat_GeneralError:
                    strResult = "General error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotLoggedIn:
                    strResult = "Not logged in";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MultiActionWarning:
                    strResult = "One or more operations on a selection has failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseFound:
                    strResult = "No license found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoNamedLicenseAvailable:
                    strResult = "No named license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoFloatingLicenseAvailable:
                    strResult = "No floating license available";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoLicenseTypeAssigned:
                    strResult = "No license type associated with the user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidLicense:
                    strResult = "The serial number entered is not a valid Surround SCM\nserial number.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LicenseInUse:
                    strResult = "License in use";
                    break;
                case SSCMVSIPErrorCode.cmdStat_RecordLocked:
                    strResult = "Record locked";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DataValidationError:
                    strResult = "Data validation error";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AddFailed:
                    strResult = "Add failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RemoveFailed:
                    strResult = "Remove failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailed:
                    strResult = "Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNoWorkingDir:
                    strResult = "Working directory not specified, so check out could not be performed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckoutFailedNotAllowed:
                    strResult = "Not allowed to check out file, so check out was not performed ";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinFailed:
                    strResult = "Check In failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UnCheckoutFailed:
                    strResult = "Undo Check Out failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoAttachActions:
                    strResult = "No attached actions";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_HistoryFailed:
                    strResult = "History failed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoTTServerSession:
                    strResult = "No TT server session";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidBranch:
                    strResult = "Invalid branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaintConflict:
                    strResult = "Maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoMaintConflict:
                    strResult = "No maintenance conflict";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoDedicatedMaint:
                    strResult = "No dedicated maintenance";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MaxDedicatedMaint:
                    strResult = "Maximum dedicated maintenance reached";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidMaintenanceLicense:
                    strResult = "Invalid maintenance license";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileVersion:
                    strResult = "Invalid file version specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NoWorkingDir:
                    strResult = "No working directory specified";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyCheckedOut:
                    strResult = "You already have the file checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileCheckedOutToAnother:
                    strResult = "File is checked out by another user";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotCheckedOut:
                    strResult = "File is not checked out";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileLocked:
                    strResult = "File is exclusively locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidAncestor:
                    strResult = "Invalid ancestor branch specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExists:
                    strResult = "File already exists.";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchAlreadyExists:
                    strResult = "Branch already exists.";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryAlreadyExists:
                    strResult = "Repository already exists";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedFileAlreadyExists:
                    strResult = "A removed file of the same name already exists";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedRepositoryAlreadyExists:
                    strResult = "A removed repository of the same name already exists";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeletedBranchAlreadyExists:
                    strResult = "A removed branch of the same name already exists";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WorkspaceBranchAlreadyExists:
                    strResult = "A Workspace branch of the same name already exists";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidFileTypeForMerge:
                    strResult = "Only text files can be merged";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryNotDeleted:
                    strResult = "Repository not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotDeleted:
                    strResult = "File not removed";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnSnapshotBranch:
                    strResult = "Action not allowed on snapshot branch";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedOnFrozenBranch:
                    strResult = "Action not allowed on frozen branch";
                     break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoNotEmpty:
                    strResult = "A repository that contains files and/or child repositories \ncannot be removed. Please remove all files and child repositories \nbefore attempting to remove the repository. To force the removal, \nselect the \"Force recursive remove\" option.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedFileCheckedOut:
                    strResult = "The file is currently checked out and cannot be removed.\nPlease check in the file or undo the check out before\nattempting to remove the file again.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepositoryDirectoryAlreadyUsed:
                    strResult = "The given directory has already\nbeen used on the server. You must give a unique directory name\nfor each mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCreatingDirectory:
                    strResult = "Error creating directory";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ErrorCopyingFiles:
                    strResult = "Error copying files";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_LabelNotFound:
                    strResult = "Label not found";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyLabeled:
                    strResult = "One or more files had pre-existing label";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidName:
                    strResult = "Invalid name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DuplicateName:
                    strResult = "Duplicate name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CannotEditHiddenFile:
                    strResult = "Cannot edit SCM hidden file";
                    break;
                case SSCMVSIPErrorCode.cmdStat_MergeConflictWarning:
                    strResult = "Unresolved conflicts during merge";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfMainBranchNotAllowed:
                    strResult = "Not allowed to remove mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteOfBranchWithChildNotAllowed:
                    strResult = "The branch cannot be removed because it has child branches.\nYou must first remove all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DestroyOfBranchWithChildNotAllowed:
                    strResult = "The branch cannot be destroyed because it has child branches.\nYou must first destroy all child branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsRoot:
                    strResult = "Not allowed to remove root repository of a branch.\nYou must remove the branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteFailedRepoIsMainRoot:
                    strResult = "Not allowed to remove root repository of the mainline branch.\nYou must remove the mainline branch";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OldDbFormat:
                    strResult = "Old database format. The mainline branch must be upgraded to\nthe current format before use.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_DatabaseUnreadable:
                    strResult = "Mainline repository cache not initialized. Check server log for errors.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NotInitialized:
                    strResult = "Mainline repository is inactive or is loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingCustomField:
                    strResult = "Custom fields in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ConflictingWorkflow:
                    strResult = "Workflow/States in this mainline differ from the server's definition.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_NoWorkflowDefined:
                    strResult = "The repository is not set with workflow.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DirDoesNotContainValidRepoDb:
                    strResult = "Directory does not contain a valid mainline repository database.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbConversionNotNeeded:
                    strResult = "Database in directory does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_Invalid_Recusive_Share:
                    strResult = "Invalid destination path.  Destination is a child of source.\nCould lead to infinite recursive sharing loop.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileAlreadyExistsAndIsDeleted:
                    strResult = "Sharing failed because one or more of the selected files conflicts with a \ndeleted file or deleted repository name in the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShareConflictsWithExistingFile:
                    strResult = "Sharing failed because one or more of the selected files conflicts with an \n existing file or share in a branch of the target repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DbActiveOnConversion:
                    strResult = "Database is in current format and does not require upgrading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheLockFailed:
                    strResult = "The server cache is busy. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CacheIsReadOnly:
                    strResult = "You cannot make any changes because the database is currently locked. Please try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerIsBusy:
                    strResult = "Server is busy. Try again later.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ExistingMainlineSecurityChanged:
                    strResult = "When the mainline branch was added some security group overrides were removed because they no longer exist.\n\nPlease review security for this base repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BreakSharesWarningRepoInaccessible:
                    strResult = "Warning, some shares were not broken because they are inacessible due to security.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_GroupSavedExcludingUsers:
                    strResult = "Warning, the security group was saved successfully, however, when\nattempting to add users to the group an error occurred.\n\nEdit the security group again and attempt to add users.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryDoesNotExist:
                    strResult = "The specified server directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryIsAFile:
                    strResult = "The specified directory is actually a file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotWriteable:
                    strResult = "The specified directory is not writeable.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowDirectoryNotEmpty:
                    strResult = "the specified directory must be empty.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowBranchErrorOnBranch:
                    strResult = "The specified branch is either inactive, of an old format, or had an error when loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowMultipleShadowsExist:
                    strResult = "Multiple shadow folders exist for the given branch and repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToSameVersion:
                    strResult = "Rollback to current version, nothing to rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToInvalidVersion:
                    strResult = "Invalid revision for rollback.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackToDeletedVersion:
                    strResult = "Unable to rollback to a deleted version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackFileCheckedOut:
                    strResult = "Unable to rollback while file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowServerPathAlreadyInUse:
                    strResult = "The shadow path is already in use by another shadow folder.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderDirectoryHasBeenRemoved:
                    strResult = "The shadow folder directory does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ShadowAddNotAllowedOnSnapshotBranch:
                    strResult = "Shadow folders cannot be created on snapshot branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCMShadowFolderNotFound:
                    strResult = "The specified shadow folder does not exist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidSecurityGroupName:
                    strResult = "Invalid security group name";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InactiveUser:
                    strResult = "The selected user is inactive.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CommunicationErrorToLS:
                    strResult = "The Helix ALM License Server is not running or \nthe connection settings are incorrect.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnInactiveOldOrErrorBranch:
                    strResult = "Action not allowed on a branch that is either inactive, old, or had an error loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_NotAllowedToRenameMainlineBranch:
                    strResult = "Not allowed to rename mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameSharedFileWarning:
                    strResult = "The rename operation on shared files is not allowed to be part of a changelist. Remove this rename operation from the changelist and execute the rename separately.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnMainlineBranch:
                    strResult = "Action not allowed on mainline branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnNonDeletedBranch:
                    strResult = "Restore not allowed on non-deleted branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_ActionNotAllowedOnBranchWithDeletedParents:
                    strResult = "Unable to restore branch because the branch specified has a parent which is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_DeleteNotAllowedOnDeletedBranch:
                    strResult = "The branch specified has already been deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedFileCheckedOut:
                    strResult = "Not allowed to rename file while the file is checked out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_PreTriggerAbortedCommand:
                    strResult = "A script associated with a trigger could not be found or did not successfully finish.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoNotAllowedFileCheckedOut:
                    strResult = "You cannot rename a repository when a file is checked out from the repository or one of its child repositories.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameNotAllowedToRenameRootPathOfBranch:
                    strResult = "Not allowed to rename the root path of a branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameAlreadyExists:
                    strResult = "A file with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameAlreadyExists:
                    strResult = "A repository with the same name already exists in the parent repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameFileWithSameNameExistsInDifferentBranch:
                    strResult = "A file with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameRepoWithSameNameExistsInDifferentBranch:
                    strResult = "A repository with the same name already exists in the parent repository in a different branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameCantRenameIfBranchHadProblemsLoading:
                    strResult = "Rename not allowed because a branch had problems loading.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RenameErrorLoadingNonCachedBranch:
                    strResult = "An error occurred while attempting to load a non-cached branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PasswordChangeRequired:
                    strResult = "Your password has expired.  You will need to enter a new password.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameInvalid:
                    strResult = "Branch name contains illegal characters \"\\/:*?\"<>|\".";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerMemoryAllocFailure:
                    strResult = "Server memory allocation failure.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_WSBranchRequired:
                    strResult = "A workspace branch is required for this operation.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchHasAncestorsThatAreWSBranches:
                    strResult = "The branch specified has one or more ancestor branches that are also workspace branches.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CurrentAndNewBranchOwnersSame:
                    strResult = "The current and new branch owners cannot be the same.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_BranchNameConflict:
                    strResult = "The selected branch's name is not unique. Please specify a different branch name.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AncestorBranchNameConflict:
                    strResult = "An ancestor of the selected branch has a name conflict with another branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_InvalidNewOwner:
                    strResult = "An invalid user id was specified for the branch's new owner.";
                    break;
				case SSCMVSIPErrorCode.cmdStat_SCM_InvalidPreviousOwner:
					strResult = "An invalid user id was specified for the branch's previous owner.";
					break;
				case SSCMVSIPErrorCode.cmdStat_SCM_DescendantBranchNameConflict:
                    strResult = "A descendant of the selected branch has a name conflict with another branch.";
                    break;
                // These ten case labels have no statements of their own, so each falls through to
                // the shared "Unable to lock defect" message below.
                case SSCMVSIPErrorCode.cmdStat_ErrorGettingMAPIProfiles:
                case SSCMVSIPErrorCode.cmdStat_ErrorWritingToRegistry:
                case SSCMVSIPErrorCode.cmdStat_ErrorDatabaseAlreadyExists:
                case SSCMVSIPErrorCode.cmdStat_SendMailNoMailEnabled:
                case SSCMVSIPErrorCode.cmdStat_SendMailSomeUsersUnreachable:
                case SSCMVSIPErrorCode.cmdStat_DemoModeLimitation:
                case SSCMVSIPErrorCode.cmdStat_LicenseInUseForDB:
                case SSCMVSIPErrorCode.cmdStat_DuplicateNumber:
                case SSCMVSIPErrorCode.cmdStat_AdminLockOverrideAllowed:
                case SSCMVSIPErrorCode.cmdStat_SCM_UnableToLockDefect:
                    strResult = "Unable to lock defect";
                    break;

                case SSCMVSIPErrorCode.cmdStat_SCM_NoEventsCanPassEventFilter:
                    strResult = "No events can pass the specified event filter.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_StartDateTimeLaterThanEndDateTime:
                    strResult = "The start date time must be less than or equal to the end date time.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_CouldNotCreateTempFile:
                    strResult = "Could not create temporary file.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CantRollbackChangesToBinaryFileUnlessTipVersion:
                    strResult = "Unable to rollback changes made to binary file because the version to rollback is not the most recent version.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CorruptFileVersionInfoList:
                    strResult = "File's version info list is corrupted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackRebaseVersionDateTimesDontMatch:
                    strResult = "The date time this file was rebased doesn't match the most recent rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RollbackPromoteVersionDateTimesDontMatch:
                    strResult = "The date time this file was promoted doesn't match the most recent promote from this branch.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_VersionAlreadyRolledBack:
                    strResult = "Changes to the version specified have already been rolled out.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_UserHasFileCheckedOutAlreadyForRebasePromoteRollback:
                    strResult = "File is already checked out for a rollback rebase or promote action.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_OtherUserAlreadyRollingBackVersionForPromoteRebase:
                    strResult = "Another user already has the file checked out for rolling back a promote or rebase.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_FileNotFound:
                    strResult = "One or more files were not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_RepoRenameConflictsWithExistingName:
                    strResult = "Name conflicts with existing renamed repository.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_AlreadyInPendingChangelist:
                    strResult = "The selected item is already in a pending changelist.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_TT_ServerDbAdminLock:
                    strResult = "You cannot logon to corresponding TestTrack Server while an administrative user has the server database locked.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerNeedsRestarted:
                    strResult = "Users cannot login to this server until it is restarted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_ServerDbIsBeingConverted:
                    strResult = "Users cannot login to this server while the server database is being converted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_LS_AttemptingToStartConversion:
                    strResult = "Another user is attempting to start the server database conversion process on the license server. Logins are not allowed.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_PromptToAddLicense:
                    strResult = "No license found. Please add serial number from License Server Admin Utility.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchIsDeleted:
                    strResult = "The specified branch is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryIsDeleted:
                    strResult = "The specified repository is deleted.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedBranchNotFound:
                    strResult = "The specified branch was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_SpecifiedRepositoryNotFound:
                    strResult = "The specified repository was not found.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_InvalidDateTimeRange:
                    strResult = "An invalid date-time range was specified.";
                    break;
                case SSCMVSIPErrorCode.cmdStat_SCM_CheckinSkipped:
                    strResult = "File skipped";
                    break;
                default:
                    // The default branch appends the enum's ToString() with no separator, giving
                    // the member name when the value is defined, or its number otherwise. For
                    // example, an undefined value 12345 yields "Unknown error12345".
                    strResult = "Unknown error" + cmdStatByte.ToString();
                    break;

            }
            return strResult;
        }

        /// <summary>
        /// Rebuilds the list with the first occurrence of each string kept, then sorts it. Because
        /// filenames is a ref parameter assigned to a new list, the caller's field ends up pointing
        /// to that new list and the original list object is left as it was. For example,
        /// {"b.cs","a.cs","b.cs"} becomes {"a.cs","b.cs"}.
        /// </summary>
        private void RemoveDuplicatesAndSort(ref List<string> filenames)
        {
            List<string> temp = new List<string>();
            // Contains uses string equality, which is case-sensitive and ordinal, so "A.cs" and
            // "a.cs" are both kept. The check scans the growing list for each item, so the cost
            // grows with the square of the list length.
            foreach (string str in filenames) if (!temp.Contains(str)) temp.Add(str);
            filenames = temp;
            // List<string>.Sort with no comparer uses the default string comparer, which is
            // culture-sensitive. The order sent to the native commit, and used to match results,
            // is this sorted order.
            filenames.Sort();
        }
    }
}
