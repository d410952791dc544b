using System;

/// <summary>
/// The names that Module1's C++/CLI module start-up and shut-down code uses, in their plainest
/// form. Nothing calls that code: in the original image the module initializer ran it.
/// </summary>
namespace b
{
    internal enum Progress { }

    /// <summary>
    /// Holds a GCHandle in its first eight bytes (see Module1.AllocateHandle).
    /// </summary>
    internal struct LanguageSupport
    {
        internal long handle;
    }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message) { }
        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException) { }
    }

    internal class ModuleUninitializer
    {
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        internal void AddHandler(EventHandler handler) { }
    }

    internal class ThisModule { }
}

/// <summary>
/// A gcroot: a GCHandle kept in eight bytes of native memory.
/// </summary>
internal struct c
{
    internal long handle;
}

internal struct _EXCEPTION_POINTERS { }

internal enum __scrt_native_startup_state
{
    __scrt_native_startup_not_initialized
}

internal unsafe partial class Module1
{
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    internal static int __scrt_native_dllmain_reason;
    internal static bool p, w, n, s;
    internal static int q;
    internal static delegate*<void>* ai;
    internal static delegate*<void>* am;
    internal static ulong aj;

    internal static bool ay() { return false; }
    internal static bool az() { return false; }
    internal static void bq(b.LanguageSupport* t) { }
    internal static void bt() { }
    internal static void bc() { }
    internal static void cg(object value) { }
    internal static object ch() { return null; }
    internal static void ci() { }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }
}
