/*
 * Declares the native entry points into the SCM client library, the Windows kernel and the C
 * runtime, and wraps them with helpers that convert strings between managed UTF-16 and native
 * NUL-terminated UTF-8 and pass native status messages on to a managed delegate. The remaining
 * members keep module-lifetime state. Load-failure messages live in a GCHandle stored in the first
 * eight bytes of a native structure, so AllocateHandle must run before SetHandleMessage or
 * GetHandleMessage, and FreeHandle must run last. InitializeLanguageSupport takes a reference on q
 * and undoes it through CleanupOnFailure if loading throws, while DomainUnload releases it once at
 * unload. A reference count guards a global object, and two at-exit tables are created with an
 * encoded start pointer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// The SCM server's native client library.
    /// </summary>
    internal const string SSCMClientLibrary = "sscmapi.dll";

    /// <summary>
    /// DecodePointer reverses EncodePointer, so a pointer stored in encoded form has to pass
    /// through it before it can be dereferenced; the reliability contract says the call leaves
    /// state intact and succeeds, which lets it run inside constrained regions.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern void* DecodePointer(
    void* _Ptr
    );
    
    /// <summary>
    /// EncodePointer is used by _initatexit_m and _initatexit_app_domain to encode the start of
    /// each freshly allocated at-exit table before it is stored in a static field.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    unsafe public static extern void* EncodePointer(
    void* _Ptr
    );
    
    /// <summary>
    /// Follows the Win32 signature: p0 is the code page, p1 the flags, p2 and p3 the UTF-16 source
    /// and its length (-1 means NUL-terminated, and the count then includes the NUL), p4 and p5 the
    /// output buffer and its byte size (a size of 0 only measures), and p6 and p7 the
    /// default-character arguments, which must be null for UTF-8.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int WideCharToMultiByte(
    uint p0,
    uint p1,
    ushort* p2,
    int p3,
    sbyte* p4,
    int p5,
    sbyte* p6,
    int* p7
    );
    
    /// <summary>
    /// The string helpers below take their native buffers from this allocator and hand them back
    /// through FreeMemory, never through another allocator.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void* AllocateMemory(
    ulong p0
    );
    
    /// <summary>
    /// Win32 signature: p0 is the code page, p1 the flags, p2 and p3 the UTF-8 source and its byte
    /// length (-1 for NUL-terminated), and p4 and p5 the UTF-16 output and its size in characters.
    /// An output size of 0 returns the character count the output needs.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "MultiByteToWideChar", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int MultiByteToWideChar(
    uint p0,
    uint p1,
    sbyte* p2,
    int p3,
    ushort* p4,
    int p5
    );
    
    /// <summary>
    /// The unmanaged entry named delete takes a raw pointer and returns nothing; PreserveSig keeps
    /// the native signature exactly as declared.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void delete(
    void* p0
    );
    
    /// <summary>
    /// The @ prefix lets the C# keyword new serve as the method name; the size arrives as a 64-bit
    /// unsigned count.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void* @new(
    ulong p0
    );
    
    /// <summary>
    /// PreserveSig returns the native int status unchanged instead of turning a failure into an
    /// exception, so each caller has to check it. p1 receives an array of pointers and p2 its
    /// length, and the pair has the same types that sscm_free_customfieldlist takes back.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_customfields(
    UnmanagedInterface.SSCMContext* p0,
    UnmanagedInterface.SSCMCustomField*** p1,
    int* p2
    );
    
    /// <summary>
    /// Takes a repository list and its count in the same shape that sscm_list_subrepos fills
    /// through its out parameters.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_repo_propslist(
    UnmanagedInterface.SSCMRepo** p0,
    int p1
    );
    
    /// <summary>
    /// The three sbyte* arguments are native strings of the kind Utf8FromManagedString produces; p4
    /// passes a 64-bit value by value, and p6 points to a caller-owned uint that the native side
    /// can write through.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_file_by_timestamp(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    long p4,
    UnmanagedInterface.SSCMTimestampType p5,
    uint* p6,
    int p7
    );
    
    /// <summary>
    /// All four string arguments are native sbyte* strings, which a caller builds with
    /// Utf8FromManagedString and releases with FreeMemory once the call returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_change_workspace_owner(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    /// <summary>
    /// This resembles sscm_get_file_by_timestamp, except that a label string in p5 takes the place
    /// of the 64-bit value and follows the timestamp type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_file_by_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    UnmanagedInterface.SSCMTimestampType p4,
    sbyte* p5,
    uint* p6,
    int p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rename_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2
    );
    
    /// <summary>
    /// Releases a list shaped like the one sscm_get_customfields returns, and needs the same count
    /// that came back with that list.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_customfieldlist(
    UnmanagedInterface.SSCMCustomField** p0,
    int p1
    );
    
    /// <summary>
    /// Like the other search calls, it writes an array of SSCMFile pointers into p2 and its length
    /// into p3; sscm_free_file_propslist takes that array and count back.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_search_files_by_regex(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMFile*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_delete_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_add_file_to_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    uint p5
    );
    
    /// <summary>
    /// Takes only the context and an int flag; the int is passed as is, with no conversion to bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_branch_frozen(
    UnmanagedInterface.SSCMContext* p0,
    int p1
    );
    
    /// <summary>
    /// p1 and p2 receive a state list and its count, in the shape that sscm_free_statelist accepts.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_states(
    UnmanagedInterface.SSCMContext* p0,
    UnmanagedInterface.SSCMState*** p1,
    int* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_state(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_move_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_customfield_text(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    /// <summary>
    /// Paired by type with the label array and count that sscm_get_labels writes through p4 and p5.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_labellist(
    UnmanagedInterface.SSCMLabel** p0,
    int p1
    );
    
    /// <summary>
    /// p3 carries a 64-bit value, and the three int arguments that follow are passed through
    /// unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_repo_by_timestamp(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    long p3,
    int p4,
    UnmanagedInterface.SSCMTimestampType p5,
    int p6,
    int p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_search_files_by_checkout_user(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMFile*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_move_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    uint p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_branch_from_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    int p5
    );
    
    /// <summary>
    /// p1 receives a single native string pointer; its type matches the argument of
    /// sscm_free_string.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_list_root_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte** p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_remove_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    int p2,
    sbyte* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_remove_repo_from_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    UnmanagedInterface.SSCMBranchType p4,
    int p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    uint p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_file_from_snapshot(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    int p5,
    int p6,
    sbyte* p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_branchlist(
    UnmanagedInterface.SSCMBranch** p0,
    int p1
    );
    
    /// <summary>
    /// Writes a Changelist array and its count, which sscm_free_changelist_list accepts back with
    /// the same count.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_pending_changelists(
    UnmanagedInterface.SSCMContext* p0,
    UnmanagedInterface.Changelist*** p1,
    int* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_file_from_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    int p5,
    int p6,
    sbyte* p7
    );
    
    /// <summary>
    /// p3 points to an SSCMFile the caller supplies for filling in; sscm_free_file_props takes a
    /// pointer of that type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_properties(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    UnmanagedInterface.SSCMFile* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_search_files_by_name(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMFile*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_file_props(
    UnmanagedInterface.SSCMFile* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_file_propslist(
    UnmanagedInterface.SSCMFile** p0,
    int p1
    );
    
    /// <summary>
    /// The uint p1 comes before the out parameters, unlike sscm_get_pending_changelists, which has
    /// no such argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_committed_changelists(
    UnmanagedInterface.SSCMContext* p0,
    uint p1,
    UnmanagedInterface.Changelist*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_repo_props(
    UnmanagedInterface.SSCMRepo* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_branch_from_timestamp(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    long p3,
    int p4,
    sbyte* p5,
    UnmanagedInterface.SSCMBranchType p6,
    int p7
    );
    
    /// <summary>
    /// p3 points to a caller-supplied ShareInfo; sscm_free_share_info takes a pointer of that same
    /// type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_share_info(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    UnmanagedInterface.ShareInfo* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_promote_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4
    );
    
    /// <summary>
    /// This entry has an explicit DllImport naming the client library. It takes an int and returns
    /// a native string pointer, which ManagedStringFromUtf8 can turn into a managed string.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static sbyte* sscm_get_last_error(
    int p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_changelist_list(
    UnmanagedInterface.Changelist** p0,
    int p1
    );
    
    /// <summary>
    /// Takes only the context pointer, the same type that sscm_connect_rsa and sscm_connect_ext
    /// receive as their last argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_disconnect(
    UnmanagedInterface.SSCMContext* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rollback_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    uint p4
    );
    
    /// <summary>
    /// p1 receives an array of native string pointers and p2 its length, the shape that
    /// sscm_free_stringlist takes.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_mainlines(
    UnmanagedInterface.SSCMContext* p0,
    sbyte*** p1,
    int* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_undo_checkout(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    UnmanagedInterface.UndoCheckoutOptions* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_promote_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    int p5,
    int p6
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_statelist(
    UnmanagedInterface.SSCMState** p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    UnmanagedInterface.SSCMTimestampType p4,
    int p5
    );
    
    /// <summary>
    /// p1 is an int selector that comes before the branch list and count out parameters, which
    /// match sscm_free_branchlist.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_branches(
    UnmanagedInterface.SSCMContext* p0,
    int p1,
    UnmanagedInterface.SSCMBranch*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_share_repository(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_add_directory(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_remove_file_from_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    /// <summary>
    /// Takes thirteen arguments, most of them native strings, with an email-type enum at p7 and a
    /// license-type enum at p11; each string must stay allocated until the call returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_add_user(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    sbyte* p5,
    sbyte* p6,
    UnmanagedInterface.SSCMEmailType p7,
    sbyte* p8,
    sbyte* p9,
    sbyte* p10,
    UnmanagedInterface.SSCMLicenseType p11,
    sbyte* p12
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rename_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_branch_hidden(
    UnmanagedInterface.SSCMContext* p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_share_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    /// <summary>
    /// Fills the SSCMBranch that p1 points to, a type sscm_free_branch accepts.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_branch_properties(
    UnmanagedInterface.SSCMContext* p0,
    UnmanagedInterface.SSCMBranch* p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_delete_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4,
    uint p5
    );
    
    /// <summary>
    /// Fills the SSCMRepo at p2 for the repository named in p1; sscm_free_repo_props takes the same
    /// pointer type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_repo_properties(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMRepo* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_branch_cacheondemand(
    UnmanagedInterface.SSCMContext* p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    int p5,
    sbyte* p6
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_branch(
    UnmanagedInterface.SSCMBranch* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_customfield_datetime(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    long p4
    );
    
    /// <summary>
    /// Releases a string array together with its count, as returned by sscm_get_mainlines.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_stringlist(
    sbyte** p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_retrieve_user(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1
    );
    
    /// <summary>
    /// p3 and p4 receive a CheckoutInfo array and its count, which sscm_free_checkoutinfo_list
    /// takes back.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_checkout_info(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    UnmanagedInterface.CheckoutInfo*** p3,
    int* p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_add_repo_to_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_delete_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_list_subrepos(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMRepo*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_search_files_by_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMFile*** p2,
    int* p3
    );
    
    /// <summary>
    /// p4 is a pointer to a CheckinOptions structure, and the trailing uint is passed by value.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_checkin(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    UnmanagedInterface.CheckinOptions* p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_promote_repository(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    int p5,
    int p6
    );
    
    /// <summary>
    /// Has an explicit DllImport for the client library and writes into the SSCMContext at p5,
    /// which the caller supplies; the uint p1 sits between the first two strings.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_connect_rsa(
    sbyte* p0,
    uint p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    UnmanagedInterface.SSCMContext* p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_repo_by_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    UnmanagedInterface.SSCMTimestampType p3,
    sbyte* p4,
    int p5,
    int p6
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_labels(
    UnmanagedInterface.SSCMContext* p0,
    int p1,
    sbyte* p2,
    int p3,
    UnmanagedInterface.SSCMLabel*** p4,
    int* p5
    );
    
    /// <summary>
    /// p2 is a caller-owned uint that the native side can write, which fits sscm_commit_changelist
    /// taking a uint of the same kind.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_changelist(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    uint* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    UnmanagedInterface.SSCMTimestampType p4,
    uint* p5,
    int p6
    );
    
    /// <summary>
    /// Also an explicit DllImport; it takes back a single native string of the kind that
    /// sscm_list_root_repo writes out.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_string(
    sbyte* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_customfield_int(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_customfield_bool(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_restore_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_break_share_by_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3
    );
    
    /// <summary>
    /// Unlike sscm_connect_rsa, it takes all its settings through one SSCMConnectOptions pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_connect_ext(
    UnmanagedInterface.SSCMConnectOptions* p0,
    UnmanagedInterface.SSCMContext* p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_add_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    UnmanagedInterface.AddOptions* p4,
    uint p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_pending_changelists_for_user(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.Changelist*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_branch_active(
    UnmanagedInterface.SSCMContext* p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_change_branch_type(
    UnmanagedInterface.SSCMContext* p0,
    UnmanagedInterface.SSCMBranchType p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_get_committed_changelists_for_user(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    uint p2,
    UnmanagedInterface.Changelist*** p3,
    int* p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_restore_file(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3
    );
    
    /// <summary>
    /// Takes a FileHistoryItem array and count of the shape that the three sscm_file_history calls
    /// write out.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_history_itemlist(
    UnmanagedInterface.FileHistoryItem** p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rename_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    uint p4
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_branch_comment(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_checkout(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    sbyte* p4,
    UnmanagedInterface.CheckoutOptions* p5,
    uint p6
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_branch_from_snapshot(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    int p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_branch_from_timestamp(
    UnmanagedInterface.SSCMContext* p0,
    long p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    int p5
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_list_files_in_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    UnmanagedInterface.SSCMFile*** p2,
    int* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_commit_changelist(
    UnmanagedInterface.SSCMContext* p0,
    uint p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_break_share(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_share_info(
    UnmanagedInterface.ShareInfo* p0
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_create_branch_from_label(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    int p4,
    sbyte* p5,
    UnmanagedInterface.SSCMBranchType p6,
    int p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_restore_repo(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3
    );
    
    /// <summary>
    /// Two 64-bit values, p6 and p7, set the range, and the history list comes back through p8 and
    /// p9.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_history_by_daterange(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4,
    UnmanagedInterface.SSCMFileAction p5,
    long p6,
    long p7,
    UnmanagedInterface.FileHistoryItem*** p8,
    int* p9
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rebase_file_from_timestamp(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    long p3,
    sbyte* p4,
    int p5,
    int p6,
    sbyte* p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void sscm_free_checkoutinfo_list(
    UnmanagedInterface.CheckoutInfo** p0,
    int p1
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_set_customfield_float(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    sbyte* p3,
    double p4
    );
    
    /// <summary>
    /// The same as sscm_file_history_by_daterange, except that the range arrives as two int
    /// arguments instead of two longs.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_history_by_version(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4,
    UnmanagedInterface.SSCMFileAction p5,
    int p6,
    int p7,
    UnmanagedInterface.FileHistoryItem*** p8,
    int* p9
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_file_history(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2,
    int p3,
    int p4,
    UnmanagedInterface.SSCMFileAction p5,
    UnmanagedInterface.FileHistoryItem*** p6,
    int* p7
    );
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int sscm_rename_branch(
    UnmanagedInterface.SSCMContext* p0,
    sbyte* p1,
    sbyte* p2
    );
    
    /// <summary>
    /// Releases buffers from AllocateMemory, including those that ManagedStringFromUtf8 uses
    /// internally and those that Utf8FromManagedString hands to its callers.
    /// </summary>
    [DllImport(SSCMClientLibrary)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void FreeMemory(
    void* p0
    );
    
    /// <summary>
    /// Takes no arguments and returns a raw pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void* _getFiberPtrId();
    
    /// <summary>
    /// The C runtime's _cexit runs the registered exit-time cleanup without ending the process;
    /// DomainUnloadCallback calls it only when s is set.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_cexit", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern internal static void _cexit();
    
    /// <summary>
    /// Kernel32 Sleep suspends the calling thread for the given number of milliseconds.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern internal static void Sleep(
    uint p0
    );
    
    /// <summary>
    /// The C runtime's abort ends the process abnormally and does not return.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "abort", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    extern internal static void abort();
    
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static void __security_init_cookie();
    
    /// <summary>
    /// Takes the exception record pointers that an exception filter receives and returns an int
    /// disposition.
    /// </summary>
    [DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    unsafe extern internal static int __FrameUnwindFilter(
    _EXCEPTION_POINTERS* p0
    );
    
    /// <summary>
    /// An int rather than a bool, so that DomainUnload can switch it from 0 to 1 atomically with
    /// Interlocked.Exchange; FixedAddressValueType keeps the field's address fixed, so native code
    /// can hold a pointer to it.
    /// </summary>
    [FixedAddressValueType] internal static int unloadStarted;
    /// <summary>
    /// Set back to the zero value of b.Progress by ResetInitializationProgress.
    /// </summary>
    [FixedAddressValueType] internal static b.Progress initializationProgress;
    /// <summary>
    /// Set back to the zero value by ResetUninitializationProgress.
    /// </summary>
    [FixedAddressValueType] internal static b.Progress uninitializationProgress;
    /// <summary>
    /// DomainUnload does nothing while this is 0, and ResetUnloadRegistered returns it to 0.
    /// </summary>
    [FixedAddressValueType] internal static int unloadRegistered;
    /// <summary>
    /// Cleared by ResetInitialized.
    /// </summary>
    [FixedAddressValueType] internal static bool initialized;
    /// <summary>
    /// Set to the zero value by ResetVtableProgress.
    /// </summary>
    [FixedAddressValueType] internal static b.Progress vtableProgress;
    /// <summary>
    /// Set to the zero value by ResetNativeProgress.
    /// </summary>
    [FixedAddressValueType] internal static b.Progress nativeProgress;
    /// <summary>
    /// _initatexit_app_domain sets this equal to the start pointer, so a newly created table starts
    /// out empty.
    /// </summary>
    [FixedAddressValueType] internal unsafe static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// When it is not null, GetGlobalHandle treats it as the IntPtr form of a GCHandle;
    /// SetGlobalHandle sets it to null before calling cg.
    /// </summary>
    [FixedAddressValueType] internal unsafe static void* globalHandle;
    /// <summary>
    /// Counts AddModuleReference calls since the global object was last created;
    /// ReleaseModuleReference calls ci when the count falls to 0.
    /// </summary>
    [FixedAddressValueType] internal static int referenceCount;
    /// <summary>
    /// The capacity in entries of the app-domain table: 256 bytes from AllocHGlobal divided by 32
    /// entries gives 8 bytes each, the size of a function pointer in a 64-bit process.
    /// </summary>
    [FixedAddressValueType] internal static ulong __exit_list_size_app_domain;
    /// <summary>
    /// Holds the table start as encoded by EncodePointer, not the raw address that AllocHGlobal
    /// returned.
    /// </summary>
    [FixedAddressValueType] internal unsafe static delegate*<void>* __onexitbegin_app_domain;
    
    /// <summary>
    /// Turns a native NUL-terminated UTF-8 string into a managed string in two passes, one to
    /// measure and one to convert, using a temporary UTF-16 buffer that it frees before returning.
    /// </summary>
    internal unsafe static string ManagedStringFromUtf8(sbyte *src)
    {
        // A null pointer gives an empty string instead of null, so callers never have to check for
        // null here.
        if(src == null) {
            return "";
        } else {
            ulong l1, l;
            // With an output size of 0, the first pass only counts; because the length is -1, the
            // count includes the NUL. For "abc", l1 comes out as 4.
            l1 = (ulong)MultiByteToWideChar(65001u, 0u, src, -1, ((ushort*)0), 0);
            // One more unit of room than the count; for "abc" this gives l = 5.
            l = 1U + l1;
            
            ushort* dst;
            
            ulong byteCount;
            // Doubling any l above long.MaxValue would overflow ulong and wrap to a small value,
            // so the size saturates at ulong.MaxValue instead of asking for a buffer that is too
            // small. For "abc" the size is 5 * 2 = 10 bytes.
            if(l <= 9223372036854775807U) {
            	byteCount = l * 2U;
            } else {
            	byteCount = ulong.MaxValue;
            }
            
            // This buffer comes from the client library's allocator, so it must go back through
            // FreeMemory and not through Marshal.FreeHGlobal.
            dst = (ushort*)AllocateMemory(byteCount);
            // The second pass writes at most l1 UTF-16 units; since the input length is -1, the
            // terminating NUL is among them.
            MultiByteToWideChar(65001u, 0u, src, -1, dst, (int)l1);
            
            // PtrToStringUni reads up to the first NUL and copies the characters into a new
            // managed string, so nothing in ret points into dst afterward.
            string ret = Marshal.PtrToStringUni((System.IntPtr)dst);
            // Freeing the buffer here is fine because ret already owns its own copy of the text.
            FreeMemory(dst);
            
            return ret;
        }
    }
    
    /// <summary>
    /// Converts a managed string to a NUL-terminated UTF-8 native string, which the caller
    /// releases with FreeMemory. A null string yields a null pointer.
    /// </summary>
    internal unsafe static sbyte* Utf8FromManagedString(string src)
    {
        if(src == null) {
            return null;
        }
        // fixed pins the string's characters, so the pointer stays valid while the native code
        // reads it; the pin ends with the block, which is fine because dst lives in separate
        // native memory.
        fixed(char* wide = src) {
            // The first pass measures, the NUL included, as ManagedStringFromUtf8's does.
            int l = WideCharToMultiByte(65001u, 0u, (ushort*)wide, -1, ((sbyte*)0), 0, ((sbyte*)0), ((int*)0));
            // l already includes the NUL, so the allocation fits exactly. For "héllo" that is 6
            // bytes of UTF-8 plus 1, giving 7.
            sbyte* dst = (sbyte*)AllocateMemory((ulong)l);
            // The second pass converts into a buffer of exactly l bytes; the default-character
            // arguments stay null, as they must for UTF-8.
            WideCharToMultiByte(65001u, 0u, (ushort*)wide, -1, dst, l, ((sbyte*)0), ((int*)0));
            // The returned pointer stays valid after the fixed block ends, because it points into
            // the native allocation and not into the pinned string.
            return dst;
        }
    }
    
    /// <summary>
    /// Lets native code call back into managed code: callbackRef is treated as a function pointer
    /// with the signature of SSCMAPIStatusCallbackDelegate, and umString is the message to deliver.
    /// </summary>
    internal unsafe static void InvokeStatusCallback(sbyte *umString, void *callbackRef)
    {
        System.IntPtr callbackPtr = new System.IntPtr(callbackRef);
        
        // If the pointer was first made from a delegate with
        // Marshal.GetFunctionPointerForDelegate, this returns that same delegate; the delegate's
        // owner has to keep it alive for as long as native code may call it.
        System.Delegate sscmCallback = Marshal.GetDelegateForFunctionPointer(callbackPtr, typeof(Alrelia.SurroundSCM.API.SSCMAPIStatusCallbackDelegate));
        
        // A null message reaches the callback as an empty string, because ManagedStringFromUtf8
        // maps null that way.
        string msg = ManagedStringFromUtf8(umString);
        object[] args = new object[1];
        args[0] = msg;
        // DynamicInvoke binds at run time using the one-element array, which matches a delegate
        // taking a single string; any exception the callback throws comes out wrapped in
        // TargetInvocationException.
        sscmCallback.DynamicInvoke(args);
    }
    
    /// <summary>
    /// Used while a first load failure is being handled: innerException is the original failure and
    /// nestedException the one raised during cleanup, and either may be null.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    
    /// <summary>
    /// Always throws, so the caller never continues past this call.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }
    
    /// <summary>
    /// Keeps the triggering exception as the inner exception, which may be null, as
    /// InitializeLanguageSupport passes for non-Exception throws.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }
    
    /// <summary>
    /// Adds the handler to b.ModuleUninitializer._ModuleUninitializer; InitializeUnloadEvents uses
    /// this to hook up DomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(System.EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Returns false when __scrt_native_dllmain_reason is 0 or 1 and true for any other value.
        switch (__scrt_native_dllmain_reason)
        {
        case 0:
        case 1:
            return false;
        default:
            return true;
        }
    }
    
    [SecuritySafeCritical]
    unsafe internal static int KeepAliveCallback(void* cookie)
    {
        // Whatever the cookie, the method keeps a boxed int alive and returns 0.
        System.GC.KeepAlive((object)(System.Int32.MaxValue));
        return 0;
    }
    
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // && binds more tightly than ||, so this reads as (ay() && !p) || (az() && !w && startup
        // state is not_initialized); the startup-state check applies only to the second branch.
        return (ay() && !p || (az() && !w) && (__scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_initialized));
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeInitialized()
    {
        // Returns the current value of n without changing it.
        return n;
    }
    
    internal static void ResetUnloadRegistered()
    {
        // Once this is 0 again, DomainUnload does nothing until it becomes non-zero.
        unloadRegistered = 0;
    }
    
    internal static void ResetUnloadStarted()
    {
        // Lets the Interlocked.Exchange guard in DomainUnload pass one more time.
        unloadStarted = 0;
    }
    
    internal static void ResetInitialized()
    {
        // Only clears the flag; it does nothing to undo any work.
        initialized = false;
    }
    
    internal static void ResetVtableProgress()
    {
        // Casting 0 gives the zero value of the b.Progress enumeration.
        vtableProgress = (b.Progress)0;
    }
    
    internal static void ResetInitializationProgress()
    {
        // Uses the same zero value as the other Progress resets.
        initializationProgress = (b.Progress)0;
    }
    
    internal static void ResetNativeProgress()
    {
        // Uses the same zero value as the other Progress resets.
        nativeProgress = (b.Progress)0;
    }
    
    internal static void ResetUninitializationProgress()
    {
        // Uses the same zero value as the other Progress resets.
        uninitializationProgress = (b.Progress)0;
    }
    
    [SecuritySafeCritical]
    unsafe 
    	internal static void InitializeDefaultDomain(b.LanguageSupport *t)
    {
        // The message is recorded before bc runs, so anything that reads GetHandleMessage after bc
        // throws reports this stage.
        SetHandleMessage((c*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        // bc is called with no arguments, after the stage message has been set.
        bc();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe 
    	
    	internal static void InitializeUnloadEvents(b.LanguageSupport *t)
    {
        // Records the stage message before registering, as InitializeDefaultDomain does for its
        // own stage.
        SetHandleMessage((c*)t, "The C++ module failed to load during registration for the unload events.\n");
        
        // DomainUnload will run at unload, but it acts only when unloadRegistered is non-zero.
        RegisterModuleUninitializer(new System.EventHandler(DomainUnload));
    }
    
    [SecurityCritical]
    internal static void InvokeAppExitCallback()
    {
        // DomainUnload and CleanupOnFailure both call this after decrementing q.
        _app_exit_callback();
    }
    
    [SecurityCritical]
    unsafe internal static int DomainUnloadCallback(void* cookie)
    {
        // _exit_callback runs before any flag is cleared, so it still sees the state that was in
        // force during the run.
        _exit_callback();
        p = false;
        if (s)
        {
            // _cexit runs only when s is set; the startup state then goes back to not_initialized,
            // which lets the last check in NeedsInitialization pass again.
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_initialized;
            s = false;
        }
        // w is cleared whether or not s was set; the cookie is ignored and the result is always 0.
        w = false;
        return 0;
    }
    
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    unsafe internal static void DomainUnload(object A_0, System.EventArgs A_1)
    {
        // Both conditions must hold: registration must have happened, and Interlocked.Exchange
        // lets only the first caller see 0, so later or concurrent calls do nothing.
        if (unloadRegistered != 0 && System.Threading.Interlocked.Exchange(ref unloadStarted, 1) == 0)
        {
            // q is decremented before the exit callback runs, and the result is kept so that only
            // the caller that brings q to 0 calls bt.
            bool lastRef = System.Threading.Interlocked.Decrement(ref q) == 0;
            InvokeAppExitCallback();
            if (lastRef)
                bt();
        }
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    unsafe internal static void CleanupOnFailure(b.LanguageSupport *t, System.Exception innerException)
    {
        // Undoes the extra reference on q taken in InitializeLanguageSupport; if that cleanup
        // throws, the failure is rethrown as a nested load exception that keeps the original
        // innerException.
        try
        {
            bool lastRef = System.Threading.Interlocked.Decrement(ref q) == 0;
            InvokeAppExitCallback();
            if (lastRef)
                bt();
        }
        catch (System.Exception e)
        {
            // e is the cleanup failure and innerException the load failure that came first; both
            // travel in the new exception.
            ThrowNestedModuleLoadException(innerException, e);
        }
        catch
        {
            // A throw of a non-Exception object gives no object to keep, so null is passed as the
            // nested exception.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }
    
    [SecurityCritical]
    unsafe
    	
    	internal static b.LanguageSupport *ConstructLanguageSupport(b.LanguageSupport *t)
    {
		// Writes a new GCHandle into the first eight bytes of *t; this must happen before any
		// SetHandleMessage or GetHandleMessage on t.
		AllocateHandle((c*)t);
		return t;
	}
    
    [SecurityCritical]
    unsafe internal static void DestroyLanguageSupport(b.LanguageSupport *t)
    {
		// After this, the slot in *t holds 0, so t must not be used for messages again.
		FreeHandle((c*)t);
	}
    
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    unsafe internal static void InitializeLanguageSupport(b.LanguageSupport *t)
    {
        // Records whether q was actually incremented, so that the catch blocks undo only a
        // reference that was taken.
        bool registeredExtraRef = false;
        // Marks the following try as a constrained execution region, so its catch and finally code
        // is prepared ahead of time and is less likely to be cut short by out-of-band failures.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // A default message that later stages overwrite with their own; the catch blocks
            // report whichever message was set last.
            SetHandleMessage((c*)t, "The C++ module failed to load.\n");	
            
            RuntimeHelpers.PrepareConstrainedRegions();
            // Doing the work in the finally of an empty try means a thread abort cannot split the
            // increment from the flag being set, so the two always happen together.
            try 
            {
            } finally {
                System.Threading.Interlocked.Increment(ref q);
                registeredExtraRef = true;
            }
            
            // bq runs after the reference has been taken, so a throw from it goes through
            // CleanupOnFailure.
            bq(t);
        }
        catch (System.Exception e)
        {
            if (registeredExtraRef) CleanupOnFailure(t, e);
            // The message is read after cleanup, so it names the stage that was reached last;
            // ThrowModuleLoadException always throws.
            ThrowModuleLoadException(GetHandleMessage((c*)t), e);
        }
        catch
        {
            if (registeredExtraRef) CleanupOnFailure(t, null);
            // A throw of a non-Exception object gives no inner exception, so null is passed both
            // to cleanup and to the new exception.
            ThrowModuleLoadException(GetHandleMessage((c*)t), null);
        }
    }
    
    [SecuritySafeCritical]
    unsafe
    	
    	internal static string GetHandleMessage(c *t)
    {
        // The first eight bytes of *t hold the IntPtr form of a GCHandle. The (string) cast gives
        // null before any SetHandleMessage call, because AllocateHandle creates the handle with a
        // null target.
        System.IntPtr handle = new System.IntPtr(*(long*)t);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handle; // IntPtr-to-Handle Conversion
		return (string) gcHandle.Target;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    unsafe
    	
    	internal static c *SetHandleMessage(c *t, string msg)
    {
        System.IntPtr handle = new System.IntPtr(*(long*)t);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handle; // IntPtr-to-Handle Conversion
        
        // Only the target changes; the handle stored in *t stays the same, so every holder of t
        // sees the new message.
        gcHandle.Target = msg;
        
        return t;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static void FreeHandle(c *t)
    {
        System.IntPtr handle = new System.IntPtr(*(long*)t);
        System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handle; // IntPtr-to-Handle Conversion
        // Frees the handle and then zeroes the slot; a second FreeHandle on the same t would then
        // try to free a zero handle, which GCHandle.Free rejects with InvalidOperationException.
        gcHandle.Free();
        *(long*)t = 0L;
    }
    
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    unsafe
    	internal static c *AllocateHandle(c *t)
    {
        // GCHandle.Alloc(null) makes a normal handle with no target, which holds nothing alive
        // until SetHandleMessage gives it a string.
        System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)t = (long)handle;
        
		return t;
	}
    
    [DebuggerStepThrough]
    [SecurityCritical]
    unsafe internal static System.ValueType GetGlobalHandle()
    {
        // A null globalHandle gives null instead of a default GCHandle; otherwise the boxed handle
        // is rebuilt from the stored IntPtr.
        if (globalHandle != null)
        {
            System.IntPtr handle = new System.IntPtr(globalHandle);
            return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(handle); // IntPtr-to-Handle Conversion
        }
        
        return null;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    unsafe internal static void SetGlobalHandle(System.Object value)
    {
        // globalHandle is set to null first, so GetGlobalHandle returns null until something else
        // stores a new value; cg then receives the object.
        globalHandle = null;
        cg(value);
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasGlobalObject()
    {
        // True exactly when ch returns a non-null value.
        return ch() != null;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static void AddModuleReference()
    {
        // The first reference, or one made after the global object has gone, creates a new object
        // and restarts the count, so it ends at 1 after the increment below.
        if (!HasGlobalObject())
        {
            SetGlobalHandle(new System.Object());
            referenceCount = 0;
        }
        
        referenceCount = referenceCount + 1;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static void ReleaseModuleReference()
    {
        // The increment and decrement are plain arithmetic, not Interlocked. With two adds and two
        // releases the count goes 2, 1, 0 and ci runs on the second release; one release too many
        // takes it to -1 without calling ci.
        referenceCount = referenceCount - 1;
        if (referenceCount == 0)
        {
            ci();
        }
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool AcquireModuleReference()
    {
        // The result reports whether the global object exists after the reference has been added.
        AddModuleReference();
        return HasGlobalObject();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static void ReleaseReference()
    {
        // Each earlier AcquireModuleReference needs a matching call to this.
        ReleaseModuleReference();
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static int _initatexit_m()
    {
        // On success, allocates 256 bytes for an empty table of 32 entries and returns 1; if no
        // global object exists after the reference is added, nothing is allocated and 0 is
        // returned.
        bool result = AcquireModuleReference() == true;
        int ret = 0;
        if (result == true)
        {
            System.IntPtr handle;
            handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            // ai receives the encoded pointer and am a copy of it, so both start equal and the
            // table begins empty.
            ai = (delegate*<void>*)EncodePointer((void *)handle);
            am = ai;
            // 32 entries of 8 bytes fill the 256-byte block exactly.
            aj = 32U;
            ret = 1;
        }
        return ret;
    }
    
    [DebuggerStepThrough]
    [SecurityCritical]
    unsafe internal static int _initatexit_app_domain()
    {
        // Follows the same steps as _initatexit_m, but writes into the app-domain fields.
        bool result = AcquireModuleReference() == true;
        if (result == true)
        {
            System.IntPtr handle;
            handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*) EncodePointer((void *)handle);
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32U;
        }
        // Returns 1 even when no table was allocated, unlike _initatexit_m, which returns 0 in
        // that case.
        return 1;
    }
    
    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        // The module that defines b.ThisModule is the one whose metadata ResolveMethodPointer
        // looks tokens up in.
        return typeof(b.ThisModule).Module.ModuleHandle;
    }
    
    [SecurityCritical]
    [DebuggerStepThrough]
    unsafe internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        System.IntPtr ptrToken;
        System.ModuleHandle moduleHandle = GetThisModuleHandle();
        // The incoming value is a metadata token, not a callable address; tokens are 32 bits wide,
        // so narrowing to int keeps the whole token. The token is resolved in this module, and
        // GetFunctionPointer gives the entry address that is returned.
        ptrToken = moduleHandle.ResolveMethodHandle((int)(long)(void*)methodToken).GetFunctionPointer();
        return (delegate*<void*>)ptrToken.ToPointer();
    }
}
